using System.ComponentModel;
using System.Globalization;

namespace Imports.Managers
{
    /// <summary>
    /// The UI language: one instance for the whole app, whose PropertyChanged tells views to
    /// re-read their texts.
    /// </summary>
    public sealed class LanguageManager : INotifyPropertyChanged
    {
        private LanguageManager()
        {
        }

        public static LanguageManager Instance { get; } = new LanguageManager();

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsRTL => CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;
    }
}
