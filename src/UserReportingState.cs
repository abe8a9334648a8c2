/// <summary>
/// Four states in declared order, Idle at 0 through SubmittingForm at 3.
/// </summary>
public enum UserReportingState
{
	Idle,
	CreatingUserReport,
	ShowingForm,
	SubmittingForm
}
