/// <summary>
/// Purchase outcome, with separate cases for a still-running purchase and user cancel.
/// </summary>
public enum PurchaseResult
{
	Success, 
	Failed, 
	CanceledCausePreviousHasNotEndedYet, 
	CanceledByUser
}
