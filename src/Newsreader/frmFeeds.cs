/*
 * Lets the user edit a working copy of their feeds and categories, and writes it back to AppData
 * only when they confirm. formReset fills prTmpFeeds and prTmpCategories from AppData, then
 * buildTreeView draws each category as a root node with its feeds as child nodes. Each feed node's
 * Tag holds that feed's index in prTmpFeeds. The selection, check, label-edit, delete and save
 * handlers change only the working lists, then rebuild the tree or refill the category combo.
 * btnOk_Click merges the lists into AppData, matching feeds by URL. formReset must run before each
 * showing, because every handler relies on prAppData and the working lists.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Windows.Forms;
using QuameTix.Rss;
namespace QuameTix.Newsreader
{
	/// <summary>
	/// The dialog hides itself instead of closing, so one instance can be reset with formReset and
	/// shown again.
	/// </summary>
	internal class frmFeeds : Form1000Kilder
	{
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnAddNewFeed;
		private System.Windows.Forms.Button btnSaveChanges;
		private System.Windows.Forms.Button btnDeleteFeed;
		private System.Windows.Forms.ComboBox comboCategory;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label lblFeedName;
		private System.Windows.Forms.TextBox txtFeedURL;
		private System.Windows.Forms.TreeView tvFeeds;
		private System.Windows.Forms.Button btnRename;
		private System.Windows.Forms.Button btnDelete;
		private System.Windows.Forms.Button btnNewCategory;
		private System.Windows.Forms.Button btnTest;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		/// <summary>
		/// Guard flag for tvFeeds_AfterCheck. It is false while the tree is built or a check is
		/// being passed to other nodes, so Checked changes made by code are not written back to
		/// feeds and do not trigger the handler again.
		/// </summary>
		private bool tvFeedsEnabled;
		/// <summary>
		/// The live application data. Only btnOk_Click writes to it.
		/// </summary>
		private AppData prAppData;
		/// <summary>
		/// Working list of categories. It is copied back into prAppData.Categories only on OK.
		/// </summary>
		private Categories prTmpCategories;

		/// <summary>
		/// Working list of feeds. Tree node Tags are indexes into this list, so any removal or
		/// replacement must be followed by buildTreeView, which numbers the Tags again.
		/// </summary>
		private RssFeeds prTmpFeeds;
		/// <summary>
		/// The last feed or category node chosen. buildTreeView selects it again when it is set.
		/// </summary>
		private TreeNode prSelectedNode;
		/// <summary>
		/// Dialog for adding a feed, reused between calls and created on first use when the
		/// constructor got null.
		/// </summary>
		private frmAddNewFeed prFrmAddNewFeed;
		/// <summary>
		/// URL of the selected feed as loaded. txtFeedURL_TextChanged compares the text box against
		/// it to decide whether saving is possible.
		/// </summary>
		private string prFeedURL = "";
		/// <summary>
		/// Text of the selected feed's parent category node. A combo selection that differs from it
		/// enables Save.
		/// </summary>
		private string prCategory = "";

		internal frmFeeds( frmAddNewFeed p_frmAddNewFeed)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Replaces the designer captions with the resource strings.
			UpdateUI();

			prFrmAddNewFeed = p_frmAddNewFeed;
			btnTest.Visible=false;

			tvFeeds.LabelEdit=true;
			btnNewCategory.Enabled = true;
		}
		override protected void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

#region<IDE_Generated_Code>
		/// <summary>
		/// Designer layout: the tree starts disabled with check boxes on. btnOk is the
		/// AcceptButton, and btnCancel is the CancelButton with DialogResult Cancel. Both the URL
		/// box and the whole form accept dropped text.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmFeeds));
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lblFeedName = new System.Windows.Forms.Label();
			this.comboCategory = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.btnDeleteFeed = new System.Windows.Forms.Button();
			this.txtFeedURL = new System.Windows.Forms.TextBox();
			this.btnAddNewFeed = new System.Windows.Forms.Button();
			this.btnSaveChanges = new System.Windows.Forms.Button();
			this.tvFeeds = new System.Windows.Forms.TreeView();
			this.label1 = new System.Windows.Forms.Label();
			this.btnRename = new System.Windows.Forms.Button();
			this.btnDelete = new System.Windows.Forms.Button();
			this.btnNewCategory = new System.Windows.Forms.Button();
			this.btnTest = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// btnOk
			// 
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOk.Location = new System.Drawing.Point(224, 448);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(80, 28);
			this.btnOk.TabIndex = 4;
			this.btnOk.Text = "&Gem";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(320, 448);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(80, 28);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "&Fortryd";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// lblFeedName
			// 
			this.lblFeedName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblFeedName.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblFeedName.Location = new System.Drawing.Point(16, 320);
			this.lblFeedName.Name = "lblFeedName";
			this.lblFeedName.Size = new System.Drawing.Size(296, 16);
			this.lblFeedName.TabIndex = 3;
			// 
			// comboCategory
			// 
			this.comboCategory.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboCategory.Location = new System.Drawing.Point(72, 376);
			this.comboCategory.Name = "comboCategory";
			this.comboCategory.Size = new System.Drawing.Size(240, 21);
			this.comboCategory.TabIndex = 3;
			this.comboCategory.SelectionChangeCommitted += new System.EventHandler(this.comboCategory_SelectionChangeCommitted);
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Location = new System.Drawing.Point(16, 376);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(56, 21);
			this.label2.TabIndex = 5;
			this.label2.Text = "Kategori:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnDeleteFeed
			// 
			this.btnDeleteFeed.Enabled = false;
			this.btnDeleteFeed.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnDeleteFeed.Location = new System.Drawing.Point(120, 400);
			this.btnDeleteFeed.Name = "btnDeleteFeed";
			this.btnDeleteFeed.Size = new System.Drawing.Size(104, 32);
			this.btnDeleteFeed.TabIndex = 6;
			this.btnDeleteFeed.Text = "Slet valgte feed";
			this.btnDeleteFeed.Click += new System.EventHandler(this.btnDeleteFeed_Click);
			// 
			// txtFeedURL
			// 
			this.txtFeedURL.AllowDrop = true;
			this.txtFeedURL.Location = new System.Drawing.Point(16, 352);
			this.txtFeedURL.Name = "txtFeedURL";
			this.txtFeedURL.Size = new System.Drawing.Size(296, 20);
			this.txtFeedURL.TabIndex = 2;
			this.txtFeedURL.Text = "";
			this.txtFeedURL.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtFeedURL_DragDrop);
			this.txtFeedURL.TextChanged += new System.EventHandler(this.txtFeedURL_TextChanged);
			this.txtFeedURL.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtFeedURL_DragEnter);
			// 
			// btnAddNewFeed
			// 
			this.btnAddNewFeed.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnAddNewFeed.Location = new System.Drawing.Point(232, 400);
			this.btnAddNewFeed.Name = "btnAddNewFeed";
			this.btnAddNewFeed.Size = new System.Drawing.Size(80, 32);
			this.btnAddNewFeed.TabIndex = 9;
			this.btnAddNewFeed.Text = "Nyt feed...";
			this.btnAddNewFeed.Click += new System.EventHandler(this.btnAddNewFeed_Click);
			// 
			// btnSaveChanges
			// 
			this.btnSaveChanges.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnSaveChanges.Location = new System.Drawing.Point(16, 400);
			this.btnSaveChanges.Name = "btnSaveChanges";
			this.btnSaveChanges.Size = new System.Drawing.Size(96, 32);
			this.btnSaveChanges.TabIndex = 10;
			this.btnSaveChanges.Text = "Gem ændringer";
			this.btnSaveChanges.Click += new System.EventHandler(this.btnSaveChanges_Click);
			// 
			// tvFeeds
			// 
			this.tvFeeds.CheckBoxes = true;
			this.tvFeeds.Enabled = false;
			this.tvFeeds.ImageIndex = -1;
			this.tvFeeds.Location = new System.Drawing.Point(16, 16);
			this.tvFeeds.Name = "tvFeeds";
			this.tvFeeds.SelectedImageIndex = -1;
			this.tvFeeds.Size = new System.Drawing.Size(296, 296);
			this.tvFeeds.TabIndex = 1;
			this.tvFeeds.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvFeeds_AfterCheck);
			this.tvFeeds.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvFeeds_AfterSelect);
			this.tvFeeds.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tvFeeds_AfterLabelEdit);
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.label1.Location = new System.Drawing.Point(16, 336);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(72, 16);
			this.label1.TabIndex = 8;
			this.label1.Text = "Feed URL";
			// 
			// btnRename
			// 
			this.btnRename.Enabled = false;
			this.btnRename.Location = new System.Drawing.Point(320, 240);
			this.btnRename.Name = "btnRename";
			this.btnRename.Size = new System.Drawing.Size(80, 28);
			this.btnRename.TabIndex = 10;
			this.btnRename.Text = "omdøb";
			this.btnRename.Click += new System.EventHandler(this.btnRename_Click);
			// 
			// btnDelete
			// 
			this.btnDelete.Enabled = false;
			this.btnDelete.Location = new System.Drawing.Point(320, 288);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(80, 28);
			this.btnDelete.TabIndex = 11;
			this.btnDelete.Text = "slet";
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// btnNewCategory
			// 
			this.btnNewCategory.Location = new System.Drawing.Point(320, 192);
			this.btnNewCategory.Name = "btnNewCategory";
			this.btnNewCategory.Size = new System.Drawing.Size(80, 28);
			this.btnNewCategory.TabIndex = 0;
			this.btnNewCategory.Text = "Ny kat..";
			this.btnNewCategory.Click += new System.EventHandler(this.btnNewCategory_Click);
			// 
			// btnTest
			// 
			this.btnTest.Location = new System.Drawing.Point(328, 344);
			this.btnTest.Name = "btnTest";
			this.btnTest.Size = new System.Drawing.Size(64, 64);
			this.btnTest.TabIndex = 14;
			this.btnTest.Text = "test";
			this.btnTest.Visible = false;
			this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.Transparent;
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Location = new System.Drawing.Point(8, 8);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(400, 432);
			this.panel1.TabIndex = 15;
			// 
			// panel2
			// 
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(414, 484);
			this.panel2.TabIndex = 16;
			// 
			// frmFeeds
			// 
			this.AcceptButton = this.btnOk;
			this.AllowDrop = true;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(414, 484);
			this.ControlBox = false;
			this.Controls.Add(this.btnTest);
			this.Controls.Add(this.btnNewCategory);
			this.Controls.Add(this.btnDelete);
			this.Controls.Add(this.btnRename);
			this.Controls.Add(this.tvFeeds);
			this.Controls.Add(this.btnSaveChanges);
			this.Controls.Add(this.btnAddNewFeed);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtFeedURL);
			this.Controls.Add(this.btnDeleteFeed);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.comboCategory);
			this.Controls.Add(this.lblFeedName);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.panel2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmFeeds";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Administrer feeds";
			this.Load += new System.EventHandler(this.frmFeeds_Load);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.frmFeeds_DragDrop);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.frmFeeds_DragEnter);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Resets all values on the objects in this window
		/// </summary>
		internal void formReset( ref AppData p_appData )
		{
			// Leaves the category combo holding whatever items it already had.
			formReset( ref p_appData, false );
		}
		/// <summary>
		/// Resets all values on the objects in this window
		/// </summary>
		internal void formReset( ref AppData p_appData, bool p_fillCategoryCombo )
		{
			// Set the form cursor
			this.Cursor = Cursors.Default;

			// Switched off first, so the check changes made while the tree is refilled are not
			// treated as user clicks.
			tvFeedsEnabled = false;

			// reset controls
			this.tvFeeds.Enabled = false;
			this.lblFeedName.Text= "";
			this.txtFeedURL.Text = "";
			this.comboCategory.Enabled = false;
			this.btnAddNewFeed.Enabled = true;
			this.btnDeleteFeed.Enabled = false;
			this.btnSaveChanges.Enabled = false;
			this.txtFeedURL.Enabled = false;

			// reset member variables
			prFeedURL = "";
			prCategory = "";

			// Key the variables
			prAppData = p_appData;

			// The lists are reused across showings: cleared if they exist, created on the first
			// call.
			if( prTmpFeeds != null )
			{
				prTmpFeeds.Clear();
			}
			else
			{
				prTmpFeeds = new RssFeeds();
			}
			
			for( int j=0; j<prAppData.PersonalFeeds.Count; j++)
			{
				// Each personal feed is added through getCopy. btnOk_Click later writes the
				// working entries back with setValues, so edits here stay apart from AppData until
				// OK.
				prTmpFeeds.Add( prAppData.PersonalFeeds[j].getCopy() );
			}	
			
			if( prTmpCategories != null )
			{
				prTmpCategories.Clear();
			}
			else
			{
				prTmpCategories = new Categories();
			}
			for( int j=0; j<prAppData.Categories.Count; j++ )
			{
				// Only the names are taken, and prTmpCategories builds its own entries from them.
				prTmpCategories.Add( prAppData.Categories[j].Name );
			}

			if( p_fillCategoryCombo == true )
			{
				fillComboBox();
			}
			buildTreeView();

			try
			{
				// With no feeds the tree has no root nodes and Nodes[0] throws; the exception is
				// only logged.
				tvFeeds.SelectedNode = tvFeeds.Nodes[0];
			}
			catch(Exception e)
			{
				clsLog.debug(e.Message + " - " +e.StackTrace );
				
			}
			
			tvFeeds.LabelEdit=true;
			btnNewCategory.Enabled = true;
						
			tvFeeds.LabelEdit=true;
			// Rename and delete act on categories only, and stay off until a category node is
			// selected.
			btnRename.Enabled = false;
			btnDelete.Enabled = false;
			

			tvFeedsEnabled = true;
			tvFeeds.Enabled = true;

		}
		/// <summary>
		/// Fills the category combobox
		/// </summary>
		private void fillComboBox()
		{
			// Holds the names already added, so each distinct name appears once in the combo.
			Hashtable categories = new Hashtable();

			comboCategory.Items.Clear();
			comboCategory.Sorted = true;
			
			for( int j=0; j<prTmpCategories.Count; j++)
			{
				// Skips null entries, null or blank names, names already added, and entries for
				// which Equals with AppData.UnknownCategory holds.
				if( prTmpCategories[j] != null 
					&& prTmpCategories[j].Name != null 
					&& ! prTmpCategories[j].Equals( AppData.UnknownCategory )
					&& ! categories.ContainsKey( prTmpCategories[j].Name )  
					&& prTmpCategories[j].Name.Trim().Length > 0 )
				{
					comboCategory.Items.Add( prTmpCategories[j].Name );
					categories.Add( prTmpCategories[j].Name, "1" );
				}
			}
			categories.Clear();
			categories = null;
			// The unknown category is always added exactly once, after the loop. Because Sorted is
			// on, it takes its alphabetical place among the others.
			comboCategory.Items.Add( AppData.UnknownCategory );
			
		}
		/// <summary>
		/// Builds the treeview with all of the users feeds.
		/// </summary>
		private void buildTreeView()
		{
			buildTreeView(null);
		}
		
		/// <summary>
		/// Builds the treeview with all of the users feeds.
		/// </summary>
		/// <param name="p_scrollToCategory">Tells the tree/form which category should be slected</param>
		private void buildTreeView( string p_scrollToCategory )
		{
			// Both the control and the guard flag are off until the rebuild ends, so the
			// AfterSelect and AfterCheck events raised during the rebuild do not act on feeds.
			tvFeeds.Enabled = false;
			tvFeedsEnabled = false;
			tvFeeds.Nodes.Clear();
			// With Sorted on, adding a root node can shift the indexes of the others. That is why
			// the category index is looked up with IndexOf each time instead of being stored.
			tvFeeds.Sorted = true;
				
			// This hash table is used to cache the different categories
			// so that we don't have to lookup in the control all of the time.
			Hashtable categories = new Hashtable();

			for( int j=0; j<prTmpFeeds.Count; j++)
			{
				// Lookup the category or add if necessary
				string category = "";
				// A feed with a null or empty category is shown under AppData.UnknownCategory.
				if( prTmpFeeds[j].Category != null && prTmpFeeds[j].Category.Length > 0 )
				{
					category = prTmpFeeds[j].Category;
				}
				else
				{
					category = AppData.UnknownCategory;
				}

				// Look up the category
				int categoryIndex = 0;
				// Category nodes exist only for categories that have feeds, so a category with no
				// feeds disappears from the tree but stays in prTmpCategories. The Hashtable key
				// is case-sensitive, so "News" and "news" get separate nodes.
				if( ! categories.Contains( category ) )
				{
					TreeNode tn = tvFeeds.Nodes.Add( category );
					categoryIndex = tvFeeds.Nodes.IndexOf( tn );
					categories.Add( category, tn );
				}
				else
				{
					categoryIndex = tvFeeds.Nodes.IndexOf( (TreeNode) categories[ category ] );
				}

				TreeNode userFeedNode = new TreeNode( HttpUtility.HtmlDecode(prTmpFeeds[j].Title));
				// The feed's position in prTmpFeeds. The handlers read it back with
				// int.Parse(Tag.ToString()).
				userFeedNode.Tag = j;
						
				// If first time or less than two items have been fetched
				// then the user properly has not had time to see that this
				// feed didn't parse properly - hightlist this feed.
				if( prTmpFeeds[j].FetchedCount <= AppData.NewArticle )
				{
					userFeedNode.BackColor = Color.FromArgb( 132, 255, 132);
					// Of several new feeds, the last one processed becomes the node selected after
					// the rebuild.
					prSelectedNode = userFeedNode;
				}
						// If any errors occured while trying to fetch the
						// latest  -  mark the feed title as red.
					else if( prTmpFeeds[j].LastErrorMessage != null )
				{
					userFeedNode.BackColor = Color.Red;
				}
				// Otherwise just make sure that the color is white
				else
				{
					userFeedNode.BackColor = Color.White;
				}
						
				userFeedNode.Checked = prTmpFeeds[j].Enabled;
				tvFeeds.Nodes[categoryIndex].Nodes.Add( userFeedNode );
			}	

			// Check the categories that needs to be checked
			for( int j=0; j<tvFeeds.Nodes.Count; j++ )
			{
				bool nodeChecked = false;
				for( int k=0; k<tvFeeds.Nodes[j].Nodes.Count; k++ )
				{
					if( tvFeeds.Nodes[j].Nodes[k].Checked == true )
					{
						nodeChecked = true;
						break;
					}
				}
				if( nodeChecked == true  )
				{
					tvFeeds.Nodes[j].Checked = true;
				}
			}
			tvFeeds.ExpandAll();
			
			// Looks for an exact, case-sensitive match on the node text. If none matches and the
			// tree is not empty, the first root node is chosen instead.
			if( p_scrollToCategory != null )
			{
				bool found = false;
				for( int ix = 0; ix < tvFeeds.Nodes.Count; ix++ )
				{
					if( tvFeeds.Nodes[ix].Text.Equals( p_scrollToCategory ) )
					{
						prSelectedNode = tvFeeds.Nodes[ix];
						found = true;
						break;
					}
				}
				if( found == false && tvFeeds.Nodes.Count > 0 )
				{
					prSelectedNode = tvFeeds.Nodes[0];
				}
			}

			if( prSelectedNode != null )
			{
				tvFeeds.SelectedNode = prSelectedNode;
			}
			tvFeedsEnabled = true;
			tvFeeds.Enabled = true;
		}
		
		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// Keyed by index in PersonalFeeds, with the URL as value. The table is reused below
			// for the new feeds.
			Hashtable deletedFeeds = new Hashtable();
			// Find all feeds that has been removed
			for( int j=0; j<prAppData.PersonalFeeds.Count; j++)
			{
				int index = -1;
				// Is this one in the new list
				for( int k=0; k<prTmpFeeds.Count; k++)
				{
					// A feed counts as kept when its URL matches a working feed, ignoring case.
					// Kept feeds take over all values of the working entry.
					if ( string.Compare( prAppData.PersonalFeeds[j].URL, prTmpFeeds[k].URL, true ) == 0 )
					{
						index = k;
						break;
					}
				}
				if( index == -1 )
				{
					deletedFeeds.Add( j, prAppData.PersonalFeeds[j].URL);
				}
				else
				{
					prAppData.PersonalFeeds[j].setValues( prTmpFeeds[index] );
				}
			}
			// Remove the deleted ones
			if( 0 < deletedFeeds.Keys.Count )
			{
				// Feeds are removed by URL only after the scan, so the indexes used during the
				// scan stay valid.
				foreach( string url in deletedFeeds.Values )
				{
					prAppData.PersonalFeeds.Remove( url );
				}
			}
			deletedFeeds.Clear();

			// Find the new ones
			for( int j=0; j<prTmpFeeds.Count; j++ )
			{
				int index = -1;
				// Is this one in the existing list
				for( int k=0; k<prAppData.PersonalFeeds.Count; k++)
				{
					// This match is case-sensitive. Any working feed with no matching URL in
					// PersonalFeeds counts as new.
					if ( prTmpFeeds[j].URL.Equals( prAppData.PersonalFeeds[k].URL ) )
					{
						index = k;
						break;
					}
				}
				if( index == -1 )
				{
					deletedFeeds.Add( j, prTmpFeeds[j].URL);
				}
			}
			// Add the new ones
			if( 0 < deletedFeeds.Keys.Count )
			{
				foreach( int key in deletedFeeds.Keys )
				{
					// The working instance itself is added. Hashtable key order is not defined, so
					// the order in which several new feeds are added is not fixed.
					prAppData.PersonalFeeds.AddFirst( prTmpFeeds[key] );
				}
			}

			// Update the categories in global AppData-object - first clear current list
			prAppData.Categories.Clear();

			// The category list is replaced as a whole, which also keeps categories that no feed
			// uses.
			for( int j=0; j<prTmpCategories.Count; j++ )
			{
				prAppData.Categories.Add( prTmpCategories[j] );
			}

			// Close the window
			this.DialogResult = DialogResult.Yes;
			if( this.Parent != null )
			{
				this.Parent.Focus();
			}
			// Hiding keeps the instance, so the next formReset can reuse it.
			this.Hide();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// Only resets the selection. The edited working lists stay as they are until the next
			// formReset replaces them, and AppData is untouched.
			if( this.tvFeeds.Nodes.Count > 0 )
			{
				this.tvFeeds.SelectedNode = this.tvFeeds.Nodes[0];
			}
			this.DialogResult = DialogResult.Cancel;
			if( this.Parent != null )
			{
				this.Parent.Focus();
			}
			this.Hide();
		}
		
		private void tvFeeds_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// The tree is disabled while the panel below is updated, and enabled again at the end.
			this.tvFeeds.Enabled = false;
			this.btnSaveChanges.Enabled = false;
			
			// There are two kinds of selected text, feed-item or category 
			if( tvFeeds.SelectedNode != null )
			{
				if( tvFeeds.SelectedNode.Parent != null ) 
				{
					// It's a feed item
					prSelectedNode = tvFeeds.SelectedNode;
					// The Tag gives the feed's index in prTmpFeeds.
					RssFeed feed = prTmpFeeds[int.Parse(prSelectedNode.Tag.ToString())];
					lblFeedName.Text = feed.Title;
					prFeedURL = feed.URL;
					txtFeedURL.Text = feed.URL;
					prCategory = tvFeeds.SelectedNode.Parent.Text;

					// Locate the items in the comboCategory.
					for( int j=0; j<comboCategory.Items.Count; j++ )
					{
						// An empty category selects the combo's last item. Otherwise the item
						// whose text exactly equals the parent node's text is selected, and if no
						// item matches, the combo keeps its previous selection.
						if( prCategory == null || prCategory.Length == 0 )
						{
							comboCategory.SelectedIndex = comboCategory.Items.Count - 1;
						}
						else if( comboCategory.Items[j].ToString().Equals( prCategory ))
						{
							// Found it !
							comboCategory.SelectedIndex = j;
						}
					}

					// Update UI components
					comboCategory.Enabled = true;
					txtFeedURL.Enabled = true;
					btnDeleteFeed.Enabled = true;
					
					btnRename.Enabled = false;
					btnDelete.Enabled = false;
					btnNewCategory.Enabled = true;
					
					// Display the error if there are any.
					if( feed.LastErrorMessage != null )
					{
						// The stored fetch error is shown each time the feed is selected.
						MessageBox.Show( this, feed.LastErrorMessage, ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning );
					}

				}
				else
				{
					// It's a category - update UI-components
					comboCategory.Enabled = false;
					// For a category node the feed fields are cleared and locked, and only rename
					// and delete are offered.
					btnDeleteFeed.Enabled = false;
					txtFeedURL.Enabled = false;
					lblFeedName.Text = "";
					txtFeedURL.Text = "";


					
					btnRename.Enabled = true;
					btnDelete.Enabled = true;
					btnNewCategory.Enabled = true;



				}
			}
			this.tvFeeds.Enabled = true;
		}
		private void tvFeeds_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			this.tvFeeds.Enabled = false;

			// Skipped while a rebuild or an earlier pass of this handler has the flag off.
			if( tvFeedsEnabled )
			{
				// Cleared so the Checked assignments below do not re-enter the handler. For
				// example, checking a category with three feeds raises AfterCheck three more
				// times, and each of those is ignored.
				tvFeedsEnabled = false;
				// Did the user check an category
				if( e.Node.Parent == null )
				{
					// It's a category, check all subnodes
					for( int j=0; j<e.Node.Nodes.Count; j++ )
					{
						// The category's state is copied to every child node and to the Enabled
						// flag of the matching working feed.
						e.Node.Nodes[j].Checked = e.Node.Checked;
						int userFeedIndex = int.Parse( e.Node.Nodes[j].Tag.ToString() );
						prTmpFeeds[userFeedIndex].Enabled = e.Node.Checked;
					}
				}
				else
				{
					int userFeedIndex = int.Parse( e.Node.Tag.ToString() );

					prTmpFeeds[userFeedIndex].Enabled = e.Node.Checked;
				
					// If the subnode is checked it's parent is also checked
					if( e.Node.Checked == true )
					{
						// Checking a feed checks its category. The category's own AfterCheck is
						// ignored, so the sibling feeds are left as they are.
						e.Node.Parent.Checked = e.Node.Checked;
					}

					// Go through the list and check if any node should be checked in the parent
					else
					{
						// Unchecking a feed unchecks the category only when no sibling is still
						// checked. For example, with two feeds of which only this one was checked,
						// the category ends up unchecked.
						bool nodeChecked = false;
						for( int j=0; j<e.Node.Parent.Nodes.Count; j++ )
						{
							if( e.Node.Parent.Nodes[j].Checked == true  )
							{
								nodeChecked = true;
								break;
							}
						}
						if( nodeChecked == false )
						{
							e.Node.Parent.Checked = false;
						}
					}
				}	
				tvFeedsEnabled = true;
			}
			this.tvFeeds.Enabled = true;
		}
		/// <summary>
		/// Enables the user to enter a new label text in the treeview.
		/// </summary>
		private void tvFeeds_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
			this.tvFeeds.Enabled = false;

			// The label is null when the edit was cancelled or nothing was typed, and then nothing
			// changes.
			if( e.Label != null )
			{

				// Whether a feed or a category was edited is decided from the selected node, not
				// from e.Node.
				if( tvFeeds.SelectedNode != null && tvFeeds.SelectedNode.Parent != null )
				{
					prSelectedNode = e.Node;
					RssFeed feed = prTmpFeeds[ int.Parse( prSelectedNode.Tag.ToString() ) ];
					feed.Title = e.Label;
					lblFeedName.Text= feed.Title;
				}
				else
				{
					// The node text still holds the old name, because the control applies the new
					// label only after this handler.
					string oldCategoryName = e.Node.Text;
					// Set the new category name on all the feeds.
					int j=0;
					for( j=0; j<prTmpFeeds.Count; j++ )
					{
						if( prTmpFeeds[j].Category == null || prTmpFeeds[j].Category.Length == 0 )
						{
							// Empty categories are set to the unknown name before comparing, so
							// renaming the unknown category node also moves feeds that had no
							// category.
							prTmpFeeds[j].Category = AppData.UnknownCategory;
						}
						if( string.Compare( prTmpFeeds[j].Category, oldCategoryName, true ) == 0 )
						{
							prTmpFeeds[j].Category = e.Label;
						}
					}

					bool found = false;
					for( j=0; j<prTmpCategories.Count; j++)
					{
						if( prTmpCategories[j].Name == null || prTmpCategories[j].Name.Length == 0 )
						{
							prTmpCategories[j].Name = AppData.UnknownCategory;
						}
						if( string.Compare( prTmpCategories[j].Name, oldCategoryName, true ) == 0 )
						{
							prTmpCategories[j].Name = e.Label;
							found = true;
							break;
						}
					}
					// A node created by btnNewCategory_Click has the old name "". No feed or
					// category matches it after the empty-to-unknown change above, so the label is
					// added as a new category.
					if( found == false )
					{
						prTmpCategories.Add( e.Label );
					}
					fillComboBox();


				}
				btnRename.Enabled = false;
				btnDelete.Enabled = false;
				// Clearing the selection leaves rename and delete unavailable until the user picks
				// a node again.
				tvFeeds.SelectedNode = null;
			}
			this.tvFeeds.Enabled = true;

		}
		
		private void btnRename_Click(object sender, System.EventArgs e)
		{
			if( tvFeeds.SelectedNode != null )
			{
				// Starts in-place editing; tvFeeds_AfterLabelEdit applies the result.
				this.tvFeeds.SelectedNode.BeginEdit();
			}
		}

		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			// The feeds in this category get the unknown category after the delete
			if( this.tvFeeds.SelectedNode != null 
				&& this.tvFeeds.SelectedNode.Parent == null )
			{
				string categoryName = tvFeeds.SelectedNode.Text;
				for( int j=0; j<prTmpFeeds.Count; j++)
				{
					// Matching ignores case. Every feed of the deleted category moves to the
					// unknown category.
					if( string.Compare( prTmpFeeds[j].Category, categoryName, true ) == 0 )
					{
						prTmpFeeds[j].Category = AppData.UnknownCategory;
					}
				}
				// remove categroy from list of categories in user configuration.
				for( int j=0; j<prTmpCategories.Count; j++)
				{
					if( prTmpCategories[j].Name != null && string.Compare( prTmpCategories[j].Name, categoryName, true ) == 0 )
					{
						// Only the first category with that name, ignoring case, is removed.
						prTmpCategories.RemoveAt( j );
						break;
					}
				}

				// After the rebuild, the unknown category node is selected, or the first root node
				// if there is none.
				buildTreeView( AppData.UnknownCategory );
				fillComboBox();
			}
		}

		private void btnNewCategory_Click(object sender, System.EventArgs e)
		{
			// Add a dummy category
			TreeNode treeNode = new TreeNode( "" );
			// Returns the sorted position of the blank node, which is then selected for editing.
			int nodeIndex = tvFeeds.Nodes.Add( treeNode );

			// Add the text box to the category
			tvFeeds.SelectedNode = tvFeeds.Nodes[nodeIndex];
			// The category is added to prTmpCategories only when the edit finishes in
			// tvFeeds_AfterLabelEdit.
			treeNode.BeginEdit();
			// Update the combobox.
			fillComboBox();		
		}
		
		private void comboCategory_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			// Only switches the Save button. The new category is applied to the feed by
			// btnSaveChanges_Click.
			if( prSelectedNode != null && prSelectedNode.Tag != null )
			{
				string selectedCategory = comboCategory.GetItemText( comboCategory.SelectedItem ); 
				
				// If there have been a change or save changes button will be enabled
				if( ! prCategory.Equals( selectedCategory ) )
				{
					this.btnSaveChanges.Enabled = true;
				}
				else
				{
					this.btnSaveChanges.Enabled = false;
				}
			}
		}

		private void btnDeleteFeed_Click(object sender, System.EventArgs e)
		{
			if( prSelectedNode != null && prSelectedNode.Tag != null )
			{
				// Asks for confirmation with No as the default button.
				DialogResult result = MessageBox.Show( this, frm1000Kilder.AppResources.getString("frmFeeds_DeleteFeedWarning"), frm1000Kilder.AppResources.getString("frmFeeds_DeleteFeed_WindowTitle"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2 );
				if( result == DialogResult.Yes )
				{
					int userFeedIndex = int.Parse( prSelectedNode.Tag.ToString() );
					string selectedCategory = null;
					if( prSelectedNode.Parent != null )
					{
						selectedCategory = prSelectedNode.Parent.Text;
					}
					// The Tags are numbered again by the rebuild that follows.
					prTmpFeeds.Remove( userFeedIndex );
					prSelectedNode = null;

					prFeedURL = "";
					// Selects the deleted feed's category again, or the first root node once that
					// category has no feeds left.
					buildTreeView( selectedCategory );
					btnDeleteFeed.Enabled = false;
					btnSaveChanges.Enabled = false;
				}

			}		
		}

		private void btnAddNewFeed_Click(object sender, System.EventArgs e)
		{
			if( prFrmAddNewFeed == null )
			{
				prFrmAddNewFeed = new frmAddNewFeed();
			}
			// Receives the working lists, so added feeds reach AppData only through btnOk_Click.
			// The tree is rebuilt only when the add dialog returns OK.
			prFrmAddNewFeed.formReset( ref prTmpFeeds, prTmpCategories );
			if( prFrmAddNewFeed.ShowDialog( this ) == DialogResult.OK )
			{
				buildTreeView();
			}
		
		}

		private void txtFeedURL_TextChanged(object sender, System.EventArgs e)
		{
			// Save is possible only for a non-empty URL that differs from the one loaded for the
			// selected feed.
			if( txtFeedURL.Text.Length > 0 && ! prFeedURL.Equals( txtFeedURL.Text ) )
			{
				btnSaveChanges.Enabled = true;
				comboCategory.Enabled = true;
			}
			else
			{
				btnSaveChanges.Enabled = false;
				// combocategory enabled only if it's a feed that is selected in the treeview
				if( tvFeeds.SelectedNode != null && tvFeeds.SelectedNode.Parent != null )
				{
					// When Save is off, the combo stays usable only while a feed node is selected.
					comboCategory.Enabled = true;
				}
				else
				{
					comboCategory.Enabled = false;
				}
					
			}	
		}

		/// <summary>
		/// Saves the changed URL and category of the selected feed
		/// </summary>
		private void btnSaveChanges_Click(object sender, System.EventArgs e)
		{
			if( txtFeedURL.Text.Length > 0 )
			{
				string feedURL = txtFeedURL.Text;
								
				// Add the feed: to the feed
				if( ! feedURL.StartsWith( "feed:" ) )
				{
					feedURL = "feed:" + feedURL;
				}

				RssFeed tmpFeed = new RssFeed();
				feedURL = feedURL.Trim();
				// A null or empty URL after parsing means the text was not accepted, and the error
				// branch below runs.
				tmpFeed.parseInjectedFeedURL( feedURL );
				if( tmpFeed.URL != null && tmpFeed.URL.Length > 0 )
				{
					this.Cursor = Cursors.WaitCursor;

					// The combo's selected category is used when one is selected.
					if( comboCategory.SelectedIndex >= 0 )
					{
						tmpFeed.Category = comboCategory.GetItemText( comboCategory.SelectedItem );
					}
					
					// Runs on the UI thread, which is why the wait cursor is shown around it.
					tmpFeed.Fetch();
					// The address is rejected only when the fetch yields neither a title nor any
					// items.
					if( ( tmpFeed.Title == null || tmpFeed.Title.Length == 0 ) 
							&& tmpFeed.Items.Count == 0 )
					{
						this.Cursor = Cursors.Default;
						MessageBox.Show( this, frm1000Kilder.AppResources.getString("frmFeeds_addNewFeed_Warning"),
							ApplicationName,
							MessageBoxButtons.OK, 
							MessageBoxIcon.Error,
							MessageBoxDefaultButton.Button1 );
						return;
					}
					int userFeedIndex = int.Parse( prSelectedNode.Tag.ToString() );
					int fetchedCount = tmpFeed.FetchedCount;
					// The old fetch count is kept when the URL is the same apart from case. For
					// example, a feed fetched 10 times and only moved to another category keeps
					// 10, so it is not highlighted as new. A changed URL takes the new feed's
					// count.
					if ( string.Compare( prTmpFeeds[userFeedIndex].URL, tmpFeed.URL, true ) == 0 )
					{
						fetchedCount = prTmpFeeds[userFeedIndex].FetchedCount;
					}
					// The whole entry is replaced by the freshly fetched feed, at the same index.
					prTmpFeeds[userFeedIndex] = tmpFeed;
					
					string selectedCategory = comboCategory.GetItemText( comboCategory.SelectedItem ); 
					prTmpFeeds[userFeedIndex].Category = selectedCategory;
					prTmpFeeds[userFeedIndex].FetchedCount = fetchedCount;
					
					
					buildTreeView( selectedCategory );
					
					prFeedURL = txtFeedURL.Text;
					prCategory = selectedCategory;
					// Clearing the box fires TextChanged. It sees empty text and switches Save
					// off.
					txtFeedURL.Text = "";
					comboCategory.Enabled = false;
					this.Cursor = Cursors.Default;
				}
				else
				{
					MessageBox.Show( this, frm1000Kilder.AppResources.getString("frmAddNewFeed_IllegalFeedURL"), 
						ApplicationName,
						MessageBoxButtons.OK, 
						MessageBoxIcon.Error,
						MessageBoxDefaultButton.Button1 );
					txtFeedURL.Focus();
					return;
				}
			}
		}

		private void txtFeedURL_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Dropping text fills the URL box, which updates the Save button through TextChanged.
			txtFeedURL.Text = e.Data.GetData( DataFormats.Text ).ToString();
		}

		private void txtFeedURL_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if ( e.Data.GetDataPresent( DataFormats.Text ) )
			{
				// Only text data is accepted. Without this effect, Windows Forms refuses the drop.
				e.Effect =  DragDropEffects.Copy |  DragDropEffects.Move | DragDropEffects.Scroll;
			}	
		}

		private void frmFeeds_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// The same as a drop onto the URL box.
			txtFeedURL.Text = e.Data.GetData( DataFormats.Text ).ToString();
		}

		private void frmFeeds_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if ( e.Data.GetDataPresent( DataFormats.Text ) )
			{
				e.Effect =  DragDropEffects.Copy |  DragDropEffects.Move | DragDropEffects.Scroll;
			}					
		}
		
		private void frmFeeds_Load(object sender, System.EventArgs e)
		{
			SetXPDesign();
		}
		internal void UpdateUI()
		{
			// Called from the constructor, so every caption comes from the resource strings rather
			// than the designer defaults.
			btnOk.Text = frm1000Kilder.AppResources.getString("frmFeeds_btnOk");
			btnCancel.Text = frm1000Kilder.AppResources.getString("frmFeeds_btnCancel");
			label1.Text = frm1000Kilder.AppResources.getString("frmFeeds_label1");
			label2.Text = frm1000Kilder.AppResources.getString("frmFeeds_label2");
			btnSaveChanges.Text = frm1000Kilder.AppResources.getString("frmFeeds_btnSaveChanges");
			btnDeleteFeed.Text = frm1000Kilder.AppResources.getString("frmFeeds_btnDeleteFeed");
			btnAddNewFeed.Text = frm1000Kilder.AppResources.getString("frmFeeds_btnAddNewFeed");
			btnDelete.Text = frm1000Kilder.AppResources.getString("frmFeeds_btnDelete");
			btnRename.Text = frm1000Kilder.AppResources.getString("frmFeeds_btnRename");
			btnNewCategory.Text = frm1000Kilder.AppResources.getString("frmFeeds_btnNewCategory");
		}


		private void btnTest_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show("URL:" + txtFeedURL.Text);
			// Reads the URL box, then discovers the feeds at that address and fetches each one.
			ArrayList alFeeds = RssFeed.discoverFeeds( txtFeedURL.Text );
			string stringTest = "";
			for( int j=0; j<alFeeds.Count; j++ )
			{
				RssFeed tmpFeed = (RssFeed) alFeeds[j];
				tmpFeed.Fetch();

				// One line per discovered feed: its title and its URL.
				stringTest += tmpFeed.Title + " - " + tmpFeed.URL+System.Environment.NewLine;
			}
			MessageBox.Show( stringTest );
		}

		
	}
}
