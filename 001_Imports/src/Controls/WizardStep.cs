namespace Imports.Controls
{
    /// <summary>
    /// One step of the import wizard's step indicator.
    /// </summary>
    public class WizardStep
    {
        public WizardStep(string title)
        {
            Title = title;
        }

        public string Title { get; }
    }
}
