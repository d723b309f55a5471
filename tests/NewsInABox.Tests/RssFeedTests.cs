/*
 * Tests RssFeed and its helpers against the local feed server that the shared environment starts,
 * and against sample files read straight from disk. Most tests write a feed with Serve, fetch it,
 * and then check either the parsed fields or the server's console log. Fetch returns true after a
 * full read and false when a conditional request is answered with 304. The last test runs
 * FeedFetcher's threads, including against a socket server built by hand that answers late.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using QuameTix.Rss;
using Xunit;

namespace QuameTix.Newsreader.Tests
{
	/// <summary>
	/// The feed library's jobs: fetching over HTTP, the schedule, reading the three formats,
	/// subscription links, feed discovery and the fetcher threads.
	/// </summary>
	public class RssFeedTests
	{
		public RssFeedTests()
		{
			TestEnvironment.Init();
		}

		private static RssFeed feed(string p_url)
		{
			// Only the address is set; nothing is read until Fetch is called.
			RssFeed feed = new RssFeed();
			feed.URL = p_url;
			return feed;
		}

		private static int requests(string p_answer)
		{
			// Counts the log lines that end with the given text, such as "304 /conditional.xml",
			// which is how many times the server gave that answer for that path. Escaping keeps
			// the dot literal, and the optional carriage return accepts either line ending.
			return Regex.Matches(TestEnvironment.ServerOutput.ToString(), Regex.Escape(p_answer) + "\\r?\\n").Count;
		}

		[Fact]
		public void ConditionalFetch_A304KeepsTheItemsAndMovesLastFetch()
		{
			string url = TestEnvironment.Serve("conditional.xml", TestEnvironment.Rss("conditional", "One", "Two"));
			RssFeed f = feed(url);
			Assert.True(f.Fetch());
			Assert.NotNull(f.ETag);
			Assert.NotNull(f.LastModified);
			DateTime past = DateTime.Now.AddDays(-1);
			// Moving LastFetch a day back makes the feed due again, so the second fetch sends the
			// stored validators and gets a 304.
			f.LastFetch = past;

			Assert.False(f.Fetch());

			Assert.Equal(1, requests("304 /conditional.xml"));
			Assert.Equal(2, f.Items.Count);
			// LastFetch moves forward even though nothing new was read.
			Assert.True(f.LastFetch > past);

			// A stored Last-Modified that is no date is not sent, and the feed is fetched.
			RssFeed garbled = feed(url);
			garbled.LastModified = "yesterday";
			Assert.True(garbled.Fetch());
		}

		[Fact]
		public void FetchErrors_A404StoresTheResourceText_OtherFailuresTheirMessage()
		{
			RssFeed missing = feed(TestEnvironment.BaseURL + "/missing.xml");
			missing.Fetch();
			Assert.Equal(frm1000Kilder.AppResources.getString("RssFeed_HTTPErrorMessage404"), missing.LastErrorMessage);

			// Port 1 on the local machine refuses the connection, which gives a different message
			// from the 404 text.
			RssFeed closed = feed("http://127.0.0.1:1/feed.xml");
			closed.Fetch();
			Assert.NotNull(closed.LastErrorMessage);
			Assert.NotEqual(missing.LastErrorMessage, closed.LastErrorMessage);
		}

		[Fact]
		public void TheScheduleComesFromTheSyndicationTags_ThenTheTtl_ThenSixtyMinutes()
		{
			// syn.xml has both syndication tags and a ttl of 5, and the tags win: daily divided by
			// a frequency of 4 gives 1440 / 4 = 360 minutes.
			string syn = TestEnvironment.Serve("syn.xml", "<?xml version=\"1.0\"?><rss version=\"2.0\" xmlns:syn=\"http://purl.org/rss/1.0/modules/syndication/\"><channel><title>syn</title><ttl>5</ttl><syn:updatePeriod>daily</syn:updatePeriod><syn:updateFrequency>4</syn:updateFrequency><item><title>a</title><link>http://a/</link></item></channel></rss>");
			string ttl = TestEnvironment.Serve("ttl.xml", "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>ttl</title><ttl>5</ttl><item><title>a</title><link>http://a/</link></item></channel></rss>");
			string plain = TestEnvironment.Serve("plain.xml", TestEnvironment.Rss("plain", "a"));
			RssFeed[] feeds = new RssFeed[] { feed(syn), feed(ttl), feed(plain) };
			foreach (RssFeed f in feeds)
			{
				f.Fetch();
			}
			Assert.Equal(360d, feeds[0].FeedMinutesBetweenFetches);
			Assert.Equal(5, feeds[1].TTL);

			// Due after 360, 5 and 60 minutes: 10 minutes ago only the ttl feed is due, and
			// 100 minutes ago the plain feed too.
			foreach (int minutes in new int[] { 10, 100 })
			{
				foreach (RssFeed f in feeds)
				{
					f.LastFetch = DateTime.Now.AddMinutes(-minutes);
					f.Fetch();
				}
			}
			// The first fetch of each feed logs 200. syn.xml is never due again, so it stays at
			// one 200. ttl.xml gets a 304 in both rounds, which with the first fetch makes 3, and
			// plain.xml gets one on the 100-minute round, which makes 2.
			Assert.Equal(new int[] { 1, 3, 2 }, new int[] { requests("200 /syn.xml"), requests("304 /ttl.xml") + 1, requests("304 /plain.xml") + 1 });
		}

		[Fact]
		public void ReadsRss2RdfAndAtom()
		{
			RssFeed rss = new RssFeed();
			// Fetch with a path reads a local file, so the three format samples need no server.
			Assert.True(rss.Fetch(Path.Combine(TestEnvironment.Www, "feeds", "world.xml")));
			Assert.Equal(new string[] { "World News", "News from around the world", TestEnvironment.BaseURL + "/world/", TestEnvironment.BaseURL + "/world/logo.png", "88" }, new string[] { rss.Title, rss.Description, rss.Link, rss.ImageURL, rss.ImageWidth });
			Assert.Equal(30, rss.TTL);
			Assert.Equal(3, rss.Items.Count);
			// Comparing after ToUniversalTime makes the check independent of the local time zone.
			Assert.Equal(new DateTime(2026, 12, 17, 16, 30, 0, DateTimeKind.Utc), rss.Items[0].PubDate.ToUniversalTime());
			Assert.Equal("World News", rss.Items[0].FeedTitle);

			RssFeed rdf = new RssFeed();
			Assert.True(rdf.Fetch(Path.Combine(TestEnvironment.Www, "feeds", "tech.xml")));
			Assert.Equal(new string[] { "Tech Digest", "Tech Digest", TestEnvironment.BaseURL + "/tech/logo.png" }, new string[] { rdf.Title, rdf.ImageTitle, rdf.ImageURL });
			// The RDF sample gives 30 minutes between fetches, and its item dates are read into
			// dcDate.
			Assert.Equal(30d, rdf.FeedMinutesBetweenFetches);
			Assert.Equal(new string[] { "New chip uses half the power", "Battery lasts a week" }, new string[] { rdf.Items[0].Title, rdf.Items[1].Title });
			Assert.Equal(new DateTime(2026, 12, 17, 13, 45, 0, DateTimeKind.Utc), rdf.Items[0].dcDate.ToUniversalTime());

			RssFeed atom = new RssFeed();
			Assert.True(atom.Fetch(Path.Combine(TestEnvironment.Www, "feeds", "europe.xml")));
			Assert.Equal(new string[] { "Europe Today", "Daily news from Europe", TestEnvironment.BaseURL + "/europe/" }, new string[] { atom.Title, atom.Description, atom.Link });
			Assert.Equal(TestEnvironment.BaseURL + "/europe/rail.html", atom.Items[0].Link);
			Assert.Equal(new DateTime(2026, 12, 16, 18, 20, 0, DateTimeKind.Utc), atom.Items[1].PubDate.ToUniversalTime());

			// The empty item element is dropped, so only the titled item remains.
			RssFeed empty = feed(TestEnvironment.Serve("empty-item.xml", "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>e</title><item/><item><title>a</title><link>http://a/</link></item></channel></rss>"));
			Assert.True(empty.Fetch());
			Assert.Equal("a", ((RssItem)Assert.Single(empty.Items)).Title);
		}

		[Theory]
		[InlineData("Mon, 6 Jun 2005 10:00:06 GMT")]
		[InlineData("6 jun 2005 12:00:06 CEST")]
		[InlineData("6 Jun 2005 05:00:06 EST")]
		public void ParsesTheDateFormatsItLists(string p_date)
		{
			// All three strings name one instant: 10:00:06 GMT, 12:00:06 CEST (UTC+2) and 05:00:06
			// EST (UTC-5).
			Assert.Equal(new DateTime(2005, 6, 6, 10, 0, 6), new RssFeed().parseDate(p_date).ToUniversalTime());
		}

		[Fact]
		public void NewItemsAreAddedOnlyByLinkIgnoringCase_NewestFirst_AndSavingKeepsFewerThanTheMaximum()
		{
			string name = "items.xml";
			TestEnvironment.Serve(name, "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>items</title><item><title>Old</title><link>http://x/Old</link><pubDate>Mon, 1 Jun 2026 10:00:00 GMT</pubDate></item></channel></rss>");
			RssFeed f = feed(TestEnvironment.BaseURL + "/" + name);
			f.Fetch();
			// The new version repeats the old link in upper case and adds 120 items an hour apart.
			// Links match regardless of case, so Old again is not added, which leaves 1 + 120 =
			// 121 items, with New 119 first and Old last.
			StringBuilder sb = new StringBuilder("<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>items</title><item><title>Old again</title><link>HTTP://X/OLD</link></item>");
			for (int i = 0; i < 120; i++)
			{
				sb.Append("<item><title>New " + i + "</title><link>http://x/" + i + "</link><pubDate>" + new DateTime(2026, 6, 2).AddHours(i).ToString("r") + "</pubDate></item>");
			}
			TestEnvironment.Serve(name, sb.Append("</channel></rss>").ToString());
			// The newer file time and the cleared LastFetch make this fetch read the new text
			// instead of getting a 304.
			File.SetLastWriteTimeUtc(Path.Combine(TestEnvironment.Www, name), DateTime.UtcNow.AddMinutes(1));
			f.LastFetch = DateTime.MinValue;
			f.Fetch();

			Assert.Equal(121, f.Items.Count);
			Assert.Equal("New 119", f.Items[0].Title);
			Assert.Equal("Old", f.Items[120].Title);

			AppData data = new AppData();
			data.PersonalFeeds.Add(f);
			// Trimming keeps the list below MaxNumberOfItemsInFeed, with the newest item still at
			// the front.
			data.RemoveOldItemsFromFeeds();
			Assert.True(f.Items.Count < RssFeed.MaxNumberOfItemsInFeed);
			Assert.Equal("New 119", f.Items[0].Title);
		}

		[Theory]
		[InlineData("utf-8")]
		[InlineData("iso-8859-1")]
		public void TheTextIsDecodedWithTheCharsetTheServerNames(string p_encoding)
		{
			string xml = "<?xml version=\"1.0\" encoding=\"" + p_encoding + "\"?><rss version=\"2.0\"><channel><title>K\u00f8benhavn</title><item><title>\u00c6bler</title><link>http://x/</link></item></channel></rss>";
			// The bytes are written in the named encoding, matching the declaration, and the ø and
			// Æ must come back intact either way.
			File.WriteAllBytes(Path.Combine(TestEnvironment.Www, p_encoding + ".xml"), Encoding.GetEncoding(p_encoding).GetBytes(xml));
			RssFeed f = feed(TestEnvironment.BaseURL + "/" + p_encoding + ".xml");
			f.Fetch();
			Assert.Equal("K\u00f8benhavn", f.Title);
			Assert.Equal("\u00c6bler", f.Items[0].Title);
		}

		[Theory]
		[InlineData("feed:http://host/a.xml", "http://host/a.xml", "", null)]
		[InlineData("feed://category=News/title=Tech/http://host/a.xml", "http://host/a.xml", "News", "Tech")]
		[InlineData("feed://title=Tech/category=News/http://host/a.xml", "http://host/a.xml", "News", "Tech")]
		[InlineData("feed://subscribe/category=Sport%20News/http://host/a.xml", "http://host/a.xml", "Sport News", null)]
		[InlineData("feed://MyTitle/category=News/title=Tech/http://host/a.xml", "http://host/a.xml", "News", "Tech")]
		[InlineData("feed://MyTitle/www.host.example/a.xml", "http://www.host.example/a.xml", "", null)]
		[InlineData("http://host/a.xml", null, "", null)]
		public void ParsesTheFormsOfInjectedFeedLinks(string p_link, string p_url, string p_category, string p_title)
		{
			RssFeed f = new RssFeed();
			f.parseInjectedFeedURL(p_link);
			Assert.Equal(new string[] { p_url, p_category, p_title }, new string[] { f.URL, f.Category, f.Title });
		}

		[Fact]
		public void DiscoversTheFeedsAPageLinksToAsAlternate()
		{
			string feedURL = TestEnvironment.Serve("discovered.xml", TestEnvironment.Rss("discovered", "a"));
			string page = TestEnvironment.Serve("page.html", "<html><head><link rel=\"stylesheet\" type=\"text/css\" href=\"style.css\">\n<link rel=\"alternate\" type=\"application/rss+xml\" title=\"x\" href=\"" + feedURL + "\">\n</head><body></body></html>");

			// Only the alternate RSS link is returned, not the stylesheet, and its Title shows the
			// feed has already been fetched.
			ArrayList feeds = RssFeed.discoverFeeds(page);

			Assert.Equal("discovered", ((RssFeed)Assert.Single(feeds)).Title);
		}

		[Fact]
		public void TheFetcherFetchesEveryEnabledFeedAndWaitsForAll()
		{
			RssFeeds feeds = new RssFeeds();
			for (int i = 0; i < 4; i++)
			{
				feeds.Add(feed(TestEnvironment.Serve("fetcher" + i + ".xml", TestEnvironment.Rss("fetcher" + i, "a", "b"))));
			}
			// The disabled fourth feed must stay empty while the other three get both items.
			feeds[3].Enabled = false;

			FeedFetcher fetcher = FeedFetcher.getInstance(25);
			fetcher.FetchFeeds(feeds);
			// WaitForFetchToFinish blocks until the fetch threads end, so the counts are read
			// after all fetches have finished.
			fetcher.WaitForFetchToFinish();

			Assert.Equal(new int[] { 2, 2, 2, 0 }, new int[] { feeds[0].Items.Count, feeds[1].Items.Count, feeds[2].Items.Count, feeds[3].Items.Count });

			// A feed whose host answers after two seconds, fetched alone, is read before the wait ends.
			TcpListener slow = new TcpListener(IPAddress.Loopback, 0);
			// Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
			slow.Start();
			RssFeeds slowFeeds = new RssFeeds();
			slowFeeds.Add(feed("http://127.0.0.1:" + ((IPEndPoint)slow.LocalEndpoint).Port + "/slow.xml"));
			new Thread(delegate()
			{
				using (TcpClient client = slow.AcceptTcpClient())
				{
					NetworkStream stream = client.GetStream();
					// The request is read and ignored. After two seconds, a minimal HTTP/1.1 reply
					// with Content-Length and Connection: close delivers one item.
					stream.Read(new byte[4096], 0, 4096);
					Thread.Sleep(2000);
					byte[] body = Encoding.UTF8.GetBytes(TestEnvironment.Rss("slow", "a"));
					byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
					stream.Write(head, 0, head.Length);
					stream.Write(body, 0, body.Length);
				}
				// The listener stops after its single client, so only this one request is served.
				slow.Stop();
			}).Start();
			// The same fetcher instance is reused; the single item shows that the wait outlasted
			// the delay.
			fetcher.FetchFeeds(slowFeeds);
			fetcher.WaitForFetchToFinish();
			Assert.Single(slowFeeds[0].Items);
		}
	}
}
