/*
 * Lets the user choose between the registration screen and the login screen, and offers a Back
 * button that finishes this screen. OnCreate binds to LocalisationService and wires the three
 * buttons. Once the connection class receives the binder, it sets isBound and calls Refresh, which
 * hides Back while the stored login is blank and shows it otherwise. OnDestroy undoes the binding.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Graphics;

namespace MyWays.Android
{
    [Activity(Label = "MyWays")]
    public class SelectLoginRegisterActivity : Activity
    {
        public  LocalisationServiceBinder LocBinder { get; set; }
        public  bool isBound { get; set; }
        private Button m_BtnRegister;
        private Button m_BtnConnect;
        private Button m_BtnBack;
        private LocServiceConnection m_LocServiceConnection;


        protected override void OnCreate(Bundle bundle)
        {
            RequestWindowFeature(WindowFeatures.NoTitle);
            
            base.OnCreate(bundle);
            
            // Load Screen
            SetContentView( Resource.Layout.SelectLogOrRegister );

            // Binding to Localisation Service (because of start after boot and to share state)
            m_LocServiceConnection = new LocServiceConnection( this );
            BindService( new Intent( this, typeof(LocalisationService) ), m_LocServiceConnection, global::Android.Content.Bind.AutoCreate ); 

            m_BtnRegister = FindViewById<Button>( Resource.Id.BtnRegister );
            // This screen does not finish here, so it stays on the back stack beneath the
            // registration or login screen.
            m_BtnRegister.Click += delegate { StartActivity( typeof( RegistrationActivity ) ); };

            m_BtnConnect = FindViewById<Button>( Resource.Id.BtnConnect );
            m_BtnConnect.Click += delegate { StartActivity( typeof( LoginActivity ) ); };

            m_BtnBack = FindViewById<Button>( Resource.Id.BtnBack );
            m_BtnBack.Click += delegate { Finish(); };
                }
        protected override void OnResume()
        {
            base.OnResume();
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            UnbindService( m_LocServiceConnection );
        }
        public void Refresh()
        {
            // Before the service connects this does nothing, so Back keeps the layout's initial
            // visibility until then.
            if ( isBound )
            {
                // Trim makes a login of only spaces count as blank, so "  " hides Back. Gone also
                // removes the button's layout space.
                if ( LocBinder.Service.Parameters.Login.Trim() == "" )
                    m_BtnBack.Visibility = ViewStates.Gone;
                else
                    m_BtnBack.Visibility = ViewStates.Visible;

            }
        }
        private class LocServiceConnection : Java.Lang.Object, IServiceConnection
        {
            private SelectLoginRegisterActivity m_Activity;

            public LocServiceConnection(SelectLoginRegisterActivity activity)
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
                    // Refresh runs here because this is the first point at which Parameters can be
                    // read.
                    m_Activity.Refresh();
                }
            }

            public void OnServiceDisconnected(ComponentName name)
            {
                // Clears only the flag; Refresh then leaves Back as it last was.
                m_Activity.isBound = false;
            }
        }
    }
}
