/*
 * Adds one feed to the working lists of the feeds dialog. formReset hands in those lists; OK reads
 * the address the way frmFeeds.btnSaveChanges_Click does, fetches the feed and adds it only when
 * the fetch yields a title or items, checking its category into the category list. The dialog
 * hides itself instead of closing, so it is reused.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using QuameTix.Rss;

namespace QuameTix.Newsreader
{
	/// <summary>
	/// Validates and fetches a single feed before it joins the caller's feed and category lists.
	/// The caller must run formReset first, since OK writes into the two lists it hands in. OK
	/// normalizes the typed address to the feed: form, parses it into a temporary RssFeed and stops
	/// with a message if no URL results. The fetch runs synchronously under a wait cursor. Only a
	/// feed with a title or items is added, and its category is then checked against the category
	/// list. Both refusals leave the dialog open with focus on the address box.
	/// </summary>
	internal class frmAddNewFeed : Form1000Kilder
	{
		private System.Windows.Forms.Label lblFeedURL;
		private System.Windows.Forms.TextBox txtFeedURL;
		private System.Windows.Forms.Label lblCategory;
		private System.Windows.Forms.ComboBox comboCategory;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		/// <summary>
		/// Set by formReset; OK adds the fetched feed to it.
		/// </summary>
		private RssFeeds prFeeds;
		private Categories prCategories;

		internal frmAddNewFeed()
		{
			InitializeComponent();
			UpdateUI();
		}

		#region Designer Stuff
		private void InitializeComponent()
		{
			this.lblFeedURL = new System.Windows.Forms.Label();
			this.txtFeedURL = new System.Windows.Forms.TextBox();
			this.lblCategory = new System.Windows.Forms.Label();
			this.comboCategory = new System.Windows.Forms.ComboBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblFeedURL
			// 
			this.lblFeedURL.Location = new System.Drawing.Point(16, 16);
			this.lblFeedURL.Name = "lblFeedURL";
			this.lblFeedURL.Size = new System.Drawing.Size(72, 20);
			this.lblFeedURL.TabIndex = 0;
			this.lblFeedURL.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtFeedURL
			// 
			this.txtFeedURL.Location = new System.Drawing.Point(88, 16);
			this.txtFeedURL.Name = "txtFeedURL";
			this.txtFeedURL.Size = new System.Drawing.Size(296, 20);
			this.txtFeedURL.TabIndex = 1;
			this.txtFeedURL.Text = "";
			// 
			// lblCategory
			// 
			this.lblCategory.Location = new System.Drawing.Point(16, 48);
			this.lblCategory.Name = "lblCategory";
			this.lblCategory.Size = new System.Drawing.Size(72, 21);
			this.lblCategory.TabIndex = 2;
			this.lblCategory.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// comboCategory
			// 
			this.comboCategory.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboCategory.Location = new System.Drawing.Point(88, 48);
			this.comboCategory.Name = "comboCategory";
			this.comboCategory.Size = new System.Drawing.Size(296, 21);
			this.comboCategory.Sorted = true;
			this.comboCategory.TabIndex = 3;
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(208, 84);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(80, 28);
			this.btnOk.TabIndex = 4;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(304, 84);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(80, 28);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// frmAddNewFeed
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(400, 124);
			this.ControlBox = false;
			this.Controls.Add(this.lblFeedURL);
			this.Controls.Add(this.txtFeedURL);
			this.Controls.Add(this.lblCategory);
			this.Controls.Add(this.comboCategory);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmAddNewFeed";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Load += new System.EventHandler(this.frmAddNewFeed_Load);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Takes the lists the new feed goes into, empties the address and lists the categories
		/// with none selected, so a category given in a feed: address is kept unless one is chosen.
		/// </summary>
		internal void formReset(ref RssFeeds p_feeds, Categories p_categories)
		{
			prFeeds = p_feeds;
			prCategories = p_categories;
			txtFeedURL.Text = "";
			comboCategory.Items.Clear();
			// Used as a set of the names already listed, so a name that several categories share
			// appears only once; the stored value is never read.
			Hashtable categories = new Hashtable();
			for (int j = 0; j < prCategories.Count; j++)
			{
				if (prCategories[j].Name != null && prCategories[j].Name.Trim().Length > 0 && !categories.ContainsKey(prCategories[j].Name))
				{
					comboCategory.Items.Add(prCategories[j].Name);
					categories.Add(prCategories[j].Name, "1");
				}
			}
			// The unknown category is offered even when no category carries that name.
			if (!categories.ContainsKey(AppData.UnknownCategory))
			{
				comboCategory.Items.Add(AppData.UnknownCategory);
			}
			comboCategory.SelectedIndex = -1;
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			string feedURL = txtFeedURL.Text.Trim();
			// Prefixing gives the parser a single form: abc becomes feed:abc, while feed:abc is
			// left as it is.
			if (!feedURL.StartsWith("feed:"))
			{
				feedURL = "feed:" + feedURL;
			}
			RssFeed tmpFeed = new RssFeed();
			tmpFeed.parseInjectedFeedURL(feedURL);
			// An empty box is refused like an address that parses to nothing.
			if (txtFeedURL.Text.Trim().Length == 0 || tmpFeed.URL == null || tmpFeed.URL.Length == 0)
			{
				MessageBox.Show(this, frm1000Kilder.AppResources.getString("frmAddNewFeed_IllegalFeedURL"), ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				txtFeedURL.Focus();
				return;
			}
			// A chosen category replaces any category the parser took from the address.
			if (comboCategory.SelectedIndex >= 0)
			{
				tmpFeed.Category = comboCategory.GetItemText(comboCategory.SelectedItem);
			}
			this.Cursor = Cursors.WaitCursor;
			tmpFeed.Fetch();
			this.Cursor = Cursors.Default;
			// A missing title together with zero items means nothing usable came back from the
			// fetch.
			if ((tmpFeed.Title == null || tmpFeed.Title.Length == 0) && tmpFeed.Items.Count == 0)
			{
				MessageBox.Show(this, frm1000Kilder.AppResources.getString("frm1000Kilder_addNewFeed_Warning"), ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				txtFeedURL.Focus();
				return;
			}
			prFeeds.AddOnlyUnique(tmpFeed);
			prCategories.CheckCategoryForNewFeed(tmpFeed);
			this.DialogResult = DialogResult.OK;
			this.Hide();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Hide();
		}

		private void frmAddNewFeed_Load(object sender, System.EventArgs e)
		{
			SetXPDesign();
		}

		internal void UpdateUI()
		{
			lblFeedURL.Text = frm1000Kilder.AppResources.getString("frmAddNewFeed_lblFeedURL");
			lblCategory.Text = frm1000Kilder.AppResources.getString("frmAddNewFeed_lblCategory");
			btnOk.Text = frm1000Kilder.AppResources.getString("frmAddNewFeed_btnOk");
			btnCancel.Text = frm1000Kilder.AppResources.getString("frmAddNewFeed_btnCancel");
		}
	}
}
