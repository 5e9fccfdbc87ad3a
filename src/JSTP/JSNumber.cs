using System.Globalization;

namespace JSTP.Types
{
	/// <summary>
	/// A float operator is declared so that (float) casts do not bind to the long one.
	/// </summary>
	public sealed class JSNumber : JSValue
	{
		public double Value { get; private set; }

		public JSNumber(double value)
		{
			Value = value;
		}

		public static implicit operator int(JSNumber n) { return (int)n.Value; }
		public static implicit operator long(JSNumber n) { return (long)n.Value; }
		public static implicit operator float(JSNumber n) { return (float)n.Value; }
		public static implicit operator double(JSNumber n) { return n.Value; }

		public override string ToString()
		{
			return Value.ToString (CultureInfo.InvariantCulture);
		}
	}
}
