/// <summary>
/// Registration outcome: success, failure, or cancellation, numbered 0 to 2 in order.
/// </summary>
public enum RegistrationResult
{
	Success,
	Failed,
	Canceled
}
