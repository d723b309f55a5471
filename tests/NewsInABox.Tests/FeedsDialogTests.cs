/*
 * Opens frmFeeds on an AppData of three feeds, two in News and one in Technology, plus the unknown
 * category. The test then works its tree, buttons and fields and checks what OK or Cancel leaves
 * in that AppData. The dialog edits a working copy: prData changes only on OK, which merges by
 * URL. Label edits are made by calling the tree's AfterLabelEdit handler directly, with the node
 * selected first.
 */
using System;
using System.IO;
using System.Windows.Forms;
using QuameTix.Rss;
using Xunit;

namespace QuameTix.Newsreader.Tests
{
	/// <summary>
	/// The rules of the feeds dialog: categories renamed, added and deleted, feeds enabled and
	/// disabled, changed and deleted, and the merge into AppData by URL on OK.
	/// </summary>
	public class FeedsDialogTests : IDisposable
	{
		private AppData prData;
		private frmFeeds prDialog;
		private TreeView prTree;

		public FeedsDialogTests()
		{
			TestEnvironment.Init();
			setUp();
		}

		private void setUp()
		{
			prData = new AppData();
			string[,] feeds = new string[,] { { "world.xml", "News" }, { "europe.xml", "News" }, { "tech.xml", "Technology" } };
			for (int i = 0; i < 3; i++)
			{
				RssFeed feed = new RssFeed();
				feed.URL = TestEnvironment.BaseURL + "/feeds/" + feeds[i, 0];
				// Reads each feed from the local copy of the served file, so titles such as World
				// News exist before the dialog builds its tree.
				feed.Fetch(Path.Combine(TestEnvironment.Www, "feeds", feeds[i, 0]));
				feed.FetchedCount = 5;
				feed.Category = feeds[i, 1];
				prData.PersonalFeeds.Add(feed);
			}
			prData.Categories.Add("News");
			prData.Categories.Add("Technology");
			prData.Categories.Add(AppData.UnknownCategory);
			// formReset takes the AppData by ref. The add-feed dialog passed in is the one
			// btnAddNewFeed opens.
			prDialog = new frmFeeds(new frmAddNewFeed());
			prDialog.formReset(ref prData, true);
			prDialog.Show();
			prTree = (TreeView)TestEnvironment.Field(prDialog, "tvFeeds");
		}

		public void Dispose()
		{
			prDialog.Close();
		}

