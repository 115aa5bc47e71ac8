/*
 * Base contract giving a transport format's name and file extension.
 */
namespace Veldalin.Imports.Transporters
{
	public interface ITransporter
	{
		string Extension { get; }
		string Name { get; }
	}
}
