// Stand-in for the Android host: application components (activities, services, intents, preferences, notifications).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public bool MainLauncher { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ServiceAttribute : Attribute
	{
	}

	public class Activity : Context
	{
		internal View m_Content;
		internal ProgressDialog m_Dialog;
		internal bool m_Finished;

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnResume() { }
		protected virtual void OnDestroy() { }

		public virtual void OnBackPressed()
		{
			Finish();
		}

		/// <summary>
		/// Always returns true and accepts calls at any time, unlike Android, which returns whether
		/// the feature is supported and throws if called after the content view is set.
		/// </summary>
		public bool RequestWindowFeature(WindowFeatures featureId)
		{
			return true;
		}

		public void SetContentView(int layoutResID)
		{
			m_Content = m_Device.Inflate(this, layoutResID);
		}

		public View FindViewById(int id)
		{
			return m_Content == null ? null : m_Content.Find(id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)FindViewById(id);
		}

		public void Finish()
		{
			m_Device.Finish(this);
		}

		internal void PerformCreate()
		{
			OnCreate(null);
			OnStart();
			OnResume();
		}

		internal void PerformResume()
		{
			OnResume();
		}

		internal void PerformDestroy()
		{
			OnDestroy();
		}
	}

	public enum StartCommandResult { NotSticky = 2, Sticky = 1, RedeliverIntent = 3 }

	[Flags]
	public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

	public abstract class Service : Context
	{
		public virtual void OnCreate() { }

		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			return StartCommandResult.Sticky;
		}

		public abstract IBinder OnBind(Intent intent);

		public virtual void OnDestroy() { }
	}

	public class Notification : Java.Lang.Object
	{
		internal string m_Title;
		internal string m_Text;
	}

	public class NotificationManager : Java.Lang.Object
	{
		private readonly Device m_Device;

		internal NotificationManager(Device i_Device)
		{
			m_Device = i_Device;
		}

		/// <summary>
		/// Only prints the title and text, whereas Android posts the notification to the status
		/// bar.
		/// </summary>
		public void Notify(int id, Notification notification)
		{
			m_Device.Print("notification " + id + ": " + notification.m_Title + " " + notification.m_Text);
		}

		public void Cancel(int id)
		{
			m_Device.Print("notification " + id + " cancelled");
		}
	}

	[Flags]
	public enum PendingIntentFlags { OneShot = 1073741824, NoCreate = 536870912, CancelCurrent = 268435456, UpdateCurrent = 134217728 }

	public class PendingIntent : Java.Lang.Object
	{
		internal readonly List<Intent> m_Intents;

		internal PendingIntent(List<Intent> i_Intents)
		{
			m_Intents = i_Intents;
		}
	}

	public class ProgressDialog : Java.Lang.Object
	{
		internal string m_Title;
		internal string m_Message;
		internal bool m_Shown = true;
		private Activity m_Activity;

		public static ProgressDialog Show(Context context, string title, string message)
		{
			ProgressDialog l_Dialog = new ProgressDialog { m_Title = title, m_Message = message, m_Activity = (Activity)context };
			l_Dialog.m_Activity.m_Dialog = l_Dialog;
			context.m_Device.Print("dialog: " + title + " - " + message);
			return l_Dialog;
		}

		/// <summary>
		/// Takes the dialog off its activity's screen.
		/// </summary>
		public void Dismiss()
		{
			m_Shown = false;
			if(m_Activity.m_Dialog == this)
			{
				m_Activity.m_Dialog = null;
			}
		}
	}
}

namespace Android.Content
{
	[AttributeUsage(AttributeTargets.Class)]
	public class BroadcastReceiverAttribute : Attribute
	{
	}

	public abstract class Context : Java.Lang.Object
	{
		public const string NotificationService = "notification";
		public const string VibratorService = "vibrator";
		public const string LocationService = "location";
		public const string TelephonyService = "phone";
		public const string InputMethodService = "input_method";

		internal readonly Device m_Device = Device.Current;

		public void StartActivity(Type type)
		{
			StartActivity(new Intent(this, type));
		}

		public void StartActivity(Intent intent)
		{
			m_Device.StartActivity(intent);
		}

		public ComponentName StartService(Intent service)
		{
			m_Device.StartService(service);
			return new ComponentName(ApplicationInfo.PackageName, service.m_Component.FullName);
		}

		public bool StopService(Intent service)
		{
			m_Device.StopService(service.m_Component);
			// Always returns true, unlike Android, which returns false when no matching service
			// was running.
			return true;
		}

		public bool BindService(Intent service, IServiceConnection conn, Bind flags)
		{
			m_Device.BindService(this, service, conn, flags);
			// Always returns true, unlike Android, which returns false when the service cannot be
			// found or bound.
			return true;
		}

		public void UnbindService(IServiceConnection conn)
		{
			m_Device.UnbindService(conn);
		}

		public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			m_Device.RegisterReceiver(this, receiver, filter);
			// Always returns null, unlike Android, which returns a matching sticky broadcast if
			// one exists.
			return null;
		}

