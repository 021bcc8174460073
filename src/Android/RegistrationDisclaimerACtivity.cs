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
        protected override void OnCreate(Bundle bundle)
        {
            RequestWindowFeature(WindowFeatures.NoTitle);

            base.OnCreate(bundle);

            SetContentView(Resource.Layout.RegistrationDisclaimer);
            
            // Gérer le underline ici puisqu'il n'existe pas dans les propriétés de l'objet sous Android

            TextView l_TxtClic = FindViewById<TextView>(Resource.Id.TXT_LNK_PAVE);
            SpannableString l_TmpMessage = new SpannableString(l_TxtClic.Text);
            l_TmpMessage.SetSpan(new UnderlineSpan(), 0, l_TmpMessage.Length(), 0);
            l_TxtClic.TextFormatted = l_TmpMessage;

            System.Timers.Timer l_Timer = new System.Timers.Timer();

            // Hook up an event handler for the Elapsed event
            l_Timer.Elapsed += (object sender, System.Timers.ElapsedEventArgs e) =>
            {
                l_Timer.Stop();
                l_Timer.Enabled = false;
                StartActivity(typeof(MainMenuActivity));
                Finish();
            };

            l_Timer.AutoReset = false;
            l_Timer.Interval = 5000;        // Sleep until elapsed event
            l_Timer.Enabled = true;
            l_Timer.Start();
        }
    }
}
