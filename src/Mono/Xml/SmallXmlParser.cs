/*
 * Parses an XML string in one forward pass over a normalized copy and calls an IContentHandler for
 * each start tag, end tag, processing instruction and run of character data. Parse dispatches on
 * what follows each '<'. Open tags are kept on a stack so each end tag is checked against the
 * innermost one, and character data collects in a buffer that FlushText reports just before the
 * next event. Advance tracks every position, so each error carries the line and column where
 * scanning stopped. Each Parse call resets all fields, so one instance handles one document at a
 * time.
 */
namespace Mono.Xml {
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Text;

	/// <summary>
	/// A small, strict, non-validating XML reader. It scans the input by hand and reports what it
	/// finds to an IContentHandler; malformed input throws SmallXmlParserException with the line
	/// and column (both from 1) of the fault.
	/// </summary>
	internal class SmallXmlParser {

		public interface IContentHandler {
			void OnStartParsing (SmallXmlParser parser);
			void OnEndParsing (SmallXmlParser parser);
			void OnStartElement (string name, IAttrList attrs);
			void OnEndElement (string name);
			void OnProcessingInstruction (string name, string text);
			void OnChars (string text);
			void OnIgnorableWhitespace (string text);
		}

		public interface IAttrList {
			int Length { get; }
			bool IsEmpty { get; }
			string GetName (int i);
			string GetValue (int i);
			string GetValue (string name);
			string [] Names { get; }
			string [] Values { get; }
		}

		class AttrList : IAttrList {
			internal readonly List<string> names = new List<string> ();
			internal readonly List<string> values = new List<string> ();

			public int Length { get { return names.Count; } }
			public bool IsEmpty { get { return names.Count == 0; } }
			public string GetName (int i) { return names [i]; }
			public string GetValue (int i) { return values [i]; }
			/// <summary>
			/// A missing name returns null; because ReadStartTag rejects duplicate attribute names,
			/// the first match is the only one.
			/// </summary>
			public string GetValue (string name) { int i = names.IndexOf (name); return i < 0 ? null : values [i]; }
			public string [] Names { get { return names.ToArray (); } }
			public string [] Values { get { return values.ToArray (); } }
		}

		string s;	// the input, line ends normalized to '\n'
		int pos, line, column;
		IContentHandler handler;
		readonly Stack<string> open = new Stack<string> ();
		readonly StringBuilder text = new StringBuilder ();	// pending character data
		bool textIsWhitespace;

		public void Parse (TextReader input, IContentHandler handler)
		{
			Parse (input.ReadToEnd (), handler);
		}

		public void Parse (string xml, IContentHandler handler)
		{
			// Line ends become '\n' so that Advance and IsWhitespace deal with one line-end
			// character; a leading byte-order mark is skipped without moving the column.
			s = xml.Replace ("\r\n", "\n").Replace ('\r', '\n');
			pos = s.Length > 0 && s [0] == '\uFEFF' ? 1 : 0;
			line = column = 1;
			this.handler = handler;
			open.Clear ();
			text.Length = 0;
			textIsWhitespace = true;
			bool rootSeen = false;

			handler.OnStartParsing (this);
			// The order of tests matters: the "<?" and "<!" forms and "</" are checked before the
			// plain start tag, which takes any other '<'.
			while (pos < s.Length) {
				if (s [pos] != '<')
					ReadChars (text, '<', false);
				else if (At ("<?"))
					ReadProcessingInstruction ();
				else if (At ("<!--")) {
					Advance (4);
					// The first "--" after the opening must be the start of "-->"; in "<!-- a -- b
					// -->" it is followed by a space, so the error points at that "--".
					int i = s.IndexOf ("--", pos, StringComparison.Ordinal);
					if (i >= 0 && !(i + 2 < s.Length && s [i + 2] == '>')) {
						Advance (i - pos);
						throw Error ("'--' is not allowed inside a comment");
					}
					ReadUntil ("-->", "comment");
				}
				else if (At ("<![CDATA[")) {
					if (open.Count == 0)
						throw Error ("CDATA section outside the root element");
					// CDATA joins the pending text and marks it as content even when it holds only
					// spaces.
					Advance (9);
					text.Append (ReadUntil ("]]>", "CDATA section"));
					textIsWhitespace = false;
				} else if (At ("<!DOCTYPE")) {
					if (rootSeen)
						throw Error ("DOCTYPE after the root element");
					SkipDoctype ();
				} else if (At ("</"))
					ReadEndTag ();
				else {
					if (rootSeen && open.Count == 0)
						throw Error ("Only one root element is allowed");
					rootSeen = true;
					ReadStartTag ();
				}
			}
			// Only whitespace can still be pending here, because text outside the root throws, so
			// the final flush reports at most ignorable whitespace.
			if (open.Count > 0)
				throw Error ("Unexpected end of input: element '" + open.Peek () + "' is not closed");
			if (!rootSeen)
				throw Error ("No root element");
			FlushText ();
			handler.OnEndParsing (this);
		}

