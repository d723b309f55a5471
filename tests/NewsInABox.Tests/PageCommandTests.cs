/*
 * Drives the main window by handing addresses to its embedded browser control, then checks the
 * AppData in the window's private field and the page file it writes. Each test starts a fresh
 * reader on an empty user folder, with the feeds World News, Europe Today and Tech Digest in that
 * order, and Dispose closes the window afterwards. Message boxes are answered by a timer that is
 * set up before the navigation that shows them.
 */
using System;
using System.Windows.Forms;
using AxSHDocVw;
using QuameTix.Rss;
using Xunit;

namespace QuameTix.Newsreader.Tests
{
	/// <summary>
	/// What is done through the page: each command reaches frm1000Kilder's BeforeNavigate2
	/// handler through the browser stand-in, as a clicked link or a typed address does.
	/// </summary>
	public class PageCommandTests : IDisposable
	{
		private frm1000Kilder prReader;
		private AppData prData;

		public PageCommandTests()
		{
			TestEnvironment.Init();
			prReader = TestEnvironment.StartReader(null, true);
			prData = (AppData)TestEnvironment.Field(prReader, "prAppData");
		}

		public void Dispose()
		{
			prReader.Close();
		}

		private void navigate(string p_url)
		{
			// Navigate takes its optional arguments by reference, so one null local serves all
			// four.
			object empty = null;
			((AxWebBrowser)TestEnvironment.Field(prReader, "wbMainlayout")).Navigate(p_url, ref empty, ref empty, ref empty, ref empty);
		}

		private string[] feedTitles()
		{
			string[] titles = new string[prData.PersonalFeeds.Count];
			for (int i = 0; i < titles.Length; i++)
			{
				titles[i] = prData.PersonalFeeds[i].Title;
			}
			return titles;
		}

		private static bool before(string p_first, string p_second)
		{
			string page = TestEnvironment.Page;
			// This is true only when p_first is in the current page ahead of p_second; a missing
			// p_second gives -1 and fails the check.
			return page.IndexOf(p_first) >= 0 && page.IndexOf(p_first) < page.IndexOf(p_second);
		}

		[Fact]
		public void MoveCommandsMoveFeedsWhenSortingByFeed()
		{
			prData.SortByFeedOrCategory = AppData.SortByFeed;
			// When sorting by feed, feedid is the index in the feed list. moveup of 1 swaps the
			// first two feeds, movetop of 2 brings Tech Digest to the front, and movedown of 0
			// sends it back to second place.
			navigate("NewsInABox.html?action=moveup&feedid=1");
			Assert.Equal(new string[] { "Europe Today", "World News", "Tech Digest" }, feedTitles());
			Assert.True(before("<b>Europe Today</b>", "<b>World News</b>"));
			navigate("NewsInABox.html?action=movetop&feedid=2");
			Assert.Equal(new string[] { "Tech Digest", "Europe Today", "World News" }, feedTitles());
			navigate("NewsInABox.html?action=movedown&feedid=0");
			Assert.Equal(new string[] { "Europe Today", "Tech Digest", "World News" }, feedTitles());
			Assert.True(before("<b>Tech Digest</b>", "<b>World News</b>"));
			// Moving the first feed up or the last feed down changes nothing.
			prData.PersonalFeeds.MoveFeedUp(0, prData);
			prData.PersonalFeeds.MoveFeedDown(2, prData);
			Assert.Equal(new string[] { "Europe Today", "Tech Digest", "World News" }, feedTitles());
		}

		[Fact]
		public void MoveCommandsMoveCategoriesWhenSortingByCategory()
		{
			// With no sort set, the fresh reader sorts by category, so the same commands move
			// categories and their boxes in the page.
			navigate("NewsInABox.html?action=moveup&feedid=1");
			Assert.Equal("Technology", prData.Categories[0].Name);
			Assert.True(before("<NOBR>Technology</NOBR>", "<NOBR>News</NOBR>"));
			navigate("NewsInABox.html?action=movedown&feedid=0");
			Assert.Equal("News", prData.Categories[0].Name);
			navigate("NewsInABox.html?action=movetop&feedid=1");
			Assert.Equal("Technology", prData.Categories[0].Name);
		}

