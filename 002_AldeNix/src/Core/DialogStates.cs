namespace AldeNix.Core
{
    /// <summary>
    /// Ids of the managed dialogs of the prescription list; 1 is the drawer screens' refill chooser.
    /// </summary>
    public enum DialogStates
    {
        NeedSetupProfile = 2,
        CannotFillPrescription = 3,
        ServiceFailedToRetrievePrescriptionsForProfile = 4
    }
}
