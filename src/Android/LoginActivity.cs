/*
 * Lets the user sign in against the web service and records new credentials in the bound
 * LocalisationService. OnCreate registers a receiver for the quit broadcast, binds to the service
 * and wires the buttons. Validate starts an AsyncLogin that calls AUTHENTICATE off the UI thread;
 * back on the UI thread, it either finishes the screen or shows the error text. When a different
 * login succeeds, the next screen depends on whether the trip's origin motif is still invalid.
 * OnDestroy undoes the receiver registration and the binding.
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
    public class LoginActivity : Activity
    {
        private EditText InpLogin;
        private EditText InpPassword;
        private TextView TxtAuthError;
        private Button BtnValid;
        private Button BtnCancel;

        public LocalisationServiceBinder LocBinder { get; set; }
        public bool isBound { get; set; }

        private ActivityReceiver m_Receiver;
        private LocServiceConnection m_LocServiceConnection;

        /// <summary>
        /// Each Validate press builds a new task, since an AsyncTask can run only once. The login
        /// and password are copied from the fields at press time.
        /// </summary>
        private class AsyncLogin : AsyncTask
        {
            private LoginActivity m_context;
            private ProgressDialog m_Progress;
            string m_Login;
            string m_Password;
            string m_Result;

            public AsyncLogin(Context i_Context,string i_login,string i_password)
            {
                // The cast requires the Context passed in to be a LoginActivity; the task later
                // reads its binder and error view.
                m_context = (LoginActivity)i_Context;

                m_Login = i_login;
                m_Password = i_password;

            }

            protected override void OnPreExecute()
            {
                base.OnPreExecute();
                m_Progress = ProgressDialog.Show(m_context, "Identification en cours", "Veuillez patienter");
            }

            /// <summary>
            /// Any exception from the web service call is folded into the text "Erreur Connexion",
            /// so OnPostExecute handles a failed call the same way as a refused login.
            /// </summary>
            protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params)
            {
                try
                {
                    WS_MyWays.Services TheWebService = new WS_MyWays.Services();
                    m_Result = TheWebService.AUTHENTICATE(m_Login, m_Password);

                }
                catch
                {
                    m_Result = "Erreur Connexion";
                }
                return null;
            }

            protected override void OnPostExecute(Java.Lang.Object result)
            {
                base.OnPostExecute(result);

                // Only the exact string "OK" counts as success; any other reply is displayed to
                // the user as the error.
                if (m_Result == "OK")
                {
                    // on alimente le device id et le login si c'est un login different de celui deja en memoire
                    if (m_Login != m_context.LocBinder.Service.Parameters.Login)
                    {
                        // Runs only when a different login succeeds. A repeat sign-in with the
                        // stored login skips recording and navigation and just closes this screen.
                        m_context.LocBinder.Service.RecordLogin(m_Login, m_Password);

                        // si on n'a pas référencer le motif de départ , il faut que l'utilisateur l'enregistre;
                        if (m_context.LocBinder.Service.CurrentDep.OriginMotifCode == Constants.MOTIF_INVALID)
                        {
                            // An origin motif of MOTIF_INVALID sends the user to pick it first;
                            // otherwise the main menu opens.
                            m_context.StartActivity(typeof(SelectOriginActivity));
                        }
                        else
                        {
                            m_context.StartActivity(typeof(MainMenuActivity));
                        }
                    }

                    // fini !! 
                    m_Progress.Dismiss();
                    m_context.Finish();
                }
                else
                {
                    // The dialog is dismissed on failure too; each retry shows a new one.
                    m_Progress.Dismiss();
                    // Example: a network failure shows "Erreur Connexion" with the retry prompt on
                    // the next line.
                    m_context.TxtAuthError.Text = m_Result + "\r\n Veuillez réessayer\r\n";
                    m_context.TxtAuthError.Visibility = ViewStates.Visible;
                }
            }

        }

        private class LocServiceConnection : Java.Lang.Object, IServiceConnection
        {
            private LoginActivity m_Activity;

            public LocServiceConnection(LoginActivity activity)
            {
                m_Activity = activity;
            }

            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                // Unlike the info screen, a successful connection here only stores the binder;
                // nothing is refreshed.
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
        #region ACTIVITY_BROADCAST

        [BroadcastReceiver]
        class ActivityReceiver : BroadcastReceiver
        {
            /// <summary>
            /// Finishes the activity on ACTION_QUIT. The cast relies on the context being the
            /// LoginActivity that registered this receiver in OnCreate.
            /// </summary>
            public override void OnReceive(Context context, Intent intent)
            {
                switch (intent.Action)
                {
                    case IntentsCatalog.ACTION_QUIT:
                        ((Activity)context).Finish();
                        break;
                }
            }
        }

        #endregion 

        protected override void OnCreate(Bundle bundle)
        {
            base.RequestWindowFeature(WindowFeatures.NoTitle);
            
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.Login);

            #region BROADCAST

            // Quit Action
            var filter = new IntentFilter();
            filter.AddAction(IntentsCatalog.ACTION_QUIT);
            m_Receiver = new ActivityReceiver();
            // Stays registered for the activity's lifetime and is unregistered in OnDestroy, so a
            // quit broadcast closes this screen while it exists.
            RegisterReceiver(m_Receiver, filter);

            #endregion

            #region SERVICE_BINDER
            m_LocServiceConnection = new LocServiceConnection(this);

            // binds to the existing LocationService, or creates it if it doesn't exist                                                                        

            // create service if doesn't exist
            // bind it and update activity if done
            Intent locationServiceIntent = new Intent(this, typeof(LocalisationService));
            this.BindService(locationServiceIntent, m_LocServiceConnection, Bind.AutoCreate);
            #endregion

            #region UI_VIEW
            InpLogin = FindViewById<EditText>(Resource.Id.InpLogin);
            InpPassword = FindViewById<EditText>(Resource.Id.InpPassword);
            TxtAuthError = FindViewById<TextView>(Resource.Id.TxtAuthError);
            // Two line breaks, with Invisible rather than Gone, keep room for the error message so
            // the layout does not shift when it appears.
            TxtAuthError.Text = "\r\n\r\n";
            TxtAuthError.Visibility = ViewStates.Invisible;
            BtnValid = FindViewById<Button>(Resource.Id.BtnValid);
            BtnCancel = FindViewById<Button>(Resource.Id.BtnCancel);

            #endregion

            #region UI_EVENT

            BtnValid.Click += delegate
            {
                AsyncLogin MyLogIn = new AsyncLogin(this, InpLogin.Text, InpPassword.Text);
                MyLogIn.Execute();

            };
            // Cancel just closes the screen without signing in.
            BtnCancel.Click += delegate { this.Finish(); };

            #endregion
        }

        protected override void OnResume()
        {
            base.OnResume();

        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            UnregisterReceiver(m_Receiver);
            this.UnbindService(m_LocServiceConnection);
        }

    }
}