		public void UnregisterReceiver(BroadcastReceiver receiver)
		{
			m_Device.UnregisterReceiver(receiver);
		}

		public void SendBroadcast(Intent intent)
		{
			m_Device.SendBroadcast(intent);
		}

		public Java.Lang.Object GetSystemService(string name)
		{
			return m_Device.GetSystemService(name);
		}

		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			return m_Device.GetSharedPreferences(name);
		}

		public AssetManager Assets
		{
			get { return new AssetManager(m_Device.AppDir); }
		}

		public PackageManager PackageManager
		{
			get { return new PackageManager(m_Device.AppDir); }
		}

		public Context ApplicationContext
		{
			// Returns the context itself, unlike Android, where an activity or service gets the
			// single application-wide context.
			get { return this; }
		}

		public ApplicationInfo ApplicationInfo
		{
			get { return new ApplicationInfo { PackageName = PackageManager.Manifest("package") }; }
		}
	}

	[Flags]
	public enum ActivityFlags { NewTask = 268435456, ClearTop = 67108864 }

	[Flags]
	public enum Bind { AutoCreate = 1 }

	public enum FileCreationMode { Private = 0 }

	public class Intent : Java.Lang.Object
	{
		internal Type m_Component;

		public Intent() { }

		public Intent(Context packageContext, Type type)
		{
			m_Component = type;
		}

		public string Action { get; private set; }
		public ActivityFlags Flags { get; private set; }

		public Intent SetAction(string action)
		{
			Action = action;
			return this;
		}

		public Intent SetFlags(ActivityFlags flags)
		{
			Flags = flags;
			return this;
		}
	}

	public class IntentFilter : Java.Lang.Object
	{
		internal readonly List<string> m_Actions = new List<string>();

		public void AddAction(string action)
		{
			m_Actions.Add(action);
		}
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public interface IServiceConnection
	{
		void OnServiceConnected(ComponentName name, IBinder service);
		void OnServiceDisconnected(ComponentName name);
	}

	public class ComponentName : Java.Lang.Object
	{
		public ComponentName(string pkg, string cls)
		{
			PackageName = pkg;
			ClassName = cls;
		}

		public string PackageName { get; private set; }
		public string ClassName { get; private set; }
	}

	public interface ISharedPreferences
	{
		string GetString(string key, string defValue);
		bool GetBoolean(string key, bool defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		bool Commit();
	}

	/// <summary>
	/// Key/value file of the device's data folder, kept as XML like Android's shared_prefs.
	/// </summary>
	internal class SharedPreferences : ISharedPreferences
	{
		private readonly string m_File;
		private readonly Dictionary<string, string> m_Values = new Dictionary<string, string>();

		internal SharedPreferences(string i_File)
		{
			m_File = i_File;
			if(File.Exists(m_File))
			{
				XmlDocument l_Doc = new XmlDocument();
				l_Doc.Load(m_File);
				foreach(XmlElement l_Entry in l_Doc.DocumentElement.ChildNodes)
				{
					m_Values[l_Entry.GetAttribute("name")] = l_Entry.InnerText;
				}
			}
		}

		public string GetString(string key, string defValue)
		{
			lock(m_Values)
			{
				string l_Value;
				return m_Values.TryGetValue(key, out l_Value) ? l_Value : defValue;
			}
		}

		public bool GetBoolean(string key, bool defValue)
		{
			// Booleans are stored as the strings True and False, unlike Android, which keeps typed
			// boolean entries and throws when a string entry is read as a boolean.
			return GetString(key, defValue.ToString()) == true.ToString();
		}

		public ISharedPreferencesEditor Edit()
		{
			return new Editor(this);
		}

		private void Apply(Dictionary<string, string> i_Changes)
		{
			lock(m_Values)
			{
				foreach(KeyValuePair<string, string> l_Change in i_Changes)
				{
					m_Values[l_Change.Key] = l_Change.Value;
				}
				Directory.CreateDirectory(Path.GetDirectoryName(m_File));
				XmlWriterSettings l_Settings = new XmlWriterSettings { Indent = true, NewLineHandling = NewLineHandling.Entitize };
				using(XmlWriter l_Writer = XmlWriter.Create(m_File, l_Settings))
				{
					l_Writer.WriteStartElement("map");
					foreach(KeyValuePair<string, string> l_Entry in m_Values)
					{
						l_Writer.WriteStartElement("string");
						l_Writer.WriteAttributeString("name", l_Entry.Key);
						l_Writer.WriteString(l_Entry.Value);
						l_Writer.WriteEndElement();
					}
					l_Writer.WriteEndElement();
				}
			}
		}

		private class Editor : ISharedPreferencesEditor
		{
			private readonly SharedPreferences m_Prefs;
			private readonly Dictionary<string, string> m_Changes = new Dictionary<string, string>();

			internal Editor(SharedPreferences i_Prefs)
			{
				m_Prefs = i_Prefs;
			}

			public ISharedPreferencesEditor PutString(string key, string value)
			{
				lock(m_Changes)
				{
					m_Changes[key] = value;
				}
				return this;
			}

			public ISharedPreferencesEditor PutBoolean(string key, bool value)
			{
				return PutString(key, value.ToString());
			}

			public bool Commit()
			{
				lock(m_Changes)
				{
					m_Prefs.Apply(m_Changes);
					m_Changes.Clear();
				}
				return true;
			}
		}
	}

	public class AssetManager : Java.Lang.Object
	{
		private readonly string m_AppDir;

		internal AssetManager(string i_AppDir)
		{
			m_AppDir = i_AppDir;
		}

		public Stream Open(string fileName)
		{
			return File.OpenRead(Path.Combine(m_AppDir, "Assets", fileName));
		}
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

	[Flags]
	public enum PackageInfoFlags { Activities = 1 }

	public class ApplicationInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }
		public string VersionName { get; set; }
	}

	/// <summary>
	/// Reads Properties/AndroidManifest.xml beside the app dll.
	/// </summary>
	public class PackageManager : Java.Lang.Object
	{
		private readonly string m_AppDir;

		internal PackageManager(string i_AppDir)
		{
			m_AppDir = i_AppDir;
		}

		internal string Manifest(string i_Attribute)
		{
			XmlDocument l_Doc = new XmlDocument();
			l_Doc.Load(Path.Combine(m_AppDir, "Properties", "AndroidManifest.xml"));
			XmlAttribute l_Attribute = l_Doc.DocumentElement.Attributes[i_Attribute];
			if(l_Attribute == null)
			{
				l_Attribute = l_Doc.DocumentElement.Attributes[i_Attribute, "http://schemas.android.com/apk/res/android"];
			}
			return l_Attribute == null ? "" : l_Attribute.Value;
		}

		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			// Ignores the package name and reads the version from the manifest, unlike Android,
			// which throws for an unknown package.
			return new PackageInfo { PackageName = packageName, VersionName = Manifest("versionName") };
		}
	}
}

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
	}

	public interface IBinder
	{
	}

	public class Binder : Java.Lang.Object, IBinder
	{
	}

	public class Vibrator : Java.Lang.Object
	{
		private readonly Device m_Device;

		internal Vibrator(Device i_Device)
		{
			m_Device = i_Device;
		}

		public void Vibrate(long milliseconds)
		{
			m_Device.Print("vibrate " + milliseconds + " ms");
		}
	}

	/// <summary>
	/// OnPreExecute runs at once on the main thread, DoInBackground on a thread of its own, and
	/// OnPostExecute is posted back to the main thread.
	/// </summary>
	public abstract class AsyncTask : Java.Lang.Object
	{
		private readonly Device m_Device = Device.Current;

		protected virtual void OnPreExecute() { }

		protected abstract Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params);

		protected virtual void OnPostExecute(Java.Lang.Object result) { }

		/// <summary>
		/// Starts a new thread on every call and allows repeated calls, unlike Android, which by
		/// default runs tasks on one serial background thread and throws if a task is executed
		/// twice.
		/// </summary>
		public AsyncTask Execute(params Java.Lang.Object[] @params)
		{
			OnPreExecute();
			m_Device.BeginWork();
			new Thread(() =>
			{
				Java.Lang.Object l_Result = null;
				try
				{
					l_Result = DoInBackground(@params);
				}
				catch(Exception l_Error)
				{
					m_Device.Crash(l_Error);
				}
				m_Device.Post(() => OnPostExecute(l_Result));
				m_Device.EndWork();
			}) { IsBackground = true }.Start();
			return this;
		}
	}
}

