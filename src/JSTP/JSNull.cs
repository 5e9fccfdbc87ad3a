namespace JSTP.Types
{
	public sealed class JSNull : JSValue
	{
		/// <summary>
		/// The constructor is private, so this field is the only instance.
		/// </summary>
		public static readonly JSNull Null = new JSNull ();

		private JSNull()
		{
		}

		public override string ToString()
		{
			return "null";
		}
	}
}