		/// <summary>
		/// Searches two levels, categories and then their feeds, by text, and returns null when
		/// nothing matches. DialogTests uses it too.
		/// </summary>
		internal static TreeNode node(TreeView p_tree, string p_text)
		{
			foreach (TreeNode category in p_tree.Nodes)
			{
				if (category.Text == p_text)
				{
					return category;
				}
				foreach (TreeNode feed in category.Nodes)
				{
					if (feed.Text == p_text)
					{
						return feed;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Selects the node before raising the edit, as a user's edit would.
		/// </summary>
		private void rename(TreeNode p_node, string p_label)
		{
			prTree.SelectedNode = p_node;
			TestEnvironment.Call(prDialog, "tvFeeds_AfterLabelEdit", prTree, new NodeLabelEditEventArgs(p_node, p_label));
		}

		[Fact]
		public void RenamingACategoryMovesItsFeeds_DeletingOneMovesThemToTheUnknownCategory()
		{
			// Renaming News moves both its feeds to World.
			rename(node(prTree, "News"), "World");
			prTree.SelectedNode = node(prTree, "Technology");
			// Deleting Technology sends its feed to the unknown category, whose node must then
			// exist.
			TestEnvironment.Click(prDialog, "btnDelete");
			Assert.NotNull(node(prTree, AppData.UnknownCategory));
			TestEnvironment.Click(prDialog, "btnOk");

			Assert.Equal(new string[] { "World", "World", AppData.UnknownCategory }, new string[] { prData.PersonalFeeds[0].Category, prData.PersonalFeeds[1].Category, prData.PersonalFeeds[2].Category });
			// Only World and the unknown category remain after OK.
			Assert.Equal(new string[] { "World", AppData.UnknownCategory }, AppDataTests.names(prData.Categories));
		}

		[Fact]
		public void CheckBoxesEnableAndDisableFeedsAndWholeCategories()
		{
			TreeNode news = node(prTree, "News");
			// Unchecking a category unchecks its feeds. Checking one feed afterwards checks the
			// category again but leaves its other feeds unchecked.
			news.Checked = false;
			Assert.False(news.Nodes[0].Checked);
			node(prTree, "Europe Today").Checked = true;
			Assert.True(news.Checked);
			Assert.False(node(prTree, "World News").Checked);
			TestEnvironment.Click(prDialog, "btnOk");

			// Only World News ends up disabled.
			Assert.Equal(new bool[] { false, true, true }, new bool[] { prData.PersonalFeeds[0].Enabled, prData.PersonalFeeds[1].Enabled, prData.PersonalFeeds[2].Enabled });
		}

		[Fact]
		public void OkMergesByUrl_KeptFeedsTakeTheEdits_DeletedGo_NewComeFirst()
		{
			RssFeed world = prData.PersonalFeeds[0];
			rename(node(prTree, "World News"), "The World");
			prTree.SelectedNode = node(prTree, "Tech Digest");
			// The Yes answers the delete-feed confirmation in advance.
			TestEnvironment.AnswerMessageBox(DialogResult.Yes);
			TestEnvironment.Click(prDialog, "btnDeleteFeed");
			TestEnvironment.WhenShown("frmAddNewFeed", delegate(Form p_add)
			{
				((TextBox)TestEnvironment.Field(p_add, "txtFeedURL")).Text = TestEnvironment.Serve("added-in-dialog.xml", TestEnvironment.Rss("added", "Story"));
				TestEnvironment.Click(p_add, "btnOk");
			});
			TestEnvironment.Click(prDialog, "btnAddNewFeed");
			Assert.NotNull(node(prTree, "added"));
			TestEnvironment.Click(prDialog, "btnOk");

			// OK answers Yes. The added feed comes first, World News keeps its object but takes
			// the new title, and Tech Digest is gone.
			Assert.Equal(DialogResult.Yes, prDialog.DialogResult);
			Assert.Equal(new string[] { "added", "The World", "Europe Today" }, new string[] { prData.PersonalFeeds[0].Title, prData.PersonalFeeds[1].Title, prData.PersonalFeeds[2].Title });
			Assert.Equal(3, prData.PersonalFeeds.Count);
			Assert.Same(world, prData.PersonalFeeds[1]);
		}

		[Fact]
		public void ANewCategoryAndAChangedAddressAreSavedToTheFeed()
		{
			// The new category node is left selected, so renaming the selected node names it
			// Hobby.
			TestEnvironment.Click(prDialog, "btnNewCategory");
			rename(prTree.SelectedNode, "Hobby");
			prTree.SelectedNode = node(prTree, "World News");
			((TextBox)TestEnvironment.Field(prDialog, "txtFeedURL")).Text = TestEnvironment.Serve("changed.xml", TestEnvironment.Rss("changed", "Story"));
			ComboBox combo = (ComboBox)TestEnvironment.Field(prDialog, "comboCategory");
			combo.SelectedItem = "Hobby";
			// Saving changes the selected feed's address and category. The feed is fetched again
			// from the new address, which renames its node to changed.
			TestEnvironment.Click(prDialog, "btnSaveChanges");
			Assert.NotNull(node(prTree, "changed"));
			TestEnvironment.Click(prDialog, "btnOk");

			Assert.Equal("changed", prData.PersonalFeeds[0].Title);
			Assert.Equal("Hobby", prData.PersonalFeeds[0].Category);
			Assert.Equal(TestEnvironment.BaseURL + "/changed.xml", prData.PersonalFeeds[0].URL);
			Assert.True(prData.Categories.Contains("Hobby"));
		}

		[Fact]
		public void CancelDiscardsTheWorkingCopy()
		{
			rename(node(prTree, "News"), "World");
			node(prTree, "Technology").Checked = false;
			TestEnvironment.Click(prDialog, "btnCancel");

			// Cancel leaves the category name, the enabled state and the category list as they
			// were before the dialog.
			Assert.Equal(DialogResult.Cancel, prDialog.DialogResult);
			Assert.Equal("News", prData.PersonalFeeds[0].Category);
			Assert.True(prData.PersonalFeeds[2].Enabled);
			Assert.True(prData.Categories.Contains("News"));
		}
	}
}
