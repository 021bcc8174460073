// Stand-in for the Android host: the device runtime behind the Android members (main thread, activity
// stack, services, broadcasts, preferences, layouts, sensors) and the console program that plays the phone.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Telephony;
using Android.Telephony.Cdma;
using Android.Telephony.Gsm;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace Android.Runtime
{
	public class Device
	{
		private const string ANDROID_NS = "http://schemas.android.com/apk/res/android";

		[ThreadStatic]
		private static Device s_Current;

		private readonly BlockingCollection<Action> m_Queue = new BlockingCollection<Action>();
		private readonly object m_Lock = new object();
		private int m_Pending;
		private bool m_Stopped;
		private readonly TextWriter m_Output;
		private readonly Assembly m_App;
		private readonly Type m_Resource;
		private readonly List<Activity> m_Stack = new List<Activity>();
		private readonly Dictionary<Type, Service> m_Services = new Dictionary<Type, Service>();
		private readonly Dictionary<Service, IBinder> m_Binders = new Dictionary<Service, IBinder>();
		private readonly List<IServiceConnection> m_Connections = new List<IServiceConnection>();
		private readonly List<Tuple<Context, BroadcastReceiver, IntentFilter>> m_Receivers = new List<Tuple<Context, BroadcastReceiver, IntentFilter>>();
		private readonly Dictionary<string, SharedPreferences> m_Prefs = new Dictionary<string, SharedPreferences>();
		private readonly LocationManager m_Location = new LocationManager();
		private readonly TelephonyManager m_Telephony = new TelephonyManager();
		private View m_Focused;
		private int m_StartId;

		/// <summary>
		/// The device whose main thread is running; components made there belong to it.
		/// </summary>
		public static Device Current
		{
			get { return s_Current; }
		}

		public string AppDir { get; private set; }
		public string DataDir { get; private set; }
		public List<Exception> Errors { get; private set; }

		/// <summary>
		/// Loads the app, starts the main thread and the activity marked MainLauncher.
		/// </summary>
		public Device(string i_AppDll, string i_DataDir, TextWriter i_Output)
		{
			m_App = Assembly.LoadFrom(i_AppDll);
			AppDir = Path.GetDirectoryName(Path.GetFullPath(i_AppDll));
			DataDir = Path.GetFullPath(i_DataDir);
			m_Output = i_Output;
			Errors = new List<Exception>();
			m_Resource = m_App.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
			new Thread(Loop) { IsBackground = true, Name = "main" }.Start();

			Type l_Launcher = m_App.GetTypes().First(t => t.GetCustomAttributes(typeof(ActivityAttribute), false)
				.Cast<ActivityAttribute>().Any(a => a.MainLauncher));
			StartActivity(new Intent(null, l_Launcher));
			Settle();
		}

		#region main thread
		private void Loop()
		{
			s_Current = this;
			foreach(Action l_Action in m_Queue.GetConsumingEnumerable())
			{
				try
				{
					l_Action();
				}
				catch(Exception l_Error)
				{
					// Unlike Android, where an uncaught exception on the main thread ends the
					// app's process, the error is added to Errors and printed, and the loop goes
					// on to the next queued action.
					Crash(l_Error);
				}
				EndWork();
			}
		}

		public void Post(Action i_Action)
		{
			lock(m_Lock)
			{
				if(!m_Stopped)
				{
					m_Pending++;
					m_Queue.Add(i_Action);
				}
			}
		}

		internal void BeginWork()
		{
			lock(m_Lock)
			{
				m_Pending++;
			}
		}

		internal void EndWork()
		{
			lock(m_Lock)
			{
				m_Pending--;
				Monitor.PulseAll(m_Lock);
			}
		}

		/// <summary>
		/// Waits until the main thread's queue is empty and no AsyncTask is running.
		/// </summary>
		public void Settle()
		{
			DateTime l_Limit = DateTime.Now.AddMinutes(2);
			lock(m_Lock)
			{
				while(m_Pending > 0 && !m_Stopped && DateTime.Now < l_Limit)
				{
					Monitor.Wait(m_Lock, 100);
				}
			}
		}

		private T Run<T>(Func<T> i_Function)
		{
			T l_Result = default(T);
			Exception l_Error = null;
			using(ManualResetEvent l_Done = new ManualResetEvent(false))
			{
				Post(() =>
				{
					try
					{
						l_Result = i_Function();
					}
					catch(Exception l_Exception)
					{
						l_Error = l_Exception;
					}
					l_Done.Set();
				});
				l_Done.WaitOne(TimeSpan.FromMinutes(2));
			}
			if(l_Error != null)
			{
				throw l_Error;
			}
			return l_Result;
		}

		internal void Crash(Exception i_Error)
		{
			lock(Errors)
			{
				Errors.Add(i_Error);
			}
			Print("crash: " + i_Error);
		}

		internal void Print(string i_Line)
		{
			lock(m_Output)
			{
				m_Output.WriteLine(i_Line);
			}
		}
		#endregion

		#region activities, services, broadcasts
		internal void StartActivity(Intent i_Intent)
		{
			Post(() =>
			{
				// Unlike Android, which pauses and stops the activity being covered, this lambda
				// makes no call on the activity below before the new one is pushed and created.
				Activity l_Activity = (Activity)Activator.CreateInstance(i_Intent.m_Component);
				m_Stack.Add(l_Activity);
				Print("start " + i_Intent.m_Component.Name);
				l_Activity.PerformCreate();
			});
		}

		/// <summary>
		/// Destroys the activity, drops its receivers and resumes the one below when it was on top.
		/// </summary>
		internal void Finish(Activity i_Activity)
		{
			Post(() =>
			{
				if(i_Activity.m_Finished)
				{
					return;
				}
				i_Activity.m_Finished = true;
				bool l_WasTop = m_Stack.LastOrDefault() == i_Activity;
				m_Stack.Remove(i_Activity);
				// Receivers the activity still holds are dropped silently here, while Android
				// unregisters them and logs a leaked-receiver error.
				m_Receivers.RemoveAll(r => r.Item1 == i_Activity);
				i_Activity.PerformDestroy();
				Print("finish " + i_Activity.GetType().Name);
				if(l_WasTop && m_Stack.Count > 0)
				{
					m_Stack.Last().PerformResume();
				}
			});
		}

		private Service EnsureService(Type i_Type)
		{
			Service l_Service;
			if(!m_Services.TryGetValue(i_Type, out l_Service))
			{
				l_Service = (Service)Activator.CreateInstance(i_Type);
				m_Services[i_Type] = l_Service;
				Print("service " + i_Type.Name + " created");
				l_Service.OnCreate();
			}
			return l_Service;
		}

		internal void StartService(Intent i_Intent)
		{
			Post(() => EnsureService(i_Intent.m_Component).OnStartCommand(i_Intent, 0, ++m_StartId));
		}

		internal void StopService(Type i_Type)
		{
			Post(() =>
			{
				Service l_Service;
				// Unlike Android, which keeps a service alive while a client bound with AutoCreate
				// stays bound and calls OnUnbind before OnDestroy, this destroys it at once. It
				// calls no OnUnbind and sends no OnServiceDisconnected. Its cached binder is
				// dropped, so a later bind calls OnBind again.
				if(m_Services.TryGetValue(i_Type, out l_Service))
				{
					m_Services.Remove(i_Type);
					m_Binders.Remove(l_Service);
					l_Service.OnDestroy();
					Print("service " + i_Type.Name + " stopped");
				}
			});
		}

		/// <summary>
		/// OnServiceConnected runs after the caller's current callback, as on Android.
		/// </summary>
		internal void BindService(Context i_Context, Intent i_Intent, IServiceConnection i_Connection, Bind i_Flags)
		{
			m_Connections.Add(i_Connection);
			Post(() =>
			{
				Activity l_Activity = i_Context as Activity;
				if(!m_Connections.Contains(i_Connection) || (l_Activity != null && l_Activity.m_Finished)
					|| (!m_Services.ContainsKey(i_Intent.m_Component) && (i_Flags & Bind.AutoCreate) == 0))
				{
					return;
				}
				Service l_Service = EnsureService(i_Intent.m_Component);
				IBinder l_Binder;
				if(!m_Binders.TryGetValue(l_Service, out l_Binder))
				{
					l_Binder = l_Service.OnBind(i_Intent);
					m_Binders[l_Service] = l_Binder;
				}
				i_Connection.OnServiceConnected(new ComponentName(i_Context.ApplicationInfo.PackageName, i_Intent.m_Component.FullName), l_Binder);
			});
		}

		/// <summary>
		/// An unbound connection gets no more calls.
		/// </summary>
		internal void UnbindService(IServiceConnection i_Connection)
		{
			// Only the connection is forgotten. Unlike Android, OnUnbind is not called, and a
			// service that was only bound is not destroyed when its last connection goes.
			m_Connections.Remove(i_Connection);
		}

		internal void RegisterReceiver(Context i_Context, BroadcastReceiver i_Receiver, IntentFilter i_Filter)
		{
			m_Receivers.Add(Tuple.Create(i_Context, i_Receiver, i_Filter));
		}

		internal void UnregisterReceiver(BroadcastReceiver i_Receiver)
		{
			m_Receivers.RemoveAll(r => r.Item2 == i_Receiver);
		}

		internal void SendBroadcast(Intent i_Intent)
		{
			Post(() =>
			{
				foreach(Tuple<Context, BroadcastReceiver, IntentFilter> l_Registration in m_Receivers.ToArray())
				{
					Activity l_Activity = l_Registration.Item1 as Activity;
					// A filter matches on its action list alone, while Android's IntentFilter
					// matching also checks categories and data. Registrations of finished
					// activities are skipped, and so are those removed by an earlier receiver
					// during this same pass.
					if(m_Receivers.Contains(l_Registration) && l_Registration.Item3.m_Actions.Contains(i_Intent.Action) && (l_Activity == null || !l_Activity.m_Finished))
					{
						l_Registration.Item2.OnReceive(l_Registration.Item1, i_Intent);
					}
				}
			});
		}

		internal Java.Lang.Object GetSystemService(string i_Name)
		{
			switch(i_Name)
			{
				case Context.LocationService: return m_Location;
				case Context.TelephonyService: return m_Telephony;
				case Context.VibratorService: return new Vibrator(this);
				case Context.NotificationService: return new NotificationManager(this);
				case Context.InputMethodService: return new InputMethodManager(this);
				default: return null;
			}
		}

		internal ISharedPreferences GetSharedPreferences(string i_Name)
		{
			lock(m_Prefs)
			{
				SharedPreferences l_Prefs;
				if(!m_Prefs.TryGetValue(i_Name, out l_Prefs))
				{
					l_Prefs = new SharedPreferences(Path.Combine(DataDir, "shared_prefs", i_Name + ".xml"));
					m_Prefs[i_Name] = l_Prefs;
				}
				return l_Prefs;
			}
		}
		#endregion

		#region layouts and views
		private int ResourceValue(string i_Kind, string i_Name)
		{
			FieldInfo l_Field = m_Resource.GetNestedType(i_Kind).GetField(i_Name);
			if(l_Field == null)
			{
				throw new ArgumentException("no resource " + i_Kind + "." + i_Name);
			}
			return (int)l_Field.GetValue(null);
		}

		private string ResourceName(string i_Kind, int i_Value)
		{
			FieldInfo l_Field = m_Resource.GetNestedType(i_Kind).GetFields().FirstOrDefault(f => (int)f.GetValue(null) == i_Value);
			return l_Field == null ? i_Value.ToString() : l_Field.Name;
		}

		/// <summary>
		/// Makes the views of Resources/layout/NAME.axml beside the app dll.
		/// </summary>
		internal View Inflate(Context i_Context, int i_LayoutId)
		{
			XmlDocument l_Layout = new XmlDocument();
			l_Layout.Load(Path.Combine(AppDir, "Resources", "layout", ResourceName("Layout", i_LayoutId) + ".axml"));
			return Build(i_Context, l_Layout.DocumentElement);
		}

		private View Build(Context i_Context, XmlElement i_Element)
		{
			// Only Android.Widget classes are looked up by the element's local name. Android also
			// inflates Android.Views types and fully qualified custom view classes, which throw
			// here.
			Type l_Type = typeof(View).Assembly.GetType("Android.Widget." + i_Element.LocalName);
			if(l_Type == null)
			{
				throw new InvalidOperationException("unknown view " + i_Element.LocalName);
			}
			View l_View = (View)Activator.CreateInstance(l_Type, i_Context);
			string l_Id = i_Element.GetAttribute("id", ANDROID_NS);
			if(l_Id != "")
			{
				l_View.Id = ResourceValue("Id", l_Id.Substring(l_Id.IndexOf('/') + 1));
			}
			// The text attribute is used as written. Unlike Android, an @string/ reference is not
			// resolved, and only id, text and visibility are read from an element.
			if(l_View is TextView && i_Element.HasAttribute("text", ANDROID_NS))
			{
				((TextView)l_View).Text = i_Element.GetAttribute("text", ANDROID_NS);
			}
			switch(i_Element.GetAttribute("visibility", ANDROID_NS))
			{
				case "gone": l_View.Visibility = ViewStates.Gone; break;
				case "invisible": l_View.Visibility = ViewStates.Invisible; break;
			}
			foreach(XmlElement l_Child in i_Element.ChildNodes.OfType<XmlElement>())
			{
				((ViewGroup)l_View).AddView(Build(i_Context, l_Child));
			}
			return l_View;
		}

		internal void SetFocus(View i_View)
		{
			View l_Old = m_Focused;
			m_Focused = i_View;
			if(l_Old != i_View)
			{
				if(l_Old != null)
				{
					l_Old.RaiseFocusChange(false);
				}
				i_View.RaiseFocusChange(true);
			}
		}

		private Activity Top
		{
			get
			{
				if(m_Stack.Count == 0)
				{
					throw new InvalidOperationException("no screen");
				}
				return m_Stack.Last();
			}
		}

		private T Shown<T>(string i_IdName) where T : View
		{
			View l_View = Top.FindViewById(ResourceValue("Id", i_IdName));
			if(l_View == null || !l_View.IsShown || !(l_View is T))
			{
				throw new InvalidOperationException("no shown " + typeof(T).Name + " " + i_IdName);
			}
			return (T)l_View;
		}

		private static string OneLine(string i_Text)
		{
			return string.Join(" / ", i_Text.Split('\r', '\n').Select(l => l.Trim()).Where(l => l != ""));
		}

		/// <summary>
		/// The top activity and its shown views: id, type, text, checked state, list rows, an open dialog.
		/// </summary>
		public string Screen()
		{
			return Run(() =>
			{
				StringBuilder l_Text = new StringBuilder();
				if(m_Stack.Count == 0)
				{
					return "(no screen)" + Environment.NewLine;
				}
				l_Text.AppendLine("== " + Top.GetType().Name + " ==");
				Describe(Top.m_Content, l_Text);
				if(Top.m_Dialog != null && Top.m_Dialog.m_Shown)
				{
					l_Text.AppendLine("dialog: " + Top.m_Dialog.m_Title + " - " + Top.m_Dialog.m_Message);
				}
				return l_Text.ToString();
			});
		}

		private void Describe(View i_View, StringBuilder i_Text)
		{
			if(i_View == null || i_View.Visibility != ViewStates.Visible)
			{
				return;
			}
			string l_Head = (i_View.Id == -1 ? "-" : ResourceName("Id", i_View.Id)) + " [" + i_View.GetType().Name + "]";
			TextView l_TextView = i_View as TextView;
			ListView l_List = i_View as ListView;
			if(l_TextView != null)
			{
				string l_Line = l_Head + " " + OneLine(l_TextView.Text);
				if(l_TextView is CompoundButton)
				{
					l_Line += ((CompoundButton)l_TextView).Checked ? " (on)" : " (off)";
				}
				if(l_TextView.m_TextColor.HasValue)
				{
					Android.Graphics.Color l_Color = l_TextView.m_TextColor.Value;
					l_Line += string.Format(" (color #{0:X2}{1:X2}{2:X2})", l_Color.R, l_Color.G, l_Color.B);
				}
				i_Text.AppendLine(l_Line);
			}
			else if(l_List != null)
			{
				i_Text.AppendLine(l_Head);
				for(int l_Row = 0; l_List.Adapter != null && l_Row < l_List.Adapter.Count; l_Row++)
				{
					TextView l_RowView = l_List.Adapter.GetView(l_Row, null, l_List) as TextView;
					i_Text.AppendLine("  " + l_Row + ": " + (l_RowView == null ? "" : OneLine(l_RowView.Text)));
				}
			}
			if(i_View is ViewGroup)
			{
				foreach(View l_Child in ((ViewGroup)i_View).m_Children)
				{
					Describe(l_Child, i_Text);
				}
			}
		}
		#endregion

		#region console
		/// <summary>
		/// Runs one console command and waits until the main thread has nothing left to do; returns
		/// what the command shows (the screen, or an error).
		/// </summary>
		public string Execute(string i_Line)
		{
			string[] l_Words = i_Line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			string l_Result = "";
			try
			{
				switch(l_Words.Length == 0 ? "" : l_Words[0])
				{
					case "screen":
						l_Result = Screen();
						break;
					case "tap":
						Run(() => Shown<View>(l_Words[1]).PerformClick());
						break;
					case "type":
						Run(() =>
						{
							TextView l_Field = Shown<EditText>(l_Words[1]);
							l_Field.RequestFocus();
							l_Field.Text = l_Words.Length > 2 ? l_Words[2] : "";
							return true;
						});
						break;
					case "enter":
						Run(() =>
						{
							Shown<TextView>(l_Words[1]).OnEditorAction();
							return true;
						});
						break;
					case "pick":
						Run(() =>
						{
							ListView l_List = Shown<ListView>(l_Words[1]);
							int l_Row = int.Parse(l_Words[2]);
							if(l_List.Adapter == null || l_Row < 0 || l_Row >= l_List.Adapter.Count)
							{
								throw new ArgumentException("no row " + l_Row);
							}
							l_List.PerformItemClick(l_Row);
							return true;
						});
						break;
					case "back":
						Run(() =>
						{
							Top.OnBackPressed();
							return true;
						});
						break;
					case "gps":
						string[] l_Position = i_Line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
						Location l_Location = new Location(LocationManager.GpsProvider)
						{
							Latitude = double.Parse(l_Position[1], CultureInfo.InvariantCulture),
							Longitude = double.Parse(l_Position[2], CultureInfo.InvariantCulture),
							Speed = l_Position.Length > 3 ? float.Parse(l_Position[3], CultureInfo.InvariantCulture) : 0
						};
						Post(() => m_Location.Deliver(l_Location));
						break;
					case "cell":
						string[] l_Cell = i_Line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
						m_Telephony.CellLocation = new GsmCellLocation { Lac = int.Parse(l_Cell[2]), Cid = int.Parse(l_Cell[3]) };
						m_Telephony.NetworkOperator = l_Cell[1];
						break;
					case "cdma":
						m_Telephony.CellLocation = new CdmaCellLocation();
						m_Telephony.NetworkOperator = l_Words[1];
						break;
					case "wait":
						Thread.Sleep(TimeSpan.FromSeconds(double.Parse(l_Words[1], CultureInfo.InvariantCulture)));
						break;
					default:
						throw new ArgumentException("unknown command: " + i_Line.Trim());
				}
			}
			catch(Exception l_Error)
			{
				l_Result = "error: " + l_Error.Message + Environment.NewLine;
			}
			Settle();
			return l_Result;
		}

		/// <summary>
		/// Stops the services (and their timers) and the main thread.
		/// </summary>
		public void Shutdown()
		{
			Run(() =>
			{
				foreach(Service l_Service in m_Services.Values.ToArray())
				{
					l_Service.OnDestroy();
				}
				m_Services.Clear();
				return true;
			});
			lock(m_Lock)
			{
				m_Stopped = true;
				m_Queue.CompleteAdding();
			}
		}

		public static int Main(string[] i_Args)
		{
			if(i_Args.Length < 1)
			{
				Console.Error.WriteLine("usage: mono Device.exe PATH/TO/MyWays.Android.dll [DATA_FOLDER]");
				return 2;
			}
			string l_Data = i_Args.Length > 1 ? i_Args[1] : (Environment.GetEnvironmentVariable("DEVICE_DATA") ?? "device-data");
			Device l_Device = new Device(i_Args[0], l_Data, Console.Out);
			string l_Line;
			while((l_Line = Console.ReadLine()) != null && l_Line.Trim() != "quit")
			{
				if(l_Line.Trim() != "")
				{
					Console.Write(l_Device.Execute(l_Line));
				}
			}
			l_Device.Shutdown();
			return 0;
		}
		#endregion
	}
}
