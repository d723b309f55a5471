/*
 * What the tests share: a user folder and machine registry of their own, the program's resources,
 * and the stand-in feed server over a temporary folder that holds a copy of the sample repository
 * with its addresses pointed at that server. Helpers start the main window as Main does and answer
 * the dialogs and message boxes that the program shows modally.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using QuameTix.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuameTix.Newsreader.Tests
{
	internal static class TestEnvironment
	{
		internal static readonly string Root = Path.Combine(Path.GetTempPath(), "NewsInABoxTests-" + Guid.NewGuid().ToString("N"));
		internal static readonly string Www = Path.Combine(Root, "www");
		internal static readonly string BaseURL;
		internal static readonly StringWriter ServerOutput = new StringWriter();

		static TestEnvironment()
		{
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
			frm1000Kilder.AppResources = clsResources.getInstance();
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			BaseURL = "http://127.0.0.1:" + port;
			string sample = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(TestEnvironment).Assembly.Location), "../../../../../stubs/FeedServer/sample"));
			foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
			{
				string target = Path.Combine(Www, file.Substring(sample.Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.WriteAllBytes(target, Encoding.GetEncoding("iso-8859-1").GetBytes(Encoding.GetEncoding("iso-8859-1").GetString(File.ReadAllBytes(file)).Replace("http://127.0.0.1:8642", BaseURL)));
			}
			Console.SetOut(TextWriter.Synchronized(ServerOutput));
			new FeedServer(Www, port).Start();
			pointAtServer();
		}

		/// <summary>
		/// Kept apart from the static constructor: Mono runs AppData's field initializers when it
		/// compiles a method that uses them, and they need the resources set above.
		/// </summary>
		private static void pointAtServer()
		{
			AppData.RepositoryURL = BaseURL + "/repository";
			AppData.OverskriftDKFeedURL = BaseURL + "/headlines.xml";
		}

		/// <summary>
		/// Touching the class runs its static constructor; tests call this before they use AppData.
		/// </summary>
		internal static void Init()
		{
		}

		internal static string UserDir
		{
			get { return Path.Combine(Root, "data", "QuameTix", "NewsInABox"); }
		}

		internal static string Page
		{
			get { return File.ReadAllText(Path.Combine(UserDir, "NewsInABox.html"), Encoding.GetEncoding("iso-8859-1")); }
		}

		/// <summary>
		/// Writes a file for the server to serve and returns its address.
		/// </summary>
		internal static string Serve(string p_path, string p_content)
		{
			string file = Path.Combine(Www, p_path);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, p_content);
			return BaseURL + "/" + p_path;
		}

		internal static string Rss(string p_title, params string[] p_itemTitles)
		{
			StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><rss version=\"2.0\"><channel><title>" + p_title + "</title><link>" + BaseURL + "/</link>");
			for (int i = 0; i < p_itemTitles.Length; i++)
			{
				sb.Append("<item><title>" + p_itemTitles[i] + "</title><link>" + BaseURL + "/" + p_title + "/" + i + ".html</link><description>About " + p_itemTitles[i] + "</description><pubDate>" + DateTime.UtcNow.AddHours(-i).ToString("r") + "</pubDate></item>");
			}
			return sb.Append("</channel></rss>").ToString();
		}

		/// <summary>
		/// Starts the main window the way Main does, with the given command line feed; p_fresh
		/// first removes the user folder, so the start is a first start.
		/// </summary>
		internal static frm1000Kilder StartReader(string p_url, bool p_fresh)
		{
			if (p_fresh && Directory.Exists(UserDir))
			{
				Directory.Delete(UserDir, true);
			}
			return (frm1000Kilder)Activator.CreateInstance(typeof(frm1000Kilder), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { p_url }, null);
		}

		internal static object Field(object p_object, string p_name)
		{
			return p_object.GetType().GetField(p_name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(p_object);
		}

		internal static object Call(object p_object, string p_name, params object[] p_args)
		{
			return p_object.GetType().GetMethod(p_name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(p_object, p_args);
		}

		internal static void Click(object p_form, string p_button)
		{
			((Button)Field(p_form, p_button)).PerformClick();
		}

		/// <summary>
		/// Runs p_action on the first shown form of the named type once a message loop, such as
		/// that of a modal dialog, is running.
		/// </summary>
		internal static void WhenShown(string p_typeName, Action<Form> p_action)
		{
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form.GetType().Name == p_typeName && form.Visible)
					{
						timer.Stop();
						timer.Dispose();
						p_action(form);
						return;
					}
				}
			};
			timer.Start();
		}

		/// <summary>
		/// Answers the next message box with p_answer and returns a holder that receives its text.
		/// </summary>
		internal static StringBuilder AnswerMessageBox(DialogResult p_answer)
		{
			StringBuilder text = new StringBuilder();
			WhenShown("MessageBoxForm", delegate(Form p_box)
			{
				text.Append((string)Field(p_box, "msgbox_text"));
				p_box.DialogResult = p_answer;
			});
			return text;
		}
	}
}
