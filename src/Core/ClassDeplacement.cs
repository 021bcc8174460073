using System;
using System.Collections.Generic;

namespace MyWays.Core
{
	/// <summary>
	/// A stay or a move between two motifs, written as "DEP;...#".
	/// </summary>
	public class ClassDeplacement
	{
		public DateTime Start { get; set; }
		public DateTime End { get; set; }
		public int OriginMotifCode { get; set; }
		public int DestMotifCode { get; set; }

		public ClassDeplacement()
		{
			Start = Tools.CurrentLocalDateTime();
			End = DateTime.MinValue;
			OriginMotifCode = Constants.MOTIF_INVALID;
			DestMotifCode = Constants.MOTIF_UNDEFINED;
		}

		public ClassDeplacement(ClassDeplacement i_Previous) : this()
		{
			Start = i_Previous.End.AddSeconds(1.0);
			OriginMotifCode = i_Previous.DestMotifCode;
		}

		public ClassDeplacement(string i_Record)
		{
			Dictionary<string, string> l_Fields = Tools.RecordFields(i_Record);
			Start = Tools.DateFromString(Tools.Field(l_Fields, "START"));
			End = Tools.DateFromString(Tools.Field(l_Fields, "END"));
			OriginMotifCode = Tools.IntFromString(Tools.Field(l_Fields, "ORIGIN"));
			DestMotifCode = Tools.IntFromString(Tools.Field(l_Fields, "DEST"));
		}

		/// <summary>
		/// Keeps an End already set (StopMvtActivity sets it before the switch closes the move).
		/// </summary>
		public void Close()
		{
			if(End == DateTime.MinValue)
			{
				End = Tools.CurrentLocalDateTime();
			}
		}

		public override string ToString()
		{
			return "DEP;START=" + Tools.To_TDate(Start) + ";END=" + Tools.To_TDate(End) + ";ORIGIN=" + OriginMotifCode.ToString() + ";DEST=" + DestMotifCode.ToString() + "#";
		}
	}
}
