/*
 * Shows a disclaimer screen for five seconds, then marks the disclaimer accepted on the bound
 * localisation service and moves on to the login/register screen. OnCreate does the setup. It
 * registers a receiver for the quit broadcast and binds the service through a nested connection
 * that fills LocBinder. It also underlines the site label and arms a one-shot timer that does the
 * hand-over. OnDestroy stops the timer, unregisters the receiver and unbinds the service.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;

using System.Timers;

namespace MyWays.Android
{
	[ActivityAttribute(Label = "MyWays", Icon = "@drawable/icon",
		ScreenOrientation = ScreenOrientation.Portrait)]
	public class DisclaimerActivity : Activity
	{
		[BroadcastReceiverAttribute]
		class ActivityReceiver : BroadcastReceiver
		{
			/// <summary>
			/// The context is the activity that registered this receiver, so casting it and calling
			/// Finish closes this screen. Every other action falls through and is ignored.
			/// </summary>
			public override void OnReceive(Context context, Intent intent)
			{
				switch (intent.Action)
				{
					case IntentsCatalog.ACTION_QUIT:
					{
						var l_Activity = (Activity)context;
						l_Activity.Finish();
						break;
					}
					default:
					{
						break;
					}
				}
			}
		}
		
		public LocalisationServiceBinder LocBinder { get; set; }
		public bool isBound { get; set; }

		ActivityReceiver m_Receiver;
		LocServiceConnection m_LocServiceConnection;
		Timer m_Timer = new Timer();
		
		protected override void OnCreate (Bundle bundle)
		{
			// A window feature has to be requested before content is set, so this call comes ahead
			// of base.OnCreate and SetContentView.
			RequestWindowFeature(WindowFeatures.NoTitle);
			
			base.OnCreate (bundle);
	
			SetContentView (Resource.Layout.DisclaimerMessage);

			IntentFilter l_Filter = new IntentFilter();
			l_Filter.AddAction(IntentsCatalog.ACTION_QUIT);
			m_Receiver = new ActivityReceiver();
			RegisterReceiver(m_Receiver, l_Filter);
		
			m_LocServiceConnection = new LocServiceConnection(this);
			// Bind.AutoCreate creates the service if it is not already running; this screen only
			// binds and never starts it.
			BindService (new Intent (this, typeof(LocalisationService)), m_LocServiceConnection, Bind.AutoCreate);
		
			TextView l_Lbl = FindViewById<TextView>(Resource.Id.SiteLbl);
			SpannableString l_SpannableString = new SpannableString(l_Lbl.Text);
			// The underline covers the label's whole current text, from index 0 to its length,
			// with no span flags.
			l_SpannableString.SetSpan(new UnderlineSpan(), 0, l_SpannableString.Length(), 0);
			l_Lbl.TextFormatted = l_SpannableString;
		
			// After 5000 ms the disclaimer counts as accepted and the app moves to login; leaving
			// the screen before then stops the timer.
			// System.Timers fires on a pool thread, and LocBinder is null if the bind has not
			// completed by then.
			m_Timer.Elapsed += (object sender, ElapsedEventArgs e) =>
			{			
				m_Timer.Stop ();
				m_Timer.Enabled = false;
				LocBinder.Service.DisclaimerAccepted = true;
				StartActivity(typeof(SelectLoginRegisterActivity));
				Finish();
            };
           
			// AutoReset false makes Elapsed fire a single time, so the hand-over to login runs
			// once.
			m_Timer.AutoReset = false;
            m_Timer.Interval = 5000;
            m_Timer.Enabled = true;
            m_Timer.Start();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			m_Timer.Stop();
			// These calls undo the RegisterReceiver and BindService made in OnCreate, one for one.
			UnregisterReceiver(m_Receiver);
			UnbindService(m_LocServiceConnection);
		}
		
		class LocServiceConnection : Java.Lang.Object, IServiceConnection
		{
			DisclaimerActivity m_Activity;
			
			public LocServiceConnection(DisclaimerActivity activity)
				: base()
			{
				m_Activity = activity;
			}

			/// <summary>
			/// Only a LocalisationServiceBinder is taken; any other binder leaves LocBinder null
			/// and isBound false.
			/// </summary>
			public void OnServiceConnected(ComponentName name, IBinder service)
			{
				LocalisationServiceBinder binder = service as LocalisationServiceBinder;
				if (binder != null)
				{
					m_Activity.LocBinder = binder;
					m_Activity.isBound = true;
				}
			}

			/// <summary>
			/// Only isBound is cleared; LocBinder still holds the last binder.
			/// </summary>
			public void OnServiceDisconnected(ComponentName name)
			{
				m_Activity.isBound = false;
			}
		}
	}
}
