/*
 * Runs as a sticky Android service that samples GPS and GSM cell data on a timer, appends text
 * records to a log kept in shared preferences, detects when the user starts or stops moving, and
 * uploads that log through a web service. OnStartCommand restores the persisted parameters and
 * current state, subscribes to GPS and arms two one-shot timers. The location timer drives
 * LocalisationAnalyser, which takes a sample with GetLoc and may call SwitchToMvt or
 * SwitchToNoDep. The transfer timer drives DataTransfert, which rearms itself through
 * ResetTransfertTimer. All log writes lock m_LocRecordEditor, and UpdateCurrentRecord persists the
 * current travel, trip and location.
 */
using System;
using System.Linq;
using System.Text;
using System.Timers;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Locations;
using Android.Telephony;
using Android.Telephony.Gsm;
using System.Threading;
using Android.Support.V4.App;

using MyWays.Core;

namespace MyWays.Android
{
    /// <summary>
    /// Implements ILocationListener so the LocationManager pushes fixes into OnLocationChanged.
    /// Analysis happens only on timer ticks, never in that callback.
    /// </summary>
    [Service]
    public class LocalisationService : Service, ILocationListener
    {
        /// <summary>
        /// Both timers are one-shot (AutoReset false). The location timer is rearmed by its own
        /// Elapsed handler and by ResetLocTimer. The transfer timer is rearmed only by
        /// ResetTransfertTimer, or by its handler while no valid travel exists.
        /// </summary>
        private System.Timers.Timer m_LocTimer = new System.Timers.Timer();
        private System.Timers.Timer m_TransfertTimer = new System.Timers.Timer();

        /// <summary>
        /// These copies hold the last applied settings. SaveParameters compares them with
        /// m_Parameters so that a timer is reset only when its own settings change.
        /// </summary>
        private int m_CurrentLocPeriod;

        private bool m_CurrentAutoTransfertEnable;
        private int m_CurrentAutoTransfertPeriod;
        private int m_CurrentAutoTransfertRetryPeriod;

        /// <summary>
        /// Current travel, trip and last sample. They are persisted under DEP, TRIP and LOC in the
        /// "Current" preferences and rebuilt from there on start.
        /// </summary>
        private ClassDeplacement m_CurrentDep = new ClassDeplacement();
        private ClassTrip m_CurrentTrip = new ClassTrip();
        private ClassLocalisation m_CurrentLoc = new ClassLocalisation();
        /// <summary>
        /// Checked only by LocalisationAnalyser, so RecordLoc still samples while recording is
        /// disabled. It is not persisted and returns to true whenever the service object is
        /// recreated.
        /// </summary>
        private bool m_RecordingEnabled = true;

        /// <summary>
        /// Four preference files (log, parameters, current state, transfer stats), each with one
        /// editor kept for the service's lifetime. The log editor also serves as the lock object
        /// for every log read-modify-write.
        /// </summary>
        private ISharedPreferences m_LocRecorder;
        private ISharedPreferencesEditor m_LocRecordEditor;
        private ISharedPreferences m_ParamsRecorder;
        private ISharedPreferencesEditor m_ParamRecordEditor;
        private ISharedPreferences m_CurrentRecorder;
        private ISharedPreferencesEditor m_CurrentRecordEditor;
        private ISharedPreferences m_TransfertInfosRecorder;
        private ISharedPreferencesEditor m_TransfertInfosRecordEditor;

        /// <summary>
        /// An empty value means no provider has been chosen yet. GPSRefreshSubcription fills it
        /// once and reuses it after that.
        /// </summary>
        private string m_GPSProvider="";

        private ClassParameters m_Parameters = new ClassParameters();
        private LocationManager m_GPSManager;
        private TelephonyManager m_GsmManager;

        /// <summary>
        /// Counts consecutive failed transfers and sets the retry cadence in ResetTransfertTimer.
        /// It is not persisted, and it is reset on success or once the retries run out.
        /// UncessfullTransfertCount, by contrast, is saved and only cleared on success.
        /// </summary>
        private int m_NbTransfertRetry;
        public LocalisationServiceBinder LocBinder { get; set; }
        public bool isBound { get; set; }
        public ClassDeplacement CurrentDep { get { return m_CurrentDep; } }
        public ClassTrip CurrentTrip { get { return m_CurrentTrip; } }
        public ClassLocalisation CurrentLoc { get { return m_CurrentLoc; } }
        /// <summary>
        /// Validity of the previous sample. LocalisationAnalyser compares two samples only when
        /// both the previous and the new one are valid for the same source.
        /// </summary>
        public bool isGPSValid { get; set; }
        public bool isCIDValid { get; set; }
        /// <summary>
        /// Last fix and the local time it arrived. GetLoc treats an unchanged GPSDate as a stale
        /// fix.
        /// </summary>
        public Location GPSPosition { get; set; }
        public DateTime GPSDate { get; set; }
        public ClassParameters Parameters { get { return m_Parameters; } }
        public Constants.TripOperations TripOperation { get; set; }


