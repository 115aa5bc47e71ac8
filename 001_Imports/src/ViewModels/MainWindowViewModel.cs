/*
 * Supplies the main window with the current auth token and a static title built from the app name,
 * an optional staging suffix and the version.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using Imports.Constants;

namespace Imports.ViewModels
{
    public class MainWindowViewModel : ViewModelBase
    {
        private static readonly string _dorsatroImports = "Dorsatro Imports";
        /// <summary>
        /// Read once per process from the assembly's AssemblyMetadata attribute keyed BucketName.
        /// It is null when no such attribute exists.
        /// </summary>
        private static readonly string _s3Bucket = typeof(MainWindowViewModel).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(attr => attr.Key == "BucketName")?.Value;
        /// <summary>
        /// A bucket name containing "np" yields " Staging", with its leading space. A null or any
        /// other name yields an empty suffix.
        /// </summary>
        private static readonly string _environment = _s3Bucket?.Contains("np") == true ? " Staging":"";
        
        private readonly IApplicationState _applicationState;

        public MainWindowViewModel(IApplicationState applicationState)
        {
            _applicationState = applicationState;
            // Each property change on the token object is raised again as a Token change so
            // bindings re-read it.
            _applicationState.AuthToken.PropertyChanged += _ApplicationStateRaisePropertyChanged;
        }
        private void _ApplicationStateRaisePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            RaisePropertyChanged(nameof(Token));
        }
        public string Token => _applicationState?.AuthToken?.Token;
        /// <summary>
        /// For example, a FedRAMP staging build of 2.1.0 gives "Dorsatro Imports Staging  v2.1.0",
        /// with two spaces before "v".
        /// </summary>
        public static string Title => (Defaults.IsFedRamp? _dorsatroImports : AppInfoHelper.Name) + _environment + "  v" + AppInfoHelper.GetApplicationVersion();
    }
}
