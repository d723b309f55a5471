/*
 * Runs the news reader's main window and its process entry point. Main admits one instance through
 * a named mutex and builds the form; the constructor loads saved data, adds any feed passed on the
 * command line or left in newFeed.dat, fetches all feeds with splash progress, then builds the
 * controls and renders the chosen template into the embedded browser. Later work is driven by
 * events: a timer refetches, a file watcher picks up newFeed.dat, menu items open dialogs that
 * edit the shared AppData, and browser navigations are either intercepted as feed subscriptions or
 * read as commands from the rendered page. Most paths end by saving the data and calling
 * RenderLayout again so the page reflects the change.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Web;
using System.Net;
using SHDocVw;
using QuameTix.Rss;

namespace QuameTix.Newsreader
{
	internal class frm1000Kilder : Form1000Kilder
	{
		#region Control declarations
		private AxSHDocVw.AxWebBrowser wbMainlayout;
		private System.Timers.Timer timer1;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.StatusBarPanel statusBarPanel1;
		private System.Windows.Forms.StatusBarPanel statusBarPanel2;
		private System.Windows.Forms.StatusBarPanel statusBarPanel3;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem mnuAbout;
		private System.Windows.Forms.MenuItem mnuFAQ;
		private System.Windows.Forms.MenuItem mnuQuameTix;
		private System.Windows.Forms.MenuItem mnuChooseTemplate;
		private System.Windows.Forms.MenuItem mnuFeeds;
		private System.Windows.Forms.MenuItem mnuAdvancedOptions;
		private System.Windows.Forms.MenuItem mnuHelp;
		private System.Windows.Forms.MenuItem mnuPrint;
		private System.Windows.Forms.MenuItem mnuExit;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem mnuFilesTop;
		private System.Windows.Forms.MenuItem mnuOptionsTop;
		private System.Windows.Forms.MenuItem mnuHelpTop;
		private System.Windows.Forms.MenuItem mnuSeperator1;
		private System.Windows.Forms.MenuItem mnuRegister;
		private System.Windows.Forms.MenuItem mnuBuy;
		private System.Windows.Forms.MenuItem mnuSeperator2;

		/// <summary>
		/// Last remembered form size; Resize updates these only when a dimension moves by more than
		/// 5 pixels.
		/// </summary>
		private int prWidthBefore;
		private int prHeightBefore;

		private frmChooseTemplate prFrmChooseTemplate;
		private frmAdvancedOptions prFrmAdvancedOptions;
		private frmFeeds prFrmFeeds;
		private frmAddNewFeed prFrmAddNewFeed;
		private FileSystemWatcher prNewFeedFileWatcher;
		#endregion
		/// <summary>
		/// Shared settings and feed lists; child forms receive it by reference through formReset,
		/// so their edits land in this same object.
		/// </summary>
		private AppData prAppData;

		
		/// <summary>
		/// Static so other forms can reach the string and icon resources without holding a
		/// reference to this form.
		/// </summary>
		internal static clsResources AppResources;
		/// <summary>
		/// Only set during startup; the constructor closes it and sets it to null once the main
		/// window is visible.
		/// </summary>
		internal static frmSplashscreen splash;
		/// <summary>
		/// Static so that both the crash handler in Main and the Closing handler can release and
		/// close it.
		/// </summary>
		private static Mutex objMutex = null;

		#region Window layout stuff
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frm1000Kilder));
			this.wbMainlayout = new AxSHDocVw.AxWebBrowser();
			this.timer1 = new System.Timers.Timer();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
			this.statusBarPanel2 = new System.Windows.Forms.StatusBarPanel();
			this.statusBarPanel3 = new System.Windows.Forms.StatusBarPanel();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mnuFilesTop = new System.Windows.Forms.MenuItem();
			this.mnuPrint = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.mnuExit = new System.Windows.Forms.MenuItem();
			this.mnuOptionsTop = new System.Windows.Forms.MenuItem();
			this.mnuChooseTemplate = new System.Windows.Forms.MenuItem();
			this.mnuFeeds = new System.Windows.Forms.MenuItem();
			this.mnuAdvancedOptions = new System.Windows.Forms.MenuItem();
			this.mnuHelpTop = new System.Windows.Forms.MenuItem();
			this.mnuFAQ = new System.Windows.Forms.MenuItem();
			this.mnuHelp = new System.Windows.Forms.MenuItem();
			this.mnuSeperator1 = new System.Windows.Forms.MenuItem();
			this.mnuRegister = new System.Windows.Forms.MenuItem();
			this.mnuBuy = new System.Windows.Forms.MenuItem();
			this.mnuSeperator2 = new System.Windows.Forms.MenuItem();
			this.mnuAbout = new System.Windows.Forms.MenuItem();
			this.mnuQuameTix = new System.Windows.Forms.MenuItem();
			((System.ComponentModel.ISupportInitialize)(this.wbMainlayout)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.timer1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel3)).BeginInit();
			this.SuspendLayout();
			// 
			// wbMainlayout
			// 
			this.wbMainlayout.AccessibleDescription = resources.GetString("wbMainlayout.AccessibleDescription");
			this.wbMainlayout.AccessibleName = resources.GetString("wbMainlayout.AccessibleName");
			this.wbMainlayout.AllowDrop = true;
			this.wbMainlayout.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("wbMainlayout.Anchor")));
			this.wbMainlayout.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("wbMainlayout.BackgroundImage")));
			this.wbMainlayout.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("wbMainlayout.Dock")));
			this.wbMainlayout.Enabled = ((bool)(resources.GetObject("wbMainlayout.Enabled")));
			this.wbMainlayout.Font = ((System.Drawing.Font)(resources.GetObject("wbMainlayout.Font")));
			this.wbMainlayout.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("wbMainlayout.ImeMode")));
			this.wbMainlayout.Location = ((System.Drawing.Point)(resources.GetObject("wbMainlayout.Location")));
			this.wbMainlayout.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("wbMainlayout.OcxState")));
			this.wbMainlayout.RightToLeft = ((bool)(resources.GetObject("wbMainlayout.RightToLeft")));
			this.wbMainlayout.Size = ((System.Drawing.Size)(resources.GetObject("wbMainlayout.Size")));
			this.wbMainlayout.TabIndex = ((int)(resources.GetObject("wbMainlayout.TabIndex")));
			this.wbMainlayout.Text = resources.GetString("wbMainlayout.Text");
			this.wbMainlayout.Visible = ((bool)(resources.GetObject("wbMainlayout.Visible")));
			this.wbMainlayout.BeforeNavigate2 += new AxSHDocVw.DWebBrowserEvents2_BeforeNavigate2EventHandler(this.wbMainlayout_BeforeNavigate2);
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 300000;
			this.timer1.SynchronizingObject = this;
			this.timer1.Elapsed += new System.Timers.ElapsedEventHandler(this.timer1_Elapsed);
			// 
			// statusBar1
			// 
			this.statusBar1.AccessibleDescription = resources.GetString("statusBar1.AccessibleDescription");
			this.statusBar1.AccessibleName = resources.GetString("statusBar1.AccessibleName");
			this.statusBar1.AllowDrop = true;
			this.statusBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("statusBar1.Anchor")));
			this.statusBar1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("statusBar1.BackgroundImage")));
			this.statusBar1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("statusBar1.Dock")));
			this.statusBar1.Enabled = ((bool)(resources.GetObject("statusBar1.Enabled")));
			this.statusBar1.Font = ((System.Drawing.Font)(resources.GetObject("statusBar1.Font")));
			this.statusBar1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("statusBar1.ImeMode")));
			this.statusBar1.Location = ((System.Drawing.Point)(resources.GetObject("statusBar1.Location")));
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						  this.statusBarPanel1,
																						  this.statusBarPanel2,
																						  this.statusBarPanel3});
			this.statusBar1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("statusBar1.RightToLeft")));
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = ((System.Drawing.Size)(resources.GetObject("statusBar1.Size")));
			this.statusBar1.TabIndex = ((int)(resources.GetObject("statusBar1.TabIndex")));
			this.statusBar1.Text = resources.GetString("statusBar1.Text");
			this.statusBar1.Visible = ((bool)(resources.GetObject("statusBar1.Visible")));
			// 
			// statusBarPanel1
			// 
			this.statusBarPanel1.Alignment = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("statusBarPanel1.Alignment")));
			this.statusBarPanel1.Icon = ((System.Drawing.Icon)(resources.GetObject("statusBarPanel1.Icon")));
			this.statusBarPanel1.MinWidth = ((int)(resources.GetObject("statusBarPanel1.MinWidth")));
			this.statusBarPanel1.Text = resources.GetString("statusBarPanel1.Text");
			this.statusBarPanel1.ToolTipText = resources.GetString("statusBarPanel1.ToolTipText");
			this.statusBarPanel1.Width = ((int)(resources.GetObject("statusBarPanel1.Width")));
			// 
			// statusBarPanel2
			// 
			this.statusBarPanel2.Alignment = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("statusBarPanel2.Alignment")));
			this.statusBarPanel2.Icon = ((System.Drawing.Icon)(resources.GetObject("statusBarPanel2.Icon")));
			this.statusBarPanel2.MinWidth = ((int)(resources.GetObject("statusBarPanel2.MinWidth")));
			this.statusBarPanel2.Text = resources.GetString("statusBarPanel2.Text");
			this.statusBarPanel2.ToolTipText = resources.GetString("statusBarPanel2.ToolTipText");
			this.statusBarPanel2.Width = ((int)(resources.GetObject("statusBarPanel2.Width")));
			// 
			// statusBarPanel3
			// 
			this.statusBarPanel3.Alignment = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("statusBarPanel3.Alignment")));
			this.statusBarPanel3.Icon = ((System.Drawing.Icon)(resources.GetObject("statusBarPanel3.Icon")));
			this.statusBarPanel3.MinWidth = ((int)(resources.GetObject("statusBarPanel3.MinWidth")));
			this.statusBarPanel3.Text = resources.GetString("statusBarPanel3.Text");
			this.statusBarPanel3.ToolTipText = resources.GetString("statusBarPanel3.ToolTipText");
			this.statusBarPanel3.Width = ((int)(resources.GetObject("statusBarPanel3.Width")));
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.mnuFilesTop,
																					  this.mnuOptionsTop,
																					  this.mnuHelpTop});
			this.mainMenu1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mainMenu1.RightToLeft")));
			// 
			// mnuFilesTop
			// 
			this.mnuFilesTop.Enabled = ((bool)(resources.GetObject("mnuFilesTop.Enabled")));
			this.mnuFilesTop.Index = 0;
			this.mnuFilesTop.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.mnuPrint,
																						this.menuItem4,
																						this.mnuExit});
			this.mnuFilesTop.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mnuFilesTop.Shortcut")));
			this.mnuFilesTop.ShowShortcut = ((bool)(resources.GetObject("mnuFilesTop.ShowShortcut")));
			this.mnuFilesTop.Text = resources.GetString("mnuFilesTop.Text");
			this.mnuFilesTop.Visible = ((bool)(resources.GetObject("mnuFilesTop.Visible")));
			// 
			// mnuPrint
			// 
			this.mnuPrint.Enabled = ((bool)(resources.GetObject("mnuPrint.Enabled")));
			this.mnuPrint.Index = 0;
			this.mnuPrint.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mnuPrint.Shortcut")));
			this.mnuPrint.ShowShortcut = ((bool)(resources.GetObject("mnuPrint.ShowShortcut")));
			this.mnuPrint.Text = resources.GetString("mnuPrint.Text");
			this.mnuPrint.Visible = ((bool)(resources.GetObject("mnuPrint.Visible")));
			this.mnuPrint.Click += new System.EventHandler(this.mnuPrint_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Enabled = ((bool)(resources.GetObject("menuItem4.Enabled")));
			this.menuItem4.Index = 1;
			this.menuItem4.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItem4.Shortcut")));
			this.menuItem4.ShowShortcut = ((bool)(resources.GetObject("menuItem4.ShowShortcut")));
			this.menuItem4.Text = resources.GetString("menuItem4.Text");
			this.menuItem4.Visible = ((bool)(resources.GetObject("menuItem4.Visible")));
			// 
			// mnuExit
			// 
			this.mnuExit.Enabled = ((bool)(resources.GetObject("mnuExit.Enabled")));
			this.mnuExit.Index = 2;
			this.mnuExit.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mnuExit.Shortcut")));
			this.mnuExit.ShowShortcut = ((bool)(resources.GetObject("mnuExit.ShowShortcut")));
			this.mnuExit.Text = resources.GetString("mnuExit.Text");
			this.mnuExit.Visible = ((bool)(resources.GetObject("mnuExit.Visible")));
			this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
			// 
			// mnuOptionsTop
			// 
			this.mnuOptionsTop.Enabled = ((bool)(resources.GetObject("mnuOptionsTop.Enabled")));
			this.mnuOptionsTop.Index = 1;
			this.mnuOptionsTop.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this.mnuChooseTemplate,
																						  this.mnuFeeds,
																						  this.mnuAdvancedOptions});
			this.mnuOptionsTop.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mnuOptionsTop.Shortcut")));
			this.mnuOptionsTop.ShowShortcut = ((bool)(resources.GetObject("mnuOptionsTop.ShowShortcut")));
			this.mnuOptionsTop.Text = resources.GetString("mnuOptionsTop.Text");
			this.mnuOptionsTop.Visible = ((bool)(resources.GetObject("mnuOptionsTop.Visible")));
			// 
			// mnuChooseTemplate
			// 
			this.mnuChooseTemplate.Enabled = ((bool)(resources.GetObject("mnuChooseTemplate.Enabled")));
			this.mnuChooseTemplate.Index = 0;
			this.mnuChooseTemplate.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mnuChooseTemplate.Shortcut")));
			this.mnuChooseTemplate.ShowShortcut = ((bool)(resources.GetObject("mnuChooseTemplate.ShowShortcut")));
			this.mnuChooseTemplate.Text = resources.GetString("mnuChooseTemplate.Text");
			this.mnuChooseTemplate.Visible = ((bool)(resources.GetObject("mnuChooseTemplate.Visible")));
			this.mnuChooseTemplate.Click += new System.EventHandler(this.mnuChooseTemplate_Click);
			// 
			// mnuFeeds
			// 
			this.mnuFeeds.Enabled = ((bool)(resources.GetObject("mnuFeeds.Enabled")));
			this.mnuFeeds.Index = 1;
			this.mnuFeeds.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mnuFeeds.Shortcut")));
			this.mnuFeeds.ShowShortcut = ((bool)(resources.GetObject("mnuFeeds.ShowShortcut")));
			this.mnuFeeds.Text = resources.GetString("mnuFeeds.Text");
			this.mnuFeeds.Visible = ((bool)(resources.GetObject("mnuFeeds.Visible")));
			this.mnuFeeds.Click += new System.EventHandler(this.mnuFeeds_Click);
			// 
			// mnuAdvancedOptions
			// 
			this.mnuAdvancedOptions.Enabled = ((bool)(resources.GetObject("mnuAdvancedOptions.Enabled")));
			this.mnuAdvancedOptions.Index = 2;
			this.mnuAdvancedOptions.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mnuAdvancedOptions.Shortcut")));
			this.mnuAdvancedOptions.ShowShortcut = ((bool)(resources.GetObject("mnuAdvancedOptions.ShowShortcut")));
			this.mnuAdvancedOptions.Text = resources.GetString("mnuAdvancedOptions.Text");
			this.mnuAdvancedOptions.Visible = ((bool)(resources.GetObject("mnuAdvancedOptions.Visible")));
			this.mnuAdvancedOptions.Click += new System.EventHandler(this.mnuAdvancedOptions_Click);
			// 
			// mnuHelpTop
			// 
			this.mnuHelpTop.Enabled = ((bool)(resources.GetObject("mnuHelpTop.Enabled")));
			this.mnuHelpTop.Index = 2;
			this.mnuHelpTop.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.mnuFAQ,
																					   this.mnuHelp,
																					   this.mnuSeperator1,
																					   this.mnuRegister,
																					   this.mnuBuy,
																					   this.mnuSeperator2,
																					   this.mnuAbout,
																					   this.mnuQuameTix});
			this.mnuHelpTop.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mnuHelpTop.Shortcut")));
			this.mnuHelpTop.ShowShortcut = ((bool)(resources.GetObject("mnuHelpTop.ShowShortcut")));
			this.mnuHelpTop.Text = resources.GetString("mnuHelpTop.Text");
			this.mnuHelpTop.Visible = ((bool)(resources.GetObject("mnuHelpTop.Visible")));
			// 
			// mnuFAQ
			// 
			this.mnuFAQ.Enabled = ((bool)(resources.GetObject("mnuFAQ.Enabled")));
			this.mnuFAQ.Index = 0;
			this.mnuFAQ.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mnuFAQ.Shortcut")));
			this.mnuFAQ.ShowShortcut = ((bool)(resources.GetObject("mnuFAQ.ShowShortcut")));
			this.mnuFAQ.Text = resources.GetString("mnuFAQ.Text");
			this.mnuFAQ.Visible = ((bool)(resources.GetObject("mnuFAQ.Visible")));
			this.mnuFAQ.Click += new System.EventHandler(this.mnuFAQ_Click);
			// 
			// mnuHelp
			// 
			this.mnuHelp.Enabled = ((bool)(resources.GetObject("mnuHelp.Enabled")));
			this.mnuHelp.Index = 1;
			this.mnuHelp.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mnuHelp.Shortcut")));
			this.mnuHelp.ShowShortcut = ((bool)(resources.GetObject("mnuHelp.ShowShortcut")));
			this.mnuHelp.Text = resources.GetString("mnuHelp.Text");
			this.mnuHelp.Visible = ((bool)(resources.GetObject("mnuHelp.Visible")));
			this.mnuHelp.Click += new System.EventHandler(this.mnuHelp_Click);
			// 
			// mnuSeperator1
			// 
			this.mnuSeperator1.Enabled = ((bool)(resources.GetObject("mnuSeperator1.Enabled")));
			this.mnuSeperator1.Index = 2;
			this.mnuSeperator1.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mnuSeperator1.Shortcut")));
			this.mnuSeperator1.ShowShortcut = ((bool)(resources.GetObject("mnuSeperator1.ShowShortcut")));
			this.mnuSeperator1.Text = resources.GetString("mnuSeperator1.Text");
			this.mnuSeperator1.Visible = ((bool)(resources.GetObject("mnuSeperator1.Visible")));
			// 
			// mnuRegister
			// 
			this.mnuRegister.Enabled = ((bool)(resources.GetObject("mnuRegister.Enabled")));
			this.mnuRegister.Index = 3;
			this.mnuRegister.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mnuRegister.Shortcut")));
			this.mnuRegister.ShowShortcut = ((bool)(resources.GetObject("mnuRegister.ShowShortcut")));
			this.mnuRegister.Text = resources.GetString("mnuRegister.Text");
			this.mnuRegister.Visible = ((bool)(resources.GetObject("mnuRegister.Visible")));
			this.mnuRegister.Click += new System.EventHandler(this.mnuRegister_Click);
			// 
			// mnuBuy
			// 
			this.mnuBuy.Enabled = ((bool)(resources.GetObject("mnuBuy.Enabled")));
			this.mnuBuy.Index = 4;
			this.mnuBuy.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mnuBuy.Shortcut")));
			this.mnuBuy.ShowShortcut = ((bool)(resources.GetObject("mnuBuy.ShowShortcut")));
			this.mnuBuy.Text = resources.GetString("mnuBuy.Text");
			this.mnuBuy.Visible = ((bool)(resources.GetObject("mnuBuy.Visible")));
			this.mnuBuy.Click += new System.EventHandler(this.mnuBuy_Click);
			// 
			// mnuSeperator2
			// 
			this.mnuSeperator2.Enabled = ((bool)(resources.GetObject("mnuSeperator2.Enabled")));
			this.mnuSeperator2.Index = 5;
			this.mnuSeperator2.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mnuSeperator2.Shortcut")));
			this.mnuSeperator2.ShowShortcut = ((bool)(resources.GetObject("mnuSeperator2.ShowShortcut")));
			this.mnuSeperator2.Text = resources.GetString("mnuSeperator2.Text");
			this.mnuSeperator2.Visible = ((bool)(resources.GetObject("mnuSeperator2.Visible")));
			// 
			// mnuAbout
			// 
			this.mnuAbout.Enabled = ((bool)(resources.GetObject("mnuAbout.Enabled")));
			this.mnuAbout.Index = 6;
			this.mnuAbout.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mnuAbout.Shortcut")));
			this.mnuAbout.ShowShortcut = ((bool)(resources.GetObject("mnuAbout.ShowShortcut")));
			this.mnuAbout.Text = resources.GetString("mnuAbout.Text");
			this.mnuAbout.Visible = ((bool)(resources.GetObject("mnuAbout.Visible")));
			this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
			// 
			// mnuQuameTix
			// 
			this.mnuQuameTix.Enabled = ((bool)(resources.GetObject("mnuQuameTix.Enabled")));
			this.mnuQuameTix.Index = 7;
			this.mnuQuameTix.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mnuQuameTix.Shortcut")));
			this.mnuQuameTix.ShowShortcut = ((bool)(resources.GetObject("mnuQuameTix.ShowShortcut")));
			this.mnuQuameTix.Text = resources.GetString("mnuQuameTix.Text");
			this.mnuQuameTix.Visible = ((bool)(resources.GetObject("mnuQuameTix.Visible")));
			this.mnuQuameTix.Click += new System.EventHandler(this.mnuQuameTix_Click);
			// 
			// frm1000Kilder
			// 
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
			this.Controls.Add(this.statusBar1);
			this.Controls.Add(this.wbMainlayout);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
			this.Menu = this.mainMenu1;
			this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
			this.Name = "frm1000Kilder";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
			this.Text = resources.GetString("$this.Text");
			this.Resize += new System.EventHandler(this.frm1000Kilder_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frm1000Kilder_Closing);
			this.Load += new System.EventHandler(this.frm1000Kilder_Load);
			((System.ComponentModel.ISupportInitialize)(this.wbMainlayout)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.timer1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel3)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		#region Application stuff
		/// <summary>
		/// WinForms and the WebBrowser ActiveX control need a single-threaded apartment on the UI
		/// thread.
		/// </summary>
		[STAThread]
		static void Main(string[] args) 
		{
			try 
			{
				string url = null;
                
				// Check for RSS-feed from IE
				if (args.Length > 0)
				{
					// Only the first argument is used; it is handed to addNewFeed as a feed URL.
					url = args[0];
				}
				// Create application mutex
				bool blnCreateNewMutex;
				// The second instance sees blnCreateNewMutex false because the first still owns
				// the named mutex, and exits without showing a window.
				objMutex = new Mutex(true, "NewsInABoxMutex", out blnCreateNewMutex);
				if (!blnCreateNewMutex)
				{
					clsLog.debug("Mutex not created. Closing ...");
					if (objMutex != null) {objMutex.Close(); objMutex = null;}
					Application.ExitThread();
				}
				else
				{
					// Init application layout and data
					Application.Run(new frm1000Kilder(url));
				}
			} 
			catch (Exception excp) 
			{
				// The text built here is reused by the dialog, the crash report and the dump file.
				string strError = excp.Message + Environment.NewLine + Environment.NewLine + excp.StackTrace + Environment.NewLine + "Source:" + excp.Source;
				string strMsgBoxError = "";
				// Each reporting step below has its own try so that a failure in one still lets
				// the next run; failures are kept as strings and written to the dump file at the
				// end.
				try
				{
					frmErrorMessageBox frmErr = new frmErrorMessageBox(strError);
					frmErr.ShowDialog();
				}
				catch (Exception excpMsgBox)
				{
					strMsgBoxError = excpMsgBox.Message + " - " + excpMsgBox.StackTrace;
				}
				
				HttpWebResponse objResponse = null;
				string strWebError = null;
				try
				{
					// The error text is URL-encoded because it holds newlines and stack frames;
					// version, OS and registration state go along as extra query fields.
					string strReqURL = "http://crashreports.example" + CrashDumpURL + "?v=v" + ApplicationVersionNo + "&a=" + ApplicationName + "&exd=" + HttpUtility.UrlEncode(strError) + "&os=" + RssFeed.getOSVersion() + "&r=" + clsRegistry.isRegistered();
					objResponse = RssFeed.getResponse(strReqURL);
					// A null response is not recorded as an error here; only a non-OK status code
					// is.
					if (objResponse != null && objResponse.StatusCode != HttpStatusCode.OK)
					{
						strWebError = "Statuscode != 200 :" + objResponse.StatusCode;
					}
				}
				catch (WebException webexc)
				{
					strWebError = "WebException:" + webexc.Message + " - " + webexc.StackTrace + " - " + webexc.Status + " - " + webexc.Response;
				}
				catch (Exception webexc)
				{
					strWebError = webexc.Message + " - " + webexc.StackTrace;
				}
				finally
				{
					if (objResponse != null)
					{
						objResponse.Close();
						objResponse = null;
					}
				}

				string strMutexError = null;
				try
				{
					// The mutex is owned only by an instance that got past the check above, so
					// release is attempted only when the field is still set.
					if (objMutex != null)
					{
						objMutex.ReleaseMutex();
					}
				}
				catch(Exception excpMtx)
				{
					strMutexError = "MutexException:" + excpMtx.Message + " - " + excpMtx.StackTrace;
				}
				finally
				{
					if (objMutex != null) {objMutex.Close(); objMutex=null;}
				}
                
				StreamWriter sw = null;
				try
				{
					// Relative path, so the dump is appended in the process's current working
					// directory, not the per-user data folder.
					sw = File.AppendText("crashdump.txt");
					if (sw != null)
					{
						sw.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff"));
						sw.WriteLine("AppName: " + ApplicationName + " v" + ApplicationVersionNo);
						sw.WriteLine("OS:" + RssFeed.getOSVersion());
						sw.WriteLine("Exception details: " + strError); 
						if (strWebError != null && strWebError.Length >0)
						{
							sw.WriteLine("WebErr: " + strWebError);
						}
						if (strMsgBoxError != null && strMsgBoxError.Length > 0)
						{
							sw.WriteLine("MsgBoxException: " + strMsgBoxError);
						}
						// strMutexError already starts with its own prefix, so the written line
						// carries it twice.
						if (strMutexError != null)
						{
							sw.WriteLine("MutexException:" + strMutexError); 
						}
						sw.Flush();
					}
				}
				catch
				{
					// Unable to open logfile.
					// Discard this error and continue.
				}
				finally
				{
					if (sw != null)
					{
						sw.Close();
						sw = null;
					}
				}

				Application.ExitThread();
			}
		}
		
		/// <summary>
		/// Order matters: data, registry and feeds are loaded before InitializeComponent, so
		/// nothing up to the fetch may touch the browser or status bar; rendering, status bar, file
		/// watchers and the timer only come after the controls exist.
		/// </summary>
		private frm1000Kilder(string p_url)
		{
			AppResources = clsResources.getInstance();
			splash = new frmSplashscreen();

			splash.Show();
			splash.Refresh();
			splash.Cursor = Cursors.WaitCursor;
			// Lets the splash paint before the slow loading below blocks the UI thread.
			Application.DoEvents();
			prAppData = AppData.LoadAppData(getUserLocalAppDir(), true);

			prAppData.checkAndFixApplicationDimensions(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height, this);
			clsRegistry.checkAndFixRegistry(splash, this, ref prAppData, Application.ExecutablePath);

			// Should we send the usage data to the website ?
			prAppData.PSC++;
			clsLog.debug("Checking for new feed...");
			// False here because the browser does not exist yet; the feed is only added, and is
			// fetched and rendered later with the rest.
			checkForNewFeed(splash, false);
			addNewFeed(p_url, splash);
			clsLog.debug("Sending usage data...");
			// Usage data is sent on its own thread so startup does not wait on the network.
			Thread usageDataThread = new Thread(new ThreadStart(prAppData.SendUsageData));
			usageDataThread.Name = "UDat";
			usageDataThread.Start();
			clsLog.debug("Making ChooseTemplate form...");
			prFrmChooseTemplate = new frmChooseTemplate(this);
			prFrmChooseTemplate.Hide();
			prFrmChooseTemplate.formReset(ref prAppData);
			clsLog.debug("Making Feed AddNewFeed form...");
			prFrmAddNewFeed = new frmAddNewFeed();
			prFrmAddNewFeed.Hide();
			clsLog.debug("Making Feed Administration form...");
			prFrmFeeds = new frmFeeds(prFrmAddNewFeed);
			prFrmFeeds.Hide();
			prFrmFeeds.formReset(ref prAppData, true);
			clsLog.debug("Making Advanced options form...");
			prFrmAdvancedOptions = new frmAdvancedOptions();
			prFrmAdvancedOptions.Hide();
			prFrmAdvancedOptions.formReset(ref prAppData);
			// Guarantees at least one headline feed, so a fresh or emptied data file still shows
			// headlines.
			if (prAppData.OverskriftDKFeeds.Count == 0)
			{
				RssFeed objFeed = new RssFeed();
				objFeed.URL = AppData.OverskriftDKFeedURL;
				prAppData.OverskriftDKFeeds.Add(objFeed);
			}
			clsLog.debug("Fetching feeds and Commercials...");
			fetchFeeds(splash);

			clsLog.debug("Initializing main form...");
			InitializeComponent();
			// Kept hidden while sizing and the first render happen, then shown after the splash is
			// hidden.
			this.Visible = false;
			this.Cursor = Cursors.WaitCursor;
			this.Width = prAppData.ApplicationWidth;
			this.Height = prAppData.ApplicationHeight;
			this.Top = prAppData.ApplicationTop;
			this.Left = prAppData.ApplicationLeft;

			updateStatusBar();
			clsLog.debug("Rendering layout...");
			RenderLayout();
			clsLog.debug("Init filewatchers...");
			initFilewatchers();
			UpdateUI(false);
			clsLog.debug("Setting timer...");
			setTimer();
			this.Cursor = Cursors.Default;
			splash.Hide();
			this.Visible = true;
			clsLog.debug("Closing Splash screen...");
			splash.Close();
			splash = null;
			clsLog.debug("1000Kilder start finished.");
			Application.DoEvents();
		}

		private void RenderLayout()
		{
			RenderLayout(prAppData.ActiveTemplate);
		}
		/// <summary>
		/// Stores the template index first so it is saved with the data. clsLayout writes the page
		/// to disk and returns its path; the #newfeed fragment is added, and the same dummy object
		/// fills every optional Navigate argument.
		/// </summary>
		internal void RenderLayout(int p_layout)
		{
			prAppData.ActiveTemplate = p_layout;
			string layoutFile = "file://" + clsLayout.RenderLayout(p_layout, getUserLocalAppDir(), Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), prAppData) + "#newfeed";
			object objEmpty = new object();
			wbMainlayout.Navigate(layoutFile, ref objEmpty, ref objEmpty, ref objEmpty, ref objEmpty);
			wbMainlayout.Refresh();
		}

		/// <summary>
		/// Counts items only across personal feeds; headline feeds are not included in either
		/// number.
		/// </summary>
		private void updateStatusBar()
		{
			int totalNumberOfNewsItems = 0;

			for (int i = 0; i < prAppData.PersonalFeeds.Count; i++)
			{
				totalNumberOfNewsItems += prAppData.PersonalFeeds[i].Items.Count;
			}
			statusBarPanel1.Text = frm1000Kilder.AppResources.getString("frm1000Kilder_NumberOfFeeds") + " " + prAppData.PersonalFeeds.Count;
			statusBarPanel2.Text = frm1000Kilder.AppResources.getString("frm1000Kilder_NumberOfNewsItems") + " " + totalNumberOfNewsItems;
			statusBarPanel3.Text = frm1000Kilder.AppResources.getString("frm1000Kilder_FeedsLastFetched") + " " + prAppData.LastFetch.ToString(AppDateTimeFormat);
		}

		private void fetchFeeds()
		{
			fetchFeeds(null);
		}

		/// <summary>
		/// The progress bar has one step per headline feed plus two: one for all personal feeds and
		/// one for commercials. With three headline feeds, Maximum is 5.
		/// </summary>
		private void fetchFeeds(frmSplashscreen p_frmSplash)
		{
			if (p_frmSplash != null)
			{
				p_frmSplash.pgBar.Minimum = 0;
				p_frmSplash.pgBar.Maximum = prAppData.OverskriftDKFeeds.Count + 2;
				p_frmSplash.pgBar.Value= 0;
			}

			// Headline feeds are fetched one after another on the calling thread, and LastFetch is
			// stamped before the personal feeds are fetched.
			for(int i=0;i<prAppData.OverskriftDKFeeds.Count;i++)
			{
				prAppData.OverskriftDKFeeds[i].Fetch();
				if (p_frmSplash != null) {p_frmSplash.pgBar.Value +=1;}
			}
			prAppData.LastFetch = DateTime.Now;

			//
			// Fetch feeds through FeedFetcher-class
			//
			FeedFetcher ff = FeedFetcher.getInstance(FeedFetcherThreads);
			// FetchFeeds hands the list to the fetcher and WaitForFetchToFinish blocks until it is
			// done, so callers render only complete data.
			ff.FetchFeeds(prAppData.PersonalFeeds);
			ff.WaitForFetchToFinish();
			if (p_frmSplash != null) {p_frmSplash.pgBar.Value +=1;}
			//
			// Fetch default commercials if user do not use commercials
			//
			prAppData.FetchDefaultCommercials();
			if (p_frmSplash != null) {p_frmSplash.pgBar.Value +=1;}
		}
        
		/// <summary>
		/// Returns true only when a feed was accepted. A null or empty URL returns false with no
		/// message. After fetching, a feed is rejected only when it has both no title and no items;
		/// a feed with items but no title is still added.
		/// </summary>
		private bool addNewFeed(string p_url, frmSplashscreen p_splash)
		{
			bool retVal = false;
			if (p_url != null && p_url.Length > 0)
			{
				RssFeed objFeed = new RssFeed();
				objFeed.parseInjectedFeedURL(p_url);
				objFeed.Fetch();
				if (objFeed.Title == null || objFeed.Title.Length == 0)
				{
					if (objFeed.Items.Count == 0)
					{
						// The splash is hidden so it cannot cover the modal warning, and the
						// cursor goes back to waiting afterwards because startup is still running.
						if (p_splash != null) {p_splash.Hide();}
						this.Cursor = Cursors.Default;
						this.Activate();
						this.Focus();
						MessageBox.Show(this,frm1000Kilder.AppResources.getString("frm1000Kilder_addNewFeed_Warning"),ApplicationName, MessageBoxButtons.OK,MessageBoxIcon.Error,MessageBoxDefaultButton.Button1);
						if (p_splash != null)
						{
							p_splash.Show();
							p_splash.Refresh();
						}
						this.Cursor = Cursors.WaitCursor;
						objFeed = null;
						return retVal;
					}
				}
				
				retVal = true;
				// Duplicates are left to AddOnlyUnique; the data is saved at once so the new feed
				// survives even if rendering fails later.
				prAppData.PersonalFeeds.AddOnlyUnique(objFeed);
				prAppData.Categories.CheckCategoryForNewFeed(objFeed);
				saveApplicationData();
				objFeed = null;
			}
			return retVal;
		}

		private void checkForNewFeed()
		{
			checkForNewFeed(null, true);
		}

		/// <summary>
		/// Another process drops a feed URL into newFeed.dat in the per-user folder; this picks it
		/// up. Any exception is only logged.
		/// </summary>
		private void checkForNewFeed(frmSplashscreen p_splash, bool p_fetchAndRender)
		{
			StreamReader sr = null;
			try
			{
                string strNewFeedFilename = getUserLocalAppDir() + Path.DirectorySeparatorChar + AppData.NewFeedFilename;
				if (File.Exists(strNewFeedFilename))
				{
					clsLog.debug("newFeed.dat found.");
					sr = new StreamReader(strNewFeedFilename);
					string strURL = sr.ReadToEnd();
					strURL = strURL.Trim();
					// The reader is closed before the delete, since the file cannot be deleted
					// while it is still open.
					sr.Close();
					sr = null;
					// Deleted before the feed is added so a later watcher event does not find the
					// same URL again.
					File.Delete(strNewFeedFilename);
					addNewFeed(strURL, p_splash);
					this.Activate();
					this.Focus();
					if (p_fetchAndRender) {fetchFeeds(); RenderLayout();}
				}
			}
			catch (Exception excp)
			{
				clsLog.debug(excp.Message + " - " + excp.StackTrace);
			}
			finally
			{
				if (sr != null) { sr.Close(); sr = null;}
			}
		}

		/// <summary>
		/// Watchers are only set up on NT-family Windows; elsewhere newFeed.dat is read only at
		/// startup.
		/// </summary>
		private void initFilewatchers()
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				try
				{
					this.prNewFeedFileWatcher = new FileSystemWatcher();
					prNewFeedFileWatcher.Path = getUserLocalAppDir();
					prNewFeedFileWatcher.Filter = AppData.NewFeedFilename;
					prNewFeedFileWatcher.EnableRaisingEvents = true;
					prNewFeedFileWatcher.IncludeSubdirectories = false;
					prNewFeedFileWatcher.NotifyFilter = NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.LastAccess | NotifyFilters.CreationTime;
					// Both creation and later writes of newFeed.dat trigger a check, so a file
					// rewritten in place is also picked up.
					prNewFeedFileWatcher.Created += new FileSystemEventHandler(NewFeedFileWatcher_Changed);
					prNewFeedFileWatcher.Changed += new FileSystemEventHandler(NewFeedFileWatcher_Changed);
				}
				catch (Exception excp)
				{
					clsLog.debug("Exception:" + excp.Message + " - " + excp.StackTrace);
				}
			}
		}

		/// <summary>
		/// The watcher raises its events on a thread of its own; each event queues the
		/// parameterless checkForNewFeed on the UI thread, which also refetches and rerenders when
		/// a file was found, one event after the other.
		/// </summary>
		private void NewFeedFileWatcher_Changed(object sender, FileSystemEventArgs e)
		{
			this.BeginInvoke(new MethodInvoker(this.checkForNewFeed));
		}

		/// <summary>
		/// Only the rendered index page may load. Any other target is cancelled and treated as a
		/// feed subscription. On the index page, a query string is cancelled and read as a command
		/// from the template.
		/// </summary>
		private void wbMainlayout_BeforeNavigate2(object sender, AxSHDocVw.DWebBrowserEvents2_BeforeNavigate2Event e)
		{
			string indexPageName = "NewsInABox.html";
			
			string browserURL = e.uRL.ToString();
			
			if (browserURL.IndexOf(indexPageName) == -1)
			{
				e.cancel = true;
				string strURL = browserURL;

				// The check ignores case, so a URL already starting with feed: in any case is
				// passed on unchanged; anything else gets the prefix that parseInjectedFeedURL
				// receives.
				if (browserURL.ToLower().IndexOf("feed:") == -1)
				{
					strURL = "feed:" + strURL;
				}
				if (addNewFeed(strURL, null))
				{
					RenderLayout();
				}
				this.Activate();
				this.Focus();
			}
			else
			{
				int intPos = browserURL.IndexOf("?");
				// Greater than zero rather than not -1, so a question mark as the very first
				// character is not treated as a command.
				if (intPos > 0)
				{
					e.cancel = true;
					string strQueryString = browserURL.Substring(intPos+1);
					string[] arrQueryStrings = strQueryString.Split('&');

					string strAction = "";
					string strFeedId = "0";
					string strCategory = "";
					string strURL = "";
					string strQFS = "";
				
					// Each pair is split at its first '=', so a value may itself contain '='. Keys
					// are matched without case and unknown keys are ignored. For example
					// action=moveup&feedid=3 gives strAction "moveup" and strFeedId "3"; feedid
					// defaults to "0" when absent.
					for (int i=0;i<arrQueryStrings.Length;i++)
					{
						string[] arrTemp = new string[2];
						arrTemp[0] = arrQueryStrings[i].Substring(0,arrQueryStrings[i].IndexOf("="));
						arrTemp[1] = arrQueryStrings[i].Substring(arrQueryStrings[i].IndexOf("=")+1);
                        
						switch (arrTemp[0].ToLower())
						{
							case "action": strAction = arrTemp[1]; break;
							case "feedid": strFeedId = arrTemp[1]; break;
							case "category": strCategory = arrTemp[1]; break;
							case "url": strURL = arrTemp[1]; break;
							case "qfs": strQFS = arrTemp[1]; break;	
						}
					}
					switch (strAction.ToLower())
					{
						case "deletefeed":
							// Deleting is only offered when sorting by feed; by category the user
							// just gets an information message.
							if (prAppData.SortByFeedOrCategory == AppData.SortByFeed)
							{
								DialogResult objRes = MessageBox.Show(this,frm1000Kilder.AppResources.getString("frm1000Kilder_DeleteFeed_Warning"),frm1000Kilder.AppResources.getString("frm1000Kilder_DeleteFeed_MsgBoxTitle"),MessageBoxButtons.YesNo, MessageBoxIcon.Question,MessageBoxDefaultButton.Button2);
								if (objRes == DialogResult.Yes)
								{ 
									int feedIndex = -1;
									// A feed id that does not parse becomes -1, and nothing is
									// removed.
									try {feedIndex = Int32.Parse(strFeedId);} catch {feedIndex = -1;}
									if (feedIndex > -1) {prAppData.PersonalFeeds.Remove(feedIndex, prAppData); RenderLayout();}
								}
							}
							else
							{
								MessageBox.Show(this,frm1000Kilder.AppResources.getString("frm1000Kilder_UnableToDeleteFeed"),frm1000Kilder.AppResources.getString("frm1000Kilder_DeleteFeed_MsgBoxTitle"),MessageBoxButtons.OK, MessageBoxIcon.Information,MessageBoxDefaultButton.Button1);
							}
							break;
						case "moveup":
							try
							{
								int intFeedId = Int32.Parse(strFeedId);
								// Sorting by category moves a category; sorting by feed moves a
								// single feed. A bad id throws inside the try and is only logged.
								// movetop and movedown below follow the same pattern.
								if (prAppData.SortByFeedOrCategory == AppData.SortByCategory)
								{
									prAppData.Categories.MoveCategoryUp(intFeedId, prAppData);
								}
								else
								{
									prAppData.PersonalFeeds.MoveFeedUp(intFeedId, prAppData);
								}
								RenderLayout();
							}
							catch (Exception excp)
							{
								clsLog.debug(excp.Message + " - " + excp.StackTrace);
							}
							break;
						case "movetop":
							try
							{
								int intFeedId = Int32.Parse(strFeedId);
								if (prAppData.SortByFeedOrCategory == AppData.SortByCategory)
								{
									prAppData.Categories.MoveCategoryToTop(intFeedId, prAppData);
								}
								else
								{
									prAppData.PersonalFeeds.MoveFeedToTop(intFeedId, prAppData);
								}
								RenderLayout();
							}
							catch (Exception excp)
							{
								clsLog.debug(excp.Message + " - " + excp.StackTrace);
							}
							break;
						case "movedown":
							try
							{
								int intFeedId = Int32.Parse(strFeedId);
								if (prAppData.SortByFeedOrCategory == AppData.SortByCategory)
								{
									prAppData.Categories.MoveCategoryDown(intFeedId, prAppData);
								}
								else
								{
									prAppData.PersonalFeeds.MoveFeedDown(intFeedId, prAppData);
								}
								RenderLayout();
							}
							catch (Exception excp)
							{
								clsLog.debug(excp.Message + " - " + excp.StackTrace);
							}
							break;
						case "refresh":
							this.Cursor = Cursors.WaitCursor;
							fetchFeeds();
							RenderLayout();
							updateStatusBar();
							this.Cursor = Cursors.Default;
							break;
						case "formsubmit": 
							// The target URL arrives encoded and is decoded; the qfs value is
							// encoded again before being appended as the only query field.
							startNewBrowserWindow(HttpUtility.UrlDecode(strURL) + "?qfs=" + HttpUtility.UrlEncode(strQFS));
							break;
						case "showurl":
							startNewBrowserWindow(HttpUtility.UrlDecode(strURL));
							break;
					}
				}
			}
		}

		private void frm1000Kilder_Resize(object sender, System.EventArgs e)
		{

			// Remember the form size when it has changed more than 5 pixels in either direction.
			if (Math.Abs(prHeightBefore-this.Height) > 5 ||
				Math.Abs(prWidthBefore-this.Width) > 5)
			{
				prHeightBefore = this.Height;
				prWidthBefore = this.Width;
			}
			// The browser is sized from the form's outer size minus fixed margins; UpdateUI uses
			// the same numbers.
			wbMainlayout.Height=this.Height - 77;
			wbMainlayout.Width=this.Width - 8;
		}

		/// <summary>
		/// The timer's SynchronizingObject is this form, so the tick runs on the UI thread. It is
		/// stopped for the length of the fetch so a slow fetch cannot overlap the next tick.
		/// </summary>
		private void timer1_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			timer1.Enabled = false;
			this.Cursor = Cursors.WaitCursor;
			fetchFeeds();
			RenderLayout();
			updateStatusBar();
			this.Cursor = Cursors.Default;
			timer1.Enabled = true;
		}
		/// <summary>
		/// Converts minutes to milliseconds: 15 minutes gives 15 * 60 * 1000 = 900000. Values other
		/// than -1 are used as they are, so zero or a negative number gives an interval the timer
		/// does not accept.
		/// </summary>
		private void setTimer()
		{
			if (prAppData.MinutesBetweenFetches == -1)
			{
				//Should never happen - but execute every hour anyhow.
				timer1.Interval = (1000*60*60);
				return;
			}
			timer1.Interval = (prAppData.MinutesBetweenFetches * 60 * 1000);
		}

		/// <summary>
		/// Saves the window's position and size together with the rest of the data, then gives up
		/// the single-instance mutex. A mutex error is only logged and does not stop the close.
		/// </summary>
		private void frm1000Kilder_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (prAppData != null)
			{
				this.Cursor = Cursors.WaitCursor;
				prAppData.ApplicationTop = this.Top;
				prAppData.ApplicationLeft = this.Left;
				prAppData.ApplicationHeight = this.Height;
				prAppData.ApplicationWidth = this.Width;
				saveApplicationData();
				this.Cursor = Cursors.Default;
			}
			try
			{
				if (objMutex != null)
				{
					objMutex.ReleaseMutex();
					objMutex.Close();
					objMutex = null;
				}
			}
			catch(Exception excp)
			{
				clsLog.debug(excp.Message + " - " + excp.StackTrace);
			}
		}

		#endregion

		private void frm1000Kilder_Load(object sender, System.EventArgs e)
		{
			SetXPDesign(false);
		}


		#region Menu events
		
		private void mnuExit_Click(object sender, System.EventArgs e)
		{
			// Closing first runs frm1000Kilder_Closing, which saves the data; ExitThread alone
			// does not raise it.
			this.Close();
			Application.ExitThread();
		}

		private void mnuPrint_Click(object sender, System.EventArgs e)
		{
			Object obj = new Object();
			wbMainlayout.ExecWB(OLECMDID.OLECMDID_PRINT, OLECMDEXECOPT.OLECMDEXECOPT_PROMPTUSER, ref obj, ref obj);
			this.Focus();
		}
		
		private void mnuChooseTemplate_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Each dialog is refilled from the current data before it is shown, since it is
				// reused for the life of the window.
				prFrmChooseTemplate.formReset(ref prAppData);
				DialogResult res = prFrmChooseTemplate.ShowDialog(this);
				// Only a Yes result applies anything; any other result leaves the data and page as
				// they were.
				if (res == DialogResult.Yes)
				{
					this.Cursor = Cursors.WaitCursor;
					saveApplicationData();
					RenderLayout();
					this.Cursor = Cursors.Default;
				}
				this.Focus();
			}
			catch (Exception excp)
			{
				clsLog.debug(excp.Message + " - " + excp.StackTrace);
			}
		}
		
		private void mnuFeeds_Click(object sender, System.EventArgs e)
		{
			try
			{
				prFrmFeeds.formReset(ref prAppData, true);
				DialogResult res = prFrmFeeds.ShowDialog(this);
				// Feeds are fetched before saving so newly added feeds have items when the page
				// renders.
				if (res == DialogResult.Yes)
				{
					this.Cursor = Cursors.WaitCursor;
					fetchFeeds();
					saveApplicationData();
					RenderLayout();
					updateStatusBar();
					this.Cursor = Cursors.Default;
				}
				this.Focus();
			}
			catch (Exception excp)
			{
				clsLog.debug(excp.Message + " - " + excp.StackTrace);
			}
		}
		
		private void mnuAdvancedOptions_Click(object sender, System.EventArgs e)
		{
			try
			{
				prFrmAdvancedOptions.formReset(ref prAppData);
				DialogResult res = prFrmAdvancedOptions.ShowDialog(this);
				if (res == DialogResult.Yes)
				{
					// setTimer runs here so a changed fetch interval takes effect without a
					// restart.
					this.Cursor = Cursors.WaitCursor;
					fetchFeeds();
					setTimer();
					fetchFeeds();
					saveApplicationData();
					RenderLayout();
					updateStatusBar();
					this.Cursor = Cursors.Default;
				}
				this.Focus();
			}
			catch (Exception excp)
			{
				clsLog.debug(excp.Message + " - " + excp.StackTrace);
			}
		}
			
		private void mnuHelp_Click(object sender, System.EventArgs e)
		{
			startNewBrowserWindow(HelpLink);
		}
		private void mnuFAQ_Click(object sender, System.EventArgs e)
		{
			startNewBrowserWindow(FAQLink);
		}
		private void mnuRegister_Click(object sender, System.EventArgs e)
		{
			frmRegistration frmReg = new frmRegistration(this);
			// Only on Yes is the title and menu refreshed, which hides the buy and register items
			// once registered.
			if (frmReg.ShowDialog(this) == DialogResult.Yes)
			{
				UpdateUI(false);
			}
		}
		private void mnuBuy_Click(object sender, System.EventArgs e)
		{
			startNewBrowserWindow(BuyLink);
		}
		private void mnuAbout_Click(object sender, System.EventArgs e)
		{
			startNewBrowserWindow(ApplicationURLLong);
		}
		private void mnuQuameTix_Click(object sender, System.EventArgs e)
		{
			startNewBrowserWindow(QuameTixURL);
		}
		#endregion

		#region Local file system
		/// <summary>
		/// Builds a per-user folder under LocalApplicationData from a fixed vendor folder and the
		/// application name. If creating it fails, this is only logged and the path is returned
		/// anyway.
		/// </summary>
		private static string getUserLocalAppDir()
		{
			string tmpDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + "QuameTix" + Path.DirectorySeparatorChar + ApplicationName;
			if (!Directory.Exists(tmpDir))
			{
				try
				{
					Directory.CreateDirectory(tmpDir);
				}
				catch (Exception excp)
				{
					clsLog.debug("Exception while creating directory:" + tmpDir + Environment.NewLine + "Exception:" + excp.Message + Environment.NewLine + "Stacktrace:" + excp.StackTrace) ;
				}
			}
			return tmpDir;
		}
		#endregion

		#region Common functions
		/// <summary>
		/// Only absolute http or https URLs are opened; null, relative or other-scheme values are
		/// logged and dropped. The URL is started as a process's file name, so the shell opens it
		/// in the default browser.
		/// </summary>
		internal static void startNewBrowserWindow(string p_URL)
		{
			try
			{
				Uri objUri;
				if (p_URL == null || !Uri.TryCreate(p_URL, UriKind.Absolute, out objUri) || (objUri.Scheme != Uri.UriSchemeHttp && objUri.Scheme != Uri.UriSchemeHttps))
				{
					clsLog.debug("Refused to open URL: " + p_URL);
					return;
				}
				System.Diagnostics.Process Webbrowser_instans = new System.Diagnostics.Process();
				Webbrowser_instans.StartInfo.FileName = p_URL;
				Webbrowser_instans.Start();
			}
			catch (Exception excp)
			{
				clsLog.debug(excp.Message + " - " + excp.StackTrace);
			}
		}

		private void saveApplicationData()
		{
			// Old items are pruned before every save, so the file holds only what the prune keeps.
			prAppData.RemoveOldItemsFromFeeds();
			AppData.SaveApplicationData(getUserLocalAppDir(), prAppData);
		}

		/// <summary>
		/// Sets the title and the buy and register items from the registration state, then reloads
		/// all menu texts from resources. Child forms are only refreshed when asked; startup passes
		/// false.
		/// </summary>
		internal void UpdateUI(bool p_updateChildForms)
		{
			if (!clsRegistry.isRegistered())
			{
				this.Text = ApplicationName + " v" + ApplicationVersionNo;
				mnuBuy.Visible = true;
				mnuRegister.Visible = true;
				mnuSeperator2.Visible = true;
			}
			else
			{
				this.Text = ApplicationName + " v" + ApplicationVersionNo + " - " + frm1000Kilder.AppResources.getString("frm1000Kilder_Pro");
				mnuBuy.Visible = false;
				mnuRegister.Visible = false;
				mnuSeperator2.Visible = false;
			}
			this.Icon = frm1000Kilder.AppResources.getIcon("App.ico");
			mnuFilesTop.Text = frm1000Kilder.AppResources.getString("frm1000Kilder_mnuFilesTop");
			mnuPrint.Text = frm1000Kilder.AppResources.getString("frm1000Kilder_mnuPrint");
			mnuExit.Text = frm1000Kilder.AppResources.getString("frm1000Kilder_mnuExit");
			mnuOptionsTop.Text = frm1000Kilder.AppResources.getString("frm1000Kilder_mnuOptionsTop");
			mnuChooseTemplate.Text = frm1000Kilder.AppResources.getString("frm1000Kilder_mnuChooseTemplate");
			mnuFeeds.Text = frm1000Kilder.AppResources.getString("frm1000Kilder_mnuFeeds");
			mnuAdvancedOptions.Text = frm1000Kilder.AppResources.getString("frm1000Kilder_mnuAdvancedOptions");
			mnuHelpTop.Text = frm1000Kilder.AppResources.getString("frm1000Kilder_mnuHelpTop");
			mnuFAQ.Text = frm1000Kilder.AppResources.getString("frm1000Kilder_mnuFAQ");
			mnuHelp.Text = frm1000Kilder.AppResources.getString("frm1000Kilder_mnuHelp");
			mnuBuy.Text = frm1000Kilder.AppResources.getString("frm1000Kilder_mnuBuy");
			mnuRegister.Text = frm1000Kilder.AppResources.getString("frm1000Kilder_mnuRegister");
			mnuAbout.Text = frm1000Kilder.AppResources.getString("frm1000Kilder_mnuAbout");
			mnuQuameTix.Text = frm1000Kilder.AppResources.getString("frm1000Kilder_mnuQuameTix");
			if (p_updateChildForms)
			{
				prFrmAddNewFeed.UpdateUI();
				prFrmAdvancedOptions.UpdateUI();
				prFrmChooseTemplate.UpdateUI();
				prFrmFeeds.UpdateUI();
			}
			wbMainlayout.Height=this.Height - 77;
			wbMainlayout.Width=this.Width - 8;
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

	}
}
