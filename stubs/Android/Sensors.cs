// Stand-in for the Android host: the GPS and the GSM cell, fed from the device console.
using System.Collections.Generic;
using Android.OS;
using Android.Runtime;

namespace Android.Locations
{
	public enum Accuracy { Fine = 1, Coarse = 2 }

	public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }

	public class Criteria : Java.Lang.Object
	{
		public Accuracy Accuracy { get; set; }
	}

	public class Location : Java.Lang.Object
	{
		public Location(string provider)
		{
			Provider = provider;
		}

		public string Provider { get; private set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public float Speed { get; set; }
	}

	public interface ILocationListener
	{
		void OnLocationChanged(Location location);
		void OnProviderDisabled(string provider);
		void OnProviderEnabled(string provider);
		void OnStatusChanged(string provider, Availability status, Bundle extras);
	}

	/// <summary>
	/// One provider, "gps"; each position typed at the console reaches the registered listeners.
	/// </summary>
	public class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";
		private readonly List<ILocationListener> m_Listeners = new List<ILocationListener>();

		public IList<string> GetProviders(Criteria criteria, bool enabledOnly)
		{
			return new List<string> { GpsProvider };
		}

		public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
		{
			lock(m_Listeners)
			{
				if(!m_Listeners.Contains(listener))
				{
					m_Listeners.Add(listener);
				}
			}
		}

		public void RemoveUpdates(ILocationListener listener)
		{
			lock(m_Listeners)
			{
				m_Listeners.Remove(listener);
			}
		}

		internal void Deliver(Location i_Location)
		{
			ILocationListener[] l_Listeners;
			lock(m_Listeners)
			{
				l_Listeners = m_Listeners.ToArray();
			}
			foreach(ILocationListener l_Listener in l_Listeners)
			{
				l_Listener.OnLocationChanged(i_Location);
			}
		}
	}
}

namespace Android.Telephony
{
	public class CellLocation : Java.Lang.Object
	{
	}

	/// <summary>
	/// Network operator and cell are empty until the console sets them.
	/// </summary>
	public class TelephonyManager : Java.Lang.Object
	{
		public TelephonyManager()
		{
			NetworkOperator = "";
		}

		public string NetworkOperator { get; internal set; }
		public CellLocation CellLocation { get; internal set; }
	}
}

namespace Android.Telephony.Cdma
{
	/// <summary>
	/// The cell of a CDMA network, which is no GsmCellLocation.
	/// </summary>
	public class CdmaCellLocation : Android.Telephony.CellLocation
	{
	}
}

namespace Android.Telephony.Gsm
{
	public class GsmCellLocation : Android.Telephony.CellLocation
	{
		public int Lac { get; internal set; }
		public int Cid { get; internal set; }
	}
}
