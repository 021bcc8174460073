using System.Timers;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Net;
using Android.Text;
using Android.Text.Style;

namespace MyWays.Android
{
    [Activity(Label = "MyWays", Icon = "@drawable/icon", ScreenOrientation = ScreenOrientation.Portrait)]
    public class RegistrationDisclaimerACtivity : Activity
    {
        private System.Timers.Timer m_Timer = new System.Timers.Timer();

        protected override void OnCreate(Bundle bundle)
        {
            // Must come before base.OnCreate and SetContentView, or Android throws.
            RequestWindowFeature(WindowFeatures.NoTitle);

            base.OnCreate(bundle);

            SetContentView(Resource.Layout.RegistrationDisclaimer);
            
            // Gérer le underline ici puisqu'il n'existe pas dans les propriétés de l'objet sous Android

            TextView l_TxtClic = FindViewById<TextView>(Resource.Id.TXT_LNK_PAVE);
            SpannableString l_TmpMessage = new SpannableString(l_TxtClic.Text);
            // The underline spans the whole text, from 0 to its length.
            l_TmpMessage.SetSpan(new UnderlineSpan(), 0, l_TmpMessage.Length(), 0);
            l_TxtClic.TextFormatted = l_TmpMessage;

            // Hook up an event handler for the Elapsed event
            m_Timer.Elapsed += (object sender, System.Timers.ElapsedEventArgs e) =>
            {
                // Elapsed fires on a thread-pool thread, not the UI thread.
                m_Timer.Stop();
                m_Timer.Enabled = false;
                StartActivity(typeof(MainMenuActivity));
                Finish();
            };

            // AutoReset false makes the timer fire once, 5000 ms after start.
            m_Timer.AutoReset = false;
            m_Timer.Interval = 5000;        // Sleep until elapsed event
            m_Timer.Enabled = true;
            m_Timer.Start();
        }

        // Leaving the screen before the delay cancels the move to the main menu.
        protected override void OnDestroy()
        {
            base.OnDestroy();
            m_Timer.Stop();
        }
    }
}
