/*
 * Stand-in for Internet Explorer's WebBrowser ActiveX control (AxSHDocVw.AxWebBrowser and the
 * SHDocVw enums it takes), which needs COM and is not available here. It renders and prints
 * nothing. Navigate raises BeforeNavigate2 with the address and, unless a handler cancels it,
 * shows the address and the text of the file it points at. An address box lets a person type a
 * URL and press Enter to navigate to it, which is how a clicked link, a page command or a dropped
 * URL reaches the program here. ExecWB writes the command it was given to standard output.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace SHDocVw
{
	public enum OLECMDID
	{
		OLECMDID_PRINT = 6
	}

	public enum OLECMDEXECOPT
	{
		OLECMDEXECOPT_PROMPTUSER = 1
	}
}

namespace AxSHDocVw
{
	public delegate void DWebBrowserEvents2_BeforeNavigate2EventHandler(object sender, DWebBrowserEvents2_BeforeNavigate2Event e);

	public class DWebBrowserEvents2_BeforeNavigate2Event
	{
		public object uRL;
		public bool cancel;

		public DWebBrowserEvents2_BeforeNavigate2Event(object uRL)
		{
			this.uRL = uRL;
		}
	}

	public class AxWebBrowser : Control, ISupportInitialize
	{
		private TextBox prAddress;
		private TextBox prPage;
		private AxHost.State prOcxState;

		public event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;

		public AxWebBrowser()
		{
			prAddress = new TextBox();
			prAddress.KeyDown += new KeyEventHandler(prAddress_KeyDown);
			prPage = new TextBox();
			prPage.Multiline = true;
			prPage.ReadOnly = true;
			prPage.WordWrap = false;
			prPage.ScrollBars = ScrollBars.Both;
			Controls.Add(prPage);
			Controls.Add(prAddress);
		}

		public AxHost.State OcxState
		{
			get { return prOcxState; }
			set { prOcxState = value; }
		}

		public new bool RightToLeft
		{
			get { return base.RightToLeft == System.Windows.Forms.RightToLeft.Yes; }
			set { base.RightToLeft = value ? System.Windows.Forms.RightToLeft.Yes : System.Windows.Forms.RightToLeft.No; }
		}

		/// <summary>
		/// The address box takes the top line and the page the rest.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			prAddress.SetBounds(0, 0, Width, prAddress.PreferredHeight);
			prPage.SetBounds(0, prAddress.Height, Width, Math.Max(0, Height - prAddress.Height));
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
		{
			DWebBrowserEvents2_BeforeNavigate2Event e = new DWebBrowserEvents2_BeforeNavigate2Event(URL);
			if (BeforeNavigate2 != null)
			{
				BeforeNavigate2(this, e);
			}
			if (e.cancel)
			{
				return;
			}
			prAddress.Text = URL;
			string path = URL;
			if (path.StartsWith("file://"))
			{
				path = path.Substring(7);
			}
			if (path.IndexOf('#') >= 0)
			{
				path = path.Substring(0, path.IndexOf('#'));
			}
			try
			{
				// The templates are written one byte per character, as ISO-8859-1.
				prPage.Text = File.ReadAllText(path, Encoding.GetEncoding("iso-8859-1"));
			}
			catch (Exception ex)
			{
				prPage.Text = ex.Message;
			}
		}

		public void ExecWB(SHDocVw.OLECMDID cmdID, SHDocVw.OLECMDEXECOPT cmdexecopt, ref object pvaIn, ref object pvaOut)
		{
			Console.WriteLine("ExecWB " + cmdID + " " + cmdexecopt);
		}

		private void prAddress_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				e.SuppressKeyPress = true;
				object empty = null;
				Navigate(prAddress.Text.Trim(), ref empty, ref empty, ref empty, ref empty);
			}
		}
	}
}
