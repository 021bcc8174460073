/*
 * Edits the localisation service's parameters through a screen of text fields and two toggles.
 * OnCreate binds to LocalisationService and wires the controls. When the private connection class
 * receives the binder, it stores it, sets isBound and calls LoadFromParams to fill the fields. The
 * Valid button parses each field, copies the non-zero values and both toggle flags into the
 * service's Parameters, calls SaveParameters and closes the screen, while Cancel closes it without
 * writing anything. The binding lasts until OnDestroy unbinds it.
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
    public class ParamsActivity : Activity
    {
        /// <summary>
        /// Set only by the connection callback and null until then, so the Valid handler reads it
        /// only after checking isBound.
        /// </summary>
        public  LocalisationServiceBinder LocBinder { get; set; }
        public  bool isBound { get; set; }
        /// <summary>
        /// Mirrors ToggleMvtAlert's checked state; LoadFromParams and the CheckedChange handler
        /// write it, and the Valid handler reads it.
        /// </summary>
        private bool m_AlertMvt =  false ;
        /// <summary>
        /// Mirrors ToggleTransfertAuto in the same way as m_AlertMvt does for the other toggle.
        /// </summary>
        private bool m_TransfertAuto = false ;
        private TextView    TxtParamLogin = null;
        private TextView    TxtParamAlertMvt = null;
        private TextView    TxtParamTransfertAuto = null;
        private EditText    EditParamLocPeriod = null;
        private EditText    EditParamMvtDephThresold = null;
        private EditText    EditParamNbRetry = null;
        private EditText    EditParamRetryPeriod = null;
        private EditText    EditParamStopSpeedThresold = null;
        private EditText    EditParamTransfertPeriod = null;
        private Button      BtnParamCancel = null;
        private Button      BtnParamValid = null;
        private ToggleButton ToggleMvtAlert = null;
        private ToggleButton ToggleTransfertAuto = null;
        private LocServiceConnection m_LocServiceConnection = null;

        protected override void OnCreate(Bundle bundle)
        {
            // Must come before SetContentView, because Android rejects window features requested
            // after content has been added.
            RequestWindowFeature(WindowFeatures.NoTitle);
            
            base.OnCreate( bundle );
            
            // Load Screen
            SetContentView( Resource.Layout.Parameters );

            // Binding to Localisation Service (because of start after boot and to share state)
            m_LocServiceConnection = new LocServiceConnection( this );
            // Binding is asynchronous and AutoCreate starts the service if needed, so LocBinder is
            // still null here and the fields stay empty until OnServiceConnected calls
            // LoadFromParams.
            BindService( new Intent( this, typeof(LocalisationService) ), m_LocServiceConnection, global::Android.Content.Bind.AutoCreate ); 

            TxtParamLogin = FindViewById<TextView>( Resource.Id.txtParamLogin );

            EditParamLocPeriod = FindViewById<EditText>( Resource.Id.EditParamLocPeriod );

            EditParamMvtDephThresold = FindViewById<EditText>( Resource.Id.EditParamMvtDephThresold );

            EditParamNbRetry = FindViewById<EditText>( Resource.Id.EditParamNbRetry );

            EditParamRetryPeriod = FindViewById<EditText>( Resource.Id.EditParamRetryPeriod );

            EditParamStopSpeedThresold = FindViewById<EditText>( Resource.Id.EditParamStopSpeedThresold );

            EditParamTransfertPeriod = FindViewById<EditText>( Resource.Id.EditParamTransfertPeriod );

            ToggleMvtAlert = FindViewById<ToggleButton>( Resource.Id.ToggleParamMvtAlert );
            // Setting Checked from LoadFromParams also raises this when the state changes, so the
            // field and the toggle always end up equal.
            ToggleMvtAlert.CheckedChange +=  delegate { m_AlertMvt = ToggleMvtAlert.Checked; };

            ToggleTransfertAuto = FindViewById<ToggleButton>( Resource.Id.toggleParamTransfertAuto );
            ToggleTransfertAuto.CheckedChange += delegate { m_TransfertAuto = ToggleTransfertAuto.Checked; };

            BtnParamValid = FindViewById<Button>( Resource.Id.BtnValid );
            BtnParamValid.Click += delegate  
            {
                // Nothing is written before the service has connected and filled the fields.
                if ( !isBound ) { return; }

                Int32 l_Value;

                // Empty or non-numeric text gives 0, and 0 means the parameter is left unchanged:
                // "" or "abc" keeps the current period, while "30" sets it to 30.
                l_Value = ParseIntOrZero(EditParamLocPeriod.Text);
                // The extra comparison only skips writing a value that is already set; the other
                // numeric fields are written whenever their value is non-zero.
                if  ( ( l_Value != 0 ) && ( l_Value != LocBinder.Service.Parameters.LocalisationPeriod ) )
                    LocBinder.Service.Parameters.LocalisationPeriod = l_Value;

                l_Value = ParseIntOrZero(EditParamStopSpeedThresold.Text);
                if ( l_Value != 0 ) 
                    LocBinder.Service.Parameters.StopSpeedThresold = l_Value;

                l_Value = ParseIntOrZero(EditParamMvtDephThresold.Text);
                if (l_Value != 0) 
                    LocBinder.Service.Parameters.MvtDistanceThresold = l_Value;

                l_Value = ParseIntOrZero(EditParamTransfertPeriod.Text);
                if (l_Value != 0) 
                    LocBinder.Service.Parameters.TransfertPeriod= l_Value;

                l_Value = ParseIntOrZero(EditParamNbRetry.Text);
                if (l_Value != 0) 
                    LocBinder.Service.Parameters.TransfertNbRetry = l_Value;

                l_Value = ParseIntOrZero(EditParamRetryPeriod.Text);
                if (l_Value != 0) 
                    LocBinder.Service.Parameters.TransfertRetryPeriod = l_Value;

                // Both flags are always written, unlike the numeric fields, because false is a
                // meaningful value rather than a "keep" marker.
                LocBinder.Service.Parameters.AutomaticTransfert = m_TransfertAuto;
                LocBinder.Service.Parameters.MovmentDetectionAlert = m_AlertMvt;

                // Called after every assignment, so everything the form changed is saved in one
                // call before the screen closes.
                LocBinder.Service.SaveParameters();

                Finish();
            };

            BtnParamCancel = FindViewById<Button>( Resource.Id.BtnCancel );
            BtnParamCancel.Click += delegate { Finish(); };
        }
        /// <summary>
        /// Returns 0 for null, empty, non-numeric or out-of-range text such as "99999999999", and
        /// also for "0" itself, so callers cannot tell these cases apart.
        /// </summary>
        private static Int32 ParseIntOrZero(string text)
        {
            Int32 value;
            return Int32.TryParse(text, out value) ? value : 0;
        }
        protected override void OnResume()
        {
            base.OnResume();
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Releases the connection made in OnCreate; the same connection object must be passed
            // here.
            UnbindService( m_LocServiceConnection );
        }
        /// <summary>
        /// Copies the service's current Parameters into the controls. It needs LocBinder, so it is
        /// called from OnServiceConnected once LocBinder has been assigned.
        /// </summary>
        public void LoadFromParams()
        {
            TxtParamLogin.Text               = LocBinder.Service.Parameters.Login;
            EditParamLocPeriod.Text          = LocBinder.Service.Parameters.LocalisationPeriod.ToString();
            EditParamMvtDephThresold.Text    = LocBinder.Service.Parameters.MvtDistanceThresold.ToString();
            EditParamNbRetry.Text            = LocBinder.Service.Parameters.TransfertNbRetry.ToString();
            EditParamRetryPeriod.Text        = LocBinder.Service.Parameters.TransfertRetryPeriod.ToString();
            EditParamStopSpeedThresold.Text  = LocBinder.Service.Parameters.StopSpeedThresold.ToString();
            EditParamTransfertPeriod.Text    = LocBinder.Service.Parameters.TransfertPeriod.ToString();

            m_TransfertAuto = LocBinder.Service.Parameters.AutomaticTransfert;
            m_AlertMvt = LocBinder.Service.Parameters.MovmentDetectionAlert;

            ToggleMvtAlert.Checked      = m_AlertMvt;
            ToggleTransfertAuto.Checked = m_TransfertAuto;

        }
        /// <summary>
        /// Receives the bind callbacks for the activity passed to its constructor and writes that
        /// activity's LocBinder and isBound.
        /// </summary>
        private class LocServiceConnection : Java.Lang.Object, IServiceConnection
        {
            private ParamsActivity m_Activity;

            public LocServiceConnection(ParamsActivity activity)
            {
                m_Activity = activity;
            }

            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                // The as-cast gives null for any other binder type; in that case nothing is set,
                // and Valid stays inert.
                LocalisationServiceBinder binder = service as LocalisationServiceBinder;
                if (binder != null)
                {
                    m_Activity.LocBinder = binder;
                    m_Activity.isBound = true;
                    m_Activity.LoadFromParams();
                }
            }

            public void OnServiceDisconnected(ComponentName name)
            {
                // Only clears the flag; LocBinder keeps its old reference, but Valid checks
                // isBound before using it.
                m_Activity.isBound = false;
            }
        }
    }
}
