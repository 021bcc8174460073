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
    /// <summary>
    /// Portrait screen asking which transport mode is in use. If the user does nothing, it closes
    /// itself after AUTO_VALID_DELAY and keeps the trip's current mode.
    /// </summary>
    [Activity(Label = "MyWays", Icon = "@drawable/icon", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class SelectModeActivity : Activity
    {
        private ListView m_ModesList;
        /// <summary>
        /// One-shot timer. Every exit path, Back included, stops it, and m_Validated lets only the
        /// first of a click and the timeout apply a mode.
        /// </summary>
        private System.Timers.Timer m_AutoValidTimer = new System.Timers.Timer();
        private bool m_Validated = false;

        public LocalisationServiceBinder LocBinder { get; set; }
        public bool isBound { get; set; }

        private LocServiceConnection m_LocServiceConnection;

        /// <summary>
        /// Receives the service binder. LocBinder stays null until OnServiceConnected runs, so a
        /// click before the bind has completed is ignored.
        /// </summary>
        private class LocServiceConnection : Java.Lang.Object, IServiceConnection
        {
            private SelectModeActivity m_Activity;

            public LocServiceConnection(SelectModeActivity activity)
            {
                m_Activity = activity;
            }

            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                // Only a LocalisationServiceBinder is accepted. Any other binder leaves LocBinder
                // and isBound unchanged.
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
            SetContentView(Resource.Layout.SelectModes);

            
            m_LocServiceConnection = new LocServiceConnection(this);

            // binds to the existing LocationService, or creates it if it doesn't exist                                                                        

            // create service if doesn't exist
            // bind it and update activity if done
            Intent locationServiceIntent = new Intent(this, typeof(LocalisationService));
            // AutoCreate starts the service if it is not running, so the screen can open before
            // any other component has started it.
            this.BindService(locationServiceIntent, m_LocServiceConnection, Bind.AutoCreate);

            #region UI_VIEW
            m_ModesList = FindViewById<ListView>(Resource.Id.LstModes);


            #endregion

            #region UI_EVENT

            m_ModesList.ItemClick += delegate(object sender, AdapterView.ItemClickEventArgs e)
            {
                if (!isBound) { return; }
                lock (m_AutoValidTimer) { if (m_Validated) { return; } m_Validated = true; }

                // kill the autovalid timer
                m_AutoValidTimer.Stop();
                m_AutoValidTimer.Enabled = false;
                m_AutoValidTimer.Close();

                // Vibrate
                Vibrator vib = (Vibrator)GetSystemService(Context.VibratorService);
                vib.Vibrate(100);

                // The click position indexes References.ModesList, the same list handed to the
                // adapter in OnResume, so both must use the same order.
                this.SetMode(References.ModesList[e.Position].Code);
                this.Finish();
            };

            // System.Timers raises Elapsed on a thread-pool thread, not the UI thread.
            m_AutoValidTimer.Elapsed += delegate(object sender, System.Timers.ElapsedEventArgs e)
            {
                lock (m_AutoValidTimer) { if (m_Validated) { return; } m_Validated = true; }

                // kill the autovalid timer
                m_AutoValidTimer.Stop();
                m_AutoValidTimer.Enabled = false;
                m_AutoValidTimer.Close();

                // defaults to current mode
                this.SetMode(LocBinder.Service.CurrentTrip.Mode);
                this.Finish();
            };

            // AutoReset false makes the timer fire once only.
            m_AutoValidTimer.AutoReset = false;
            m_AutoValidTimer.Interval = Constants.AUTO_VALID_DELAY;
            m_AutoValidTimer.Enabled = true;

            m_AutoValidTimer.Start();

            #endregion
        }

        // applique le mode choisi par l'utilisateur
        private void SetMode(int ModeCode)
        {
            // gére en fonction du type de mouvement que l'on souhaite effectuer
            LocBinder.Service.CurrentTrip.Mode = ModeCode;
            // The mode is assigned before TripUpdate so that the update sees the chosen mode.
            LocBinder.Service.TripUpdate();

            // The opening screen sets TripOperation: StopMvtActivity uses TripChange or GotoStop.
            // Any other value only updates the mode.
            switch (LocBinder.Service.TripOperation)
            {
                case Constants.TripOperations.TripChange:
                    // on est dans le cas d'un changement de mode en cour de déplacement 
                    LocBinder.Service.TripChange();
                    break;
                // The location is recorded at the stop time before switching to the no-movement
                // state.
                case Constants.TripOperations.GotoStop:
                    // on passe du mouvement a l'arret, il faut en tenir compte
                    LocBinder.Service.RecordLoc(Tools.CurrentLocalDateTime());
                    LocBinder.Service.SwitchToNoDep();
                    break;
            }

            // Reset so that a later opening with no pending operation only changes the mode.
            LocBinder.Service.TripOperation = Constants.TripOperations.Undefined;
        }

        /// <summary>
        /// The adapter is rebuilt on every resume from References.ModesList.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            // met à jours la liste 
            m_ModesList.Adapter = new ModeListAdapter(this, References.ModesList);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            m_AutoValidTimer.Stop();
            this.UnbindService(m_LocServiceConnection);
        }
    }
}
