using System.Diagnostics;
using System.Windows.Navigation;
using Imports.Constants;
using Imports.Controls;

namespace Imports.Views
{
    /// <summary>
    /// Interaction logic for TemplatePage.xaml
    /// </summary>
    public partial class TemplatePage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TemplatePage"/> class.
        /// </summary>
        public TemplatePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wizard.
        /// </summary>
        public static WizardStepCollection StepCollection => ImportConstants.DirectoryWizardStepCollection;

        private void _Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Unlike the template selection page, a null URI or a launch failure is not caught
            // here and will throw.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