		[Fact]
		public void DeleteFeedAsksWhenSortingByFeed_AndOnlyInformsWhenSortingByCategory()
		{
			// The answer is set up first, since the box is shown modally while the navigation is
			// being handled.
			System.Text.StringBuilder message = TestEnvironment.AnswerMessageBox(DialogResult.OK);
			// When sorting by category, deleting is refused with a notice and all three feeds
			// remain.
			navigate("NewsInABox.html?action=deletefeed&feedid=0");
			Assert.Equal(frm1000Kilder.AppResources.getString("frm1000Kilder_UnableToDeleteFeed"), message.ToString());
			Assert.Equal(3, prData.PersonalFeeds.Count);

			prData.SortByFeedOrCategory = AppData.SortByFeed;
			// When sorting by feed, a warning asks first, and Yes removes World News and its story
			// from the page.
			message = TestEnvironment.AnswerMessageBox(DialogResult.Yes);
			navigate("NewsInABox.html?action=deletefeed&feedid=0");
			Assert.Equal(frm1000Kilder.AppResources.getString("frm1000Kilder_DeleteFeed_Warning"), message.ToString());
			Assert.Equal(new string[] { "Europe Today", "Tech Digest" }, feedTitles());
			Assert.DoesNotContain("Summit ends with a joint statement", TestEnvironment.Page);
		}

		[Fact]
		public void AnotherAddressIsSubscribed_AndOneThatIsNoFeedIsRefused()
		{
			string url = TestEnvironment.Serve("subscribed.xml", TestEnvironment.Rss("subscribed", "Fresh story"));
			// An address with no action is subscribed as a feed. The new feed goes to the front
			// and its story is rendered.
			navigate(url);
			Assert.Equal("subscribed", prData.PersonalFeeds[0].Title);
			Assert.Contains("Fresh story", TestEnvironment.Page);

			System.Text.StringBuilder message = TestEnvironment.AnswerMessageBox(DialogResult.OK);
			// A page that is not a feed brings a warning and adds nothing, so there are still four
			// feeds.
			navigate(TestEnvironment.Serve("nofeed.html", "<html><body>no feed here</body></html>"));
			Assert.Equal(frm1000Kilder.AppResources.getString("frm1000Kilder_addNewFeed_Warning"), message.ToString());
			Assert.Equal(4, prData.PersonalFeeds.Count);
		}

		[Fact]
		public void RefreshFetchesAndRendersAgain()
		{
			string url = TestEnvironment.Serve("refreshed.xml", TestEnvironment.Rss("refreshed", "First story"));
			navigate(url);
			TestEnvironment.Serve("refreshed.xml", TestEnvironment.Rss("refreshed", "First story", "Second story"));
			// The newer file time and the cleared LastFetch make refresh fetch the second version
			// instead of keeping the first.
			System.IO.File.SetLastWriteTimeUtc(System.IO.Path.Combine(TestEnvironment.Www, "refreshed.xml"), DateTime.UtcNow.AddMinutes(1));
			prData.PersonalFeeds[0].LastFetch = DateTime.MinValue;

			navigate("NewsInABox.html?action=refresh");

			Assert.Contains("Second story", TestEnvironment.Page);
		}

		[Fact]
		public void PrintHandsThePrintCommandToTheBrowser()
		{
			((MenuItem)TestEnvironment.Field(prReader, "mnuPrint")).PerformClick();
			// The assertion reads the console text that ServerOutput collects.
			Assert.Contains("ExecWB OLECMDID_PRINT OLECMDEXECOPT_PROMPTUSER", TestEnvironment.ServerOutput.ToString());
		}
	}
}
