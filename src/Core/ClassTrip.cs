/*
 * Records one leg of travel in a single mode and converts it to and from a semicolon-separated
 * record. A leg stays open, with End at MinValue, until Close stamps the current time.
 */
using System;
using System.Collections.Generic;

namespace MyWays.Core
{
	/// <summary>
	/// One leg of a trip in a single mode, written as "TRIP;...#".
	/// </summary>
	public class ClassTrip
	{
		public DateTime Start { get; set; }
		public DateTime End { get; set; }
		public int Mode { get; set; }

		public ClassTrip() : this(Constants.MODE_NO_DEP)
		{
		}

		public ClassTrip(int i_Mode)
		{
			Start = Tools.CurrentLocalDateTime();
			End = DateTime.MinValue;
			Mode = i_Mode;
		}

		public ClassTrip(ClassTrip i_Previous) : this(Constants.MODE_UNDEFINED)
		{
			// Starts one second after the previous leg's End, so the previous leg must be closed
			// first or Start becomes MinValue plus one second.
			Start = i_Previous.End.AddSeconds(1.0);
		}

		public ClassTrip(string i_Record)
		{
			Dictionary<string, string> l_Fields = Tools.RecordFields(i_Record);
			Start = Tools.DateFromString(Tools.Field(l_Fields, "START"));
			End = Tools.DateFromString(Tools.Field(l_Fields, "END"));
			Mode = Tools.IntFromString(Tools.Field(l_Fields, "MODE"));
		}

		public void Close()
		{
			End = Tools.CurrentLocalDateTime();
		}

		public override string ToString()
		{
			return "TRIP;START=" + Tools.To_TDate(Start) + ";END=" + Tools.To_TDate(End) + ";MODE=" + Mode.ToString() + "#";
		}
	}
}
