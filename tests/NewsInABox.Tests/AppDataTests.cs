/*
 * Checks AppData in a throwaway folder and against the local repository at
 * TestEnvironment.BaseURL. A saved file is reloaded, or deleted and rebuilt from defaults when it
 * has no personal feeds. Categories and the default feed list are merged from the repository
 * without duplicates, commercials are taken in turn, the usage report carries its fields, and a
 * stored window outside the screen is reset. xUnit builds a new instance for each test, so
 * TestEnvironment.Init runs before every one of them.
 */
using System;
using System.IO;
using System.Windows.Forms;
using QuameTix.Rss;
using Xunit;

namespace QuameTix.Newsreader.Tests
{
	/// <summary>
	/// The load and save rules of the data file, and the repository downloads that a first start
	/// merges into it.
	/// </summary>
	public class AppDataTests
	{
		public AppDataTests()
		{
			TestEnvironment.Init();
		}

		/// <summary>
		/// Gives each test its own folder under TestEnvironment.Root, named by a fresh GUID, so a
		/// data file saved by one test is never loaded by another.
		/// </summary>
		private static string newFolder()
		{
			string dir = Path.Combine(TestEnvironment.Root, Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		[Fact]
		public void AFileWithoutPersonalFeedsIsDiscardedAndRebuilt()
		{
			string dir = newFolder();
			AppData data = new AppData();
			data.ActiveTemplate = 2;
			data.UniqueID = "old";
			AppData.SaveApplicationData(dir, data);

			// With no personal feeds the saved data is thrown away. The template set to 2 comes
			// back as the default 4, "old" is replaced by a new UniqueID, and the file itself is
			// deleted.
			AppData loaded = AppData.LoadAppData(dir, false);

			Assert.Equal(4, loaded.ActiveTemplate);
			Assert.NotEqual("old", loaded.UniqueID);
			Assert.False(File.Exists(Path.Combine(dir, AppData.AppDataFilename)));
		}

		[Fact]
		public void AFileWithFeedsIsKept_AndHoldsEachFeedsCategoryAndTheUnknownCategory()
		{
			string dir = newFolder();
			AppData data = new AppData();
			data.ActiveTemplate = 2;
			RssFeed feed = new RssFeed();
			feed.URL = TestEnvironment.BaseURL + "/feeds/world.xml";
			feed.Category = "Hobby";
			data.PersonalFeeds.Add(feed);
			data.Categories.Add("News");
			AppData.SaveApplicationData(dir, data);

			AppData loaded = AppData.LoadAppData(dir, false);

			Assert.Equal(2, loaded.ActiveTemplate);
			// Loaded categories keep the saved ones first. Each feed's category not yet listed
			// comes next, and the unknown category comes last, giving News, Hobby, unknown.
			Assert.Equal(new string[] { "News", "Hobby", AppData.UnknownCategory }, names(loaded.Categories));

			// A category that the file keeps without a name becomes the unknown category.
			data.Categories.Add((string)null);
			AppData.SaveApplicationData(dir, data);
			loaded = AppData.LoadAppData(dir, false);
			Assert.Equal(2, loaded.ActiveTemplate);
			// The null entry stands second and is loaded as the unknown category, so Hobby is
			// appended after it and no second unknown category is added.
			Assert.Equal(new string[] { "News", AppData.UnknownCategory, "Hobby" }, names(loaded.Categories));
		}

		[Fact]
		public void CategoriesFallBackToTheBuiltInListWhenTheRepositoryGivesNone()
		{
			string repository = AppData.RepositoryURL;
			// An address with nothing behind it makes the download fail, so the built-in list of
			// 12 is used, with News first and the unknown category last. The finally block
			// restores the shared static RepositoryURL for later tests.
			AppData.RepositoryURL = TestEnvironment.BaseURL + "/nowhere";
			try
			{
				AppData data = new AppData();
				AppData.FetchDefaultCategories(ref data);
				Assert.Equal(12, data.Categories.Count);
				Assert.Equal("News", data.Categories[0].Name);
				Assert.Equal(AppData.UnknownCategory, data.Categories[11].Name);
			}
			finally
			{
				AppData.RepositoryURL = repository;
			}
		}

		[Fact]
		public void RepositoryCategoriesAreMergedIgnoringCase_AndTheUnknownCategoryIsKept()
		{
			AppData data = new AppData();
			data.Categories.Add("news");
			AppData.FetchDefaultCategories(ref data);
			// The repository's News matches the existing "news" ignoring case, so the existing
			// spelling stays first. Only Technology, Sports and the unknown category are appended.
			Assert.Equal(new string[] { "news", "Technology", "Sports", AppData.UnknownCategory }, names(data.Categories));
		}

		[Fact]
		public void TheDefaultFeedListIsMergedWithoutDuplicates()
		{
			AppData data = new AppData();
			RssFeed own = new RssFeed();
			own.URL = TestEnvironment.BaseURL + "/feeds/tech.xml";
			data.PersonalFeeds.Add(own);

			// tech.xml is already in the list, so only the other two entries are appended after
			// it. The existing feed keeps its place and object, titles and categories come from
			// the list, and the download's ETag is stored.
			AppData.FetchFeeds(ref data, true);

			Assert.Equal(3, data.PersonalFeeds.Count);
			Assert.Same(own, data.PersonalFeeds[0]);
			Assert.Equal("World News", data.PersonalFeeds[1].Title);
			Assert.Equal("News", data.PersonalFeeds[1].Category);
			Assert.NotNull(data.FeedsETag);

			// A list without an XML declaration, with an entry without a title, is merged too.
			string repository = AppData.RepositoryURL;
			AppData.RepositoryURL = TestEnvironment.BaseURL + "/plainlist";
			// Served under a folder of its own so its std.xml stays apart from the first list. Its
			// one entry becomes the fourth feed, still after the existing one.
			TestEnvironment.Serve("plainlist/std.xml", "<feeds><feed id=\"4\"><url>" + TestEnvironment.BaseURL + "/untitled.xml</url></feed></feeds>");
			try
			{
				AppData.FetchFeeds(ref data, true);
			}
			finally
			{
				AppData.RepositoryURL = repository;
			}
			Assert.Same(own, data.PersonalFeeds[0]);
			Assert.Equal(TestEnvironment.BaseURL + "/untitled.xml", data.PersonalFeeds[3].URL);
		}

		[Fact]
		public void CommercialsAreDownloadedAndTakenInTurn()
		{
			AppData data = new AppData();
			data.FetchDefaultCommercials();
			Assert.Equal(2, data.Commercials.Count);
			// Each call moves on one. With two commercials the calls alternate and the third
			// returns the first again; with a single commercial every call returns it.
			string first = data.Commercials.getCurrentCommercial().Data;
			string second = data.Commercials.getCurrentCommercial().Data;
			Assert.NotEqual(first, second);
			Assert.Equal(first, data.Commercials.getCurrentCommercial().Data);
			data.Commercials.Clear();
			data.Commercials.Add("only");
			Assert.Equal("only", data.Commercials.getCurrentCommercial().Data);
		}

		[Fact]
		public void TheUsageReportReachesTheServerWithItsFields()
		{
			AppData data = new AppData();
			data.UniqueID = Guid.NewGuid().ToString();
			data.PSC = 7;
			data.Categories.Add("News");
			data.SendUsageData();
			// The query is matched as the server prints it: psc 7, cc=1 for the one category and
			// fc=0 for no feeds. The os value is left open because it depends on the machine.
			Assert.Contains("usage report: uid=" + data.UniqueID + "&psc=7&cc=1&fc=0&v=v2.0.1&a=NewsInABox&os=", TestEnvironment.ServerOutput.ToString());
		}

		[Fact]
		public void StoredGeometryOutsideTheScreenIsResetToTheDefaults()
		{
			AppData data = new AppData();
			data.ApplicationWidth = 2000;
			data.ApplicationHeight = 30;
			data.ApplicationTop = -5;
			data.ApplicationLeft = 100;
			Control window = new Control();

			// On a 1024×768 screen, a width of 2000, a height of 30 and a top of -5 are out of
			// range. They become 780, 580 and 25, the left stays 100, and the window is given the
			// same bounds.
			data.checkAndFixApplicationDimensions(1024, 768, window);

			Assert.Equal(new int[] { 780, 580, 25, 100 }, new int[] { data.ApplicationWidth, data.ApplicationHeight, data.ApplicationTop, data.ApplicationLeft });
			Assert.Equal(new System.Drawing.Rectangle(100, 25, 780, 580), window.Bounds);
		}

		/// <summary>
		/// Lists category names in order so a whole list is compared in one assertion.
		/// FeedsDialogTests uses it too.
		/// </summary>
		internal static string[] names(Categories p_categories)
		{
			string[] names = new string[p_categories.Count];
			for (int i = 0; i < names.Length; i++)
			{
				names[i] = p_categories[i].Name;
			}
			return names;
		}
	}
}
