/*
 * Growable list of JS values that prints as array-literal text, with C# null elements printed as
 * null.
 */
using System.Collections.Generic;
using System.Linq;

namespace JSTP.Types
{
	public sealed class JSArray : JSValue
	{
		private readonly List<JSValue> _items;

		public JSArray(params JSValue [] items)
		{
			_items = new List<JSValue> (items);
		}

		public int Length { get { return _items.Count; } }

		public JSValue this [int i] {
			get { return _items [i]; }
			set { _items [i] = value; }
		}

		public void Push(JSValue value)
		{
			_items.Add (value);
		}

		public string[] ToStringArray()
		{
			// A null element gives a null string; any non-JSString element throws
			// InvalidCastException.
			return _items.Select (v => (string)(JSString)v).ToArray ();
		}

		public int[] ToIntegerArray()
		{
			// A null element throws in the int conversion; fractions truncate, so 2.9 gives 2.
			return _items.Select (v => (int)(JSNumber)v).ToArray ();
		}

		public override string ToString()
		{
			return "[" + string.Join (",", _items.Select (v => v == null ? "null" : v.ToString ())) + "]";
		}
	}
}
