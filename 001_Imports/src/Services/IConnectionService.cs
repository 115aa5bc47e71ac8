/*
 * Checks asynchronously whether internet access is available, resolving to true or false.
 */
using System.Threading.Tasks;

namespace Imports.Services;

public interface IConnectionService
{
  Task<bool> HasInternetAccessAsync();
}
