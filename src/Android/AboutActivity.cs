using System;
using System.Xml.Serialization;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Android.Telephony.Gsm;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;


namespace MyWays.Android
{
	/// <summary>
	/// Screen locked to portrait that shows the phone's network cell, the last GPS fix and the
	/// transfer counters kept by LocalisationService; every value comes from Refresh, which only
	/// fills the screen once the service binding has arrived.
	/// </summary>
	[Activity(Label = "MyWays", Icon="@drawable/icon", ScreenOrientation=ScreenOrientation.Portrait)]
	public class AboutActivity : Activity
	{
		/// <summary>
		/// Each field below is a Title/Value pair of views: the Title view is underlined once in
		/// OnCreate, and the Value view's text is overwritten on every Refresh.
		/// </summary>
		private TextView TxtAboutValueVersion;

		private TextView TxtAboutTitleMCC;
		private TextView TxtAboutValueMCC;
		private TextView TxtAboutTitleMNC;
		private TextView TxtAboutValueMNC;
		private TextView TxtAboutTitleLAC;
		private TextView TxtAboutValueLAC;
		private TextView TxtAboutTitleCID;
		private TextView TxtAboutValueCID;
		private TextView TxtAboutTitleLastCIDLoc;
		private TextView TxtAboutValueLastCIDLoc;

		private TextView TxtAboutTitleLongitude;
		private TextView TxtAboutValueLongitude;
		private TextView TxtAboutTitleLatitude;
		private TextView TxtAboutValueLatitude;
		private TextView TxtAboutTitleLastGPSLoc;
		private TextView TxtAboutValueLastGPSLoc;

		private TextView TxtAboutTitleLastRecordDate;
		private TextView TxtAboutValueLastRecordDate;
		private TextView TxtAboutTitleLastRecordLAC;
		private TextView TxtAboutValueLastRecordLAC;
		private TextView TxtAboutTitleLastRecordCID;
		private TextView TxtAboutValueLastRecordCID;
		private TextView TxtAboutTitleLastRecordLongitude;
		private TextView TxtAboutValueLastRecordLongitude;
		private TextView TxtAboutTitleLastRecordLatitude;
		private TextView TxtAboutValueLastRecordLatitude;
		private TextView TxtAboutTitleLastSuccessTransfertDate;
		private TextView TxtAboutValueLastSuccessTransfertDate;

		private TextView TxtAboutTitleLastTransfertDate;
		private TextView TxtAboutValueLastTransfertDate;
		private TextView TxtAboutTitleLastTransfertStatus;
		private TextView TxtAboutValueLastTransfertStatus;
		private TextView TxtAboutTitleTransfertRetry;
		private TextView TxtAboutValueTransfertRetry;

		private Button BtnAboutBack;

		/// <summary>
		/// Fetched once in OnCreate; Refresh checks it for null and leaves MCC, MNC, LAC and CID as
		/// "NaN" when it is missing.
		/// </summary>
		private TelephonyManager m_GsmManager;

		/// <summary>
		/// Set only by LocServiceConnection.OnServiceConnected, so it is null until the binding
		/// arrives; Refresh relies on isBound to avoid using it before then.
		/// </summary>
		public LocalisationServiceBinder LocBinder { get; set; }
		/// <summary>
		/// True after the service connects and false after an unexpected disconnect; LocBinder
		/// keeps its old reference even when this goes false.
		/// </summary>
		public bool isBound { get; set; }

		/// <summary>
		/// The same instance passed to BindService must be handed to UnbindService in OnDestroy, so
		/// it is kept in a field.
		/// </summary>
		LocServiceConnection m_LocServiceConnection;

		
		protected override void OnCreate(Bundle bundle)
		{
			// Window features must be requested before content is set, so this call has to come
			// before SetContentView; Android throws if the order is reversed.
			RequestWindowFeature(WindowFeatures.NoTitle);
			
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.AboutPage);

			// Binding is asynchronous: OnResume can run Refresh before the connection arrives, and
			// OnServiceConnected then calls Refresh again so the values still appear.
			// Bind.AutoCreate starts the service if it is not already running.
			m_LocServiceConnection = new LocServiceConnection(this);
			BindService(new Intent(this, typeof(LocalisationService)), m_LocServiceConnection, Bind.AutoCreate);

			m_GsmManager = (TelephonyManager)GetSystemService(global::Android.Content.Context.TelephonyService);

