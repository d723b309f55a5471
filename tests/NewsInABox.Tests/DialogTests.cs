/*
 * Drives the main window's dialogs as a user would. Each test registers its answer with
 * TestEnvironment.WhenShown before clicking the menu item that opens the dialog; the answer sets
 * controls and clicks OK or Cancel. The test then checks the reader's AppData, the rendered page
 * and the saved data file. A fresh reader is started for every test and closed in Dispose.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using QuameTix.Rss;
using Xunit;

namespace QuameTix.Newsreader.Tests
{
	/// <summary>
	/// The dialogs, opened from the main window's menus and answered as a user would.
	/// </summary>
	public class DialogTests : IDisposable
	{
		private frm1000Kilder prReader;
		private AppData prData;

		public DialogTests()
		{
			TestEnvironment.Init();
			prReader = TestEnvironment.StartReader(null, true);
			// The reader's own AppData object, read from its private field, so whatever a dialog
			// writes into it is seen here without reloading.
			prData = (AppData)TestEnvironment.Field(prReader, "prAppData");
		}

		public void Dispose()
		{
			prReader.Close();
		}

		/// <summary>
		/// Finds a menu item by its private field name and clicks it, which runs the same handler a
		/// user's click would.
		/// </summary>
		private void menu(string p_name)
		{
			((MenuItem)TestEnvironment.Field(prReader, p_name)).PerformClick();
		}

		/// <summary>
		/// Reads the data file from the user folder, to show that a setting reached disk and not
		/// only memory.
		/// </summary>
		private static string savedData()
		{
			return File.ReadAllText(Path.Combine(TestEnvironment.UserDir, AppData.AppDataFilename));
		}

		[Fact]
		public void ChooseTemplate_OkRendersAndStoresTheLayout_CancelChangesNothing()
		{
			TestEnvironment.WhenShown("frmChooseTemplate", delegate(Form p_dialog)
			{
				Assert.True(((RadioButton)TestEnvironment.Field(p_dialog, "rb3Spalter")).Checked);
				((RadioButton)TestEnvironment.Field(p_dialog, "rb5Spalter")).Checked = true;
				TestEnvironment.Click(p_dialog, "btnOk");
			});
			menu("mnuChooseTemplate");
			// The reader starts with three columns. Choosing five columns is stored as template 2,
			// rendered with 16% wide columns, and saved at once.
			Assert.Equal(2, prData.ActiveTemplate);
			Assert.Contains("width=16%", TestEnvironment.Page);
			Assert.Contains("<ActiveTemplate>2</ActiveTemplate>", savedData());

			TestEnvironment.WhenShown("frmChooseTemplate", delegate(Form p_dialog)
			{
				((RadioButton)TestEnvironment.Field(p_dialog, "rb1Spalte")).Checked = true;
				TestEnvironment.Click(p_dialog, "btnCancel");
			});
			menu("mnuChooseTemplate");
			// Cancel leaves template 2 and the five-column page in place, though one column had
			// been checked.
			Assert.Equal(2, prData.ActiveTemplate);
			Assert.Contains("width=16%", TestEnvironment.Page);
		}

		[Fact]
		public void AdvancedOptions_OkWritesTheSettingsBack_CancelChangesNothing()
		{
			TestEnvironment.WhenShown("frmAdvancedOptions", delegate(Form p_dialog)
			{
				// The dialog opens showing the reader's current value, 60 minutes between fetches.
				Assert.Equal(60m, ((NumericUpDown)TestEnvironment.Field(p_dialog, "numMinutesBetweenFetches")).Value);
				((NumericUpDown)TestEnvironment.Field(p_dialog, "numMinutesBetweenFetches")).Value = 15;
				((NumericUpDown)TestEnvironment.Field(p_dialog, "numMaxNewsItems")).Value = 1;
				((CheckBox)TestEnvironment.Field(p_dialog, "chkShowCommsBox")).Checked = false;
				((CheckBox)TestEnvironment.Field(p_dialog, "chkShowHeader")).Checked = false;
				((RadioButton)TestEnvironment.Field(p_dialog, "rbSortByFeed")).Checked = true;
				TestEnvironment.Click(p_dialog, "btnOk");
			});
			menu("mnuAdvancedOptions");
			// OK writes every control back. 15 minutes becomes a timer interval of 15 × 60 × 1000
			// = 900000 ms.
			Assert.Equal(new int[] { 15, 1, AppData.SortByFeed }, new int[] { prData.MinutesBetweenFetches, prData.MaxNewsItemsInEachCategory, prData.SortByFeedOrCategory });
			Assert.Equal(15 * 60 * 1000d, ((System.Timers.Timer)TestEnvironment.Field(prReader, "timer1")).Interval);
			string page = TestEnvironment.Page;
			// With the commercials box and the header turned off, the page loses reklame-box and
			// topBorder.
			Assert.DoesNotContain("reklame-box", page);
			Assert.DoesNotContain("topBorder", page);
			// Sorting by feed shows feed titles as bold headings. One item per category drops the
			// later story.
			Assert.Contains("<b>Europe Today</b>", page);
			Assert.DoesNotContain("Winter markets draw record crowds", page);
			Assert.Contains("<MinutesBetweenFetches>15</MinutesBetweenFetches>", savedData());

			TestEnvironment.WhenShown("frmAdvancedOptions", delegate(Form p_dialog)
			{
				((NumericUpDown)TestEnvironment.Field(p_dialog, "numMinutesBetweenFetches")).Value = 30;
				TestEnvironment.Click(p_dialog, "btnCancel");
			});
			menu("mnuAdvancedOptions");
			// Cancel keeps 15 minutes; the 30 typed into the dialog is never written back.
			Assert.Equal(15, prData.MinutesBetweenFetches);
		}

		[Fact]
		public void Registration_AWrongCodeIsRefusedAndNothingIsStored()
		{
			StringBuilder message = null;
			TestEnvironment.WhenShown("frmRegistration", delegate(Form p_dialog)
			{
				((TextBox)TestEnvironment.Field(p_dialog, "txtName")).Text = "Jane Doe";
				((TextBox)TestEnvironment.Field(p_dialog, "txtRegCode")).Text = "AAAA-BBBB-CCCC-DDDD";
				// The message box is answered OK and its text is caught. The dialog must still be
				// open after the refused OK, and Cancel then closes it.
				message = TestEnvironment.AnswerMessageBox(DialogResult.OK);
				TestEnvironment.Click(p_dialog, "btnOk");
				Assert.True(p_dialog.Visible);
				TestEnvironment.Click(p_dialog, "btnCancel");
			});
			menu("mnuRegister");
			Assert.Equal(frm1000Kilder.AppResources.getString("frmRegistration_InvalidCode"), message.ToString());
			// A refused code stores nothing, so the program stays unregistered and the buy menu
			// stays visible.
			Assert.False(clsRegistry.isRegistered());
			Assert.True(((MenuItem)TestEnvironment.Field(prReader, "mnuBuy")).Visible);
		}

		[Fact]
		public void AddNewFeed_RefusesAnEmptyOrUnusableAddress_AndAddsAFeedWithItsCategory()
		{
			// Built directly and shown with Show, not from a menu, so each OK click returns and
			// the state can be checked between attempts.
			frmAddNewFeed dialog = new frmAddNewFeed();
			RssFeeds feeds = new RssFeeds();
			Categories categories = new Categories();
			categories.Add("News");
			dialog.formReset(ref feeds, categories);
			dialog.Show();
			TextBox url = (TextBox)TestEnvironment.Field(dialog, "txtFeedURL");

			StringBuilder message = TestEnvironment.AnswerMessageBox(DialogResult.OK);
			// An empty address is refused with the illegal-address message.
			TestEnvironment.Click(dialog, "btnOk");
			Assert.Equal(frm1000Kilder.AppResources.getString("frmAddNewFeed_IllegalFeedURL"), message.ToString());

			// A page that is not a feed gives the add-feed warning instead; nothing is added and
			// the dialog stays open for another try.
			url.Text = TestEnvironment.Serve("nofeed-dialog.html", "<html></html>");
			message = TestEnvironment.AnswerMessageBox(DialogResult.OK);
			TestEnvironment.Click(dialog, "btnOk");
			Assert.Equal(frm1000Kilder.AppResources.getString("frm1000Kilder_addNewFeed_Warning"), message.ToString());
			Assert.Equal(0, feeds.Count);
			Assert.True(dialog.Visible);

			// A feed: address with a category= part gives the feed that category and adds Hobby to
			// the category list. The title comes from the fetched feed.
			url.Text = "feed://category=Hobby/" + TestEnvironment.Serve("hobby.xml", TestEnvironment.Rss("hobby", "Knitting"));
			TestEnvironment.Click(dialog, "btnOk");
			Assert.Equal(DialogResult.OK, dialog.DialogResult);
			Assert.Equal("hobby", feeds[0].Title);
			Assert.Equal("Hobby", feeds[0].Category);
			Assert.True(categories.Contains("Hobby"));
			dialog.Close();
		}

		[Fact]
		public void Feeds_OkMergesTheWorkingCopy_CancelDiscardsIt()
		{
			TestEnvironment.WhenShown("frmFeeds", delegate(Form p_dialog)
			{
				// Unchecking Technology disables the feed at index 2 once OK merges the working
				// copy, and its story leaves the page.
				FeedsDialogTests.node((TreeView)TestEnvironment.Field(p_dialog, "tvFeeds"), "Technology").Checked = false;
				TestEnvironment.Click(p_dialog, "btnOk");
			});
			menu("mnuFeeds");
			Assert.False(prData.PersonalFeeds[2].Enabled);
			Assert.DoesNotContain("New chip uses half the power", TestEnvironment.Page);

			TestEnvironment.WhenShown("frmFeeds", delegate(Form p_dialog)
			{
				FeedsDialogTests.node((TreeView)TestEnvironment.Field(p_dialog, "tvFeeds"), "News").Checked = false;
				TestEnvironment.Click(p_dialog, "btnCancel");
			});
			// Cancel drops the unchecking of News, so its first feed stays enabled.
			menu("mnuFeeds");
			Assert.True(prData.PersonalFeeds[0].Enabled);
		}
	}
}
