/*
 * Serves as the launcher screen and the main menu. It starts and binds the localisation service,
 * and Refresh either sends the user to the disclaimer, login or origin screen or shows the stopped
 * or moving state. Refresh runs first when the bind completes, then on resume and on the
 * main-refresh broadcast. The quit broadcast stops the service and closes the menu. The recording
 * toggle mirrors the service's RecordingEnabled flag, and switching it off during a trip ends the
 * trip. LocalisationServiceBinder is what the service hands back, giving bound screens the service
 * object itself.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Android.Locations;
using Android.OS;
using Android.Graphics;

using System.Timers;

using MyWays.Core;

namespace MyWays.Android
{
	/// <summary>
	/// Holds the service instance so bound clients reach it in-process through Service; the setter
	/// lets the held instance be replaced.
	/// </summary>
	public class LocalisationServiceBinder : Binder
	{
		LocalisationService m_Service;
		
		public LocalisationServiceBinder(LocalisationService i_Service)
		{
			m_Service = i_Service;
		}

		public LocalisationService Service
		{
			get { return m_Service; }
			set { m_Service = value; }
		}
	}
	
	[ActivityAttribute(MainLauncher = true, Label = "MyWays", Icon = "@drawable/icon",
		ScreenOrientation = ScreenOrientation.Portrait)]
	public class MainMenuActivity : Activity
	{
		[BroadcastReceiverAttribute]
		class ActivityReceiver : BroadcastReceiver
		{
			public override void OnReceive(Context context, Intent intent)
			{
				// The cast relies on this receiver being registered only by a MainMenuActivity,
				// which OnCreate below does.
				MainMenuActivity l_Activity = (MainMenuActivity)context;
				
				switch (intent.Action)
				{
					case IntentsCatalog.ACTION_QUIT:
						{
							// In this file QuitEnabled is only ever written: false in OnCreate and
							// true here.
							l_Activity.QuitEnabled = true;
							// This activity is also bound to the service, and a bound service is
							// destroyed only once it is both stopped and unbound, so the
							// UnbindService in OnDestroy completes the shutdown.
							context.StopService(new Intent(context, typeof(LocalisationService)));
							l_Activity.Finish();
							break;
						}

					case IntentsCatalog.ACTION_MAIN_REFRESH:
						{
							l_Activity.Refresh();
							break;
						}

					default:
						{
							break;
						}
				}
			}
		}
		
		TextView TxtMainStatus;
		TextView TxtStatusInfos;
		Button BtnChangeToMvt;
		Button BtnFillActivity;
		Button BtnReadActivity;
		Button BtnChangeToStop;
		Button BtnFillMode;
		Button BtnReadMvt;
		ToggleButton ToggleRecording;
		Button BtnOptions;
		
		public LocalisationServiceBinder LocBinder { get; set; }
		public bool isBound { get; set; }
		
		LocServiceConnection m_LocServiceConnection;
		ActivityReceiver m_Receiver;
		
		/// <summary>
		/// Stores the binder on the activity; LocBinder stays null until OnServiceConnected runs,
		/// so handlers that use it do nothing until the bind has completed.
		/// </summary>
		class LocServiceConnection : Java.Lang.Object, IServiceConnection
		{
			MainMenuActivity m_Activity;

			public LocServiceConnection(MainMenuActivity activity)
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
				
					// OnResume can run before this callback, while isBound is still false, so this
					// call is what first redirects or fills in the menu.
					m_Activity.Refresh();
				}
			}

			public void OnServiceDisconnected(ComponentName name)
			{
				m_Activity.isBound = false;
			}
		}
		
		public bool QuitEnabled { get; set; }
		
		protected override void OnCreate (Bundle bundle)
		{
			RequestWindowFeature(WindowFeatures.NoTitle);
			
			base.OnCreate (bundle);
	
			SetContentView (Resource.Layout.MainMenu);

			IntentFilter l_Filter = new IntentFilter();
			l_Filter.AddAction(IntentsCatalog.ACTION_QUIT);
			l_Filter.AddAction(IntentsCatalog.ACTION_MAIN_REFRESH);
			m_Receiver = new ActivityReceiver();
			RegisterReceiver(m_Receiver, l_Filter);
			
			QuitEnabled = false;
			var l_ServiceIntent = new Intent(this, typeof(LocalisationService));
			m_LocServiceConnection = new LocServiceConnection(this);
			// Starting the service before binding makes it a started service too, so it keeps
			// running when screens unbind; only the quit path stops it.
			StartService(l_ServiceIntent);
			BindService(l_ServiceIntent, m_LocServiceConnection, Bind.AutoCreate);
			
			TxtMainStatus = FindViewById<TextView>(Resource.Id.TxtMainStatus);
			TxtStatusInfos = FindViewById<TextView>(Resource.Id.TxtStatusInfos);

			BtnChangeToMvt = FindViewById<Button>(Resource.Id.BtnChangeToMvt);
			BtnChangeToMvt.Click += (sender, e) => { 
				// A tap before the service has connected is ignored.
				if(!isBound)
					return;
				// If recording is off, it is turned on before the move screen opens. Setting
				// Checked raises the CheckedChange handler below, which writes RecordingEnabled as
				// well.
				if(!ToggleRecording.Checked)
				{
				    ToggleRecording.Checked = true;
				    LocBinder.Service.RecordingEnabled = true;
				}
				StartActivity(typeof(StartMvtActivity)); 
			};
			
			BtnFillActivity = FindViewById<Button>(Resource.Id.BtnFillActivity);
			BtnFillActivity.Click += (sender, e) => { StartActivity(typeof(SelectMotifActivity)); };
			
			BtnReadActivity = FindViewById<Button>(Resource.Id.BtnReadActivity);
			BtnReadActivity.Click += (sender, e) => { StartActivity(typeof(InfosActivity)); };
			
			BtnChangeToStop = FindViewById<Button>(Resource.Id.BtnChangeToStop);
			BtnChangeToStop.Click += (sender, e) => { StartActivity(typeof(StopMvtActivity)); };
			
			BtnFillMode = FindViewById<Button>(Resource.Id.BtnFillMode);
			BtnFillMode.Click += (sender, e) => { StartActivity(typeof(SelectModeActivity)); };
			
			BtnReadMvt = FindViewById<Button>(Resource.Id.BtnReadMvt);
			BtnReadMvt.Click += (sender, e) => { StartActivity(typeof(InfosActivity)); };
			
			ToggleRecording = FindViewById<ToggleButton>(Resource.Id.ToggleRecording);
			// This handler also fires when Refresh assigns Checked from the service, which just
			// writes the same value back.
			ToggleRecording.CheckedChange += (sender, e) => { 
				if(!isBound)
					return;
				LocBinder.Service.RecordingEnabled = ToggleRecording.Checked;
				// Unchecking during any mode other than MODE_NO_DEP ends the current trip and
				// redraws the menu in the stopped state.
				if(!ToggleRecording.Checked && LocBinder.Service.CurrentTrip.Mode != Constants.MODE_NO_DEP)
				{
					LocBinder.Service.SwitchToNoDep();
					Refresh();
				}
			};
			
			BtnOptions = FindViewById<Button>(Resource.Id.BtnOptions);
			BtnOptions.Click += (sender, e) => { StartActivity(typeof(OptionsActivity)); };
		}
		
		/// <summary>
		/// Back is swallowed, so the menu is left only by a redirect in Refresh or by the quit
		/// broadcast.
		/// </summary>
		public override void OnBackPressed()
		{
			return;
		}
		
		protected override void OnStart()
		{
			base.OnStart();
		}

		protected override void OnResume()
		{
			base.OnResume();
			
			if(isBound)
			{
				// Without an accepted disclaimer or a login, resuming does not refresh. The
				// redirects in Refresh then come only from the bind callback or the refresh
				// broadcast.
				if(LocBinder.Service.DisclaimerAccepted && LocBinder.Service.Parameters.Login != "")
				{
					Refresh();
				}
			}
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			UnregisterReceiver(m_Receiver);
			UnbindService(m_LocServiceConnection);
		}
		
		/// <summary>
		/// The prerequisites are checked in order: disclaimer, login, then origin purpose. The
		/// first unmet one opens its screen and finishes the menu. For example, with no disclaimer
		/// yet the flow runs DisclaimerActivity, then after its timer SelectLoginRegisterActivity.
		/// </summary>
		public void Refresh()
		{
			if(!isBound)
				return;
			
			if(!LocBinder.Service.DisclaimerAccepted)
			{
				StartActivity(typeof(DisclaimerActivity));
				Finish();
				return;
			}
			
			if(LocBinder.Service.Parameters.Login == "")
			{
				StartActivity(typeof(SelectLoginRegisterActivity));
				Finish();
				return;
			}
			
			if(LocBinder.Service.CurrentDep.OriginMotifCode == Constants.MOTIF_INVALID)
			{
				StartActivity(typeof(SelectOriginActivity));
				Finish();
				return;
			}
			
			// MODE_NO_DEP means no trip is running. The status shows the destination purpose when
			// one is set and the origin purpose otherwise; an unknown code shows "--?--".
			if(LocBinder.Service.CurrentTrip.Mode == Constants.MODE_NO_DEP)
			{
				TxtMainStatus.Text = "ETAT : ARRET";
				if(LocBinder.Service.CurrentDep.DestMotifCode != Constants.MOTIF_UNDEFINED)
				{
					TxtStatusInfos.Text = References.GetMotifText(LocBinder.Service.CurrentDep.DestMotifCode);
				}
				else
				{
					TxtStatusInfos.Text = References.GetMotifText(LocBinder.Service.CurrentDep.OriginMotifCode);
				}
				BtnChangeToMvt.Visibility = ViewStates.Visible;
				BtnFillActivity.Visibility = ViewStates.Visible;
				BtnReadActivity.Visibility = ViewStates.Visible;
				BtnChangeToStop.Visibility = ViewStates.Gone;
				BtnFillMode.Visibility = ViewStates.Gone;
				BtnReadMvt.Visibility = ViewStates.Gone;
			
				ToggleRecording.Checked = LocBinder.Service.RecordingEnabled;
			}
			else
			{
				// During a trip the status shows the current mode's text, and the button set is
				// the mirror image of the stopped state.
				TxtMainStatus.Text = "ETAT : DEPLACEMENT";
				TxtStatusInfos.Text = References.GetModeText(LocBinder.Service.CurrentTrip.Mode);
				BtnChangeToMvt.Visibility = ViewStates.Gone;
				BtnFillActivity.Visibility = ViewStates.Gone;
				BtnReadActivity.Visibility = ViewStates.Gone;
				BtnChangeToStop.Visibility = ViewStates.Visible;
				BtnFillMode.Visibility = ViewStates.Visible;
				BtnReadMvt.Visibility = ViewStates.Visible;
			
				ToggleRecording.Checked = LocBinder.Service.RecordingEnabled;
			}	        
		}
	}
}
