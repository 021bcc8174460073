/*
 * Asks whether a move is starting and acts on the first of Yes, No or a timeout. Yes tells the
 * bound service to switch to move mode, and No just closes. If the one-shot timer expires first,
 * the service records the current location and then switches to move mode, so the default answer
 * is yes. The m_Validated flag, checked and set under a lock on the timer, keeps a late tap and
 * the timer callback from both acting.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MyWays.Core;

namespace MyWays.Android
{
    [Activity(Label = "MyWays", Icon = "@drawable/icon", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class StartMvtActivity : Activity
    {

        private Button BtnYes;
        private Button BtnNo;

        /// <summary>
        /// One-shot timer. Each button and Back stop it, and m_Validated lets only the first of a
        /// button and the timeout act.
        /// </summary>
        private System.Timers.Timer m_AutoValidTimer = new System.Timers.Timer();
        /// <summary>
        /// Set once by whichever handler wins the lock; later handlers return at once.
        /// </summary>
        private bool m_Validated = false;

        public LocalisationServiceBinder LocBinder { get; set; }
        public bool isBound { get; set; }

        private LocServiceConnection m_LocServiceConnection;

        private class LocServiceConnection : Java.Lang.Object, IServiceConnection
        {
            private StartMvtActivity m_Activity;

            public LocServiceConnection(StartMvtActivity activity)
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

        protected override void OnCreate(Bundle bundle)
        {
            base.RequestWindowFeature(WindowFeatures.NoTitle);

            base.OnCreate(bundle);
            SetContentView(Resource.Layout.StartMvt);

            m_LocServiceConnection = new LocServiceConnection(this);
            Intent locationServiceIntent = new Intent(this, typeof(LocalisationService));
            // Binding with AutoCreate starts the service if it is not running; the binder arrives
            // later through LocServiceConnection.
            this.BindService(locationServiceIntent, m_LocServiceConnection, Bind.AutoCreate);

            #region UI_VIEW

            BtnYes = FindViewById<Button>(Resource.Id.BtnStartMoveYes);
            BtnNo = FindViewById<Button>(Resource.Id.BtnStartMoveNo);
            
            #endregion

            #region UI_EVENT

            BtnYes.Click += delegate
            {
                // A tap before the service has connected is ignored.
                if (!isBound) { return; }
                // The check and the set happen under one lock because the timer callback runs on
                // another thread. A tap at the instant the timer fires therefore acts only once.
                lock (m_AutoValidTimer) { if (m_Validated) { return; } m_Validated = true; }
                // kill the autovalid timer
                m_AutoValidTimer.Stop();
                m_AutoValidTimer.Enabled = false;
                // Close releases the timer; it is not restarted afterwards.
                m_AutoValidTimer.Close();

                LocBinder.Service.SwitchToMvt();

                this.Finish();
            };

            BtnNo.Click += delegate
            {
                // No needs no binder, so it is accepted even before the service connects.
                lock (m_AutoValidTimer) { if (m_Validated) { return; } m_Validated = true; }
                // kill the autovalid timer
                m_AutoValidTimer.Stop();
                m_AutoValidTimer.Enabled = false;
                m_AutoValidTimer.Close();

                this.Finish();
            };

            m_AutoValidTimer.Elapsed += delegate(object sender, System.Timers.ElapsedEventArgs e)
            {
                // The timeout path records a location stamped now before switching, which Yes does
                // not do.
                lock (m_AutoValidTimer) { if (m_Validated) { return; } m_Validated = true; }
                // kill the autovalid timer
                m_AutoValidTimer.Stop();
                m_AutoValidTimer.Enabled = false;
                m_AutoValidTimer.Close();
                
                // annule la pipole
                LocBinder.Service.RecordLoc(Tools.CurrentLocalDateTime());

                LocBinder.Service.SwitchToMvt();
                this.Finish();
            };
            // Fires once after Constants.AUTO_VALID_DELAY milliseconds.
            m_AutoValidTimer.AutoReset = false;
            m_AutoValidTimer.Interval = Constants.AUTO_VALID_DELAY;
            m_AutoValidTimer.Enabled = true;

            m_AutoValidTimer.Start();
            #endregion
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Stopping here keeps an unfired timeout from acting after the screen is destroyed.
            m_AutoValidTimer.Stop();
            this.UnbindService(m_LocServiceConnection);
        }

    }
}
