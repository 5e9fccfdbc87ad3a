/// <summary>
/// Success is 0, so an unset result reads as Success.
/// </summary>
public enum ChangingCharacterResult
{
	Success, 
	Failed, 
	Canceled
}
