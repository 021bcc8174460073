/*
 * Shows a read-only summary of the current trip held by the bound LocalisationService: start time,
 * elapsed duration, activity, mode, GPS and cell-id status, and the last successful transfer.
 * OnCreate binds to the service, creating it if needed, looks up the views and arms a one-shot
 * timer. When the connection callback delivers the binder, it stores it and calls Refresh, which
 * fills every field from the service in one pass. The screen closes on Back or when the timer
 * expires, and OnDestroy unbinds.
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
    public class InfosActivity : Activity
    {
        #region DATA_DEFINITION

        /// <summary>
        /// One-shot timer that closes the screen after Constants.AUTO_VALID_DELAY milliseconds.
        /// System.Timers.Timer raises Elapsed on a thread-pool thread.
        /// </summary>
        private System.Timers.Timer m_AutoValidTimer = new System.Timers.Timer();

        // View
        private TextView TxtInfosTitle;

        private LinearLayout BlocInfosStartTime;
        private TextView TxtInfosStartTime;

        private LinearLayout BlocInfosDuration;
        private TextView TxtInfosDuration;

        private LinearLayout BlocInfosActivity;
        private TextView TxtInfosActivity;

        private LinearLayout BlocInfosMode;
        private TextView TxtInfosMode;

        private LinearLayout BlocInfosGpsState;
        private TextView TxtInfosGpsState;

        private LinearLayout BlocInfosCidState;
        private TextView TxtInfosCidState;

        private LinearLayout BlocInfosLastSucessfullTransfert;
        private TextView TxtInfosLastSucessfullTransfert;

        private Button BtnInfosBack;

        public LocalisationServiceBinder LocBinder { get; set; }

        public bool isBound { get; set; }

        private LocServiceConnection m_LocServiceConnection;
        #endregion

        #region INTERNAL_CLASSES
        private class LocServiceConnection : Java.Lang.Object, IServiceConnection
        {
            private InfosActivity m_Activity;

            public LocServiceConnection(InfosActivity activity)
            {
                m_Activity = activity;
            }

            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                // The cast yields null if the IBinder is not a LocalisationServiceBinder. In that
                // case nothing is stored and Refresh is not called, so the fields keep their
                // layout text.
                LocalisationServiceBinder binder = service as LocalisationServiceBinder;
                if (binder != null)
                {
                    m_Activity.LocBinder = binder;
                    m_Activity.isBound = true;
                    // Refresh is reached here only after LocBinder has been set, so
                    // LocBinder.Service is available to it.
                    m_Activity.Refresh();
                }
            }

            public void OnServiceDisconnected(ComponentName name)
            {
                // Only the flag is cleared; LocBinder keeps the last binder.
                m_Activity.isBound = false;
            }
        }
        #endregion

        protected override void OnCreate(Bundle bundle)
        {
            // Android requires window features to be requested before content is set, so this must
            // stay ahead of SetContentView.
            base.RequestWindowFeature(WindowFeatures.NoTitle);
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.Infos);

            #region SERVICE_BINDER
            m_LocServiceConnection = new LocServiceConnection(this);

            // binds to the existing LocationService, or creates it if it doesn't exist                                                                        

            // create service if doesn't exist
            // bind it and update activity if done
            Intent locationServiceIntent = new Intent(this, typeof(LocalisationService));
            // Binding is asynchronous. The connection callback runs on the main thread after
            // OnCreate returns, so the view fields looked up below are assigned before Refresh
            // touches them.
            this.BindService(locationServiceIntent, m_LocServiceConnection, Bind.AutoCreate);
            #endregion

            #region UI_VIEW
            TxtInfosTitle = FindViewById<TextView>(Resource.Id.TxtInfosTitle);

            // heure depart
            BlocInfosStartTime = FindViewById<LinearLayout>(Resource.Id.BlocInfosStartTime);
            TxtInfosStartTime = FindViewById<TextView>(Resource.Id.TxtInfosStartTime);

            // duree
            BlocInfosDuration = FindViewById<LinearLayout>(Resource.Id.BlocInfosDuration);
            TxtInfosDuration = FindViewById<TextView>(Resource.Id.TxtInfosDuration);

            // activitée
            BlocInfosActivity= FindViewById<LinearLayout>(Resource.Id.BlocInfosActivity);
            TxtInfosActivity = FindViewById<TextView>(Resource.Id.TxtInfosActivity);

            // mode
            BlocInfosMode = FindViewById<LinearLayout>(Resource.Id.BlocInfosMode);
            TxtInfosMode = FindViewById<TextView>(Resource.Id.TxtInfosMode);

            // GPS
            BlocInfosGpsState = FindViewById<LinearLayout>(Resource.Id.BlocInfosGpsState);
            TxtInfosGpsState = FindViewById<TextView>(Resource.Id.TxtInfosGpsState);

            // cid
            BlocInfosCidState = FindViewById<LinearLayout>(Resource.Id.BlocInfosCidState);
            TxtInfosCidState = FindViewById<TextView>(Resource.Id.TxtInfosCidState);

            // transfert
            BlocInfosLastSucessfullTransfert = FindViewById<LinearLayout>(Resource.Id.BlocInfosLastSucessfullTransfert);
            TxtInfosLastSucessfullTransfert = FindViewById<TextView>(Resource.Id.TxtInfosLastSucessfullTransfert);

            BtnInfosBack = FindViewById<Button>(Resource.Id.BtnInfosBack);
            #endregion

            #region AUTOVALID
            // Back and the timer both end the screen with Finish; nothing is saved, since this
            // screen only displays data.
            BtnInfosBack.Click += delegate { this.Finish(); };
            m_AutoValidTimer.Elapsed += delegate(object sender, System.Timers.ElapsedEventArgs e) { this.Finish(); };
            // AutoReset false makes the timer fire once; Interval is in milliseconds.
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
            // Releases the binding made in OnCreate. The service was bound with AutoCreate, so it
            // may stop once no client is bound and it was not also started.
            this.UnbindService(m_LocServiceConnection);
        }

        /// <summary>
        /// Copies the service state into the views in one pass. Nothing in this class calls it
        /// again after the connection, so the values are those at bind time and the duration does
        /// not tick.
        /// </summary>
        public void Refresh()
        {
            // refresh every infos contained in this screen
            // disable Mode bloc if in NO_DEP Move
            if (LocBinder.Service.CurrentTrip.Mode == Constants.MODE_NO_DEP)
            {
                // In the no-move mode the screen is titled as an activity, and the transport-mode
                // row is removed from the layout (Gone, not Invisible).
                TxtInfosTitle.Text = "Mon Activité";
                BlocInfosMode.Visibility = ViewStates.Gone;
            }
            else
            {
                TxtInfosTitle.Text = "Mon Déplacement";
                BlocInfosMode.Visibility = ViewStates.Visible;
            }

            // Start time in 24-hour HH:mm:ss form, e.g. 14:05:09.
            TxtInfosStartTime.Text = LocBinder.Service.CurrentDep.Start.ToString("HH:mm:ss");
            TimeSpan Duration = Tools.CurrentLocalDateTime() - LocBinder.Service.CurrentDep.Start;
            // Hours counts whole days too: 1 day, 2 h, 5 min, 3 s shows "26H 05Mn 03s".
            TxtInfosDuration.Text = ((int)Duration.TotalHours).ToString() + "H " + Duration.Minutes.ToString("00")  + "Mn " + Duration.Seconds.ToString("00") + "s" ;
            // Shows the destination motif once one is set, otherwise the motif the trip started
            // from.
            if (LocBinder.Service.CurrentDep.DestMotifCode != Constants.MOTIF_UNDEFINED)
            {
                TxtInfosActivity.Text = References.GetMotifText(LocBinder.Service.CurrentDep.DestMotifCode);
            }
            else
            {
                TxtInfosActivity.Text = References.GetMotifText(LocBinder.Service.CurrentDep.OriginMotifCode);
            }
            TxtInfosMode.Text = References.GetModeText(LocBinder.Service.CurrentTrip.Mode);

            // GPS and cell-id status are shown as OK or unavailable, from the two flags kept by
            // the service.
            if (LocBinder.Service.isGPSValid==true)
            {
                TxtInfosGpsState.Text =  "OK";
            }
            else
            {
                TxtInfosGpsState.Text = "Indisponible";
            }

            if (LocBinder.Service.isCIDValid == true)
            {
                TxtInfosCidState.Text =  "OK";
            }
            else
            {
                TxtInfosCidState.Text = "Indisponible";
            }

            DateTime LastTransfert = LocBinder.Service.LastSuccessfullTranfertDate;
            // DateTime.MinValue marks that no transfer has succeeded yet and is shown as a
            // placeholder. Otherwise the date is written dd/MM/yyyy and the time HH:mm in 24-hour
            // form.
            if (LastTransfert!= DateTime.MinValue)
            {
                TxtInfosLastSucessfullTransfert.Text = "Le " + LastTransfert.ToString("dd/MM/yyyy") + " à " + LastTransfert.ToString("HH:mm");
            }
            else
            {
                TxtInfosLastSucessfullTransfert.Text = "--?--";
            }
            
        }

    }
}
