namespace JSTP.Types
{
	/// <summary>
	/// A JavaScript value. ToString gives its wire text; JS null and undefined are C# null.
	/// </summary>
	public abstract class JSValue
	{
	}
}
