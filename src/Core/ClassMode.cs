using System;
using System.Xml;

namespace MyWays.Core
{
	/// <summary>
	/// A transport mode read from a row of Assets/Modes.xml.
	/// </summary>
	public class ClassMode
	{
		public int Code { get; set; }
		public string Text { get; set; }

		public ClassMode(XmlNode i_Row)
		{
			Code = Convert.ToInt32(i_Row.Attributes["Code"].Value);
			Text = i_Row.Attributes["Text"].Value;
		}
	}
}