			// ------------------
			// VERSION
			TxtAboutValueVersion = FindViewById<TextView>(Resource.Id.TxtAboutValueVersion);
			// Flag 0 asks for no extra package details; only VersionName, taken from the app
			// manifest, is used.
			global::Android.Content.PM.PackageInfo appInfo = PackageManager.GetPackageInfo(this.ApplicationContext.ApplicationInfo.PackageName, 0);
			TxtAboutValueVersion.Text = "MyWays Version " + appInfo.VersionName;
			
			// ------------------
			// GSM & CID & GPS
			TxtAboutTitleMCC = FindViewById<TextView>(Resource.Id.TxtAboutTitleMCC);
			// Underlining copies the text already set by the layout, so it must run after
			// SetContentView has inflated the views.
			Underline(TxtAboutTitleMCC);
			TxtAboutValueMCC = FindViewById<TextView>(Resource.Id.TxtAboutValueMCC);
			TxtAboutTitleMNC = FindViewById<TextView>(Resource.Id.TxtAboutTitleMNC);
			Underline(TxtAboutTitleMNC);
			TxtAboutValueMNC = FindViewById<TextView>(Resource.Id.TxtAboutValueMNC);
			TxtAboutTitleLAC = FindViewById<TextView>(Resource.Id.TxtAboutTitleLAC);
			Underline(TxtAboutTitleLAC);
			TxtAboutValueLAC = FindViewById<TextView>(Resource.Id.TxtAboutValueLAC);
			TxtAboutTitleCID = FindViewById<TextView>(Resource.Id.TxtAboutTitleCID);
			Underline(TxtAboutTitleCID);
			TxtAboutValueCID = FindViewById<TextView>(Resource.Id.TxtAboutValueCID);
			TxtAboutTitleLastCIDLoc = FindViewById<TextView>(Resource.Id.TxtAboutTitleLastCIDLoc);
			Underline(TxtAboutTitleLastCIDLoc);
			TxtAboutValueLastCIDLoc = FindViewById<TextView>(Resource.Id.TxtAboutValueLastCIDLoc);

			TxtAboutTitleLongitude = FindViewById<TextView>(Resource.Id.TxtAboutTitleLongitude);
			Underline(TxtAboutTitleLongitude);
			TxtAboutValueLongitude = FindViewById<TextView>(Resource.Id.TxtAboutValueLongitude);
			TxtAboutTitleLatitude = FindViewById<TextView>(Resource.Id.TxtAboutTitleLatitude);
			Underline(TxtAboutTitleLatitude);
			TxtAboutValueLatitude = FindViewById<TextView>(Resource.Id.TxtAboutValueLatitude);
			TxtAboutTitleLastGPSLoc = FindViewById<TextView>(Resource.Id.TxtAboutTitleLastGPSLoc);
			Underline(TxtAboutTitleLastGPSLoc);
			TxtAboutValueLastGPSLoc = FindViewById<TextView>(Resource.Id.TxtAboutValueLastGPSLoc);

			// ------------------
			// LOC RECORD
			TxtAboutTitleLastRecordDate = FindViewById<TextView>(Resource.Id.TxtAboutTitleLastRecordDate);
			Underline(TxtAboutTitleLastRecordDate);
			TxtAboutValueLastRecordDate = FindViewById<TextView>(Resource.Id.TxtAboutValueLastRecordDate);
			TxtAboutTitleLastRecordLAC= FindViewById<TextView>(Resource.Id.TxtAboutTitleLastRecordLAC);
			Underline(TxtAboutTitleLastRecordLAC);
			TxtAboutValueLastRecordLAC= FindViewById<TextView>(Resource.Id.TxtAboutValueLastRecordLAC);
			TxtAboutTitleLastRecordCID = FindViewById<TextView>(Resource.Id.TxtAboutTitleLastRecordCID);
			Underline(TxtAboutTitleLastRecordCID);
			TxtAboutValueLastRecordCID = FindViewById<TextView>(Resource.Id.TxtAboutValueLastRecordCID);

			TxtAboutTitleLastRecordLongitude= FindViewById<TextView>(Resource.Id.TxtAboutTitleLastRecordLongitude);
			Underline(TxtAboutTitleLastRecordLongitude);
			TxtAboutValueLastRecordLongitude= FindViewById<TextView>(Resource.Id.TxtAboutValueLastRecordLongitude);
			TxtAboutTitleLastRecordLatitude = FindViewById<TextView>(Resource.Id.TxtAboutTitleLastRecordLatitude);
			Underline(TxtAboutTitleLastRecordLatitude);
			TxtAboutValueLastRecordLatitude = FindViewById<TextView>(Resource.Id.TxtAboutValueLastRecordLatitude);
			TxtAboutTitleLastSuccessTransfertDate = FindViewById<TextView>(Resource.Id.TxtAboutTitleLastSuccessTransfertDate);
			Underline(TxtAboutTitleLastSuccessTransfertDate);
			TxtAboutValueLastSuccessTransfertDate = FindViewById<TextView>(Resource.Id.TxtAboutValueLastSuccessTransfertDate);


