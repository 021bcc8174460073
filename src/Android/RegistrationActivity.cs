/*
 * Drives a sign-up screen: it wires the form fields, validates what the user typed, sends it to a
 * web service in the background, and shows either the error or the next screen. OnCreate binds to
 * LocalisationService through LocServiceConnection, which fills LocBinder once the connection is
 * made. The Valid button starts an AsyncRegister. Its OnPreExecute validates on the UI thread,
 * DoInBackground calls REGISTER only if validation passed, and OnPostExecute reads the shared
 * m_Result to decide what happens next. CheckDate is shared by the birth-year field handlers and
 * the validation step, so both turn a two-digit year into a four-digit one the same way.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Text.Style;

namespace MyWays.Android
{
    //=============================================================================================================================
    //>
    //> Registration Activity
    //>
    //=============================================================================================================================

    [Activity(Label = "MyWays")]
    public class RegistrationActivity : Activity
    {
        // Controls
        EditText InpLogin;
        EditText InpBirthYear;
        EditText InpMail;
        EditText InpPassword;
        EditText InpConfirmPassword;
        TextView TxtError;
        Button BtnValid, BtnCancel;
        /// <summary>
        /// Stays null until OnServiceConnected runs. OnPostExecute dereferences it on a successful
        /// registration.
        /// </summary>
        public LocalisationServiceBinder LocBinder { get; set; }
        /// <summary>
        /// Set true on connect and false on disconnect by LocServiceConnection.
        /// </summary>
        public bool isBound { get; set; }
        /// <summary>
        /// Kept in a field so OnDestroy can unbind the same connection object that was bound.
        /// </summary>
        LocServiceConnection m_LocConnection;

        //-------------------------------------------------------------------------------------------------------------------------
        protected override void OnCreate(Bundle bundle)
        {
            // Android requires window features to be requested before content is added, so this
            // call must come before SetContentView.
            RequestWindowFeature(WindowFeatures.NoTitle);

            base.OnCreate(bundle);

            // Establish view from .axml file
            SetContentView(Resource.Layout.Registration);

            m_LocConnection = new LocServiceConnection(this);
            // AutoCreate starts the service if it is not running. The binder arrives later through
            // the connection callback, not during this call.
            BindService(new Intent(this, typeof(LocalisationService)), m_LocConnection, Bind.AutoCreate);

            InpLogin = FindViewById<EditText>(Resource.Id.INP_LOGIN);
            // Each field's editor action follows one pattern: move focus to the next field if it
            // is still empty, otherwise hide the soft keyboard.
            InpLogin.EditorAction += (sender, e) =>
            {
                // InpBirthYear is assigned further down in OnCreate. That is safe because this
                // handler only runs on user input, after OnCreate has finished.
                if (InpBirthYear.Text == "")
                {
                    InpBirthYear.RequestFocus();
                    return;
                }
                // Hides the keyboard because the next field already holds text, so nothing needs
                // typing.
                global::Android.Views.InputMethods.InputMethodManager l_inputManager = (global::Android.Views.InputMethods.InputMethodManager)GetSystemService(Context.InputMethodService);
                l_inputManager.HideSoftInputFromWindow(InpLogin.WindowToken, global::Android.Views.InputMethods.HideSoftInputFlags.None);
            };

            InpBirthYear = FindViewById<EditText>(Resource.Id.INP_BIRTHYEAR);
            InpBirthYear.EditorAction += (sender, e) =>
            {
                // A valid year is rewritten in its four-digit form before moving on; for example,
                // "85" becomes "1985".
                int l_BirthYear = CheckDate(InpBirthYear.Text);
                if (l_BirthYear > 0)
                {
                    InpBirthYear.Text = String.Format("{0:0000}", l_BirthYear);
                    if (InpMail.Text == "")
                    {
                        InpMail.RequestFocus();
                        return;
                    }
                    global::Android.Views.InputMethods.InputMethodManager l_inputManager = (global::Android.Views.InputMethods.InputMethodManager)GetSystemService(Context.InputMethodService);
                    l_inputManager.HideSoftInputFromWindow(InpBirthYear.WindowToken, global::Android.Views.InputMethods.HideSoftInputFlags.None);
                }
                else
                {
                    // An invalid or non-numeric year keeps focus here, so the user cannot advance
                    // past it with the editor action.
                    InpBirthYear.RequestFocus();
                }
            };
            // Runs on both gaining and losing focus. Valid text is normalised, and invalid text is
            // left as typed for OnPreExecute to reject.
            InpBirthYear.FocusChange += (sender, e) =>
            {
                int l_BirthYear = CheckDate(InpBirthYear.Text);
                if (l_BirthYear > 0)
                {
                    InpBirthYear.Text = String.Format("{0:0000}", l_BirthYear);
                }
            };

            InpMail = FindViewById<EditText>(Resource.Id.INP_MAIL);
            InpMail.EditorAction += (sender, e) =>
            {
                if (InpPassword.Text == "")
                {
                    InpPassword.RequestFocus();
                    return;
                }
                global::Android.Views.InputMethods.InputMethodManager l_inputManager = (global::Android.Views.InputMethods.InputMethodManager)GetSystemService(Context.InputMethodService);
                l_inputManager.HideSoftInputFromWindow(InpMail.WindowToken, global::Android.Views.InputMethods.HideSoftInputFlags.None);
            };

            InpPassword = FindViewById<EditText>(Resource.Id.INP_PASSWORD);
            InpPassword.EditorAction += (sender, e) =>
            {
                if (InpConfirmPassword.Text == "")
                {
                    InpConfirmPassword.RequestFocus();
                    return;
                }
                global::Android.Views.InputMethods.InputMethodManager l_inputManager = (global::Android.Views.InputMethods.InputMethodManager)GetSystemService(Context.InputMethodService);
                l_inputManager.HideSoftInputFromWindow(InpPassword.WindowToken, global::Android.Views.InputMethods.HideSoftInputFlags.None);
            };

            InpConfirmPassword = FindViewById<EditText>(Resource.Id.INP_CONFIRMPASS);
            // The last field has no next field, so it only hides the keyboard.
            InpConfirmPassword.EditorAction += (sender, e) =>
            {
                global::Android.Views.InputMethods.InputMethodManager l_inputManager = (global::Android.Views.InputMethods.InputMethodManager)GetSystemService(Context.InputMethodService);
                l_inputManager.HideSoftInputFromWindow(InpConfirmPassword.WindowToken, global::Android.Views.InputMethods.HideSoftInputFlags.None);
            };

            TxtError = FindViewById<TextView>(Resource.Id.TXT_ERROR);
            // The error view starts hidden. RefreshError and OnPostExecute later set both its text
            // and its visibility.
            TxtError.Text = "\r\n\r\n";
            TxtError.Visibility = ViewStates.Gone;

            BtnValid = FindViewById<Button>(Resource.Id.BTN_VALID);
            // A new task is built on every click, because an Android AsyncTask can be executed
            // only once. The field values are captured at click time.
            BtnValid.Click += delegate
            {
                AsyncRegister l_Register = new AsyncRegister(this, InpLogin.Text, InpBirthYear.Text, InpMail.Text, InpPassword.Text, InpConfirmPassword.Text);
                l_Register.Execute();
            };

            BtnCancel = FindViewById<Button>(Resource.Id.BTN_CANCEL);
            BtnCancel.Click += delegate
            {
                Finish();
            };
        }

        //-------------------------------------------------------------------------------------------------------------------------
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Pairs with BindService in OnCreate.
            UnbindService(m_LocConnection);
        }

        //-------------------------------------------------------------------------------------------------------------------------
        public void RefreshError(string i_Message)
        {
            // Trims the text, and hides the view when the message is empty or only whitespace. A
            // null message throws.
            TxtError.Text = i_Message.Trim();
            if (i_Message.Trim() != "")
            {
                TxtError.Visibility = ViewStates.Visible;
            }
            else
            {
                TxtError.Visibility = ViewStates.Gone;
            }
        }

        //-------------------------------------------------------------------------------------------------------------------------
        private class AsyncRegister : AsyncTask
        {
            // Private Data Members

            // Private Data Members - Controls
            RegistrationActivity m_context;
            /// <summary>
            /// Shown at the end of OnPreExecute and dismissed on both branches of OnPostExecute.
            /// </summary>
            ProgressDialog m_Progress;

            // Private data Members - Records
            string m_Login;
            string m_BirthYear;
            string m_Mail;
            string m_Password;
            string m_Confirmation;

            // Private Data Member - Work
            private string m_Result;

            //---------------------------------------------------------------------------------------------------------------------
            public AsyncRegister(Context i_Context, string i_Login, string i_BirthYear, string i_Mail, string i_password, string i_Confirmation)
            {
                // The context must be a RegistrationActivity; any other Context throws
                // InvalidCastException here.
                m_context = (RegistrationActivity)i_Context;
                m_Login = i_Login;
                m_BirthYear = i_BirthYear;
                m_Mail = i_Mail;
                m_Password = i_password;
                m_Confirmation = i_Confirmation;
            }

            //---------------------------------------------------------------------------------------------------------------------
            protected override void OnPreExecute()
            {
                base.OnPreExecute();

                // An empty m_Result means the input is valid. The checks run in a fixed order, and
                // only the first failure is reported: login, password, mail present, mail format,
                // birth year present, confirmation match, then year range.
                m_Result = "";
                if (m_Login.Trim() == "")
                {
                    m_Result = "Saisie Invalide" + "\r\n" + "Le Login ne doit pas être vide";
                }
                else if (m_Password.Trim() == "")
                {
                    m_Result = "Saisie Invalide" + "\r\n" + "Le mot de passe ne doit pas être vide";
                }
                else if (m_Mail.Trim() == "")
                {
                    m_Result = "Saisie Invalide" + "\r\n" + "L'adresse mail doit être renseignée";
                }
                else if (IsMailValid(m_Mail.Trim()) == false)
                {
                    m_Result = "Saisie Invalide" + "\r\n" + "L'adresse mail est incorrecte";
                }
                else if (m_BirthYear.Trim() == "")
                {
                    m_Result = "Saisie Invalide" + "\r\n" + "L'année de naissance doit être renseignée";
                }
                else if (m_Password.Trim() != m_Confirmation.Trim())
                {
                    m_Result = "Saisie Invalide" + "\r\n" + "Le mot de passe n'est pas identique à la confirmation";
                }
                else
                {
                    // For example, "07" gives 2007 and "1850" gives -1. Non-numeric text also
                    // gives -1 and is rejected here.
                    int l_TmpBirthYear = CheckDate(m_BirthYear);
                    if (l_TmpBirthYear < 0)
                    {
                        m_Result = "Saisie Invalide" + "\r\n" + "Année de naissance incorrecte";
                    }
                    else
                    {
                        // The normalised year, not the raw text, is what gets sent to REGISTER.
                        m_BirthYear = String.Format("{0:0000}", l_TmpBirthYear);
                    }
                }

                // The dialog is shown even when validation failed. DoInBackground then does
                // nothing, and OnPostExecute dismisses it and shows the message.
                m_Progress = ProgressDialog.Show(m_context, "Enregistrement en cours", "Veuillez patienter");
            }

            //---------------------------------------------------------------------------------------------------------------------
            protected override Java.Lang.Object DoInBackground(Java.Lang.Object[] @params)
            {
                // The web service is called only when validation left m_Result empty. Otherwise
                // the validation message passes straight through to OnPostExecute.
                if (m_Result == "")
                {
                    try
                    {
                        WS_MyWays.Services l_ws = new WS_MyWays.Services();
                        // The returned string becomes m_Result. Only the exact value "OK" is
                        // treated as success afterwards.
                        m_Result = l_ws.REGISTER(m_Login, m_Password, m_BirthYear, m_Mail);
                    }
                    catch
                    {
                        // Every exception from creating or calling the service is reported as the
                        // same connection error.
                        m_Result = "Erreur Connexion";                        
                    }
                }
                // The outcome travels through m_Result rather than through the return value.
                return null;
            }

            //---------------------------------------------------------------------------------------------------------------------
            // When done, update the progress dialog and notify the container Activity
            protected override void OnPostExecute(Java.Lang.Object result)
            {
                base.OnPostExecute(result);
                if (m_Result == "OK")
                {
                    m_context.TxtError.Visibility = ViewStates.Gone;
                    // Credentials are recorded, and the disclaimer screen opened, only when the
                    // login differs from the one stored in the service parameters. Re-registering
                    // the stored login just closes this screen.
                    if (m_Login != m_context.LocBinder.Service.Parameters.Login)
                    {
                        m_context.LocBinder.Service.RecordLogin(m_Login, m_Password);
                        m_context.StartActivity(typeof(RegistrationDisclaimerACtivity));
                    }
                    // The dialog is dismissed before Finish so it does not outlive its activity
                    // window.
                    m_Progress.Dismiss();
                    m_context.Finish();
                }
                else
                {
                    m_Progress.Dismiss();
                    // Any non-"OK" text, whether a validation message, a service reply or the
                    // connection error, is shown followed by a retry prompt.
                    m_context.TxtError.Text = m_Result + "\r\n" + " Veuillez réessayer" + "\r\n";
                    m_context.TxtError.Visibility = ViewStates.Visible;
                }
            }

            //---------------------------------------------------------------------------------------------------------------------
            private bool IsMailValid(string i_Address)
            {
                try
                {
                    Regex l_EmailRegex = new Regex(@"^[\w-]+([.+][\w-]+)*@([\w-]+\.)+[\w-]+$");
                    return l_EmailRegex.IsMatch(i_Address);
                }
                catch
                {
                    // Any exception from the regex is reported as an invalid address.
                    return (false);
                }
            }
        }

        //-------------------------------------------------------------------------------------------------------------------------
        class LocServiceConnection : Java.Lang.Object, IServiceConnection
        {
            RegistrationActivity m_Activity;
            public LocServiceConnection(RegistrationActivity activity)
            {
                m_Activity = activity;
            }
            public void OnServiceConnected(ComponentName name, global::Android.OS.IBinder service)
            {
                // A binder of any other type is ignored, which leaves LocBinder unset and isBound
                // false.
                LocalisationServiceBinder l_Binder = service as LocalisationServiceBinder;
                if (l_Binder == null)
                {
                    return;
                }
                m_Activity.LocBinder = l_Binder;
                m_Activity.isBound = true;
            }
            public void OnServiceDisconnected(ComponentName name)
            {
                // LocBinder keeps its old reference after a disconnect; only the flag changes.
                m_Activity.isBound = false;
            }
        }


        //-------------------------------------------------------------------------------------------------------------------------
        public static int CheckDate(string i_NumText)
        {
            try
            {
                // Empty or non-numeric text throws FormatException, and a value outside the int
                // range throws OverflowException; both end in the catch and return -1.
                int l_Num = Convert.ToInt32(i_NumText);
                if (l_Num < 0)
                {
                    return (-1);
                }
                // Years 0–9 map to 2000–2009 and 10–99 map to 1900–1999. For example, 5 gives 2005
                // and 42 gives 1942.
                if (l_Num >= 0 && l_Num < 10)
                {
                    l_Num = 2000 + l_Num;
                }
                else if (l_Num >= 10 && l_Num < 100)
                {
                    l_Num = 1900 + l_Num;
                }
                else if (l_Num < 1900 || l_Num > DateTime.Now.Year)
                {
                    // Values from 100 to 1899, and years after the current one, are rejected.
                    // Four-digit years from 1900 to the current year pass unchanged.
                    l_Num = -1;
                }
                return(l_Num);
            }
            catch
            {
                // Every conversion failure lands here, so callers only need to test for a negative
                // result.
                return (-1);
            }
        }
    }

}
