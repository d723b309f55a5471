/*
 * Checks the pages that clsLayout renders from an AppData, and the helper rules that page text
 * passes through. sampleData reads three feeds from files on disk, each in its own category, and
 * adds a headline feed and one commercial. render writes the page for a layout and reads it back,
 * and each test then searches that text. The nested Probe subclass exposes the protected
 * description, title, mouse-over and feed lookup helpers, so their rules can be checked without a
 * full render.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using QuameTix.Rss;
using Xunit;

namespace QuameTix.Newsreader.Tests
{
	/// <summary>
	/// The five layouts, and the template, text and index rules they rest on.
	/// </summary>
	public class LayoutTests
	{
		public LayoutTests()
		{
			// Calling the empty Init runs the shared static set-up first, which AppData needs
			// before it is first used.
			TestEnvironment.Init();
		}

		/// <summary>
		/// Reaches the protected helpers of clsLayout.
		/// </summary>
		private class Probe : clsLayout
		{
			internal static string Correct(string p_text) { return CorrectDescription(p_text); }
			internal static string Fix(string p_text) { return FixTitle(p_text); }
			internal static string MouseOver(AppData p_data, int p_feed, Hashtable p_used) { return mouseOverTag(p_data, p_feed, p_used); }
			/// <summary>
			/// The category grouping, the used categories and the enabled feed list are rebuilt on
			/// every call, so a lookup made after Categories or PersonalFeeds change sees the new
			/// order.
			/// </summary>
			internal static RssFeed Feed(int p_feed, AppData p_data) { Hashtable feeds = p_data.categorizeFeeds(); return getFeed(p_feed, p_data, feeds, p_data.usedCategories(feeds), p_data.enabledFeeds()); }
		}

		/// <summary>
		/// The three sample feeds, read once, each in a category of its own, with the headline
		/// feed and one commercial.
		/// </summary>
		private static AppData sampleData()
		{
			AppData data = new AppData();
			// Row i also becomes the i-th entry of Categories, so feed indexes and category
			// indexes start out equal.
			string[,] feeds = new string[,] { { "world.xml", "News" }, { "europe.xml", "Travel" }, { "tech.xml", "Technology" } };
			for (int i = 0; i < 3; i++)
			{
				RssFeed feed = new RssFeed();
				// The feed gets its address on the server, while Fetch with a path reads the
				// content straight from the file.
				feed.URL = TestEnvironment.BaseURL + "/feeds/" + feeds[i, 0];
				feed.Fetch(Path.Combine(TestEnvironment.Www, "feeds", feeds[i, 0]));
				feed.Category = feeds[i, 1];
				data.PersonalFeeds.Add(feed);
				data.Categories.Add(feeds[i, 1]);
			}
			RssFeed headlines = new RssFeed();
			headlines.Fetch(Path.Combine(TestEnvironment.Www, "headlines.xml"));
			data.OverskriftDKFeeds.Add(headlines);
			// The markup in the commercial is later expected to appear unescaped, just after the
			// opening of the reklame-box div.
			data.Commercials.Add("Buy <b>now</b>");
			return data;
		}

		private static string render(int p_layout, AppData p_data)
		{
			// A fresh test may have no user folder yet, so it is created before rendering into it.
			Directory.CreateDirectory(TestEnvironment.UserDir);
			// RenderLayout returns the path of the file it wrote, and both folder arguments are
			// the user folder here; the page is read back as Latin-1.
			return File.ReadAllText(clsLayout.RenderLayout(p_layout, TestEnvironment.UserDir, TestEnvironment.UserDir, p_data), Encoding.GetEncoding("iso-8859-1"));
		}

		/// <summary>
		/// Every layout from 1 to 5 is run with both sort values. With value 1 the page must show
		/// the feed title Europe Today, and with value 2 the category name Travel wrapped in NOBR.
		/// </summary>
		[Theory]
		[InlineData(1, 1)] [InlineData(2, 1)] [InlineData(3, 1)] [InlineData(4, 1)] [InlineData(5, 1)]
		[InlineData(1, 2)] [InlineData(2, 2)] [InlineData(3, 2)] [InlineData(4, 2)] [InlineData(5, 2)]
		public void EveryLayoutShowsEachFeedMarksNewItemsAndFillsTheBoxes(int p_layout, int p_sort)
		{
			AppData data = sampleData();
			data.SortByFeedOrCategory = p_sort;

			string page = render(p_layout, data);

			foreach (string title in new string[] { "Summit ends with a joint statement", "Rail link opens between two capitals", "New chip uses half the power" })
			{
				Assert.Contains(title, page);
			}
			Assert.Contains(p_sort == 1 ? "Europe Today" : "<NOBR>Travel</NOBR>", page);
			// The layouts mark new items in different ways, so any one of the three markers
			// passes.
			Assert.True(page.Contains("class=newodd") || page.Contains("NewItemFeedTitle") || page.Contains("CLASS=\"newodd\""));
			Assert.Contains("<DIV CLASS=\"reklame-box\">\nBuy <b>now</b>", page);
			Assert.Contains("<DIV class=topBorder>", page);
			Assert.Contains("nyestefeed-box", page);
			Assert.Contains("Local team wins the cup", page);
			// Rendering also leaves the default script file in the user folder.
			Assert.Contains("function showNews", File.ReadAllText(Path.Combine(TestEnvironment.UserDir, "NewsInABox_default.js")));
		}

		[Fact]
		public void TheCommercialAndHeaderStayOutWhenSwitchedOff()
		{
			AppData data = sampleData();
			data.ShowCommsBox = false;
			data.ShowHeader = false;

			string page = render(1, data);

			// Only layout 1 is checked, and both class names must be absent from the whole page.
			Assert.DoesNotContain("reklame-box", page);
			Assert.DoesNotContain("topBorder", page);
		}

		/// <summary>
		/// Markers are HTML comments that begin with #. A known name is replaced whatever its case,
		/// and an include is replaced by the text of the named template resource. An include of an
		/// unknown file leaves nothing behind, and an unknown marker stays as it is.
		/// </summary>
		[Fact]
		public void TheTemplateFillsMarkersIgnoringCase_AndInsertsIncludes()
		{
			clsTemplate template = new clsTemplate();
			template.AddReplacement("name", "World");
			MemoryStream input = new MemoryStream(Encoding.ASCII.GetBytes("<p>Hello <!--#NAME-->!</p><!--#include virtual=\"NewsInABox_menu.html\"--><!--#include virtual=\"none.html\"--><!--#other-->"));
			MemoryStream output = new MemoryStream();

			template.ProcessFile(input, output);

			// The expected menu comes from the same resource lookup, so the check holds whatever
			// the menu contains.
			string menu = new StreamReader(frm1000Kilder.AppResources.getTemplate("NewsInABox_menu.html")).ReadToEnd();
			Assert.Equal("<p>Hello World!</p>" + menu + "<!--#other-->", Encoding.ASCII.GetString(output.ToArray()));
		}

		[Fact]
		public void DescriptionsSendLinksThroughThePageAndNarrowWideImages()
		{
			// A link is sent through NewsInABox.html with action=showurl and its old address,
			// quoted or not, and a target attribute is dropped. An image wider than 200 is set to
			// width 200 and loses its height, so 640 by 480 becomes width 200.
			Assert.Equal("<a href=\"NewsInABox.html?action=showurl&url=http://x/y\">y</a>", Probe.Correct("<a href=\"http://x/y\" target=\"_blank\">y</a>"));
			Assert.Equal("<A HREF=NewsInABox.html?action=showurl&url=http://x/z>z</A>", Probe.Correct("<A HREF=http://x/z>z</A>"));
			Assert.Equal("<img src=\"i.png\" width=\"200\">", Probe.Correct("<img src=\"i.png\" width=\"640\" height=\"480\">"));
			Assert.Equal("<img src=\"s.png\" width=100>", Probe.Correct("<img src=\"s.png\" width=100>"));
			Assert.Equal("line\nnext", Probe.Correct("line\nnext"));
			// Every link in the text is rewritten, not only the first.
			Assert.Equal("<a href=\"NewsInABox.html?action=showurl&url=http://x/1\">1</a> <a href=\"NewsInABox.html?action=showurl&url=http://x/2\">2</a>", Probe.Correct("<a href=\"http://x/1\">1</a> <a href=\"http://x/2\">2</a>"));
			// A tag cut off before its closing bracket is left as it is, even when its width is
			// over 200.
			Assert.Equal("Cut <img src=\"i.png\" width=\"640", Probe.Correct("Cut <img src=\"i.png\" width=\"640"));
			Assert.Equal("Cut <i", Probe.Correct("Cut <i"));
		}

		[Fact]
		public void DescriptionsLoseTheirScriptsAndEventHandlers()
		{
			// The onclick and onload attributes and the whole script element, body included, are
			// removed, and the rest of the markup stays.
			Assert.Equal("<p>Photo</p><img src=\"p.png\">", Probe.Correct("<p onclick=\"track()\">Photo</p><script type=\"text/javascript\">count();</script><img src=\"p.png\" onload=\"count()\">"));
		}

		[Fact]
		public void TitlesAreDecodedWithoutTagsOrDoubleQuotes()
		{
			// The expected text shows that each removed tag leaves a space and the result is
			// trimmed. That gives two spaces before loud, and nothing after cut; &quot; becomes a
			// single quote.
			Assert.Equal("He said 'hi'  loud", Probe.Fix("He said &quot;hi&quot; <b>loud</b>"));
			Assert.Equal("cut", Probe.Fix("cut <b"));
			Assert.Equal("", Probe.Fix(null));
		}

		[Fact]
		public void PageIdsAreCategoryIndexesByCategory_AndEnabledFeedIndexesByFeed()
		{
			AppData data = sampleData();
			data.Categories.Clear();
			data.Categories.Add("Sports");
			data.Categories.Add("News");
			data.Categories.Add("Technology");
			data.Categories.Add("Travel");
			data.PersonalFeeds[1].Enabled = false;
			Hashtable used = data.usedCategories(data.categorizeFeeds());

			// When sorting by category, Sports has no feed, so box 1 is Technology, the second
			// category in use. The mouse-over sends Technology's index in the full list, 2.
			Assert.Equal("onMouseOver=\"setFeedID(2)\"", Probe.MouseOver(data, 1, used));
			Assert.Equal("Technology", Probe.Feed(1, data).Category);
			// That same full-list index, 2, moves Technology above News.
			data.Categories.MoveCategoryUp(2, data);
			Assert.Equal(new string[] { "Sports", "Technology", "News", "Travel" }, AppDataTests.names(data.Categories));

			data.SortByFeedOrCategory = AppData.SortByFeed;
			// When sorting by feed, the id is the index among enabled feeds. With Europe Today
			// disabled, index 1 is Tech Digest.
			Assert.Equal("onMouseOver=\"setFeedID(1)\"", Probe.MouseOver(data, 1, used));
			Assert.Equal("Tech Digest", Probe.Feed(1, data).Title);
			// MoveFeedUp takes the same enabled-feed index. Tech Digest goes in front of World
			// News, and the disabled Europe Today stays behind World News.
			data.PersonalFeeds.MoveFeedUp(1, data);
			Assert.Equal(new string[] { "Tech Digest", "World News", "Europe Today" }, new string[] { data.PersonalFeeds[0].Title, data.PersonalFeeds[1].Title, data.PersonalFeeds[2].Title });

			// A feed without a category falls in the unknown category, which the list lacks: its
			// box takes the index after the list.
			data.SortByFeedOrCategory = AppData.SortByCategory;
			data.PersonalFeeds[2].Enabled = true;
			data.PersonalFeeds[2].Category = null;
			// The map is rebuilt, because the mouse-over reads the map it is handed rather than
			// the data.
			used = data.usedCategories(data.categorizeFeeds());
			// The boxes in use are now Technology, News and the unknown category, so box 2 is
			// Europe Today. With four names in the list, its id is 4.
			Assert.Equal("Europe Today", Probe.Feed(2, data).Title);
			Assert.Equal("onMouseOver=\"setFeedID(4)\"", Probe.MouseOver(data, 2, used));
		}
	}
}
