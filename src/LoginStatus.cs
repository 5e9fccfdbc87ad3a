/// <summary>
/// Login state, where Undefined is the default zero value before anything is known.
/// </summary>
public enum LoginStatus
{
	Undefined,
	LoggedIn,
	LoggedOut
}
