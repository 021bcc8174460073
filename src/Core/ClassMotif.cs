using System;
using System.Xml;

namespace MyWays.Core
{
	/// <summary>
	/// A trip motif read from a row of Assets/Motifs.xml.
	/// </summary>
	public class ClassMotif
	{
		public int Code { get; set; }
		public string Text { get; set; }

		public ClassMotif(XmlNode i_Row)
		{
			Code = Convert.ToInt32(i_Row.Attributes["Code"].Value);
			Text = i_Row.Attributes["Text"].Value;
		}
	}
}
