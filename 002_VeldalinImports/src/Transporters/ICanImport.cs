/*
 * Extends ITransporter to parse a stream into a list of T models.
 */
using System.Collections.Generic;
using System.IO;
using Veldalin.Imports.Models;

namespace Veldalin.Imports.Transporters
{
	public interface ICanImport : ITransporter
	{
		IList<T> Import<T>(Stream stream)
			where T : BaseImportModel, new();
	}
}
