/*
 * Wraps a JS boolean that converts implicitly to bool and prints as true or false.
 */
namespace JSTP.Types
{
	public sealed class JSBool : JSValue
	{
		public bool Value { get; private set; }

		public JSBool(bool value)
		{
			Value = value;
		}

		public static implicit operator bool(JSBool b)
		{
			return b.Value;
		}

		public override string ToString()
		{
			return Value ? "true" : "false";
		}
	}
}
