/*
 * Lets the user pick the destination purpose (motif) from References.MotifsList and stores it on
 * the service's current record. A pick during a trip with no mode yet opens mode selection; with a
 * known mode, the trip is ended at the current location. A one-shot timer ends a running trip
 * without a destination if nothing is picked within AUTO_VALID_DELAY. The pick and the timeout
 * share the m_Validated guard, so only the first one to arrive acts.
 */
using Android.App;
using Android.Locations;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics;

using MyWays.Core;

namespace MyWays.Android
{
	[ActivityAttribute(Label = "MyWays", Icon = "@drawable/icon",
		ScreenOrientation = ScreenOrientation.Portrait)]
	public class SelectMotifActivity : Activity
	{
		private ListView m_MotifsList;
		private TextView m_Title;
		
		/// <summary>
		/// Selection timer: if no purpose is picked within AUTO_VALID_DELAY, a running trip is
		/// closed without a destination. Back stops it, and m_Validated lets only the first of a
		/// pick and the timeout close the trip.
		/// </summary>
		private System.Timers.Timer m_AutoValidTimer = new System.Timers.Timer();
		/// <summary>
		/// This is set under a lock on m_AutoValidTimer by whichever of the pick and the timeout
		/// gets there first.
		/// </summary>
		private bool m_Validated = false;

		public LocalisationServiceBinder LocBinder { get; set; }
		public bool isBound { get; set; }

		LocServiceConnection m_LocServiceConnection;
		
		protected override void OnCreate(Bundle bundle)
		{
			RequestWindowFeature(WindowFeatures.NoTitle);
			
			base.OnCreate(bundle);
			
			
			// Create your application here
			SetContentView(Resource.Layout.SelectMotif);
			
			m_LocServiceConnection = new LocServiceConnection(this);
			BindService (new Intent (this, typeof(LocalisationService)), m_LocServiceConnection, Bind.AutoCreate);
			
			m_Title = FindViewById<TextView>(Resource.Id.TextHeader);
			m_Title.Text = "Veuillez renseigner votre destination";
			
			m_MotifsList = FindViewById<ListView>(Resource.Id.ListMotifs);
			m_MotifsList.ItemClick += (sender, e) => 
			{ 
				// A pick before the service has connected is ignored.
				if(!isBound)
					return;
				// The lock makes the test-and-set atomic between the UI-thread click and the
				// pool-thread Elapsed. Whichever arrives second returns without touching the
				// service.
				lock(m_AutoValidTimer) { if(m_Validated) return; m_Validated = true; }
				m_AutoValidTimer.Stop();
				m_AutoValidTimer.Enabled = false;
				// Close releases the timer, so it cannot be restarted after a pick.
				m_AutoValidTimer.Close();
				Vibrator vibrator = (Vibrator)GetSystemService(Context.VibratorService);
				vibrator.Vibrate(100);
				
				// e.Position indexes References.MotifsList directly, matching the adapter built
				// from that same list. The list therefore has to stay unchanged while the screen
				// is open.
				int motifCode = References.MotifsList[e.Position].Code;
				LocBinder.Service.CurrentDep.DestMotifCode = motifCode;
				
				if(LocBinder.Service.CurrentTrip.Mode != Constants.MODE_NO_DEP)
				{
					if(LocBinder.Service.CurrentTrip.Mode == Constants.MODE_UNDEFINED)
					{
						// MODE_UNDEFINED means a trip is running with no mode chosen yet. The trip
						// is left open and mode selection opens next.
						StartActivity(typeof(SelectModeActivity));
					}
					else
	        		{
	        			// With a known mode, a location stamped with the current local time is
	        			// recorded, the service switches to no trip, and TripOperation is reset.
	        			LocBinder.Service.RecordLoc(Tools.CurrentLocalDateTime());
	        			LocBinder.Service.SwitchToNoDep();
	        			LocBinder.Service.TripOperation = Constants.TripOperations.Undefined;
	        		}
				}
				// This runs on every branch, including when no trip is running, after
				// DestMotifCode has been set.
				LocBinder.Service.UpdateCurrentRecord();
				
				Finish();
			};
			
			m_AutoValidTimer.Elapsed += (object sender, System.Timers.ElapsedEventArgs e) =>
			{			
				lock(m_AutoValidTimer) { if(m_Validated) return; m_Validated = true; }
				m_AutoValidTimer.Stop ();
				m_AutoValidTimer.Enabled = false;
				m_AutoValidTimer.Close ();
				
				// On timeout, DestMotifCode is never written, so the record keeps whatever
				// destination it already had.
				if(LocBinder.Service.CurrentTrip.Mode != Constants.MODE_NO_DEP)
        		{
        			LocBinder.Service.RecordLoc(Tools.CurrentLocalDateTime());
        			LocBinder.Service.SwitchToNoDep();
        		}
        		// Unlike the pick, which resets TripOperation only when ending a trip with a known
        		// mode, the timeout resets it in every case.
        		LocBinder.Service.TripOperation = Constants.TripOperations.Undefined;
				
				Finish();
            };
           
			m_AutoValidTimer.AutoReset = false;
            // Timer.Interval is in milliseconds, so AUTO_VALID_DELAY is read as milliseconds.
            m_AutoValidTimer.Interval = Constants.AUTO_VALID_DELAY;
            m_AutoValidTimer.Enabled = true;
            m_AutoValidTimer.Start();
			
			m_MotifsList.Adapter = new MotifListAdapter(this, References.MotifsList);
		}
		
		protected override void OnResume()
		{
			base.OnResume();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			m_AutoValidTimer.Stop();
			UnbindService(m_LocServiceConnection);
		}

		class LocServiceConnection : Java.Lang.Object, IServiceConnection
		{
			SelectMotifActivity m_Activity;
			
			public LocServiceConnection(SelectMotifActivity activity)
				: base()
			{
				m_Activity = activity;
			}

			public void OnServiceConnected(ComponentName name, IBinder service)
			{
				LocalisationServiceBinder binder = service as LocalisationServiceBinder;
				if (binder != null)
				{
					m_Activity.LocBinder = binder;
					m_Activity.isBound = true;
				}
			}

			public void OnServiceDisconnected(ComponentName name)
			{
				m_Activity.isBound = false;
			}
		}
	}
}
