using System;
using System.Threading.Tasks;

namespace Imports.Utilities;

/// <summary>
///     An abstraction for WPF Dispatcher to allow for Unit Testing.
/// </summary>
public interface IDispatcher
{
  /// <summary>
  ///     Executes the specified delegate asynchronously with the specified arguments on the thread that the System.Windows.Threading.Dispatcher was
  ///     created on.
  /// </summary>
  /// <param name="action"> 
  ///     A delegate to invoke through the dispatcher. 
  /// </param>
  Task InvokeAsync(Action action);
}
