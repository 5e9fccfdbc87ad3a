/*
 * IsNull is true for C# null and for JSNull.Null, IsUndefined only for C# null.
 */
namespace JSTP.Types
{
	public static class JSValueExtensions
	{
		public static bool IsNull(this JSValue value)
		{
			return value == null || value is JSNull;
		}

		public static bool IsUndefined(this JSValue value)
		{
			return value == null;
		}
	}
}
