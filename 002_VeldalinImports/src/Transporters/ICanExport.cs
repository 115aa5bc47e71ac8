/*
 * Extends ITransporter with async export of model items to a stream, with an optional ErrorType
 * and an Excel number-format flag.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;

namespace Veldalin.Imports.Transporters
{
	public interface ICanExport : ITransporter
	{
		Task ExportAsync<T>(Stream stream, IEnumerable<T> exportList, ErrorType? errorType = null, bool useExcelNumberFormat = false)
			where T : BaseImportModel, new();
	}
}
