/*
 * Keeps static lookup tables of modes and motifs built from two XML documents, with linear
 * searches by text or by code. Init replaces both lists and then sets isReady. Until then the
 * lists are empty, so object lookups return null and the text lookups return "--?--".
 */
using System.Xml;
using System.Collections.Generic;

namespace MyWays.Core
{
    public static class References
	{
		public static IList<ClassMode> ModesList { get; set; }
		public static IList<ClassMotif> MotifsList { get; set; }
		public static bool isReady {get; set;}
            
        static References() 
		{ 
			ModesList = new List<ClassMode>();
			MotifsList = new List<ClassMotif>();
			isReady = false;
		}

		/// <summary>
		/// Each list is cleared before it is refilled. If building an entry throws part-way, the
		/// lists stay partly filled and isReady is not set here.
		/// </summary>
		public static void Init(XmlDocument ModeData, XmlDocument MotifData)
		{        		
			ModesList.Clear();
			
			// Each row under xml/data becomes one entry, in document order.
			XmlNodeList modeNodes = ModeData.SelectNodes("xml/data/row");
			foreach(XmlNode node in modeNodes)
			{
				ModesList.Add(new ClassMode(node));
			}
			
			MotifsList.Clear();
			
			XmlNodeList motifNodes = MotifData.SelectNodes("xml/data/row");
			foreach(XmlNode node in motifNodes)
			{
				MotifsList.Add(new ClassMotif(node));
			}
			
			isReady = true;
		}
		
		/// <summary>
		/// This is an exact, case-sensitive text match; the first match wins and no match returns
		/// null.
		/// </summary>
		public static ClassMotif GetMotif(string i_Text)
		{
			ClassMotif l_Motif = null;
			foreach(var motif in MotifsList)
			{            
				if(motif.Text == i_Text)
				{
					l_Motif = motif;
					break;
				}
			}
			
			return l_Motif;
		}
		
		/// <summary>
		/// With duplicate codes, the first entry in document order is returned.
		/// </summary>
		public static ClassMotif GetMotif(int i_Code)
		{
			ClassMotif l_Motif = null;
			foreach(var motif in MotifsList)
			{            
				if(motif.Code == i_Code)
				{
					l_Motif = motif;
					break;
				}
			}
			
			return l_Motif;
		}

		/// <summary>
		/// An unknown code returns "--?--" rather than null, so callers such as Refresh can assign
		/// the result straight to a label.
		/// </summary>
		public static string GetMotifText(int i_Code)
		{
			string l_MotifText = "--?--";
			foreach(var motif in MotifsList)
			{            
				if(motif.Code == i_Code)
				{
					l_MotifText = motif.Text;
					break;
				}
			}
			
			return l_MotifText;
		}	
		
		public static ClassMode GetMode(string i_Text)
		{
			ClassMode l_Mode = null;
			foreach(var mode in ModesList)
			{            
				if(mode.Text == i_Text)
				{
					l_Mode = mode;
					break;
				}
			}
			
			return l_Mode;
		}
		
		public static ClassMode GetMode(int i_Code)
		{
			ClassMode l_Mode = null;
			foreach(var mode in ModesList)
			{            
				if(mode.Code == i_Code)
				{
					l_Mode = mode;
					break;
				}
			}
			
			return l_Mode;
		}
		
		/// <summary>
		/// This mirrors GetMotifText over ModesList, with the same "--?--" fallback.
		/// </summary>
		public static string GetModeText(int i_Code)
		{
			string l_ModeText = "--?--";
			foreach(var mode in ModesList)
			{            
				if(mode.Code == i_Code)
				{
					l_ModeText = mode.Text;
					break;
				}
			}
			
			return l_ModeText;
		}
	}
}
