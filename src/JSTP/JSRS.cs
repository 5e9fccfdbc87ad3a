/*
 * Recursive-descent parser in which every helper shares one position index passed by ref.
 * ParseValue picks the form from the first non-space character and hands off to ParseString,
 * ParseWord or a number scan; the object and array loops call back into it for each member. Peek
 * throws at end of text, so any unfinished input fails with the offset in the message, and Parse
 * also rejects leftover non-space text.
 */
using System;
using System.Globalization;
using System.Text;
using JSTP.Types;

namespace JSTP.Rs
{
	/// <summary>
	/// Parses JavaScript object-literal text. JS null and undefined come out as C# null; a syntax
	/// error throws FormatException.
	/// </summary>
	public static class JSRS
	{
		public static JSValue Parse(string text)
		{
			int pos = 0;
			var value = ParseValue (text, ref pos);
			SkipSpace (text, ref pos);
			if (pos < text.Length) {
				throw Error (pos);
			}
			return value;
		}

		private static JSValue ParseValue(string s, ref int pos)
		{
			SkipSpace (s, ref pos);
			char c = Peek (s, pos);
			if (c == '{') {
				var obj = new JSObject ();
				pos++;
				while (true) {
					SkipSpace (s, ref pos);
					if (Peek (s, pos) == '}') {
						pos++;
						return obj;
					}
					// Keys may be quoted or bare words, and since ParseWord accepts digits, a bare
					// key such as 12 also parses.
					var key = Peek (s, pos) == '\'' || Peek (s, pos) == '"' ? ParseString (s, ref pos) : ParseWord (s, ref pos);
					SkipSpace (s, ref pos);
					Expect (s, ref pos, ':');
					obj [key] = ParseValue (s, ref pos);
					SkipSpace (s, ref pos);
					// Members need a comma between them, and a trailing comma before } is
					// accepted, so {a:1,} parses while {a:1 b:2} throws.
					if (Peek (s, pos) != '}') {
						Expect (s, ref pos, ',');
					}
				}
			}
			if (c == '[') {
				var arr = new JSArray ();
				pos++;
				while (true) {
					SkipSpace (s, ref pos);
					c = Peek (s, pos);
					if (c == ']') {
						pos++;
						return arr;
					}
					if (c == ',') {
						// An empty slot holds undefined.
						pos++;
						arr.Push (null);
						continue;
					}
					arr.Push (ParseValue (s, ref pos));
					SkipSpace (s, ref pos);
					// The comma after an element is taken here, so a second comma is seen as a
					// hole: [1,,2] gives 1, null, 2, and [1,] gives just 1.
					if (Peek (s, pos) != ']') {
						Expect (s, ref pos, ',');
					}
				}
			}
			if (c == '\'' || c == '"') {
				return new JSString (ParseString (s, ref pos));
			}
			if (c == '-' || c == '+' || c == '.' || char.IsDigit (c)) {
				int start = pos;
				// Takes the longest run of number characters and lets double.TryParse judge it:
				// 1-2 is scanned whole and rejected, and 0x1 stops at x, so the x then fails in
				// the caller.
				while (pos < s.Length && "+-.eE0123456789".IndexOf (s [pos]) >= 0) {
					pos++;
				}
				double number;
				if (!double.TryParse (s.Substring (start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number)) {
					throw Error (start);
				}
				return new JSNumber (number);
			}
			int wordStart = pos;
			// Infinity and NaN reach this switch as words and throw.
			switch (ParseWord (s, ref pos)) {
			case "true": return new JSBool (true);
			case "false": return new JSBool (false);
			// Both null and undefined come back as C# null, not JSNull.Null.
			case "null": return null;
			case "undefined": return null;
			default: throw Error (wordStart);
			}
		}

		private static string ParseString(string s, ref int pos)
		{
			char quote = s [pos++];
			var sb = new StringBuilder ();
			char c;
			// Each Peek call moves past one character, and an unclosed string throws at end of
			// text.
			while ((c = Peek (s, pos++)) != quote) {
				if (c != '\\') {
					sb.Append (c);
					continue;
				}
				c = Peek (s, pos++);
				switch (c) {
				case 'n': sb.Append ('\n'); break;
				case 'r': sb.Append ('\r'); break;
				case 't': sb.Append ('\t'); break;
				case 'b': sb.Append ('\b'); break;
				case 'f': sb.Append ('\f'); break;
				case 'v': sb.Append ('\v'); break;
				case '0': sb.Append ('\0'); break;
				case 'x':
				case 'u':
					int length = c == 'x' ? 2 : 4;
					if (pos + length > s.Length || !int.TryParse (s.Substring (pos, length), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int code)) {
						throw Error (pos);
					}
					sb.Append ((char)code);
					pos += length;
					break;
				// Any other escaped character stands for itself, so \' gives ' and \\ gives one
				// backslash.
				default: sb.Append (c); break;
				}
			}
			return sb.ToString ();
		}

		private static string ParseWord(string s, ref int pos)
		{
			int start = pos;
			// char.IsLetterOrDigit also lets non-ASCII letters into bare words.
			while (pos < s.Length && (char.IsLetterOrDigit (s [pos]) || s [pos] == '_' || s [pos] == '$')) {
				pos++;
			}
			if (pos == start) {
				throw Error (pos);
			}
			return s.Substring (start, pos - start);
		}

		private static void SkipSpace(string s, ref int pos)
		{
			while (pos < s.Length && char.IsWhiteSpace (s [pos])) {
				pos++;
			}
		}

		private static void Expect(string s, ref int pos, char c)
		{
			if (Peek (s, pos) != c) {
				throw Error (pos);
			}
			pos++;
		}

		private static char Peek(string s, int pos)
		{
			if (pos >= s.Length) {
				throw Error (pos);
			}
			return s [pos];
		}

		private static FormatException Error(int pos)
		{
			return new FormatException ("JSRS: unexpected input at " + pos);
		}
	}
}
