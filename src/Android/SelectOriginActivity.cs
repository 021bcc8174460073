/*
 * Shows the list of origin motifs on a screen locked to portrait, and starts a trip record for the
 * motif the user taps. OnCreate binds to LocalisationService, sets the title, and attaches the
 * click handler and the adapter to the list. A tap made after binding vibrates, passes the motif's
 * Code to InitLocRecord, resets TripOperation to Undefined, opens MainMenuActivity and finishes
 * this screen. OnDestroy unbinds the service.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Graphics;

using MyWays.Core;

namespace MyWays.Android
{
    [Activity ( Label = "MyWays", Icon = "@drawable/icon", ScreenOrientation=global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class SelectOriginActivity : Activity
    {
        public  LocalisationServiceBinder LocBinder { get; set; }
        public  bool isBound { get; set; }
        private  ListView m_MotifsList; 
        private TextView m_Title;
        private LocServiceConnection m_LocServiceConnection;

        protected override void OnCreate(Bundle bundle)
        {
            RequestWindowFeature(WindowFeatures.NoTitle);
            
            base.OnCreate ( bundle );



            
            // Load Screen
            SetContentView ( Resource.Layout.SelectOrigin);

            // Binding to Localisation Service (because of start after boot and to share state)
            m_LocServiceConnection = new LocServiceConnection ( this );
            // Asynchronous bind: LocBinder is assigned only in OnServiceConnected, and a tap before
            // then is ignored.
            BindService ( new Intent ( this, typeof ( LocalisationService ) ) , m_LocServiceConnection,  global::Android.Content.Bind.AutoCreate ); 

            // Find origin list view
            m_Title = FindViewById<TextView>( Resource.Id.textViewTitle ); 
            m_Title.Text = "Où êtes vous ?";

            m_MotifsList = FindViewById<ListView>( Resource.Id.listViewMotifs );

            m_MotifsList.ItemClick += delegate (object sender, AdapterView.ItemClickEventArgs e)
            {
                if ( !isBound ) { return; }

                // Vibrate
                global::Android.OS.Vibrator v = (global::Android.OS.Vibrator) GetSystemService(  Context.VibratorService );
                // Gives 100 milliseconds of vibration as feedback for the tap.
                v.Vibrate(100);

                // Record Motif name in loc record
                LocBinder.Service.InitLocRecord( References.MotifsList[ e.Position ].Code );
                // Set after InitLocRecord, so whatever that call leaves in TripOperation is
                // replaced with Undefined.
                LocBinder.Service.TripOperation = Constants.TripOperations.Undefined;

                StartActivity ( typeof (MainMenuActivity));
                // Finishing removes this screen from the back stack, so going back from the main
                // menu does not return to the motif choice.
                Finish();
            };

            // The adapter and the click handler share References.MotifsList, so each row position
            // matches its entry in the list.
            m_MotifsList.Adapter = new MotifListAdapter( this, References.MotifsList );
        }
        protected override void OnResume()
        {
            base.OnResume();
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            UnbindService ( m_LocServiceConnection );
        }
        private class LocServiceConnection : Java.Lang.Object, IServiceConnection
        {
            private SelectOriginActivity m_Activity;

            public LocServiceConnection(SelectOriginActivity activity)
            {
                m_Activity = activity;
            }

            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                LocalisationServiceBinder binder = service as LocalisationServiceBinder;
                if (binder != null)
                {
                    m_Activity.LocBinder = binder;
                    // Nothing is loaded when the service connects; the binder is used only when a
                    // motif is tapped.
                    m_Activity.isBound = true;
                }
            }

            public void OnServiceDisconnected(ComponentName name)
            {
                // Clears only the flag, so taps made after a disconnect are ignored until the
                // service reconnects.
                m_Activity.isBound = false;
            }
        }
    }
}
