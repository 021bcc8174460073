/*
 * Unit checks for the core model, run without the device: parameter loading from XML rows and from
 * the parameters' own text, the mode and motif lookups, the text round trip of localisation, trip
 * and movement records, and the distance between two positions. Xml wraps row fragments so each
 * test feeds only the rows it needs. References holds static state filled by Init, so its lookups
 * depend on that call coming first.
 */
using System;
using System.Xml;
using MyWays.Core;
using Xunit;

namespace MyWays.Tests
{
	public class CoreTests
	{
		/// <summary>
		/// Wraps the row elements in an xml/data pair; a fragment that is not well-formed XML makes
		/// LoadXml throw.
		/// </summary>
		private static XmlDocument Xml(string i_Rows)
		{
			XmlDocument l_Doc = new XmlDocument();
			l_Doc.LoadXml("<xml><data>" + i_Rows + "</data></xml>");
			return l_Doc;
		}

		[Fact]
		public void ParametersLoadFromXmlSkippingRowsWithoutNameAndUnknownNames()
		{
			ClassParameters l_Params = new ClassParameters();
			// The rows mix a name with a leading space, a row with no Name and an unknown name;
			// the assertions expect the first still to set the stop speed to 7 and the other two
			// to be passed over.
			l_Params.Load(Xml("<row Name=' ParamSpeedStop' Value='7'/><row Value='99'/><row Name='Unknown' Value='x'/>"
				+ "<row Name='ParamTranfertPeriod' Value='30'/><row Name='AlertEnabled' Value='True'/><row Name='TransfertAutoEnabled' Value='1'/>"));
			Assert.Equal(7, l_Params.StopSpeedThresold);
			Assert.Equal(30, l_Params.TransfertPeriod);
			// No row sets the localisation period, so 60 is the value the new instance already
			// held.
			Assert.Equal(60, l_Params.LocalisationPeriod);
			Assert.True(l_Params.MovmentDetectionAlert);
			// Set from Value='1', so a numeric 1 is expected to read as true just as 'True' does.
			Assert.True(l_Params.AutomaticTransfert);
			// A known name with no Value is expected to throw FormatException rather than be
			// skipped.
			Assert.Throws<FormatException>(() => l_Params.Load(Xml("<row Name='ParamDepMvt'/>")));
		}

		[Fact]
		public void ParametersRoundTripThroughTheirRecord()
		{
			ClassParameters l_Params = new ClassParameters { Login = "marie", Password = "pw", LocalisationPeriod = 5, MvtDistanceThresold = 120,
				TransfertNbRetry = 4, TransfertRetryPeriod = 9, ComplementaryInfo = true, MovmentDetectionAlert = true, AutomaticTransfert = true };
			ClassParameters l_Read = new ClassParameters();
			// Load is given the string form here, with a '#' appended, and reads it into a fresh
			// instance.
			l_Read.Load(l_Params.ToString() + "#");
			// Only the text from ';LOGIN' onward is compared, so anything before it is left out of
			// the round-trip check.
			Assert.Equal(l_Params.ToString().Substring(l_Params.ToString().IndexOf(";LOGIN")), l_Read.ToString().Substring(l_Read.ToString().IndexOf(";LOGIN")));
			Assert.True(l_Read.ComplementaryInfo);
		}

		[Fact]
		public void ReferencesFindFirstMatchAndFallBack()
		{
			References.Init(Xml("<row Code='1' Text='A pied'/><row Code='3' Text='Voiture'/>"),
				Xml("<row Code='1' Text='Domicile'/><row Code='2' Text='Travail'/><row Code='2' Text='Double'/>"));
			Assert.True(References.isReady);
			Assert.Equal("Voiture", References.GetModeText(3));
			// Unknown codes, MODE_NO_DEP included, give the placeholder text, while a failed
			// lookup by text gives null.
			Assert.Equal("--?--", References.GetModeText(Constants.MODE_NO_DEP));
			Assert.Equal("--?--", References.GetMotifText(9));
			Assert.Equal("Travail", References.GetMotif(2).Text);
			Assert.Equal(1, References.GetMode("A pied").Code);
			Assert.Null(References.GetMotif("Inconnu"));
			Assert.Equal(2, References.ModesList.Count);
		}

		[Fact]
		public void RecordsReadBackTheirOwnText()
		{
			// Passing DateTime.MinValue is still expected to stamp LocDate, while the
			// parameterless constructor leaves it at MinValue.
			ClassLocalisation l_Loc = new ClassLocalisation(DateTime.MinValue) { GPSDate = new DateTime(2024, 3, 1, 8, 0, 0, 250),
				Latitude = 45.123456789, Longitude = -1.5, InstantSpeed = 3.25, MCC = "208", MNC = "01", LAC = "12", CID = "345" };
			Assert.NotEqual(DateTime.MinValue, l_Loc.LocDate);
			Assert.Equal(DateTime.MinValue, new ClassLocalisation().LocDate);
			// With full-precision latitude and milliseconds in GPSDate, parsing the text and
			// printing it again must give identical text.
			Assert.Equal(l_Loc.ToString(), new ClassLocalisation(l_Loc.ToString()).ToString());
			Assert.StartsWith("LOC;", l_Loc.ToString());

			ClassTrip l_Trip = new ClassTrip(3);
			l_Trip.Close();
			// The trip built from a closed one starts one second after its end, with an undefined
			// mode.
			ClassTrip l_Next = new ClassTrip(l_Trip);
			Assert.Equal(l_Trip.End.AddSeconds(1), l_Next.Start);
			Assert.Equal(Constants.MODE_UNDEFINED, l_Next.Mode);
			Assert.Equal(l_Trip.ToString(), new ClassTrip(l_Trip.ToString()).ToString());

			ClassDeplacement l_Dep = new ClassDeplacement { OriginMotifCode = 1, DestMotifCode = 2 };
			Assert.Equal(Constants.MOTIF_INVALID, new ClassDeplacement().OriginMotifCode);
			DateTime l_End = new DateTime(2024, 3, 1, 9, 0, 0);
			l_Dep.End = l_End;
			// Close keeps an End that was already set, as the next assertion checks.
			l_Dep.Close();
			Assert.Equal(l_End, l_Dep.End);
			// The next movement starts from the previous destination: origin 2, destination back
			// to undefined.
			ClassDeplacement l_NextDep = new ClassDeplacement(l_Dep);
			Assert.Equal(2, l_NextDep.OriginMotifCode);
			Assert.Equal(Constants.MOTIF_UNDEFINED, l_NextDep.DestMotifCode);
			Assert.Equal(l_Dep.ToString(), new ClassDeplacement(l_Dep.ToString()).ToString());
		}

		[Fact]
		public void DistanceBetweenTwoKnownPoints()
		{
			ClassLocalisation l_Paris = new ClassLocalisation { Latitude = 48.8566, Longitude = 2.3522 };
			ClassLocalisation l_Lyon = new ClassLocalisation { Latitude = 45.7640, Longitude = 4.8357 };
			Assert.InRange(l_Paris.DistanceTo(l_Lyon), 391000, 393500);
			// One degree of latitude from a fresh position; the 111190 to 111200 m window matches
			// a sphere of about 6371 km radius: 6371000 × π / 180 ≈ 111195 m.
			Assert.InRange(new ClassLocalisation { Latitude = 1 }.DistanceTo(new ClassLocalisation()), 111190, 111200);
		}
	}
}