		SmallXmlParserException Error (string msg, int l = 0, int col = 0)
		{
			// Lines count from 1, so l = 0 means the current position is used.
			return new SmallXmlParserException (msg, l == 0 ? line : l, l == 0 ? column : col);
		}

		bool At (string lit)
		{
			// Near the end of input the shorter remainder compares unequal, so At returns false
			// there.
			return string.CompareOrdinal (s, pos, lit, 0, lit.Length) == 0;
		}

		// The current character; throws at the end of input.
		char Cur {
			get {
				if (pos >= s.Length)
					throw Error ("Unexpected end of input");
				return s [pos];
			}
		}

		void Advance (int n = 1)
		{
			// Advance does no bounds check; callers move only over characters they have already
			// found.
			for (; n > 0; n--)
				if (s [pos++] == '\n') { line++; column = 1; } else column++;
		}

		static bool IsWhitespace (char c)
		{
			return c == ' ' || c == '\t' || c == '\n';
		}

		bool SkipWhitespace ()
		{
			int start = pos;
			while (pos < s.Length && IsWhitespace (s [pos]))
				Advance ();
			// The result tells ReadStartTag whether whitespace came before an attribute.
			return pos > start;
		}

		void Expect (char c)
		{
			if (Cur != c)
				throw Error (string.Format ("'{0}' expected but found '{1}'", c, s [pos]));
			Advance ();
		}

		// Returns the text up to 'end' and moves past 'end'.
		string ReadUntil (string end, string what)
		{
			int i = s.IndexOf (end, pos, StringComparison.Ordinal);
			if (i < 0) {
				// The position moves to the end first, so the error reports where the input ran
				// out.
				Advance (s.Length - pos);
				throw Error ("Unexpected end of input in " + what);
			}
			string result = s.Substring (pos, i - pos);
			Advance (i - pos + end.Length);
			return result;
		}

		string ReadName ()
		{
			int start = pos;
			char c = Cur;
			// A name starts with a letter, '_', ':' or any non-ASCII character and may go on with
			// digits, '-' and '.', so "a-1" is a name and "1a" is not.
			if (!(char.IsLetter (c) || c == '_' || c == ':' || c > 0x7F))
				throw Error ("Name expected but found '" + c + "'");
			while (pos < s.Length && (char.IsLetterOrDigit (c = s [pos]) || c == '_' || c == ':'
					|| c == '-' || c == '.' || c > 0x7F))
				Advance ();
			return s.Substring (start, pos - start);
		}

		// Reports the pending character data, as ignorable whitespace when it is only whitespace.
		void FlushText ()
		{
			if (text.Length > 0 && textIsWhitespace)
				handler.OnIgnorableWhitespace (text.ToString ());
			else if (text.Length > 0)
				handler.OnChars (text.ToString ());
			text.Length = 0;
			textIsWhitespace = true;
		}

		// Reads character data into sb up to 'stop', decoding references: text ends at '<' or at
		// the end of input, an attribute value at its closing quote.
		StringBuilder ReadChars (StringBuilder sb, char stop, bool inAttr)
		{
			// In text the loop ends at '<' or at the end of input; in an attribute Cur throws at
			// the end of input instead, because a value must be closed.
			for (char c; (inAttr || pos < s.Length) && (c = Cur) != stop; ) {
				if (inAttr && c == '<')
					throw Error ("'<' is not allowed in an attribute value");
				if (!inAttr && !IsWhitespace (c)) {
					if (open.Count == 0)
						throw Error ("Text is not allowed outside the root element");
					textIsWhitespace = false;
				}
				if (c == '&')
					ReadReference (sb);
				else {
					// Each whitespace character in an attribute value becomes one space, so a tab
					// or a line end reads as ' '.
					sb.Append (inAttr && IsWhitespace (c) ? ' ' : c);
					Advance ();
				}
			}
			return sb;
		}

