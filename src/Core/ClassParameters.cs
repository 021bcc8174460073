/*
 * Holds the user settings: credentials, localisation and movement thresholds, transfer scheduling
 * and three feature flags. The constructor sets the defaults. Two loaders lay values on top of
 * whatever is already set: one reads name/value rows from XML, the other reads a
 * semicolon-separated key=value record. Unknown names are ignored, and fields a source does not
 * mention keep their current values. ToString writes the keys the string loader reads, plus a
 * leading PARAMS tag and a RECORD_DATE that the loader skips.
 */
using System;
using System.Xml;

namespace MyWays.Core
{
	public class ClassParameters
	{
		public ClassParameters()
		{
			Login = "";
			Password = "";
			// Default periods: LocalisationPeriod 60, TransfertPeriod 2*60 = 120 and
			// TransfertRetryPeriod 5*60 = 300.
			LocalisationPeriod = 60;
			StopSpeedThresold = 1;
			MvtDistanceThresold = 50;
			TransfertPeriod = 2*60;
			TransfertNbRetry = 2;
			TransfertRetryPeriod = 5*60;
			ComplementaryInfo = false;
			MovmentDetectionAlert = false;
			AutomaticTransfert = false;
		}
		
		public string Login { get; set; }
		public string Password { get; set; }
		
		public int LocalisationPeriod { get; set; }
		public int StopSpeedThresold { get; set; }
		public int MvtDistanceThresold { get; set; }
		
		public int TransfertPeriod { get; set; }
		public int TransfertNbRetry { get; set; }
		public int TransfertRetryPeriod { get; set; }
		
		public bool ComplementaryInfo { get; set; }
		public bool MovmentDetectionAlert { get; set; }
		public bool AutomaticTransfert { get; set; }
		
		public void Load(XmlDocument i_Data)
		{
			// Rows are found under the root element xml, then data, then row. The XML loader never
			// sets Login or Password.
			XmlNodeList l_Nodes = i_Data.SelectNodes("xml/data/row");
			foreach(XmlNode l_Node in l_Nodes)
			{
				XmlAttribute l_NameAttrib = l_Node.Attributes["Name"];
				if(l_NameAttrib != null)
				{
					string l_ValueString = "";
					// A row without a Value attribute yields "". For an integer setting,
					// Convert.ToInt32("") then throws FormatException, and only the rows read
					// before it stay applied.
					if(l_Node.Attributes["Value"] != null)
					{
						l_ValueString = l_Node.Attributes["Value"].Value;
					}
					// Names are trimmed and upper-cased, so "ParamSpeedStop" matches too.
					switch(l_NameAttrib.Value.Trim().ToUpper())
					{
						case "PARAMLOCALIZATIONPERIOD":
						{
							LocalisationPeriod = Convert.ToInt32(l_ValueString);
							break;
						}
						case "PARAMSPEEDSTOP":
						{
							StopSpeedThresold = Convert.ToInt32(l_ValueString);
							break;
						}
						case "PARAMDEPMVT":
						{
							MvtDistanceThresold = Convert.ToInt32(l_ValueString);
							break;
						}
						case "PARAMTRANFERTPERIOD":
						{							
							TransfertPeriod = Convert.ToInt32(l_ValueString);
							break;
						}
						case "PARAMTRANFERTNBRETRY":
						{							
							TransfertNbRetry = Convert.ToInt32(l_ValueString);
							break;
						}
						case "PARAMTRANFERTRETRYPERIOD":
						{							
							TransfertRetryPeriod = Convert.ToInt32(l_ValueString);
							break;
						}
						case "COMPLEMENTARYINFORMATIONENABLED":
						{
							ComplementaryInfo = Tools.StringToBool(l_ValueString);
							break;
						}
						case "ALERTENABLED":
						{
							MovmentDetectionAlert = Tools.StringToBool(l_ValueString);
							break;
						}
						case "TRANSFERTAUTOENABLED":
						{
							AutomaticTransfert = Tools.StringToBool(l_ValueString);
							break;
						}
						default:
						{
							break;
						}
					}
				}
			}
			return;
		}
		
		public void Load(string i_Record)
		{
			// Every '#' is removed first, even inside values, and then the record is split on ';'.
			// For example, "#LOGIN=bob;LOCPERIOD=30#" sets Login to "bob" and LocalisationPeriod
			// to 30.
			string[] l_Records = i_Record.Replace("#", "").Split(';');
			foreach(var l_RecordPart in l_Records)
			{
				string[] l_FieldElements = l_RecordPart.Split('=');
				// A part needs exactly one '='. "PARAMS" and "PWD=a=b" are both skipped, so
				// Password keeps its old value in the second case.
				if(l_FieldElements.Length == 2)
				{
					// Only the key is trimmed and upper-cased. A value such as " bob" keeps its
					// leading space in Login, while Convert.ToInt32 accepts surrounding
					// whitespace.
					switch(l_FieldElements[0].Trim().ToUpper())
					{
						case "LOGIN":
						{
							Login = l_FieldElements[1];
							break;
						}
						case "PWD":
						{
							Password = l_FieldElements[1];
							break;
						}
						case "LOCPERIOD":
						{
							LocalisationPeriod = Convert.ToInt32(l_FieldElements[1]);
							break;
						}
						case "STOPSPEED":
						{
							StopSpeedThresold = Convert.ToInt32(l_FieldElements[1]);
							break;
						}
						case "MVTDIST":
						{
							MvtDistanceThresold = Convert.ToInt32(l_FieldElements[1]);
							break;
						}
						case "TRANSFERTPERIOD":
						{							
							TransfertPeriod = Convert.ToInt32(l_FieldElements[1]);
							break;
						}
						case "NBRETRY":
						{							
							TransfertNbRetry = Convert.ToInt32(l_FieldElements[1]);
							break;
						}
						case "RETRYPERIOD":
						{							
							TransfertRetryPeriod = Convert.ToInt32(l_FieldElements[1]);
							break;
						}
						case "COMPINFO":
						{
							ComplementaryInfo = Tools.StringToBool(l_FieldElements[1]);
							break;
						}
						case "ALERT":
						{
							MovmentDetectionAlert = Tools.StringToBool(l_FieldElements[1]);
							break;
						}
						case "TRANSFERTAUTO":
						{
							AutomaticTransfert = Tools.StringToBool(l_FieldElements[1]);
							break;
						}
						default:
						{
							break;
						}
					}
				}
			}
			
			return;
		}
		
		public override string ToString()
		{
			// COMPINFO is written with bool.ToString, giving "True" or "False". ALERT and
			// TRANSFERTAUTO go through Tools.BoolToString instead.
			string l_RecordString = string.Format("PARAMS;RECORD_DATE={0};LOGIN={1};PWD={2};LOCPERIOD={3};STOPSPEED={4};MVTDIST={5};TRANSFERTPERIOD={6};NBRETRY={7};RETRYPERIOD={8};COMPINFO={9};ALERT={10};TRANSFERTAUTO={11}",
				Tools.To_TDate(Tools.CurrentLocalDateTime()).ToString(),
				Login,
				Password,				
				LocalisationPeriod.ToString(),
				StopSpeedThresold.ToString(),
				MvtDistanceThresold.ToString(),
				TransfertPeriod.ToString(),
				TransfertNbRetry.ToString(),
				TransfertRetryPeriod.ToString(),
				ComplementaryInfo.ToString(),
				Tools.BoolToString(MovmentDetectionAlert),
            	Tools.BoolToString(AutomaticTransfert));
						
			return l_RecordString;
		}
	}
}
