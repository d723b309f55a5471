/*
 * Base Windows Forms form that derived windows share, holding application-wide constants and link
 * strings. It also sets the window icon and resource-looked-up title and switches buttons to the
 * system flat style. Derived forms call SetXPDesign after their controls exist: the style pass
 * walks the whole control tree, but it only runs on newer Windows versions with a manifest file.
 */
namespace QuameTix.Newsreader
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Web;
    using System.Windows.Forms;

    internal class Form1000Kilder : Form
    {
        internal const string Version = "v2.0.1";
        // The version without its "v"; callers put the "v" in front themselves.
        internal static readonly string ApplicationVersionNo = Version.Substring(1);
        internal const string OverskriftDKFeed = "http://www.overskrift.dk/rss/rss_seneste_godkendte_non_weblogs.asp";

        internal const string ApplicationURLLong = "http://www.product-home.example/newsinabox";
        internal const string ApplicationURLShort = "http://www.product-home.example";

        /// <summary>
        /// ApplicationName is a constant, so it is already set when these static fields initialize;
        /// the site parameter becomes "newsinabox".
        /// </summary>
        internal static readonly string FAQLink = "http://www.product-home.example/bruger/side_vis.pl/site=" + ApplicationName.ToLower() + "&omraade=FAQ&state=omraade_bruger_vis";
        internal static readonly string HelpLink = "http://www.product-home.example/bruger/side_vis.pl/site=" + ApplicationName.ToLower() + "&omraade=Help&state=omraade_bruger_vis";
        internal static readonly string BuyLink = "http://www.product-home.example/bruger/side_vis.pl/site=" + ApplicationName.ToLower() + "&omraade=Buy&state=omraade_bruger_vis";

        internal const string ApplicationName = "NewsInABox";

        // file to append to url for crashdump uploading
        internal const string CrashDumpURL = "/crashdump.pl";

        // format for time/date-stamps in this app
        internal const string AppDateTimeFormat = "dd.MM.yyyy HH:mm";

        // constans for the feedfetcher-threads
        internal const int FeedFetcherThreads = 25;
        internal const int DefaultMinutesBetweenFetches = 60;
        internal const int DefaultCheckInterval = 5;

		internal const string QuameTixURL = "http://www.company-home.example/bruger/side_vis.pl/site=company-home&omraade=Company%20Information&state=omraade_bruger_vis";
		
		/// <summary>
		/// Protected, so only derived forms can construct it.
		/// </summary>
		protected Form1000Kilder() : base()
        {
        }

        internal static string ApplicationPath
        {
            get
            {
                return "file:///" + Path.GetDirectoryName(Application.ExecutablePath).Replace(@"\", "/") + "/";
            }
        }

        protected void SetXPDesign()
        {
            // Defaults to also replacing the window title.
            SetXPDesign(true);
        }

        protected void SetXPDesign(bool setWindowtitle)
        {
            // Uses the resources from frm1000Kilder when present, otherwise the clsResources
            // instance.
            clsResources r = frm1000Kilder.AppResources;
            if (r == null)
            {
                r = clsResources.getInstance();
            }
            this.Icon = r.getIcon("App.ico");
            if (setWindowtitle)
            {
                // The resource key is the form's Name plus "_WindowTitle", e.g.
                // "Form1000Kilder_WindowTitle", so each derived form needs its own entry.
                this.Text = r.getString(this.Name + "_WindowTitle");
            }
            // Needs version 5.1 or later: 5.1 and 6.0 pass, 5.0 does not. A manifest file beside
            // the executable is also required.
            if (System.Environment.OSVersion.Version >= new Version(5, 1) && File.Exists(Application.ExecutablePath + ".manifest"))
            {
                for (int i = 0; i < this.Controls.Count; i++)
                {
                    // Only controls whose immediate base type is ButtonBase match; a class derived
                    // from Button is skipped.
                    if (this.Controls[i].GetType().BaseType == typeof(ButtonBase))
                    {
                        ((ButtonBase)this.Controls[i]).FlatStyle = FlatStyle.System;
                    }
                    // Nested controls inside panels or group boxes are handled by the recursive
                    // pass.
                    RecursivelyFormatForWinXP(this.Controls[i]);
                }
            }
        }

        private void RecursivelyFormatForWinXP(Control control)
        {
            for (int i = 0; i < control.Controls.Count; i++)
            {
                if (control.Controls[i].GetType().BaseType == typeof(ButtonBase))
                {
                    ((ButtonBase)control.Controls[i]).FlatStyle = FlatStyle.System;
                }
                if (control.Controls.Count > 0)
                {
                    // Descends into every child, so buttons at any depth get the system style.
                    RecursivelyFormatForWinXP(control.Controls[i]);
                }
            }
        }

        #region Designer Stuff

        private void InitializeComponent()
        {
			//
			// Form1000Kilder
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Name = "Form1000Kilder";

		}
		#endregion

	}
}
