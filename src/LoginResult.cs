/// <summary>
/// Login outcome: either success, or the account still needs registration first.
/// </summary>
public enum LoginResult
{
	Success,
	NeedRegistration
}
