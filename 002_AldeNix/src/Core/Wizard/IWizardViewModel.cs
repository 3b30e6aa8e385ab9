namespace AldeNix.Core.Wizard
{
    /// <summary>
    /// The view model behind one ContentPage of a wizard.
    /// </summary>
    public interface IWizardViewModel
    {
    }
}