        /// <summary>
        /// Restored from the TransfertInfos preferences in OnStartCommand and written back by
        /// SaveTransfertInfos after every transfer attempt.
        /// </summary>
        public DateTime LastTranfertDate { get; set; }
        public DateTime LastSuccessfullTranfertDate { get; set; }
        public int UncessfullTransfertCount { get; set; }

        /// <summary>
        /// Timers are only configured here, disabled. They first start when OnStartCommand calls
        /// the Reset methods, once parameters are loaded.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();

            m_LocTimer.AutoReset = false;
            m_LocTimer.Enabled = false;
            // Because AutoReset is false, the timer restarts after the analysis finishes. The next
            // tick is then a full period after the end of this one, and without this Start
            // sampling would stop.
            m_LocTimer.Elapsed += (sender, e) =>
            {
                LocalisationAnalyser();
                m_LocTimer.Start();
            };

            m_TransfertTimer.AutoReset = false;
            m_TransfertTimer.Enabled = false;
            // While the travel's origin motif is MOTIF_INVALID, nothing is uploaded and the same
            // interval is simply rearmed. Otherwise DataTransfert runs and schedules the next tick
            // itself.
            m_TransfertTimer.Elapsed += (sender, e) =>
            {
                if (m_CurrentDep.OriginMotifCode != Constants.MOTIF_INVALID)
                {
                    DataTransfert(true);
                }
                else
                {
                    m_TransfertTimer.Start();
                }
            };
        }


        /// <summary>
        /// The same id must be passed to Notify here and to Cancel in OnDestroy so the ongoing
        /// notification is removed.
        /// </summary>
        int m_NotificationId = 19622110;
        /// <summary>
        /// Runs on every start request, so preferences, parameters and current state are reloaded
        /// and both timers restarted each time. Returning Sticky asks the system to recreate the
        /// service after killing it.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Create an explicit intent for an Activity in your app
            Intent resultIntent = new Intent(this, typeof(MainMenuActivity));

            // Create the TaskStackBuilder and add the intent, which inflates the back stack
            TaskStackBuilder stackBuilder = TaskStackBuilder.Create(this);
            stackBuilder.AddNextIntent(resultIntent);

            // Get the PendingIntent containing the entire back stack
            PendingIntent resultPendingIntent = stackBuilder.GetPendingIntent(0, (int)PendingIntentFlags.UpdateCurrent);

            // An ongoing notification cannot be swiped away. Tapping it opens MainMenuActivity
            // with its back stack.
            NotificationCompat.Builder builder = new NotificationCompat.Builder(this);
            builder.SetOngoing(true);
            builder.SetContentTitle("MyWays");
            builder.SetSmallIcon(Resource.Drawable.icon);
            builder.SetContentText("");
            builder.SetContentIntent(resultPendingIntent);

            NotificationManager mNotificationManager = (NotificationManager)GetSystemService(Context.NotificationService);

            // mId allows you to update the notification later on.
            mNotificationManager.Notify(m_NotificationId, builder.Build());

            // The log editor must exist before the START_SVC record below, since AddLocRecord
            // locks on it.
            m_LocRecorder = GetSharedPreferences("MyWays.Android.Localisation", FileCreationMode.Private);
            m_LocRecordEditor = m_LocRecorder.Edit();

            m_ParamsRecorder = GetSharedPreferences("MyWays.Android.Parameters", FileCreationMode.Private);
            m_ParamRecordEditor = m_ParamsRecorder.Edit();

            m_CurrentRecorder = GetSharedPreferences("MyWays.Android.Current", FileCreationMode.Private);
            m_CurrentRecordEditor = m_CurrentRecorder.Edit();

            m_TransfertInfosRecorder = GetSharedPreferences("MyWays.Android.TransfertInfos", FileCreationMode.Private);
            m_TransfertInfosRecordEditor = m_TransfertInfosRecorder.Edit();
            LastTranfertDate = Tools.DateFromString(m_TransfertInfosRecorder.GetString("LastTranfertDate", ""));
            LastSuccessfullTranfertDate = Tools.DateFromString(m_TransfertInfosRecorder.GetString("LastSuccessfullTranfertDate", ""));
            UncessfullTransfertCount = Tools.IntFromString(m_TransfertInfosRecorder.GetString("UncessfullTransfertCount", ""));

            // GPSDate = MinValue marks "no fix yet", which GetLoc checks. Clearing both flags
            // keeps the first analyser tick from comparing against a sample taken before the
            // restart.
            isGPSValid = false;
            isCIDValid = false;
            GPSDate = DateTime.MinValue;
            TripOperation = Constants.TripOperations.Undefined;

