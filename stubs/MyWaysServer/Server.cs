// Stand-in for the MyWays web service: a SOAP 1.1 server for REGISTER, AUTHENTICATE and TRANSFERT, keeping
// accounts and each user's archive in files of its data folder.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using MyWays.Core;

namespace MyWaysServer
{
	public class Server
	{
		public const string PATH = "/MyWays_WS/MyWaysServices.asmx";
		private const string SOAP_NS = "http://schemas.xmlsoap.org/soap/envelope/";
		private const string SERVICE_NS = "http://tempuri.org/";

		private readonly HttpListener m_Listener = new HttpListener();
		private readonly string m_DataDir;
		private readonly string m_AccountsFile;

		public Server(int i_Port, string i_DataDir)
		{
			m_DataDir = Path.GetFullPath(i_DataDir);
			m_AccountsFile = Path.Combine(m_DataDir, "accounts.xml");
			Url = "http://127.0.0.1:" + i_Port + PATH;
			m_Listener.Prefixes.Add("http://127.0.0.1:" + i_Port + "/MyWays_WS/");
		}

		public string Url { get; private set; }

		public void Start()
		{
			Directory.CreateDirectory(Path.Combine(m_DataDir, "archives"));
			m_Listener.Start();
			new Thread(Listen) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			m_Listener.Close();
		}

		/// <summary>
		/// The file that holds a user's transferred records.
		/// </summary>
		public string ArchiveFile(string i_Login)
		{
			return Path.Combine(m_DataDir, "archives", Uri.EscapeDataString(Key(i_Login)) + ".txt");
		}

		private static string Key(string i_Login)
		{
			return i_Login.Trim().ToUpper();
		}

		private void Listen()
		{
			while(m_Listener.IsListening)
			{
				HttpListenerContext l_Context;
				try
				{
					l_Context = m_Listener.GetContext();
				}
				catch(Exception)
				{
					return;
				}
				Answer(l_Context);
			}
		}

		private void Answer(HttpListenerContext i_Context)
		{
			string l_Response;
			try
			{
				XmlDocument l_Request = new XmlDocument();
				l_Request.Load(i_Context.Request.InputStream);
				XmlNamespaceManager l_Names = new XmlNamespaceManager(l_Request.NameTable);
				l_Names.AddNamespace("soap", SOAP_NS);
				XmlElement l_Call = (XmlElement)l_Request.SelectSingleNode("/soap:Envelope/soap:Body/*", l_Names);
				Func<string, string> l_Arg = i_Name => l_Call[i_Name, SERVICE_NS] == null ? "" : l_Call[i_Name, SERVICE_NS].InnerText;
				string l_Result;
				lock(m_Listener)
				{
					switch(l_Call.LocalName)
					{
						case "REGISTER":
							l_Result = Register(l_Arg("Login"), l_Arg("Password"), l_Arg("BirthYear"), l_Arg("EMail"));
							break;
						case "AUTHENTICATE":
							l_Result = Authenticate(l_Arg("Login"), l_Arg("Password"));
							break;
						case "TRANSFERT":
							l_Result = Transfert(l_Arg("Params"), l_Arg("LocRecord")) ? "true" : "false";
							break;
						default:
							throw new NotSupportedException("unknown method " + l_Call.LocalName);
					}
				}
				l_Response = "<" + l_Call.LocalName + "Response xmlns=\"" + SERVICE_NS + "\"><" + l_Call.LocalName + "Result>"
					+ SecurityElement(l_Result) + "</" + l_Call.LocalName + "Result></" + l_Call.LocalName + "Response>";
			}
			catch(Exception l_Error)
			{
				i_Context.Response.StatusCode = 500;
				l_Response = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + SecurityElement(l_Error.Message) + "</faultstring></soap:Fault>";
			}
			byte[] l_Bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SOAP_NS + "\"><soap:Body>"
				+ l_Response + "</soap:Body></soap:Envelope>");
			i_Context.Response.ContentType = "text/xml; charset=utf-8";
			i_Context.Response.ContentLength64 = l_Bytes.Length;
			i_Context.Response.OutputStream.Write(l_Bytes, 0, l_Bytes.Length);
			i_Context.Response.Close();
		}

		private static string SecurityElement(string i_Text)
		{
			return System.Security.SecurityElement.Escape(i_Text);
		}

		private XmlDocument Accounts()
		{
			XmlDocument l_Accounts = new XmlDocument();
			if(File.Exists(m_AccountsFile))
			{
				l_Accounts.Load(m_AccountsFile);
			}
			else
			{
				l_Accounts.LoadXml("<accounts/>");
			}
			return l_Accounts;
		}

		private XmlElement Account(XmlDocument i_Accounts, string i_Login)
		{
			foreach(XmlElement l_Account in i_Accounts.DocumentElement.ChildNodes)
			{
				if(l_Account.GetAttribute("key") == Key(i_Login))
				{
					return l_Account;
				}
			}
			return null;
		}

		private string Register(string i_Login, string i_Password, string i_BirthYear, string i_Mail)
		{
			XmlDocument l_Accounts = Accounts();
			if(Account(l_Accounts, i_Login) != null)
			{
				return "Ce login est déjà utilisé";
			}
			XmlElement l_Account = l_Accounts.CreateElement("account");
			l_Account.SetAttribute("key", Key(i_Login));
			l_Account.SetAttribute("login", i_Login);
			l_Account.SetAttribute("password", i_Password);
			l_Account.SetAttribute("birthyear", i_BirthYear);
			l_Account.SetAttribute("email", i_Mail);
			l_Accounts.DocumentElement.AppendChild(l_Account);
			l_Accounts.Save(m_AccountsFile);
			return "OK";
		}

		private string Authenticate(string i_Login, string i_Password)
		{
			XmlElement l_Account = Account(Accounts(), i_Login);
			if(l_Account == null)
			{
				return "Login inconnu";
			}
			return l_Account.GetAttribute("password") == i_Password ? "OK" : "Mot de passe incorrect";
		}

		private bool Transfert(string i_Params, string i_LocRecord)
		{
			ClassParameters l_Params = new ClassParameters();
			l_Params.Load(i_Params);
			if(Authenticate(l_Params.Login, l_Params.Password) != "OK")
			{
				return false;
			}
			File.AppendAllText(ArchiveFile(l_Params.Login), i_LocRecord);
			return true;
		}

		public static int Main(string[] i_Args)
		{
			int l_Port = i_Args.Length > 0 ? int.Parse(i_Args[0]) : 5453;
			Server l_Server = new Server(l_Port, i_Args.Length > 1 ? i_Args[1] : "server-data");
			l_Server.Start();
			Console.WriteLine("MyWays web service stand-in on " + l_Server.Url + " (Enter stops it)");
			if(Console.ReadLine() == null)
			{
				Thread.Sleep(Timeout.Infinite);
			}
			l_Server.Stop();
			return 0;
		}
	}
}