		// Decodes "&name;", "&#dd;" or "&#xhh;" at the current position into sb.
		void ReadReference (StringBuilder sb)
		{
			// The position of '&' is saved so that errors point at the start of the reference.
			int l = line, col = column;
			Advance ();
			int start = pos;
			for (char c; (c = Cur) != ';'; Advance ())
				if (IsWhitespace (c) || c == '<' || c == '&')
					throw Error ("Reference is not terminated by ';'", l, col);
			string name = s.Substring (start, pos - start);
			Advance ();
			int i = Array.IndexOf (new [] { "amp", "lt", "gt", "quot", "apos" }, name);
			if (i >= 0)
				sb.Append ("&<>\"'" [i]);
			else if (!name.StartsWith ("#"))
				throw Error ("Unknown entity '&" + name + ";'", l, col);
			else {
				int v;
				bool hex = name.StartsWith ("#x");
				// "&#65;" and "&#x41;" both give 'A'; NumberStyles.None rejects signs and spaces,
				// an uppercase "#X" fails, and a code point above 0xFFFF such as 0x1F600 is
				// appended as a surrogate pair.
				if (!int.TryParse (name.Substring (hex ? 2 : 1), hex ? NumberStyles.AllowHexSpecifier
						: NumberStyles.None, CultureInfo.InvariantCulture, out v)
						|| v == 0 || v > 0x10FFFF || (v >= 0xD800 && v <= 0xDFFF))
					throw Error ("Invalid character reference '&" + name + ";'", l, col);
				sb.Append (char.ConvertFromUtf32 (v));
			}
		}

		void ReadProcessingInstruction ()
		{
			// The XML declaration may appear only at the very start, after a byte-order mark if
			// there is one; the name "xml" in any case is rejected anywhere else, while a longer
			// name such as "xml-stylesheet" passes.
			bool atStart = pos == (s [0] == '\uFEFF' ? 1 : 0);
			int l = line, col = column;
			Advance (2);
			string name = ReadName ();
			if (!atStart && string.Equals (name, "xml", StringComparison.OrdinalIgnoreCase))
				throw Error ("The XML declaration is allowed only at the start of the document", l, col);
			// Unless the instruction closes at once, whitespace must follow the name; the text
			// reported is everything after that whitespace up to "?>".
			if (!SkipWhitespace () && !At ("?>"))
				throw Error ("Whitespace expected after the processing instruction name");
			FlushText ();
			handler.OnProcessingInstruction (name, ReadUntil ("?>", "processing instruction"));
		}

		// Skips the DOCTYPE declaration, including an internal subset and quoted strings.
		void SkipDoctype ()
		{
			Advance (9);
			int depth = 0;
			char quote = '\0';
			// Quotes and bracket depth are tracked so that a '>' inside a quoted string or the
			// internal subset does not end the declaration; entities declared there are never
			// used, so only the five built-in ones decode.
			for (char c; (c = Cur) != '>' || depth > 0 || quote != '\0'; Advance ()) {
				if (quote != '\0')
					quote = c == quote ? '\0' : quote;
				else if (c == '"' || c == '\'')
					quote = c;
				else
					depth += c == '[' ? 1 : c == ']' ? -1 : 0;
			}
			Advance ();
		}

		void ReadStartTag ()
		{
			Advance ();
			string name = ReadName ();
			AttrList attrs = new AttrList ();
			// Every attribute must follow whitespace, so <a b="1"c="2"> throws at c.
			for (bool ws = SkipWhitespace (); Cur != '>' && Cur != '/'; ws = SkipWhitespace ()) {
				if (!ws)
					throw Error ("Whitespace expected before an attribute");
				int l = line, col = column;
				string an = ReadName ();
				if (attrs.names.Contains (an))
					throw Error ("Duplicate attribute '" + an + "'", l, col);
				SkipWhitespace ();
				Expect ('=');
				SkipWhitespace ();
				char quote = Cur;
				if (quote != '"' && quote != '\'')
					throw Error ("Quote expected for the value of attribute '" + an + "'");
				Advance ();
				attrs.names.Add (an);
				attrs.values.Add (ReadChars (new StringBuilder (), quote, true).ToString ());
				// Steps past the closing quote where ReadChars stopped.
				Advance ();
			}
			bool empty = Cur == '/';
			if (empty)
				Advance ();
			Expect ('>');
			FlushText ();
			handler.OnStartElement (name, attrs);
			// For "<a/>" the start and end events come back to back and nothing is pushed, so no
			// end tag is expected.
			if (empty)
				handler.OnEndElement (name);
			else
				open.Push (name);
		}

		void ReadEndTag ()
		{
			Advance (2);
			int l = line, col = column;
			string name = ReadName ();
			if (open.Count == 0)
				throw Error ("End tag '" + name + "' has no open element", l, col);
			// Only the innermost open element can be closed; "<a><b></a>" fails here, naming both
			// tags.
			if (name != open.Peek ())
				throw Error ("End tag '" + name + "' does not match the start tag '" + open.Peek () + "'", l, col);
			SkipWhitespace ();
			Expect ('>');
			open.Pop ();
			// Text still pending inside the element is reported before its end event.
			FlushText ();
			handler.OnEndElement (name);
		}
	}
}
