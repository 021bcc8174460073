/*
 * Shows the options menu. Transfer, parameters, account and about each open their own screen, Back
 * closes this one, and Quit broadcasts the quit action. This screen also listens for that
 * broadcast: on quit it stops the localisation service and finishes. It never binds the service,
 * so it reads no service state.
 */
using Android.App;
using Android.Locations;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics;

using System.Timers;

namespace MyWays.Android
{
	[ActivityAttribute(Label = "MyWays", Icon = "@drawable/icon",
		ScreenOrientation = ScreenOrientation.Portrait)]
	public class OptionsActivity : Activity
	{
		[BroadcastReceiverAttribute]
		class ActivityReceiver : BroadcastReceiver
		{
			public override void OnReceive(Context context, Intent intent)
			{
				// The same broadcast also reaches the receivers that MainMenuActivity and
				// DisclaimerActivity register, so one Quit closes each of those screens that is
				// still alive.
				switch (intent.Action)
				{
					case IntentsCatalog.ACTION_QUIT:
					{
						var l_Activity = (Activity)context;
						l_Activity.StopService(new Intent(context, typeof(LocalisationService)));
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

		private Button m_BtnTransfert;
		private Button m_BtnParameters;
		private Button m_BtnAccount;
		private Button m_BtnAbout;
		private Button m_BtnBack;
		private Button m_BtnQuit;
		private ActivityReceiver m_Receiver;

		protected override void OnCreate(Bundle bundle)
		{
			RequestWindowFeature(WindowFeatures.NoTitle);
			
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.Options);

			IntentFilter l_Filter = new IntentFilter();
			l_Filter.AddAction(IntentsCatalog.ACTION_QUIT);
			m_Receiver = new ActivityReceiver();
			RegisterReceiver(m_Receiver, l_Filter);
			
			m_BtnTransfert = (Button)FindViewById(Resource.Id.ButtonTransfert);
			// Each lookup is null-checked, so a layout without a given button simply leaves that
			// action out.
			if(m_BtnTransfert != null)
			{
				m_BtnTransfert.Click += (sender, e) => { 
					StartActivity(typeof(TransfertActivity));
					// Only Transfert finishes this screen after starting the next one. Parameters,
					// Account and About leave it on the stack, so Back returns here.
					Finish();
				};
			}

			m_BtnParameters = (Button)FindViewById(Resource.Id.ButtonParameters);
			if(m_BtnParameters != null)
			{
				m_BtnParameters.Click += (sender, e) => { 
					StartActivity(typeof(ParamsActivity)); };
			}

			m_BtnAccount = (Button)FindViewById(Resource.Id.ButtonAccount);
			if(m_BtnAccount != null)
			{
				m_BtnAccount.Click += (sender, e) => { 
					StartActivity(typeof(SelectLoginRegisterActivity)); };
			}

			m_BtnAbout = (Button)FindViewById(Resource.Id.ButtonAbout);
			if(m_BtnAbout != null)
			{
				m_BtnAbout.Click += (sender, e) => { 
					StartActivity(typeof(AboutActivity)); };
			}
			
			m_BtnQuit = (Button)FindViewById(Resource.Id.ButtonQuit);
			if(m_BtnQuit != null)
			{
				m_BtnQuit.Click += (sender, e) => { 
					// The intent carries only the action and no target, so it goes to each
					// receiver registered with an ACTION_QUIT filter, including this screen's own.
					Intent l_Intent = new Intent();
					l_Intent.SetAction(IntentsCatalog.ACTION_QUIT);
        			SendBroadcast(l_Intent);
				};
			}

			m_BtnBack = (Button)FindViewById(Resource.Id.ButtonBack);
			if(m_BtnBack != null)
			{
				m_BtnBack.Click += (sender, e) => { 
					Finish(); };
			}
		}

		protected override void OnResume()
		{
			base.OnResume();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// This pairs with the RegisterReceiver in OnCreate.
			UnregisterReceiver(m_Receiver);
		}
	}
}