			// ------------------
			// TRANSFERT
			TxtAboutTitleLastTransfertDate = FindViewById<TextView>(Resource.Id.TxtAboutTitleLastTransfertDate);
			Underline(TxtAboutTitleLastTransfertDate);
			TxtAboutValueLastTransfertDate = FindViewById<TextView>(Resource.Id.TxtAboutValueLastTransfertDate);
			TxtAboutTitleLastTransfertStatus = FindViewById<TextView>(Resource.Id.TxtAboutTitleLastTransfertStatus);
			Underline(TxtAboutTitleLastTransfertStatus);
			TxtAboutValueLastTransfertStatus = FindViewById<TextView>(Resource.Id.TxtAboutValueLastTransfertStatus);
			TxtAboutTitleTransfertRetry = FindViewById<TextView>(Resource.Id.TxtAboutTitleTransfertRetry);
			Underline(TxtAboutTitleTransfertRetry);
			TxtAboutValueTransfertRetry = FindViewById<TextView>(Resource.Id.TxtAboutValueTransfertRetry);

			// ------------------
			// MISC
			BtnAboutBack = FindViewById<Button>(Resource.Id.BtnAboutBack);
			// Finish closes the screen, which leads to OnDestroy and releases the service binding.
			BtnAboutBack.Click += ((o, e) => { Finish(); }); 
		}


		protected override void OnResume()
		{
			base.OnResume();

			// Refreshing on every resume makes the screen up to date when the user comes back to
			// it; nothing else here updates the values, so they stay fixed while the screen is
			// showing.
			Refresh();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Pairs with the BindService call in OnCreate and releases the connection to
			// LocalisationService.
			UnbindService(m_LocServiceConnection);
		}


		private void Underline(TextView i_TextView)
		{
			// The span covers the whole text from 0 to its length with no flags; an empty text
			// gets an empty span and nothing shows.
			SpannableString content = new SpannableString(i_TextView.Text);
			content.SetSpan(new UnderlineSpan (), 0, content.Length(), 0);
			i_TextView.TextFormatted = content;
		}