            // An empty stored string means nothing was saved, so the defaults built with the
            // fields are kept.
            string l_tmp = m_CurrentRecorder.GetString("DEP", "");
            if (l_tmp != "")
            {
                m_CurrentDep = new ClassDeplacement(l_tmp);
            }
            l_tmp = m_CurrentRecorder.GetString("TRIP", "");
            if (l_tmp != "")
            {
                m_CurrentTrip = new ClassTrip(l_tmp);
            }
            l_tmp = m_CurrentRecorder.GetString("LOC", "");
            if (l_tmp != "")
            {
                m_CurrentLoc = new ClassLocalisation(l_tmp);
            }

            
            // On first run, parameters come from the DefaultParams.xml asset and are saved at
            // once, so later starts read the stored string instead.
            l_tmp = m_ParamsRecorder.GetString("Params", "");
            if (l_tmp == "")
            {
                System.Xml.XmlDocument l_XDoc = new System.Xml.XmlDocument();
                using (System.IO.Stream l_Stream = Assets.Open("DefaultParams.xml")) { l_XDoc.Load(l_Stream); }
                m_Parameters.Load(l_XDoc);

                m_ParamRecordEditor.PutString("Params", m_Parameters.ToString());
                m_ParamRecordEditor.Commit();
            }
            else
            {
                m_Parameters.Load(l_tmp);
            }
            // Snapshot of the applied settings, which SaveParameters compares against.
            m_CurrentLocPeriod = m_Parameters.LocalisationPeriod;

            m_CurrentAutoTransfertEnable = m_Parameters.AutomaticTransfert;
            m_CurrentAutoTransfertPeriod = m_Parameters.TransfertPeriod;
            m_CurrentAutoTransfertRetryPeriod = m_Parameters.TransfertRetryPeriod;

            System.Xml.XmlDocument l_XDocModes = new System.Xml.XmlDocument();
            using (System.IO.Stream l_Stream = Assets.Open("Modes.xml")) { l_XDocModes.Load(l_Stream); }

            System.Xml.XmlDocument l_XDocMotifs = new System.Xml.XmlDocument();
            using (System.IO.Stream l_Stream = Assets.Open("Motifs.xml")) { l_XDocMotifs.Load(l_Stream); }

            // Reference lists of modes and motifs are loaded from the Modes.xml and Motifs.xml
            // assets on every start.
            References.Init(l_XDocModes, l_XDocMotifs);


            // Log records take the form TYPE;KEY=VALUE;...# and AddLocRecord separates them with
            // CRLF.
            AddLocRecord("START_SVC;RECORD_DATE=" + Tools.To_TDate(Tools.CurrentLocalDateTime()) + "#");

            m_GPSManager = (LocationManager)GetSystemService(LocationService);
            // m_GPSManager must be assigned before this call, which uses it.
            GPSRefreshSubcription();

            m_GsmManager = (TelephonyManager)GetSystemService(TelephonyService);

            // Timers are armed last because their intervals are read from the parameters loaded
            // above.
            ResetLocTimer();
            ResetTransfertTimer();

