/*
 * Holds one position sample that pairs a GPS fix with GSM cell identifiers, and writes it to or
 * reads it from a semicolon-separated text record. A sample is dated now, given a forced date, or
 * parsed from a record. When parsing, a missing or unparseable field becomes DateTime.MinValue, 0
 * or an empty string. DistanceTo compares two samples by great-circle distance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MyWays.Core
{
	/// <summary>
	/// One position record: GPS fix and GSM cell, written as "LOC;KEY=VALUE;...#".
	/// </summary>
	public class ClassLocalisation
	{
		/// <summary>
		/// Mean Earth radius used by DistanceTo; the distance it returns scales linearly with this
		/// value.
		/// </summary>
		private const double EARTH_RADIUS = 6371000.0; // m

		public DateTime LocDate { get; set; }
		public DateTime GPSDate { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public double InstantSpeed { get; set; }
		public string MCC { get; set; }
		public string MNC { get; set; }
		public string LAC { get; set; }
		public string CID { get; set; }

		/// <summary>
		/// Cell fields start as empty strings rather than null, and coordinates and speed start at
		/// 0.
		/// </summary>
		public ClassLocalisation()
		{
			LocDate = DateTime.MinValue;
			GPSDate = DateTime.MinValue;
			MCC = "";
			MNC = "";
			LAC = "";
			CID = "";
		}

		/// <summary>
		/// DateTime.MinValue dates the record now.
		/// </summary>
		public ClassLocalisation(DateTime i_ForcedDate) : this()
		{
			LocDate = (i_ForcedDate == DateTime.MinValue) ? Tools.CurrentLocalDateTime() : i_ForcedDate;
		}

		public ClassLocalisation(string i_Record) : this()
		{
			Dictionary<string, string> l_Fields = Tools.RecordFields(i_Record);
			// Dates are parsed in one exact format, so a record written by ToString reads back,
			// while any other layout gives DateTime.MinValue.
			LocDate = Tools.DateFromString(Tools.Field(l_Fields, "DATE"));
			GPSDate = Tools.DateFromString(Tools.Field(l_Fields, "GPS_DATE"));
			Latitude = Tools.DoubleFromString(Tools.Field(l_Fields, "LAT"));
			Longitude = Tools.DoubleFromString(Tools.Field(l_Fields, "LON"));
			InstantSpeed = Tools.DoubleFromString(Tools.Field(l_Fields, "SPEED"));
			MCC = Tools.Field(l_Fields, "MCC");
			MNC = Tools.Field(l_Fields, "MNC");
			LAC = Tools.Field(l_Fields, "LAC");
			CID = Tools.Field(l_Fields, "CID");
		}

		/// <summary>
		/// Great-circle distance in metres.
		/// </summary>
		public double DistanceTo(ClassLocalisation i_Other)
		{
			// Haversine formula on radians. For two points on the same meridian one degree of
			// latitude apart, l_A is sin²(0.5°) and the result is 2·6371000·0.0087266 ≈ 111195 m.
			double l_Lat1 = Latitude * Math.PI / 180.0;
			double l_Lat2 = i_Other.Latitude * Math.PI / 180.0;
			double l_DLat = l_Lat2 - l_Lat1;
			double l_DLon = (i_Other.Longitude - Longitude) * Math.PI / 180.0;
			double l_A = Math.Sin(l_DLat / 2) * Math.Sin(l_DLat / 2)
				+ Math.Cos(l_Lat1) * Math.Cos(l_Lat2) * Math.Sin(l_DLon / 2) * Math.Sin(l_DLon / 2);
			// Math.Min stops rounding from pushing the square root above 1, which would make Asin
			// return NaN for nearly antipodal points.
			return 2 * EARTH_RADIUS * Math.Asin(Math.Min(1.0, Math.Sqrt(l_A)));
		}

		public override string ToString()
		{
			// The invariant culture and the R format write doubles with a dot so that
			// DoubleFromString parses them back to the same value. Cell fields are written as they
			// are, so they must hold no ';', '=' or '#' for the record to read back.
			return string.Format(CultureInfo.InvariantCulture, "LOC;DATE={0};GPS_DATE={1};LAT={2:R};LON={3:R};SPEED={4:R};MCC={5};MNC={6};LAC={7};CID={8}#",
				Tools.To_TDate(LocDate), Tools.To_TDate(GPSDate), Latitude, Longitude, InstantSpeed, MCC, MNC, LAC, CID);
		}
	}
}
