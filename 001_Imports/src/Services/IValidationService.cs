/*
 * Validates an imports holder asynchronously; T must implement IImportsHolder.
 */
using System.Threading.Tasks;
using Veldalin.Imports.Holders;

namespace Imports.Services;

public interface IValidationService<T> where T : IImportsHolder
{
  Task ValidateAsync(T importsHolder);
}
