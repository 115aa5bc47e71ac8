/*
 * Runs actions on the dispatcher captured at construction: the WPF application's, or when none
 * exists, the constructing thread's own.
 */
namespace Imports.Utilities;

using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

public class UIThreadDispatcher : IDispatcher
{
    private readonly Dispatcher _dispatcher;

    public UIThreadDispatcher() => _dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;

    public async Task InvokeAsync(Action action) => await _dispatcher.InvokeAsync(action);
}
