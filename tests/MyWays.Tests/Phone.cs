using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Android.Runtime;
using MyWays.Android.WS_MyWays;
using MyWaysServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MyWays.Tests
{
	/// <summary>
	/// The app on the device runtime with a fresh data folder, and a fresh web service on a free port
	/// that MYWAYS_WS_URL points at.
	/// </summary>
	public sealed class Phone : IDisposable
	{
		private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "myways-" + Guid.NewGuid().ToString("N"));
		private readonly StringWriter m_Log = new StringWriter();

		public Phone()
		{
			TcpListener l_Probe = new TcpListener(IPAddress.Loopback, 0);
			l_Probe.Start();
			int l_Port = ((IPEndPoint)l_Probe.LocalEndpoint).Port;
			l_Probe.Stop();
			Server = new Server(l_Port, Path.Combine(m_Dir, "server"));
			Server.Start();
			Environment.SetEnvironmentVariable("MYWAYS_WS_URL", Server.Url);
			Start();
		}

		public Server Server { get; private set; }
		public Device Device { get; private set; }

		public string Log
		{
			get { lock(m_Log) { return m_Log.ToString(); } }
		}

		public string Screen
		{
			get { return Device.Execute("screen"); }
		}

		private void Start()
		{
			Device = new Device(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MyWays.Android.dll"), Path.Combine(m_Dir, "device"), TextWriter.Synchronized(m_Log));
		}

		public void Restart()
		{
			Device.Shutdown();
			Start();
		}

		public string Do(params string[] i_Commands)
		{
			string l_Shown = "";
			foreach(string l_Command in i_Commands)
			{
				l_Shown += Device.Execute(l_Command);
			}
			Assert.DoesNotContain("error:", l_Shown);
			return l_Shown;
		}

		/// <summary>
		/// Polls the screen until it shows i_Text, running i_Each (a console command) between looks.
		/// </summary>
		public string Until(string i_Text, double i_Seconds, string i_Each = null)
		{
			DateTime l_Limit = DateTime.Now.AddSeconds(i_Seconds);
			string l_Screen = Screen;
			while(!l_Screen.Contains(i_Text) && DateTime.Now < l_Limit)
			{
				Do(i_Each ?? "wait 0.2");
				Thread.Sleep(200);
				l_Screen = Screen;
			}
			Assert.Contains(i_Text, l_Screen);
			return l_Screen;
		}

		public void Register(string i_Login, string i_Password)
		{
			Assert.Equal("OK", new Services(Server.Url).REGISTER(i_Login, i_Password, "1985", i_Login + "@example.org"));
		}

		/// <summary>
		/// Past the disclaimer, logged in as a known account, origin Domicile: the main menu, stopped.
		/// </summary>
		public Phone LogIn()
		{
			Register("marie", "secret");
			Do("wait 5.5", "tap BtnConnect", "type InpLogin marie", "type InpPassword secret", "tap BtnValid", "pick listViewMotifs 0");
			Assert.Contains("ETAT : ARRET", Screen);
			return this;
		}

		public void Dispose()
		{
			Device.Shutdown();
			Server.Stop();
			Assert.Empty(Device.Errors);
		}
	}
}
