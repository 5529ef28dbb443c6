namespace Mono.Xml {
	using System.Collections.Generic;
	using System.Security;

	/// <summary>
	/// Parses XML text into a tree of SecurityElement: LoadXml parses, ToXml returns the root.
	/// Attribute values and text are stored escaped, so Attribute (name) and Text give them back
	/// decoded.
	/// </summary>
	internal class SecurityParser : SmallXmlParser, SmallXmlParser.IContentHandler {

		private SecurityElement root;
		private readonly Stack<SecurityElement> elements = new Stack<SecurityElement> ();

		public void LoadXml (string xml)
		{
			root = null;
			elements.Clear ();
			Parse (xml, this);
		}

		public SecurityElement ToXml ()
		{
			return root;
		}

		void IContentHandler.OnStartElement (string name, IAttrList attrs)
		{
			SecurityElement e = new SecurityElement (name);
			for (int i = 0; i < attrs.Length; i++)
				e.AddAttribute (attrs.GetName (i), SecurityElement.Escape (attrs.GetValue (i)));
			if (root == null)
				root = e;
			else
				elements.Peek ().AddChild (e);
			elements.Push (e);
		}

		void IContentHandler.OnEndElement (string name)
		{
			elements.Pop ();
		}

		// Text split by child elements or comments is concatenated (Text gives it back decoded).
		void IContentHandler.OnChars (string text)
		{
			SecurityElement e = elements.Peek ();
			e.Text = SecurityElement.Escape (e.Text + text);
		}

		void IContentHandler.OnStartParsing (SmallXmlParser parser) { }
		void IContentHandler.OnEndParsing (SmallXmlParser parser) { }
		void IContentHandler.OnProcessingInstruction (string name, string text) { }
		void IContentHandler.OnIgnorableWhitespace (string text) { }
	}
}
