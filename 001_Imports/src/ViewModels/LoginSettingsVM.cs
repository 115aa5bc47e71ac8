using Imports.Constants;
using Imports.Settings;

namespace Imports.ViewModels
{
    /// <summary>
    /// The view model for the login settings.
    /// </summary>
    public class LoginSettingsVM
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoginSettingsVM"/> class.
        /// </summary>
        public LoginSettingsVM()
        {
            Load();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the server is a FedRamp server.
        /// </summary>
        public bool? FedRampServer { get; set; }

        /// <summary>
        /// Sets the IsFedRamp default to what the user settings are.
        /// </summary>
        public void Load()
        {
            FedRampServer = Imports.Settings.Settings.Default.IsFedRampServer;
            // The static default mirrors the saved setting so Save can compare against what the
            // running app uses.
            Defaults.IsFedRamp = Imports.Settings.Settings.Default.IsFedRampServer;
        }

        /// <summary>
        /// Sets the user setting and default IsFedRamp values.
        /// </summary>
        /// <param name="isFedRampNewValue">if set to <c>true</c> [is fed ramp new value].</param>
        public void Save(bool isFedRampNewValue)
        {
            // Only a real change is saved, and it restarts the app so the new server choice takes
            // effect from startup.
            if (Defaults.IsFedRamp != isFedRampNewValue)
            {
                Imports.Settings.Settings.Default.IsFedRampServer = isFedRampNewValue;
                Imports.Settings.Settings.Default.Save();
                AppReloader.RestartApp();
            }
        }
    }
}
