/*
 * Reports a sync outcome: Errors lists the import models that failed, and SuccessfulRowCount is
 * read-only.
 */
using System.Collections.Generic;
using Veldalin.Imports.Models;

namespace Imports.Services;

public interface ISyncResult
{
  IList<BaseImportModel> Errors { get; set; }
  int SuccessfulRowCount { get; }
}
