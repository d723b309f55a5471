/*
 * Edits the AppData settings that no other screen edits: the minutes between fetches, the number
 * of news items shown per feed or category, the commercial box, the page header, starting with
 * Windows and sorting the page by feed or by category. OK writes them back, brings the Run entry
 * in the registry in step and returns Yes; Cancel changes nothing. The dialog hides itself
 * instead of closing, so the main window reuses one instance.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace QuameTix.Newsreader
{
	/// <summary>
	/// Copies a handful of AppData settings into controls and back. formReset must run before the
	/// dialog is shown, because it binds the AppData that OK writes into. Stored numbers are
	/// clamped to the boxes' ranges on display, so OK may write a clamped value back. After writing
	/// every field, OK has clsRegistry reconcile the Run entry and then returns Yes, which the
	/// caller can test for.
	/// </summary>
	internal class frmAdvancedOptions : Form1000Kilder
	{
		private System.Windows.Forms.Label lblMinutesBetweenFetches;
		private System.Windows.Forms.NumericUpDown numMinutesBetweenFetches;
		private System.Windows.Forms.Label lblMaxNewsItems;
		private System.Windows.Forms.NumericUpDown numMaxNewsItems;
		private System.Windows.Forms.CheckBox chkShowCommsBox;
		private System.Windows.Forms.CheckBox chkShowHeader;
		private System.Windows.Forms.CheckBox chkStartWithWindows;
		private System.Windows.Forms.GroupBox grpSort;
		private System.Windows.Forms.RadioButton rbSortByFeed;
		private System.Windows.Forms.RadioButton rbSortByCategory;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		/// <summary>
		/// Bound by formReset; only OK writes to it, so Cancel leaves it as it was.
		/// </summary>
		private AppData prAppData;

		internal frmAdvancedOptions()
		{
			InitializeComponent();
			UpdateUI();
		}

		#region Designer Stuff
		private void InitializeComponent()
		{
			this.lblMinutesBetweenFetches = new System.Windows.Forms.Label();
			this.numMinutesBetweenFetches = new System.Windows.Forms.NumericUpDown();
			this.lblMaxNewsItems = new System.Windows.Forms.Label();
			this.numMaxNewsItems = new System.Windows.Forms.NumericUpDown();
			this.chkShowCommsBox = new System.Windows.Forms.CheckBox();
			this.chkShowHeader = new System.Windows.Forms.CheckBox();
			this.chkStartWithWindows = new System.Windows.Forms.CheckBox();
			this.grpSort = new System.Windows.Forms.GroupBox();
			this.rbSortByFeed = new System.Windows.Forms.RadioButton();
			this.rbSortByCategory = new System.Windows.Forms.RadioButton();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.numMinutesBetweenFetches)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numMaxNewsItems)).BeginInit();
			this.grpSort.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblMinutesBetweenFetches
			// 
			this.lblMinutesBetweenFetches.Location = new System.Drawing.Point(16, 16);
			this.lblMinutesBetweenFetches.Name = "lblMinutesBetweenFetches";
			this.lblMinutesBetweenFetches.Size = new System.Drawing.Size(216, 21);
			this.lblMinutesBetweenFetches.TabIndex = 0;
			this.lblMinutesBetweenFetches.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// numMinutesBetweenFetches
			// 
			this.numMinutesBetweenFetches.Location = new System.Drawing.Point(240, 16);
			this.numMinutesBetweenFetches.Maximum = new decimal(new int[] {1440, 0, 0, 0});
			this.numMinutesBetweenFetches.Minimum = new decimal(new int[] {1, 0, 0, 0});
			this.numMinutesBetweenFetches.Name = "numMinutesBetweenFetches";
			this.numMinutesBetweenFetches.Size = new System.Drawing.Size(64, 20);
			this.numMinutesBetweenFetches.TabIndex = 1;
			this.numMinutesBetweenFetches.Value = new decimal(new int[] {60, 0, 0, 0});
			// 
			// lblMaxNewsItems
			// 
			this.lblMaxNewsItems.Location = new System.Drawing.Point(16, 48);
			this.lblMaxNewsItems.Name = "lblMaxNewsItems";
			this.lblMaxNewsItems.Size = new System.Drawing.Size(216, 21);
			this.lblMaxNewsItems.TabIndex = 2;
			this.lblMaxNewsItems.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// numMaxNewsItems
			// 
			this.numMaxNewsItems.Location = new System.Drawing.Point(240, 48);
			this.numMaxNewsItems.Maximum = new decimal(new int[] {100, 0, 0, 0});
			this.numMaxNewsItems.Minimum = new decimal(new int[] {1, 0, 0, 0});
			this.numMaxNewsItems.Name = "numMaxNewsItems";
			this.numMaxNewsItems.Size = new System.Drawing.Size(64, 20);
			this.numMaxNewsItems.TabIndex = 3;
			this.numMaxNewsItems.Value = new decimal(new int[] {20, 0, 0, 0});
			// 
			// chkShowCommsBox
			// 
			this.chkShowCommsBox.Location = new System.Drawing.Point(16, 80);
			this.chkShowCommsBox.Name = "chkShowCommsBox";
			this.chkShowCommsBox.Size = new System.Drawing.Size(288, 24);
			this.chkShowCommsBox.TabIndex = 4;
			// 
			// chkShowHeader
			// 
			this.chkShowHeader.Location = new System.Drawing.Point(16, 104);
			this.chkShowHeader.Name = "chkShowHeader";
			this.chkShowHeader.Size = new System.Drawing.Size(288, 24);
			this.chkShowHeader.TabIndex = 5;
			// 
			// chkStartWithWindows
			// 
			this.chkStartWithWindows.Location = new System.Drawing.Point(16, 128);
			this.chkStartWithWindows.Name = "chkStartWithWindows";
			this.chkStartWithWindows.Size = new System.Drawing.Size(288, 24);
			this.chkStartWithWindows.TabIndex = 6;
			// 
			// grpSort
			// 
			this.grpSort.Controls.Add(this.rbSortByFeed);
			this.grpSort.Controls.Add(this.rbSortByCategory);
			this.grpSort.Location = new System.Drawing.Point(16, 160);
			this.grpSort.Name = "grpSort";
			this.grpSort.Size = new System.Drawing.Size(288, 80);
			this.grpSort.TabIndex = 7;
			this.grpSort.TabStop = false;
			// 
			// rbSortByFeed
			// 
			this.rbSortByFeed.Location = new System.Drawing.Point(16, 20);
			this.rbSortByFeed.Name = "rbSortByFeed";
			this.rbSortByFeed.Size = new System.Drawing.Size(256, 24);
			this.rbSortByFeed.TabIndex = 0;
			// 
			// rbSortByCategory
			// 
			this.rbSortByCategory.Location = new System.Drawing.Point(16, 46);
			this.rbSortByCategory.Name = "rbSortByCategory";
			this.rbSortByCategory.Size = new System.Drawing.Size(256, 24);
			this.rbSortByCategory.TabIndex = 1;
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(128, 252);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(80, 28);
			this.btnOk.TabIndex = 8;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(224, 252);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(80, 28);
			this.btnCancel.TabIndex = 9;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// frmAdvancedOptions
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(320, 292);
			this.ControlBox = false;
			this.Controls.Add(this.lblMinutesBetweenFetches);
			this.Controls.Add(this.numMinutesBetweenFetches);
			this.Controls.Add(this.lblMaxNewsItems);
			this.Controls.Add(this.numMaxNewsItems);
			this.Controls.Add(this.chkShowCommsBox);
			this.Controls.Add(this.chkShowHeader);
			this.Controls.Add(this.chkStartWithWindows);
			this.Controls.Add(this.grpSort);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmAdvancedOptions";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Load += new System.EventHandler(this.frmAdvancedOptions_Load);
			((System.ComponentModel.ISupportInitialize)(this.numMinutesBetweenFetches)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numMaxNewsItems)).EndInit();
			this.grpSort.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Fills the controls from the data; stored numbers outside a box's range are shown at the
		/// nearest end of it.
		/// </summary>
		internal void formReset(ref AppData p_appData)
		{
			prAppData = p_appData;
			// Clamped because NumericUpDown refuses a value outside Minimum to Maximum: a stored 0
			// shows as 1, and 2000 shows as 1440.
			numMinutesBetweenFetches.Value = Math.Max(numMinutesBetweenFetches.Minimum, Math.Min(numMinutesBetweenFetches.Maximum, prAppData.MinutesBetweenFetches));
			numMaxNewsItems.Value = Math.Max(numMaxNewsItems.Minimum, Math.Min(numMaxNewsItems.Maximum, prAppData.MaxNewsItemsInEachCategory));
			chkShowCommsBox.Checked = prAppData.ShowCommsBox;
			chkShowHeader.Checked = prAppData.ShowHeader;
			chkStartWithWindows.Checked = prAppData.StartWithWindows;
			// Any stored value other than SortByFeed checks the category button, so exactly one of
			// the two buttons is checked.
			rbSortByFeed.Checked = (prAppData.SortByFeedOrCategory == AppData.SortByFeed);
			rbSortByCategory.Checked = !rbSortByFeed.Checked;
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// The boxes hold whole numbers within their ranges, so the casts yield 1 to 1440 here
			// and 1 to 100 below.
			prAppData.MinutesBetweenFetches = (int)numMinutesBetweenFetches.Value;
			prAppData.MaxNewsItemsInEachCategory = (int)numMaxNewsItems.Value;
			prAppData.ShowCommsBox = chkShowCommsBox.Checked;
			prAppData.ShowHeader = chkShowHeader.Checked;
			prAppData.StartWithWindows = chkStartWithWindows.Checked;
			// The category value is written for anything but the feed button, so an unknown stored
			// sort setting becomes SortByCategory after OK.
			if (rbSortByFeed.Checked)
			{
				prAppData.SortByFeedOrCategory = AppData.SortByFeed;
			}
			else
			{
				prAppData.SortByFeedOrCategory = AppData.SortByCategory;
			}
			// Runs after StartWithWindows is written, so the registry is brought in line with the
			// new choice, using the running program's path.
			clsRegistry.CheckAndFixStartWithWindows(ref prAppData, Application.ExecutablePath);
			this.DialogResult = DialogResult.Yes;
			this.Hide();
		}

		/// <summary>
		/// Nothing was written to AppData before OK, so hiding is all Cancel needs to do.
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Hide();
		}

		private void frmAdvancedOptions_Load(object sender, System.EventArgs e)
		{
			SetXPDesign();
		}

		/// <summary>
		/// The designer leaves every caption empty, so this supplies all texts from the resource
		/// strings.
		/// </summary>
		internal void UpdateUI()
		{
			lblMinutesBetweenFetches.Text = frm1000Kilder.AppResources.getString("frmAdvancedOptions_lblMinutesBetweenFetches");
			lblMaxNewsItems.Text = frm1000Kilder.AppResources.getString("frmAdvancedOptions_lblMaxNewsItems");
			chkShowCommsBox.Text = frm1000Kilder.AppResources.getString("frmAdvancedOptions_chkShowCommsBox");
			chkShowHeader.Text = frm1000Kilder.AppResources.getString("frmAdvancedOptions_chkShowHeader");
			chkStartWithWindows.Text = frm1000Kilder.AppResources.getString("frmAdvancedOptions_chkStartWithWindows");
			grpSort.Text = frm1000Kilder.AppResources.getString("frmAdvancedOptions_grpSort");
			rbSortByFeed.Text = frm1000Kilder.AppResources.getString("frmAdvancedOptions_rbSortByFeed");
			rbSortByCategory.Text = frm1000Kilder.AppResources.getString("frmAdvancedOptions_rbSortByCategory");
			btnOk.Text = frm1000Kilder.AppResources.getString("frmAdvancedOptions_btnOk");
			btnCancel.Text = frm1000Kilder.AppResources.getString("frmAdvancedOptions_btnCancel");
		}
	}
}