namespace Android.Support.V4.App
{
	using Android.App;

	public class TaskStackBuilder : Java.Lang.Object
	{
		private readonly List<Intent> m_Intents = new List<Intent>();

		public static TaskStackBuilder Create(Context context)
		{
			return new TaskStackBuilder();
		}

		public TaskStackBuilder AddNextIntent(Intent nextIntent)
		{
			m_Intents.Add(nextIntent);
			return this;
		}

		/// <summary>
		/// Ignores the request code and flags, which Android uses to match and update pending
		/// intents.
		/// </summary>
		public PendingIntent GetPendingIntent(int requestCode, int flags)
		{
			return new PendingIntent(m_Intents);
		}
	}

	public static class NotificationCompat
	{
		public class Builder : Java.Lang.Object
		{
			private readonly Notification m_Notification = new Notification();

			public Builder(Context context) { }

			/// <summary>
			/// These setters ignore their arguments, unlike Android, where they mark the
			/// notification as ongoing and set its icon and its tap action.
			/// </summary>
			public Builder SetOngoing(bool ongoing) { return this; }
			public Builder SetSmallIcon(int icon) { return this; }
			public Builder SetContentIntent(PendingIntent intent) { return this; }

			public Builder SetContentTitle(string title)
			{
				m_Notification.m_Title = title;
				return this;
			}

			public Builder SetContentText(string text)
			{
				m_Notification.m_Text = text;
				return this;
			}

			public Notification Build()
			{
				return m_Notification;
			}
		}
	}
}
