namespace AldeNix
{
	/// <summary>
	/// Request codes of the screens started for a result by AppStartActivity and by the drawer screens. They stay
	/// clear of the bare codes the screens use themselves (7, 9, 10, 11, 12).
	/// </summary>
	public enum RequestCode
	{
		Terms = 1,
		SelectPreferredLocation = 2,
		RefillViaProfile = 101,
		PrescriptionsList = 102,
		CycleTracker = 103
	}
}
