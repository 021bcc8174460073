/*
 * Asks the user to confirm a data transfer and runs it through the bound LocalisationService. Yes
 * starts an AsyncTransfert that shows a progress dialog and calls DataTransfert(false) off the UI
 * thread. Back on the UI thread, it either finishes the screen or turns the title into a red
 * failure message and asks to retry; No closes the screen. Binding happens in OnCreate and is
 * released in OnDestroy.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace MyWays.Android
{
    [Activity(Label = "MyWays", Icon = "@drawable/icon", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class TransfertActivity : Activity
    {
        #region DATA_DEFINITON

        private TextView TxtTitle;
        private TextView TxtConfirm;
        private Button BtnYes;
        private Button BtnNo;

        public LocalisationServiceBinder LocBinder { get; set; }
        public bool isBound { get; set; }

        private LocServiceConnection m_LocServiceConnection;

        #endregion

        #region INTERNAL_CLASSES

        private class AsyncTransfert : AsyncTask
        {
            private ProgressDialog m_Progress;
            private TransfertActivity m_context;
            /// <summary>
            /// Carries the service's success flag from DoInBackground to OnPostExecute, which
            /// AsyncTask runs in that order.
            /// </summary>
            private bool m_IsDone;

            public AsyncTransfert(TransfertActivity i_Context)
                : base()
            {
                m_context = i_Context;
            }

            protected override void OnPreExecute()
            {
                base.OnPreExecute();
                // Shown on the UI thread before the background work starts; both outcomes dismiss
                // it in OnPostExecute.
                m_Progress = ProgressDialog.Show(m_context, "Transfert en cours", "Veuillez patienter");
            }

            /// <summary>
            /// Uses the bound service; Yes is ignored until LocBinder is set.
            /// </summary>
            protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params)
            {
                // demande le transfert normal  (force == false)
                m_IsDone = m_context.LocBinder.Service.DataTransfert(false);
                
                // The task returns no value; the outcome travels in m_IsDone instead.
                return null;
            }

            protected override void OnPostExecute(Java.Lang.Object result)
            {
                base.OnPostExecute(result);

                // si on a reussi a transferer on quitte
                if (m_IsDone)
                {
                    m_Progress.Dismiss();
                    m_context.Finish();
                }
                else    // sinon on affiche un message
                {
                    // On failure the dialog is dismissed and Yes stays active. Each press builds a
                    // new task, since an AsyncTask executes once.
                    m_Progress.Dismiss();
                    // The Color arguments are red, green, blue and alpha, giving opaque red for
                    // the failure title.
                    m_context.TxtTitle.SetTextColor(new global::Android.Graphics.Color(255,0,0,255));
                    m_context.TxtTitle.Text = "ECHEC TRANSFERT";
                    // The title and prompt keep their failure text for the rest of the screen's
                    // life; a later success simply closes the screen.
                    m_context.TxtConfirm.Text = "Voulez vous essayer à nouveau ?";
                }
            }
        }

        private class LocServiceConnection : Java.Lang.Object, IServiceConnection
        {
            private TransfertActivity m_Activity;

            public LocServiceConnection(TransfertActivity activity)
            {
                m_Activity = activity;
            }

            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                // A binder of another type is ignored, leaving isBound false so Yes does nothing.
                LocalisationServiceBinder binder = service as LocalisationServiceBinder;
                if (binder != null)
                {
                    m_Activity.LocBinder = binder;
                    m_Activity.isBound = true;
                }
            }

            public void OnServiceDisconnected(ComponentName name)
            {
                // Clearing the flag makes Yes ignore presses while the service is disconnected.
                m_Activity.isBound = false;
            }
        }

        #endregion

        protected override void OnCreate(Bundle bundle)
        {
            base.RequestWindowFeature(WindowFeatures.NoTitle);
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.Transfert);

            m_LocServiceConnection = new LocServiceConnection(this);
            Intent locationServiceIntent = new Intent(this, typeof(LocalisationService));
            // AutoCreate starts the service if needed; the binder arrives later via
            // LocServiceConnection.
            this.BindService(locationServiceIntent, m_LocServiceConnection, Bind.AutoCreate);

            #region UI_VIEW

            TxtTitle = FindViewById<TextView>(Resource.Id.TxtTransfertTitle);
            TxtConfirm = FindViewById<TextView>(Resource.Id.TxtConfirmation);
            BtnYes = FindViewById<Button>(Resource.Id.BtnConfirmationYes);

            // FindViewById returns null when the layout has no view with that id, so each handler
            // is attached only if its button exists.
            if (BtnYes != null)
            {
                BtnYes.Click += delegate
                {
                    if (!isBound) { return; }
                    AsyncTransfert MyTransfert = new AsyncTransfert(this);
                    MyTransfert.Execute();
                };
            }

            BtnNo = FindViewById<Button>(Resource.Id.BtnTransfertNo);

            if (BtnNo != null)
            {
                // No closes the screen without transferring.
                BtnNo.Click += delegate
                {
                    this.Finish();
                };
            }

            #endregion
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Pairs with the BindService call in OnCreate.
            this.UnbindService(m_LocServiceConnection);
        }

    }
}
