using System.Diagnostics;
using System.Windows;

namespace Imports
{
    /// <summary>
    /// Starts the program anew, so that settings read only at start take effect.
    /// </summary>
    public static class AppReloader
    {
        public static void RestartApp()
        {
            // The mutex is freed first, or the new instance would find this one and shut down.
            App.ReleaseMutex();
            Process.Start(Process.GetCurrentProcess().MainModule.FileName);
            Application.Current.Shutdown();
        }
    }
}
