/*
 * One shared four-step wizard definition whose step titles come from the Step1Title to Step4Title
 * resource strings.
 */
using Imports.Controls;
using System.Collections.ObjectModel;

namespace Imports.Constants
{
    public static class ImportConstants
    {
        /// <summary>
        /// readonly only fixes this reference. The WizardSteps collection inside it is still an
        /// ObservableCollection, so any holder can add or remove steps for all users.
        /// </summary>
        public static readonly WizardStepCollection DirectoryWizardStepCollection = new WizardStepCollection
        {
            WizardSteps = new ObservableCollection<WizardStep>
            {
                new WizardStep(Properties.Resources.Step1Title),
                new WizardStep(Properties.Resources.Step2Title),
                new WizardStep(Properties.Resources.Step3Title),
                new WizardStep(Properties.Resources.Step4Title),
            }
        };
    }
}
