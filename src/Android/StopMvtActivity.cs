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
    /// Asks what happened when movement stops. No answer within AUTO_VALID_DELAY is treated as
    /// having stopped.
    /// </summary>
    [Activity(Label = "MyWays", Icon = "@drawable/icon", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class StopMvtActivity : Activity
    {

        private Button BtnArrived;
        private Button BtnMoveAgain;
        private Button BtnChgMode;
        private Button BtnWaitingCorrespondance;

        /// <summary>
        /// One-shot timer. Each button and Back stop it, and m_Validated lets only the first of a
        /// button and the timeout act.
        /// </summary>
        private System.Timers.Timer m_AutoValidTimer = new System.Timers.Timer();
        private bool m_Validated = false;

        public LocalisationServiceBinder LocBinder { get; set; }

        public bool isBound { get; set; }

        private LocServiceConnection m_LocServiceConnection;

        private class LocServiceConnection : Java.Lang.Object, IServiceConnection
        {
            private StopMvtActivity m_Activity;

            public LocServiceConnection(StopMvtActivity activity)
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
            SetContentView(Resource.Layout.StopMvt);

            m_LocServiceConnection = new LocServiceConnection(this);
            Intent locationServiceIntent = new Intent(this, typeof(LocalisationService));
            this.BindService(locationServiceIntent, m_LocServiceConnection, Bind.AutoCreate);

            #region UI_VIEW

            BtnArrived = FindViewById<Button>(Resource.Id.BtnStopMoveArrived);
            BtnMoveAgain = FindViewById<Button>(Resource.Id.BtnStopMoveAgain);
            BtnChgMode = FindViewById<Button>(Resource.Id.BtnStopMoveChgMode);
            BtnWaitingCorrespondance = FindViewById<Button>(Resource.Id.BtnStopMoveWaitingCorresp);
            #endregion
 
            #region UI_EVENT

            // GotoStop is stored in the service and carried out later by SelectModeActivity, after
            // the motif screen.
            BtnArrived.Click += delegate
            {
                // A tap before the service has connected is ignored.
                if (!isBound) { return; }
                lock (m_AutoValidTimer) { if (m_Validated) { return; } m_Validated = true; }
                // kill the autovalid timer
                m_AutoValidTimer.Stop();
                m_AutoValidTimer.Enabled = false;
                m_AutoValidTimer.Close();

                // met a jours le statut de l'operation qui doit se dérouler dans SelectModeActivity
                LocBinder.Service.TripOperation = Constants.TripOperations.GotoStop;

                // quitte le mouvement ou le deplacement et demande les motifs
                this.StartActivity(typeof(SelectMotifActivity));
                this.Finish();
            };

            // The movement continues. Nothing in the service changes.
            BtnMoveAgain.Click += delegate
            {
                lock (m_AutoValidTimer) { if (m_Validated) { return; } m_Validated = true; }
                // kill the autovalid timer
                m_AutoValidTimer.Stop();
                m_AutoValidTimer.Enabled = false;
                m_AutoValidTimer.Close();

                this.Finish();
            };

            BtnChgMode.Click += delegate
            {
                if (!isBound) { return; }
                lock (m_AutoValidTimer) { if (m_Validated) { return; } m_Validated = true; }

                // kill the autovalid timer
                m_AutoValidTimer.Stop();
                m_AutoValidTimer.Enabled = false;
                m_AutoValidTimer.Close();


                // With no mode known yet, the user picks one first. SelectModeActivity then
                // performs the TripChange.
                if (LocBinder.Service.CurrentTrip.Mode == Constants.MODE_UNDEFINED)
                {
                    // met a jours le statut de l'operation qui doit se dérouler dans SelectModeActivity
                    LocBinder.Service.TripOperation = Constants.TripOperations.TripChange;

                    // demande le mode actuel
                    this.StartActivity(typeof(SelectModeActivity));
                }
                else
                {
                    // on arrete le mouvement
                    LocBinder.Service.RecordLoc(Tools.CurrentLocalDateTime());

                    // et on recommence l'enquete
                    LocBinder.Service.TripChange();
                }
                
                // Closes in both branches. With a known mode the change is applied here directly.
                this.Finish();
            };

            BtnWaitingCorrespondance.Click += delegate
            {
                if (!isBound) { return; }
                lock (m_AutoValidTimer) { if (m_Validated) { return; } m_Validated = true; }

                // kill the autovalid timer
                m_AutoValidTimer.Stop();
                m_AutoValidTimer.Enabled = false;
                m_AutoValidTimer.Close();

                // Termine le déplacement en ajoutant le motif d'attente
                LocBinder.Service.CurrentDep.DestMotifCode =  Constants.MOTIF_WAIT;
                // The wait motif and end time are set before branching, so both the deferred
                // GotoStop path and SwitchToNoDep see them.
                LocBinder.Service.CurrentDep.End = Tools.CurrentLocalDateTime(); 


                // With no mode known yet, the stop is deferred to SelectModeActivity via GotoStop,
                // after the mode is chosen.
                if (LocBinder.Service.CurrentTrip.Mode == Constants.MODE_UNDEFINED)
                {
                    // met a jours le statut de l'operation qui doit se dérouler dans SelectModeActivity
                    LocBinder.Service.TripOperation = Constants.TripOperations.GotoStop;

                    // quitte le mouvement ou le deplacement et demande le mode actuel
                    this.StartActivity(typeof(SelectModeActivity));
                }
                else
                {
                    // on arrete le mouvement
                    LocBinder.Service.RecordLoc(Tools.CurrentLocalDateTime());

                    // et on recommence l'enquete
                    LocBinder.Service.SwitchToNoDep();
                }

                this.Finish();
            };

            // Runs on a thread-pool thread. It records the location and switches to the
            // no-movement state.
            m_AutoValidTimer.Elapsed += delegate(object sender, System.Timers.ElapsedEventArgs e)
            {
                lock (m_AutoValidTimer) { if (m_Validated) { return; } m_Validated = true; }
                // kill the autovalid timer
                m_AutoValidTimer.Stop();
                m_AutoValidTimer.Enabled = false;
                m_AutoValidTimer.Close();

                // annule la pipole
                LocBinder.Service.RecordLoc(Tools.CurrentLocalDateTime());

                // et on recommence l'enquete
                LocBinder.Service.SwitchToNoDep();

                this.Finish();
            };
            // Fires once only.
            m_AutoValidTimer.AutoReset = false;
            m_AutoValidTimer.Interval = Constants.AUTO_VALID_DELAY;
            m_AutoValidTimer.Enabled = true;

            m_AutoValidTimer.Start();

            #endregion
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            m_AutoValidTimer.Stop();
            this.UnbindService(m_LocServiceConnection);
        }
    }
}
