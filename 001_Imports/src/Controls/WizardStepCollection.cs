using System.Collections.ObjectModel;

namespace Imports.Controls
{
    /// <summary>
    /// The steps the wizard's pages show, in order.
    /// </summary>
    public class WizardStepCollection
    {
        public ObservableCollection<WizardStep> WizardSteps { get; set; }
    }
}
