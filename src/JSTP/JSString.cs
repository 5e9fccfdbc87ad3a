/*
 * Holds a JS string; ToString writes it as a single-quoted literal through Quote, in a form that
 * JSRS.ParseString reads back.
 */
using System.Text;

namespace JSTP.Types
{
	public sealed class JSString : JSValue
	{
		public string Value { get; private set; }

		public JSString(string value)
		{
			Value = value;
		}

		public static implicit operator string(JSString s)
		{
			// A null JSString converts to null without throwing, so JSArray.ToStringArray maps
			// null elements to null.
			return s == null ? null : s.Value;
		}

		public override string ToString()
		{
			return Quote (Value);
		}

		public static string Quote(string s)
		{
			var sb = new StringBuilder ("'");
			foreach (var c in s) {
				switch (c) {
				case '\'': sb.Append ("\\'"); break;
				case '\\': sb.Append ("\\\\"); break;
				case '\n': sb.Append ("\\n"); break;
				case '\r': sb.Append ("\\r"); break;
				case '\t': sb.Append ("\\t"); break;
				default:
					if (c < ' ') {
						sb.Append ("\\u").Append (((int)c).ToString ("x4"));
					} else {
						sb.Append (c);
					}
					break;
				}
			}
			return sb.Append ('\'').ToString ();
		}
	}
}
