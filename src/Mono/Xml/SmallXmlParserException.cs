/*
 * Exception that records a line and column, keeps them for the Line and Column properties, and
 * appends them to the message as "msg. At (line,column)".
 */
namespace Mono.Xml {
	using System;
	using System.Xml;

	internal class SmallXmlParserException : SystemException {

		private int line;
		private int column;

		public SmallXmlParserException (string msg, int line, 
			int column) : base (string.Format ("{0}. At ({1},{2})", 
					msg, line, column))
		{
			this.line = line;
			this.column = column;
		}

		public int Line {
			get { return line; }
		}

		public int Column {
			get { return column; }
		}
	}
}
