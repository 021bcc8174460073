using System;
using System.Collections.Generic;
using System.Globalization;

namespace MyWays.Core
{
	public static class Tools
	{
		private const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss.fff";

		public static DateTime CurrentLocalDateTime()
		{
			return DateTime.Now;
		}

		/// <summary>
		/// Writes a date for the records; the format holds no ';', '=' or '#'.
		/// </summary>
		public static string To_TDate(DateTime i_Date)
		{
			return i_Date.ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
		}

		public static DateTime DateFromString(string i_Text)
		{
			DateTime l_Date;
			if(DateTime.TryParseExact(i_Text, DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out l_Date))
			{
				return l_Date;
			}
			return DateTime.MinValue;
		}

		public static int IntFromString(string i_Text)
		{
			int l_Value;
			return int.TryParse(i_Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out l_Value) ? l_Value : 0;
		}

		public static double DoubleFromString(string i_Text)
		{
			double l_Value;
			return double.TryParse(i_Text, NumberStyles.Float, CultureInfo.InvariantCulture, out l_Value) ? l_Value : 0;
		}

		public static string BoolToString(bool i_Value)
		{
			return i_Value ? "1" : "0";
		}

		/// <summary>
		/// Reads "1"/"0" as well as "True"/"False" in any case.
		/// </summary>
		public static bool StringToBool(string i_Text)
		{
			string l_Text = (i_Text ?? "").Trim();
			return l_Text == "1" || l_Text.ToUpper() == "TRUE";
		}

		/// <summary>
		/// Splits a record "TAG;KEY=VALUE;...#" into its fields, keys upper-cased; parts without
		/// exactly one '=' (the tag among them) are skipped.
		/// </summary>
		internal static Dictionary<string, string> RecordFields(string i_Record)
		{
			Dictionary<string, string> l_Fields = new Dictionary<string, string>();
			foreach(string l_Part in i_Record.Replace("#", "").Split(';'))
			{
				string[] l_Elements = l_Part.Split('=');
				if(l_Elements.Length == 2)
				{
					l_Fields[l_Elements[0].Trim().ToUpper()] = l_Elements[1];
				}
			}
			return l_Fields;
		}

		internal static string Field(Dictionary<string, string> i_Fields, string i_Key)
		{
			string l_Value;
			return i_Fields.TryGetValue(i_Key, out l_Value) ? l_Value : "";
		}
	}
}
