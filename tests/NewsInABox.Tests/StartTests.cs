/*
 * Starts the main window as the program does, then checks a first start and a subscription given
 * on the command line. A fresh start fetches the sample feeds and writes the page. Closing the
 * window keeps its bounds, which a second, non-fresh start on the same user folder restores.
 */
using System.Windows.Forms;
using Xunit;

namespace QuameTix.Newsreader.Tests
{
	public class StartTests
	{
		public StartTests()
		{
			TestEnvironment.Init();
		}

		[Fact]
		public void FirstStartFetchesAndRendersThePage_AndTheWindowPlaceIsKept()
		{
			frm1000Kilder reader = TestEnvironment.StartReader(null, true);
			Assert.Equal("NewsInABox v2.0.1", reader.Text);
			Assert.Equal("Number of feeds: 3", ((StatusBarPanel)TestEnvironment.Field(reader, "statusBarPanel1")).Text);
			string page = TestEnvironment.Page;
			Assert.Contains("Summit ends with a joint statement", page);
			Assert.Contains("Rail link opens between two capitals", page);
			Assert.Contains("New chip uses half the power", page);
			Assert.Contains("Local team wins the cup", page);
			// The bounds set before Close are the ones the next start must restore.
			reader.SetBounds(50, 60, 700, 500);
			reader.Close();

			reader = TestEnvironment.StartReader(null, false);
			Assert.Equal(new System.Drawing.Rectangle(50, 60, 700, 500), reader.Bounds);
			reader.Close();
		}

		[Fact]
		public void AFeedLinkGivenOnTheCommandLineIsSubscribed()
		{
			string url = TestEnvironment.Serve("commandline.xml", TestEnvironment.Rss("commandline", "Command line story"));
			// The feed: prefix marks the argument as a link to subscribe. The checks run after
			// Close, on the window's data field and the page file it left behind.
			frm1000Kilder reader = TestEnvironment.StartReader("feed:" + url, true);
			reader.Close();

			Assert.Equal(url, ((AppData)TestEnvironment.Field(reader, "prAppData")).PersonalFeeds[0].URL);
			Assert.Contains("Command line story", TestEnvironment.Page);
		}
	}
}