		/// <summary>
		/// Reads telephony state and the bound service's fields, turns each into a display string
		/// and writes them to the Value views; any value not known yet shows as "NaN". It returns
		/// early while unbound, because every service read below goes through LocBinder.
		/// </summary>
		public void Refresh()
		{
			if(isBound == false)
			{
				return;
			}

			// GSM & CID & GPS
			string mcc = "NaN";
			string mnc = "NaN";
			string lac = "NaN";
			string cid = "NaN";
			if(m_GsmManager != null)
			{
				// NetworkOperator joins the MCC and the MNC as one digit string, so the first
				// three characters are the MCC. With fewer than five characters, for example an
				// empty string when there is no network, MCC and MNC stay "NaN".
				string networkOperator = m_GsmManager.NetworkOperator.Trim();
				if(networkOperator.Length >= 5)
				{
					mcc = networkOperator.Substring(0, 3);
					// The MNC is the rest, two or three digits: "310410" shows MNC "410".
					mnc = networkOperator.Substring(3);
				}

				// On a CDMA network CellLocation is not a GsmCellLocation; the "as" cast then
				// gives null and LAC and CID stay "NaN".
				GsmCellLocation cellLocation = m_GsmManager.CellLocation as GsmCellLocation;
				if(cellLocation != null)
				{
					// Both are integers that are shown with no range check.
					cid = cellLocation.Cid.ToString();
					lac = cellLocation.Lac.ToString();
				}
			}


			string GPSLatitude = "NaN";
			string GPSLongitude = "NaN";
			// GPSPosition stays null until the service has a fix. The numbers are turned into text
			// with the current culture, so the decimal separator can be a comma.
			if(LocBinder.Service.GPSPosition != null)
			{
				GPSLatitude = LocBinder.Service.GPSPosition.Latitude.ToString();
				GPSLongitude = LocBinder.Service.GPSPosition.Longitude.ToString();
			}

			TxtAboutValueMCC.Text = mcc;
			TxtAboutValueMNC.Text = mnc;
			TxtAboutValueLAC.Text = lac;
			TxtAboutValueCID.Text = cid;
			// Like the record date below, the minimum date before the first record shows "NaN".
			if(LocBinder.Service.CurrentLoc.LocDate != DateTime.MinValue)
			{
				// The LastCIDLoc and LastRecordDate views both show CurrentLoc.LocDate, in 24-hour
				// day/month/year form, such as 05/03/2014 17:42:09.
				TxtAboutValueLastCIDLoc.Text = LocBinder.Service.CurrentLoc.LocDate.ToString("dd/MM/yyyy HH:mm:ss");
			}
			else
			{
				TxtAboutValueLastCIDLoc.Text = "NaN";
			}
			TxtAboutValueLongitude.Text = GPSLongitude;
			TxtAboutValueLatitude.Text = GPSLatitude;

			// GPSDate is tested separately from GPSPosition, so a position and a "NaN" date can be
			// shown together, or the other way round.
			if(LocBinder.Service.GPSDate != DateTime.MinValue)
			{
				TxtAboutValueLastGPSLoc.Text = LocBinder.Service.GPSDate.ToString("dd/MM/yyyy HH:mm:ss");
			}
			else
			{
				TxtAboutValueLastGPSLoc.Text = "NaN";
			}

			// LOC RECORD
			if(LocBinder.Service.CurrentLoc.LocDate != DateTime.MinValue)
			{
				TxtAboutValueLastRecordDate.Text = LocBinder.Service.CurrentLoc.LocDate.ToString("dd/MM/yyyy HH:mm:ss");
			}
			else
			{
				TxtAboutValueLastRecordDate.Text = "NaN";
			}
			// LAC and CID are already strings and are assigned as they are. Longitude and Latitude
			// are not checked against the MinValue date, so they show the record's default numbers
			// even before the first record exists.
			TxtAboutValueLastRecordLAC.Text = LocBinder.Service.CurrentLoc.LAC;
			TxtAboutValueLastRecordCID.Text = LocBinder.Service.CurrentLoc.CID;
			TxtAboutValueLastRecordLongitude.Text = LocBinder.Service.CurrentLoc.Longitude.ToString();
			TxtAboutValueLastRecordLatitude.Text = LocBinder.Service.CurrentLoc.Latitude.ToString();
			if(LocBinder.Service.LastSuccessfullTranfertDate != DateTime.MinValue)
			{
				TxtAboutValueLastSuccessTransfertDate.Text = LocBinder.Service.LastSuccessfullTranfertDate.ToString("dd/MM/yyyy HH:mm:ss");
			}
			else
			{
				TxtAboutValueLastSuccessTransfertDate.Text = "NaN";
			}

			// Transfert XML
			if(LocBinder.Service.LastTranfertDate != DateTime.MinValue)
			{
				TxtAboutValueLastTransfertDate.Text = LocBinder.Service.LastTranfertDate.ToString("dd/MM/yyyy HH:mm:ss");
			}
			else
			{
				TxtAboutValueLastTransfertDate.Text = "NaN";
			}
			// The status comes only from the failure count: 0 shows "OK", and any other count,
			// such as 3, shows "ECHEC", with the retry view below showing "3".
			if(LocBinder.Service.UncessfullTransfertCount == 0)
			{
				TxtAboutValueLastTransfertStatus.Text = "OK";
			}
			else
			{
				TxtAboutValueLastTransfertStatus.Text = "ECHEC";
			}
			TxtAboutValueTransfertRetry.Text = LocBinder.Service.UncessfullTransfertCount.ToString();
		}

		/// <summary>
		/// The class derives from Java.Lang.Object so that Android can take it as an
		/// IServiceConnection in BindService and call back into it.
		/// </summary>
		class LocServiceConnection : Java.Lang.Object, IServiceConnection
		{
			AboutActivity m_Activity;

			public LocServiceConnection(AboutActivity activity)
			{
				m_Activity = activity;
			}

			public void OnServiceConnected(ComponentName name, IBinder service)
			{
				// If the binder is not a LocalisationServiceBinder, nothing is stored, isBound
				// stays false and Refresh keeps returning early.
				var locationServiceBinder = service as LocalisationServiceBinder;
				if (locationServiceBinder != null)
				{
					m_Activity.LocBinder = locationServiceBinder;
					// isBound must be true before Refresh is called, or Refresh returns at once
					// without filling the views.
					m_Activity.isBound = true;
					m_Activity.Refresh();
				}
			}

			public void OnServiceDisconnected(ComponentName name)
			{
				// Android calls this when the connection to the service is lost, not when
				// UnbindService is called. Clearing the flag stops Refresh from reading a service
				// that is gone.
				m_Activity.isBound = false;
			}
		}

	}
}