            return StartCommandResult.Sticky;
        }

        /// <summary>
        /// Each bind returns a new binder wrapping this service instance.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return new LocalisationServiceBinder(this);
        }

        /// <summary>
        /// Stops GPS updates and both timers before writing the final STOP_SVC record and removing
        /// the notification.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            m_GPSManager.RemoveUpdates(this);


            m_LocTimer.Stop();
            m_LocTimer.Enabled = false;
            m_LocTimer.Close();
            m_LocTimer.Dispose();

            m_TransfertTimer.Stop();
            m_TransfertTimer.Enabled = false;
            m_TransfertTimer.Close();
            m_TransfertTimer.Dispose();

            AddLocRecord("STOP_SVC;RECORD_DATE=" + Tools.To_TDate(Tools.CurrentLocalDateTime()) + "#");

            var mNotificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            mNotificationManager.Cancel(m_NotificationId);
        }


        public void OnLocationChanged(Location location)
        {
            GPSPosition = location;
            GPSDate = Tools.CurrentLocalDateTime();
        }

        #region "methods obligatoires en cas d'implementation d'ILocationListener"
        public void OnProviderDisabled(string provider)
        { }
        public void OnProviderEnabled(string provider)
        { }
        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {  }
        #endregion


        /// <summary>
        /// Stored in the parameters file under its own key, separate from the serialized "Params"
        /// string, and committed on every set.
        /// </summary>
        public bool DisclaimerAccepted
        {
            get
            {
                return m_ParamsRecorder.GetBoolean("DisclaimerAccepted", false);
            }
            set
            {
                m_ParamRecordEditor.PutBoolean("DisclaimerAccepted", value);
                m_ParamRecordEditor.Commit();
            }
        }

        public bool RecordingEnabled
        {
            get { return m_RecordingEnabled; }
            set { m_RecordingEnabled = value; }
        }

        /// <summary>
        /// Callers edit the object returned by Parameters and then call this. Timers restart only
        /// when their own values differ from the snapshot, so saving unrelated settings keeps the
        /// current countdowns. The full parameter string is always saved.
        /// </summary>
        public void SaveParameters()
        {
            if (m_Parameters.LocalisationPeriod != m_CurrentLocPeriod)
            {
                m_CurrentLocPeriod = m_Parameters.LocalisationPeriod;
                ResetLocTimer();
            }

            if ((m_Parameters.AutomaticTransfert != m_CurrentAutoTransfertEnable) 
                || (m_Parameters.TransfertPeriod != m_CurrentAutoTransfertPeriod)
                || (m_Parameters.TransfertRetryPeriod != m_CurrentAutoTransfertRetryPeriod))
            {
                m_CurrentAutoTransfertEnable = m_Parameters.AutomaticTransfert;
                m_CurrentAutoTransfertPeriod = m_Parameters.TransfertPeriod;
                m_CurrentAutoTransfertRetryPeriod = m_Parameters.TransfertRetryPeriod;
                ResetTransfertTimer();
            }

            m_ParamRecordEditor.PutString("Params", m_Parameters.ToString());
            m_ParamRecordEditor.Commit();
        }

        /// <summary>
        /// Uses the same keys and formats that OnStartCommand reads back: dates via To_TDate and
        /// the count as a string.
        /// </summary>
        public void SaveTransfertInfos()
        {
            m_TransfertInfosRecordEditor.PutString("LastTranfertDate", Tools.To_TDate(LastTranfertDate));
            m_TransfertInfosRecordEditor.PutString("LastSuccessfullTranfertDate", Tools.To_TDate(LastSuccessfullTranfertDate));
            m_TransfertInfosRecordEditor.PutString("UncessfullTransfertCount", UncessfullTransfertCount.ToString());
            m_TransfertInfosRecordEditor.Commit();
        }
        /// <summary>
        /// Discards the whole log, including records not yet uploaded, then opens a new travel and
        /// a stationary (MODE_NO_DEP) trip that start at the same instant. The immediate RecordLoc
        /// gives the analyser its first baseline sample; it does nothing if Motif is MOTIF_INVALID.
        /// </summary>
        public void InitLocRecord(int Motif)
        {
            ResetRecordLoc();
            DateTime l_Now = Tools.CurrentLocalDateTime();
            m_CurrentDep = new ClassDeplacement();
            m_CurrentDep.Start = l_Now;
            m_CurrentDep.OriginMotifCode = Motif;
            m_CurrentDep.DestMotifCode = MyWays.Core.Constants.MOTIF_UNDEFINED;
            m_CurrentTrip = new ClassTrip();
            m_CurrentTrip.Start = l_Now;
            m_CurrentTrip.Mode = Constants.MODE_NO_DEP;

            AddLocRecord("INIT;RECORD_DATE=" + Tools.To_TDate(Tools.CurrentLocalDateTime()) + "#");

            RecordLoc(Tools.CurrentLocalDateTime());

            UpdateCurrentRecord();
        }

        /// <summary>
        /// Order matters: the trip and travel are closed and logged first. The sample is dated one
        /// second after the travel's End so it falls after the closed period. Only then are the new
        /// travel (built from the old one) and a trip of undefined mode created and persisted.
        /// </summary>
        public void SwitchToMvt()
        {
            m_CurrentTrip.Close();
            m_CurrentDep.OriginMotifCode = m_CurrentDep.DestMotifCode;
            m_CurrentDep.Close();

            AddLocRecord(m_CurrentTrip.ToString());
            AddLocRecord(m_CurrentDep.ToString());

            RecordLoc(m_CurrentDep.End.AddSeconds(+1.0));
            m_CurrentDep = new ClassDeplacement(m_CurrentDep);
            
            m_CurrentTrip = new ClassTrip(Constants.MODE_UNDEFINED);
            UpdateCurrentRecord();

        }

        /// <summary>
        /// Same close, log and sample sequence as SwitchToMvt, but the new trip is stationary
        /// (MODE_NO_DEP).
        /// </summary>
        public void SwitchToNoDep()
        {
            m_CurrentTrip.Close();
            m_CurrentDep.Close();

            AddLocRecord(m_CurrentTrip.ToString());
            AddLocRecord(m_CurrentDep.ToString());

            RecordLoc(m_CurrentDep.End.AddSeconds(+1.0));

            m_CurrentDep = new ClassDeplacement(m_CurrentDep);

            m_CurrentDep.DestMotifCode = m_CurrentDep.OriginMotifCode; //le motif destination est le meme que le motif d'origine
            m_CurrentTrip = new ClassTrip(Constants.MODE_NO_DEP);
            UpdateCurrentRecord();

        }

        /// <summary>
        /// Only persists; the caller has already modified CurrentTrip in place.
        /// </summary>
        public void TripUpdate()
        {
            UpdateCurrentRecord();
        }
        /// <summary>
        /// Closes only the trip; the current travel continues. The sample is dated one second after
        /// the trip's End, and the new trip is built from the closed one.
        /// </summary>
        public void TripChange()
        {
            m_CurrentTrip.Close();
            AddLocRecord(m_CurrentTrip.ToString());

            RecordLoc(m_CurrentTrip.End.AddSeconds(+1.0));

            m_CurrentTrip = new ClassTrip(m_CurrentTrip);
            
            UpdateCurrentRecord();
        }



        /// <summary>
        /// Takes the same lock as AddLocRecord and the trim in DataTransfert, so clearing cannot
        /// interleave with an append.
        /// </summary>
        public void ResetRecordLoc()
        {
            lock (m_LocRecordEditor)
            {
                m_LocRecordEditor.PutString("Localisation", "");
                m_LocRecordEditor.Commit();
            }
        }
        /// <summary>
        /// Returns the full log text, with an empty string when nothing is stored.
        /// </summary>
        public string GetRecordLoc()
        {
            return m_LocRecorder.GetString("Localisation","");

        }

        /// <summary>
        /// Logins are compared trimmed and case-insensitively. When a stored login exists and
        /// differs, the unsent log and current state are discarded, so records gathered under the
        /// previous login are not uploaded with the new one. The first login (stored login empty)
        /// keeps everything.
        /// </summary>
        public void RecordLogin(string Login, string Password)
        {
            // si nouveau login....
            if ((m_Parameters.Login != "") && (m_Parameters.Login.Trim().ToUpper() != Login.Trim().ToUpper()))
            {
                ResetRecordLoc();
                m_CurrentDep=new ClassDeplacement();
                m_CurrentTrip=new ClassTrip();
                m_CurrentLoc=new ClassLocalisation();
                UpdateCurrentRecord();
            }

            m_Parameters.Login = Login;
            m_Parameters.Password = Password;
            m_ParamRecordEditor.PutString("Params", m_Parameters.ToString());
            m_ParamRecordEditor.Commit();
        }


        #region "Gestion de la transmission de donnèes"
        //retourne si la transmission est un succès
        public bool DataTransfert(bool FromAuto)
        {
            //on stoppe la timer afin d'en éviter une autre pendant le dèrouler de la dèmarche
            m_TransfertTimer.Stop();
            // Stays false unless the web service reports success.
            bool l_RetValue=false;
            DateTime l_Now=Tools.CurrentLocalDateTime();
            // Set on every attempt, whatever the outcome. LastSuccessfullTranfertDate changes only
            // on success.
            LastTranfertDate = l_Now; 
            string l_cMode = "MANUAL";
            if (FromAuto) { l_cMode = "AUTO"; }
            try
            {
                // The whole serialized parameter string and the whole log go in a single call. Any
                // exception from the call lands in the catch below.
                WS_MyWays.Services l_WS = new WS_MyWays.Services();
                string l_TransfertDta = GetRecordLoc();
                if (l_WS.TRANSFERT(m_Parameters.ToString(), l_TransfertDta))
                {
                    // seuls les enregistrements envoyés sont retirés, ceux ajoutés pendant le transfert restent
                    lock (m_LocRecordEditor)
                    {
                        // Only the prefix that was sent is removed. Example: "A#\r\n" is sent
                        // while "B#\r\n" is appended, so the log reads "A#\r\nB#\r\n" and "B#\r\n"
                        // is kept. If the log no longer starts with the sent text (for example, it
                        // was reset meanwhile), it is left unchanged.
                        string l_Records = GetRecordLoc();
                        m_LocRecordEditor.PutString("Localisation", l_Records.StartsWith(l_TransfertDta) ? l_Records.Substring(l_TransfertDta.Length) : l_Records);
                        m_LocRecordEditor.Commit();
                    }

                    LastSuccessfullTranfertDate = l_Now; 
                    UncessfullTransfertCount=0;
                    m_NbTransfertRetry = 0;
                    // Written after the trim, so this OK record goes out with the next upload.
                    AddLocRecord("TRANSFERT;DATE=" + Tools.To_TDate(Tools.CurrentLocalDateTime()) + ";MODE=" + l_cMode + ";STATUS=OK#");
                    l_RetValue = true;
                }
                else
                {
                    // A false return is counted exactly like an exception, so both raise the
                    // counters that drive retries.
                    UncessfullTransfertCount+=1;
                    m_NbTransfertRetry++;
                    AddLocRecord("TRANSFERT;DATE=" + Tools.To_TDate(Tools.CurrentLocalDateTime()) + ";MODE=" + l_cMode + ";STATUS=FAILED#");
                }
            }
            catch
            {
                UncessfullTransfertCount += 1;
                m_NbTransfertRetry++;
                AddLocRecord("TRANSFERT;DATE=" + Tools.To_TDate(Tools.CurrentLocalDateTime()) + ";MODE=" + l_cMode + ";STATUS=FAILED#");
            }
            // Runs after either outcome. ResetTransfertTimer reads m_NbTransfertRetry, so it must
            // come after the counters are updated.
            SaveTransfertInfos();
            ResetTransfertTimer();
            return l_RetValue;
        }

        #endregion

        /// <summary>
        /// Snapshot of the three current objects, read back by OnStartCommand. Callers invoke it
        /// after every state change.
        /// </summary>
        public void UpdateCurrentRecord()
        {
            m_CurrentRecordEditor.PutString("LOC", m_CurrentLoc.ToString());
            m_CurrentRecordEditor.PutString("TRIP", m_CurrentTrip.ToString());
            m_CurrentRecordEditor.PutString("DEP", m_CurrentDep.ToString());
            m_CurrentRecordEditor.Commit();
        }
        /// <summary>
        /// Read, append and commit happen under one lock, so concurrent appends from timer threads
        /// and callers cannot drop a record.
        /// </summary>
        private void AddLocRecord(string i_Record)
        {
            lock (m_LocRecordEditor)
            {
                m_LocRecordEditor.PutString("Localisation", m_LocRecorder.GetString("Localisation", "") + i_Record + "\r\n");
                m_LocRecordEditor.Commit();
            }
        }

        #region "gestion des timers"
        /// <summary>
        /// LocalisationPeriod is in seconds; for example, 60 gives an interval of 60000 ms.
        /// Restarting discards any partly elapsed countdown.
        /// </summary>
        private void ResetLocTimer()
        {
            m_LocTimer.Stop();
            m_LocTimer.Enabled = false;
            m_LocTimer.AutoReset = false;
            m_LocTimer.Interval = (m_Parameters.LocalisationPeriod * 1000); //la période est en secondes
            m_LocTimer.Enabled = true;
            m_LocTimer.Start();
        }
        /// <summary>
        /// Picks the next transfer delay. Example: with TransfertNbRetry 3, retry period 60 and
        /// period 3600, failures 1 to 3 each wait 60 s. The 4th failure makes the counter 4, which
        /// resets it to 0, and the next wait is 3600 s only if AutomaticTransfert is on; otherwise
        /// the timer stays stopped. Retries are scheduled even when automatic transfer is off,
        /// including after a failed manual transfer.
        /// </summary>
        private void ResetTransfertTimer()
        {
            m_TransfertTimer.Stop();
            m_TransfertTimer.Enabled = false;

            bool l_ResetTmrsRequest = false;
            double l_period = m_Parameters.TransfertPeriod * 1000; // ms par seconde


            if (m_NbTransfertRetry > 0 && m_NbTransfertRetry <= m_Parameters.TransfertNbRetry)
            {
                //Echecs et retry suffisament proches
                l_period = m_Parameters.TransfertRetryPeriod * 1000; // ms par seconde
                l_ResetTmrsRequest = true;
            }
            else
            {
                //==> Succès ou retries dépassées
                if (m_NbTransfertRetry > m_Parameters.TransfertNbRetry)
                //Les tentatives à la fréquence de retry sont dépassées, remise à zéro du compteur
                {
                    m_NbTransfertRetry = 0;
                }

                if (m_Parameters.AutomaticTransfert == true)
                {
                    l_ResetTmrsRequest = true;
                }
            }

            if (l_ResetTmrsRequest == true)
            {
                m_TransfertTimer.AutoReset = false;
                m_TransfertTimer.Interval = l_period;
                m_TransfertTimer.Enabled = true;
                m_TransfertTimer.Start();
            }
        }
        #endregion

        #region "gestion des mouvements "
        /// <summary>
        /// The first call picks the first enabled provider that matches fine accuracy. Later calls
        /// renew updates on that same provider with no minimum time or distance. When none is
        /// available, the provider stays empty, so the next tick searches again.
        /// </summary>
        private void GPSRefreshSubcription()
        {
            if (m_GPSProvider == "")
            {
                var criteriaForGPSService = new Criteria { Accuracy = Accuracy.Fine };
                var acceptableLocationProviders = m_GPSManager.GetProviders(criteriaForGPSService, true);
                if (acceptableLocationProviders.Any())
                {
                    m_GPSProvider = acceptableLocationProviders.First();
                    m_GPSManager.RequestLocationUpdates(m_GPSProvider, 0, 0, this);
                }
                else
                {
                    GPSPosition = null;
                }
            }
            else
                m_GPSManager.RequestLocationUpdates(m_GPSProvider, 0, 0, this);
        }

        /// <summary>
        /// Used by the periodic analyser, which does not force the sample's date.
        /// </summary>
        private ClassLocalisation GetLoc(ClassLocalisation i_Previous, out bool o_GPSState, out bool o_CIDState)
        {
            return GetLoc(i_Previous, DateTime.MinValue, out o_GPSState, out o_CIDState);
        }
        /// <summary>
        /// Builds one sample and always logs it, valid or not. GPS counts as valid only if a fix
        /// exists and arrived at a different time from the previous sample's fix. Cell data counts
        /// as valid only when both the operator code and a GSM cell location are available.
        /// </summary>
        private ClassLocalisation GetLoc(ClassLocalisation i_Previous, DateTime i_ForcedDateLoc, out bool o_GPSState, out bool o_CIDState)
        {
            ClassLocalisation l_Loc = new ClassLocalisation(i_ForcedDateLoc);

            o_GPSState = false;
            if ((GPSPosition != null) && (GPSDate != DateTime.MinValue))
            {
                if (i_Previous.GPSDate != GPSDate)
                {
                    l_Loc.Latitude = GPSPosition.Latitude;
                    l_Loc.Longitude = GPSPosition.Longitude;
                    l_Loc.InstantSpeed = GPSPosition.Speed;
                    l_Loc.GPSDate = GPSDate;
                    o_GPSState = true;
                }
                else
                {
                    // Clearing the stale fix keeps later samples invalid until OnLocationChanged
                    // delivers a new one.
                    GPSPosition = null;
                }
            }

            o_CIDState = true;
            if (m_GsmManager != null)
            {
                string l_netWorkOperator = m_GsmManager.NetworkOperator.Trim();
                // The operator code is split after three characters. Example: "12345" gives MCC
                // "123" and MNC "45". Shorter codes mark the cell data invalid but still allow CID
                // and LAC to be filled.
                if (l_netWorkOperator.Length >= 5)
                {
                    l_Loc.MCC = l_netWorkOperator.Substring(0, 3);
                    l_Loc.MNC = l_netWorkOperator.Substring(3);
                }
                else
                    o_CIDState = false;


                GsmCellLocation l_cellLocation = m_GsmManager.CellLocation as GsmCellLocation;
                if (l_cellLocation != null)
                {
                    l_Loc.CID = l_cellLocation.Cid.ToString(); //id of the base station
                    l_Loc.LAC = l_cellLocation.Lac.ToString(); //location area id

                }
                else
                    o_CIDState = false;



            }
            else
            {
                o_CIDState = false;
            }

            AddLocRecord(l_Loc.ToString());
            return l_Loc;
        }

        
        /// <summary>
        /// Takes a dated sample at state transitions without analysing movement. The location timer
        /// is stopped first and restarted after, so the next periodic tick comes a full period
        /// later. It does nothing while the travel's origin motif is MOTIF_INVALID.
        /// </summary>
        public void RecordLoc(DateTime LocRecordDate)
        {
            if (m_CurrentDep.OriginMotifCode == Constants.MOTIF_INVALID) { return; }

            m_LocTimer.Stop();
            bool l_GPSState, l_CIDState;
            m_CurrentLoc = GetLoc(m_CurrentLoc,LocRecordDate, out l_GPSState, out l_CIDState);
            isGPSValid = l_GPSState;
            isCIDValid = l_CIDState;
            UpdateCurrentRecord();
            this.ResetLocTimer();
        }
        /// <summary>
        /// GPS comparison takes precedence; cell comparison is used only when the GPS pair is not
        /// valid. The GPS subscription is refreshed on every tick, even when no valid travel
        /// exists.
        /// </summary>
        private void LocalisationAnalyser()
        {
            if (m_RecordingEnabled == false) { return; }


            GPSRefreshSubcription();

            if (m_CurrentDep.OriginMotifCode == Constants.MOTIF_INVALID) { return; }

            bool l_GPSState, l_CIDState;
            ClassLocalisation l_Loc = GetLoc(m_CurrentLoc, out l_GPSState, out l_CIDState);

            if (l_GPSState == true && isGPSValid == true)
            {
                // When stationary, a distance above MvtDistanceThresold signals movement. When
                // moving, the average speed between the two fixes' arrival times is checked
                // instead.
                double l_Distance = System.Math.Abs(l_Loc.DistanceTo(m_CurrentLoc));

                if (m_CurrentTrip.Mode == MyWays.Core.Constants.MODE_NO_DEP)
                {
                    if (l_Distance > this.Parameters.MvtDistanceThresold)
                    {
                        AddLocRecord("ALR;RECORD_DATE=" + Tools.To_TDate(Tools.CurrentLocalDateTime()) + ";DETECT=MVT;SOURCE=GPS#");
                        // With alerts on, the service only opens a confirmation activity and
                        // vibrates for 500 ms; any state switch is left to that activity. With
                        // alerts off, it switches immediately and broadcasts a refresh.
                        if (this.Parameters.MovmentDetectionAlert == true)
                        {
                            Intent l_actitivyIntent = new Intent(this, typeof(StartMvtActivity));
                            l_actitivyIntent.SetFlags(ActivityFlags.NewTask);
                            this.StartActivity(l_actitivyIntent);

                            Vibrator l_oVibrator = (Vibrator)this.GetSystemService(Service.VibratorService);
                            l_oVibrator.Vibrate(500);
                        }
                        else
                        {
                            this.SwitchToMvt();
                            this.BroadcastIntent(IntentsCatalog.ACTION_MAIN_REFRESH);
                        }
                    }
                }
                else
                {
                    // Example: a distance of 500 over 0.1 h gives (500/1000)/0.1 = 5, which counts
                    // as a stop if it is below StopSpeedThresold.
                    double l_deltaHours = (l_Loc.GPSDate - m_CurrentLoc.GPSDate).TotalHours;
                    double l_secSpeed = (l_Distance / 1000) / l_deltaHours;

                    if (l_secSpeed < this.Parameters.StopSpeedThresold)
                    {
                        AddLocRecord("ALR;RECORD_DATE=" + Tools.To_TDate(Tools.CurrentLocalDateTime()) + ";DETECT=NO_DEP;SOURCE=GPS#");
                        if (this.Parameters.MovmentDetectionAlert == true)
                        {
                            Intent l_actitivyIntent = new Intent(this, typeof(StopMvtActivity));
                            l_actitivyIntent.SetFlags(ActivityFlags.NewTask);
                            this.StartActivity(l_actitivyIntent);

                            Vibrator l_oVibrator = (Vibrator)this.GetSystemService(Service.VibratorService);
                            l_oVibrator.Vibrate(500);

                        }
                        else
                        {
                            this.SwitchToNoDep();
                            this.BroadcastIntent(IntentsCatalog.ACTION_MAIN_REFRESH);
                        }
                    }
                }

            }
            else if (l_CIDState == true && isCIDValid == true)
            {
                if (m_CurrentTrip.Mode == MyWays.Core.Constants.MODE_NO_DEP)
                {
                    // Without GPS, a change of cell id or location area counts as movement while
                    // stationary. An unchanged cell counts as a stop while moving.
                    if (m_CurrentLoc.CID != l_Loc.CID || m_CurrentLoc.LAC != l_Loc.LAC)
                    {
                        AddLocRecord("ALR;RECORD_DATE=" + Tools.To_TDate(Tools.CurrentLocalDateTime()) + ";DETECT=MVT;SOURCE=CID#");
                        if (this.Parameters.MovmentDetectionAlert == true)
                        {
                            Intent l_actitivyIntent = new Intent(this, typeof(StartMvtActivity));
                            l_actitivyIntent.SetFlags(ActivityFlags.NewTask);
                            this.StartActivity(l_actitivyIntent);

                            Vibrator l_oVibrator = (Vibrator)this.GetSystemService(Service.VibratorService);
                            l_oVibrator.Vibrate(500);
                        }
                        else
                        {
                            this.SwitchToMvt();
                            this.BroadcastIntent(IntentsCatalog.ACTION_MAIN_REFRESH);
                        }
                    }
                }
                else
                {
                    if (m_CurrentLoc.CID == l_Loc.CID && m_CurrentLoc.LAC == l_Loc.LAC)
                    {
                        AddLocRecord("ALR;RECORD_DATE=" + Tools.To_TDate(Tools.CurrentLocalDateTime()) + ";DETECT=NO_DEP;SOURCE=CID#");
                        if (this.Parameters.MovmentDetectionAlert == true)
                        {
                            Intent l_actitivyIntent = new Intent(this, typeof(StopMvtActivity));
                            l_actitivyIntent.SetFlags(ActivityFlags.NewTask);
                            this.StartActivity(l_actitivyIntent);

                            Vibrator l_oVibrator = (Vibrator)this.GetSystemService(Service.VibratorService);
                            l_oVibrator.Vibrate(500);
                        }
                        else
                        {
                            this.SwitchToNoDep();
                            this.BroadcastIntent(IntentsCatalog.ACTION_MAIN_REFRESH);
                        }
                    }
                }
            }
            // The new sample becomes the baseline whatever was detected. After an automatic
            // switch, this overwrites the sample RecordLoc stored during the switch.
            isGPSValid = l_GPSState;
            isCIDValid = l_CIDState;
            m_CurrentLoc = l_Loc;

            UpdateCurrentRecord();

        }

        /// <summary>
        /// Sends an implicit broadcast carrying only the action, so any registered receiver for
        /// that action gets it.
        /// </summary>
        private void BroadcastIntent(string i_IntentAction)
        {
            Intent intent = new Intent();
            intent.SetAction(i_IntentAction);
            this.SendBroadcast(intent);
        }

        #endregion
    }
}
