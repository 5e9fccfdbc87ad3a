/*
 * String-keyed JS object that prints object-literal text, quoting only keys that are not plain
 * identifiers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace JSTP.Types
{
	/// <summary>
	/// Keeps its keys in insertion order. A missing key reads as null.
	/// </summary>
	public sealed class JSObject : JSValue, IEnumerable<KeyValuePair<string, JSValue>>
	{
		private readonly OrderedDictionary<string, JSValue> _items = new OrderedDictionary<string, JSValue> ();

		public JSValue this [string key] {
			get { JSValue value; return _items.TryGetValue (key, out value) ? value : null; }
			set { _items [key] = value; }
		}

		public IEnumerable<string> GetKeys()
		{
			return _items.Keys;
		}

		public IEnumerator<KeyValuePair<string, JSValue>> GetEnumerator()
		{
			return _items.GetEnumerator ();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator ();
		}

		public override string ToString()
		{
			// A C# null value is printed as null, so the key stays in the output.
			return "{" + string.Join (",", _items.Select (p => Key (p.Key) + ":" + (p.Value == null ? "null" : p.Value.ToString ()))) + "}";
		}

		private static string Key(string key)
		{
			// Plain means non-empty, not starting with a digit, and made only of ASCII letters,
			// digits, _ and $; for example a_1 prints bare, while 1a and my-key print as '1a' and
			// 'my-key'.
			bool plain = key.Length > 0 && !char.IsDigit (key [0]) && key.All (c => char.IsAsciiLetterOrDigit (c) || c == '_' || c == '$');
			return plain ? key : JSString.Quote (key);
		}
	}
}
