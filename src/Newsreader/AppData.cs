/*
 * Keeps the reader's persisted state: personal and default feeds, categories, advertisement texts,
 * display options and window geometry. XmlSerializer writes this state to a data file and reads it
 * back. LoadAppData is the entry point at startup. It reads the file, makes sure the category list
 * is filled and always holds the unknown category, and starts over with a fresh AppData when the
 * file has no feeds. That fresh start can download the default feed and category lists. Those
 * downloads, and the advertisement download, are conditional requests that carry the ETag and
 * Last-Modified values kept from the previous call. Feeds are grouped per category for display,
 * and the Categories collection reorders itself by counting only the categories that have enabled
 * feeds.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using QuameTix.Rss;

namespace QuameTix.Newsreader
{
	/// <summary>
	/// Root object written by XmlSerializer, so every public field becomes an element of the data
	/// file; XmlSerializer always constructs it through the parameterless constructor before
	/// copying stored values in.
	/// </summary>
	[Serializable]
	public class AppData
	{
		/// <summary>
		/// Sentinel for LastFetch meaning no fetch has happened yet.
		/// </summary>
		private static readonly DateTime		coNeverFetched			= DateTime.MinValue;
		private const string					coDefaultFeeds = "/std.xml";
		private const string					coDefaultCategories = "/categories.xml";
		private const string					coDefaultCommercials = "/comms.xml";
		private const string					coUsageDataURL = "/udata.pl";
		/// <summary>
		/// Address of the feed repository, from the appSetting RepositoryURL of the program's
		/// configuration file, else the repository's own address.
		/// </summary>
		internal static string					RepositoryURL = System.Configuration.ConfigurationManager.AppSettings["RepositoryURL"] ?? "http://www.feeds.example/repository";
		private static string					prOverskriftDKFeedURL = System.Configuration.ConfigurationManager.AppSettings["OverskriftDKFeed"] ?? Form1000Kilder.OverskriftDKFeed;

		/// <summary>
		/// Address of the headline feed that the main window subscribes to, from the appSetting
		/// OverskriftDKFeed, else Form1000Kilder.OverskriftDKFeed. A property, not a field: Mono
		/// runs AppData's field initializers when it compiles a method that reads one of its
		/// fields, and the main window's constructor sets the resources they need only after that.
		/// </summary>
		internal static string OverskriftDKFeedURL
		{
			get { return prOverskriftDKFeedURL; }
			set { prOverskriftDKFeedURL = value; }
		}

		/// <summary>
		/// Window defaults and lower bounds; checkAndFixApplicationDimensions resets any stored
		/// value outside the allowed range to these defaults.
		/// </summary>
		private const int						DefaultApplicationWidth = 780;
		private const int						DefaultApplicationHeight = 580;
		private const int						MinimumApplicationWidth = 170;
		private const int						MinimumApplicationHeight = 40;
		private const int						DefaultApplicationTop = 25;
		private const int						DefaultApplicationLeft = 25;

		public const string					AppDataFilename			= "feedData.dat";
		public const string					NewFeedFilename			= "newFeed.dat";

		/// <summary>
		/// Resolved from resources once, when the type is first used; feeds with a blank category
		/// are grouped under this name, and the load and fetch code keeps one category of this name
		/// in the list.
		/// </summary>
		public static readonly string		UnknownCategory			= frm1000Kilder.AppResources.getString("RssFeed_unknownCategory");

		public const int					SortByFeed				= 1;
		public const int					SortByCategory			= 2;

		public const int					NewArticle				= 2;

		/// <summary>
		/// Shared by all instances and not serialized because it is private and static; every
		/// AppData constructor refills it, so it is populated whenever an instance exists; it is
		/// the fallback category list when the category download yields no document.
		/// </summary>
		private static readonly string[]	prDefaultFeedCategories = new string[11];

		/// <summary>
		/// The user's feed list; whether it holds any feeds decides if LoadAppData keeps the loaded
		/// file or starts over.
		/// </summary>
		public RssFeeds						PersonalFeeds;
		public RssFeeds						OverskriftDKFeeds;
		public Categories					Categories;

		public int							ActiveTemplate;
		/// <summary>
		/// Holds SortByFeed or SortByCategory; categorizeFeeds groups feeds only in SortByCategory
		/// mode, and getFeedCount counts by this value.
		/// </summary>
		public int							SortByFeedOrCategory;

		public int							MinutesBetweenFetches;
		public DateTime						LastFetch				= coNeverFetched;

		public bool							StartWithWindows;
		public int							MaxNewsItemsInEachCategory;
		public bool							ShowCommsBox;
		public bool							ShowHeader;

		public Commercials					Commercials;
		public int							PSC;
		public string						UniqueID;
		public int							FixRegistry;
		/// <summary>
		/// Validators from the last download of the default feed list, sent back by FetchFeeds so
		/// the request is conditional; empty until the first download.
		/// </summary>
		public string						FeedsETag;
		public string						FeedsLastModified;

		public int							ApplicationWidth;
		public int							ApplicationHeight;
		public int							ApplicationTop;
		public int							ApplicationLeft;

		/// <summary>
		/// The values set here are the defaults for a new user; because XmlSerializer calls this
		/// constructor first, any field missing from an older data file also keeps these values.
		/// </summary>
		public AppData()
		{
			this.PersonalFeeds			= new RssFeeds();
			this.OverskriftDKFeeds		= new RssFeeds();
			this.Categories				= new Categories();
			this.Commercials			= new Commercials();

			this.ActiveTemplate			= 4;
			this.SortByFeedOrCategory	= SortByCategory;
			this.MinutesBetweenFetches	= Form1000Kilder.DefaultMinutesBetweenFetches;
			this.MaxNewsItemsInEachCategory = 20;
			this.ShowCommsBox			= true;
			this.ShowHeader				= true;
			this.FixRegistry			= 1;
			this.FeedsETag				= "";
			this.FeedsLastModified		= "";

			this.ApplicationWidth		= DefaultApplicationWidth;
			this.ApplicationHeight		= DefaultApplicationHeight;
			this.ApplicationTop			= DefaultApplicationTop;
			this.ApplicationLeft		= DefaultApplicationLeft;

			// Refills the shared static default-category array from resources.
			this.initDefaultCategories();
		}

		/// <summary>
		/// Writes the whole object graph as XML to feedData.dat in the given folder.
		/// </summary>
		static internal void SaveApplicationData(string p_Path, AppData p_appdata)
		{
			Stream				v_stream				= null;

			try
			{
				XmlSerializer	v_xmlSerializer			= new XmlSerializer(typeof(AppData));

				// FileMode.Create truncates an existing file, so the previous data is gone once
				// this line succeeds, even if serialization then fails.
				v_stream					= File.Open(p_Path + System.IO.Path.DirectorySeparatorChar + AppDataFilename, FileMode.Create);
				v_xmlSerializer.Serialize(v_stream, p_appdata);

				v_xmlSerializer				= null;
			}
			catch(Exception v_exception)
			{
				// Failures are passed to clsLog.debug and swallowed; the caller gets no signal,
				// and the file may be left partly written.
				clsLog.debug("Exception while saving feed data: " + v_exception.Message + " - " + v_exception.StackTrace);
			}
			finally
			{
				// Runs on success and on failure, so the file handle is always released.
				if (v_stream != null)
				{
					v_stream.Flush();
					v_stream.Close();
					v_stream			= null;
				}
			}
		}
		
		/// <summary>
		/// Returns null when the file does not exist or cannot be deserialized; the exception is
		/// only logged.
		/// </summary>
		static private AppData LoadApplicationData(string p_Path)
		{
			AppData v_retval = null;
			Stream v_stream = null;
			
			try
			{
				if (File.Exists(p_Path + System.IO.Path.DirectorySeparatorChar + AppDataFilename))
				{
					XmlSerializer v_xmlSerializer = new XmlSerializer(typeof(AppData));
					v_stream = File.Open(p_Path + System.IO.Path.DirectorySeparatorChar + AppDataFilename , FileMode.Open);

					v_retval = (AppData) v_xmlSerializer.Deserialize( v_stream );
					v_xmlSerializer = null;
				}
			}
			catch(Exception v_exception)
			{
				clsLog.debug("Exception while loading ApplicationData: " + v_exception.Message + " - " + v_exception.StackTrace);
			}
			finally
			{
				if (v_stream != null)
				{
					v_stream.Flush();
					v_stream.Close();
					v_stream = null;
				}
			}
			return v_retval;
		}

		/// <summary>
		/// Load FeedData 
		/// </summary>
		/// <returns>Feed data</returns>
		static internal AppData LoadAppData(string p_Path)
		{
			return LoadAppData(p_Path, true);
		}

		/// <summary>
		/// Loads settings or builds new ones; p_fetchfeeds controls whether a fresh start downloads
		/// the default feeds and categories; it can return null only if constructing or fetching
		/// throws before an instance is assigned.
		/// </summary>
		static internal AppData LoadAppData(string p_Path, bool p_fetchfeeds)
		{
			AppData	v_appData			= null;

			try
			{
				bool	v_gotfeeds			= false;

				if (File.Exists(p_Path + System.IO.Path.DirectorySeparatorChar + AppDataFilename))
				{
					try
					{
						v_appData					= LoadApplicationData(p_Path);

						if (v_appData != null)
						{
							// An empty category list, for example after a failed earlier download,
							// triggers a new category download.
							if (v_appData.Categories.Count <= 0)
							{
								AppData.FetchDefaultCategories(ref v_appData);
							}

							// A file counts as usable only if it has at least one personal feed;
							// each feed's item hashes are rebuilt, and its category is added when
							// no case-insensitive match exists.
							if (v_appData.PersonalFeeds.Count > 0)
							{
								v_gotfeeds			= true;
								for (int i=0; i<v_appData.PersonalFeeds.Count; i++)
								{
									v_appData.PersonalFeeds[i].fillFeedItemsMD5();
									if (!v_appData.Categories.Contains(v_appData.PersonalFeeds[i].Category))
									{
										v_appData.Categories.Add(v_appData.PersonalFeeds[i].Category);
									}
								}
							}

							// Makes sure the unknown category exists: the first blank or missing
							// name is renamed to it, and the loop stops at the first blank or exact
							// match; the comparison here is case-sensitive, unlike Contains.
							bool	v_containsUnknownCategory		= false;

							for (int i=0;i<v_appData.Categories.Count; i++)
							{
								if (v_appData.Categories[i].Name == null || v_appData.Categories[i].Name.Length == 0)
								{
									v_appData.Categories[i].Name = UnknownCategory;
									v_containsUnknownCategory		= true;
									break;
								}
								else
								{
									if(String.Compare(v_appData.Categories[i].Name, UnknownCategory)==0)
									{
										v_containsUnknownCategory	= true;
										break;
									}
								}
							}
									
							if (!v_containsUnknownCategory)
							{
								v_appData.Categories.Add( UnknownCategory);
							}
						}
					}
					catch(Exception v_exception)
					{
						clsLog.debug(v_exception.Message + " - " + v_exception.StackTrace);

						v_gotfeeds		= false;
					}
				}

				// Old datafile

				if (!v_gotfeeds)
				{
					// Reached when the file is missing, fails to load, or has no personal feeds;
					// the file is deleted so that the next save writes a fresh one.
					try
					{
						if (File.Exists(p_Path + System.IO.Path.DirectorySeparatorChar + AppDataFilename))
						{
							File.Delete(p_Path + System.IO.Path.DirectorySeparatorChar + AppDataFilename);
						}
					}
					catch(Exception v_exception)
					{
						clsLog.debug("Exception while deleting:" + v_exception.Message + " - " + v_exception.StackTrace);
					}
					// Both branches end with a brand-new AppData, so layout, options and UniqueID
					// from the loaded file are discarded; the old feed lists are emptied first.
					if (v_appData == null)
					{
						v_appData						= new AppData();
					}
					else
					{
						if (v_appData.PersonalFeeds != null)
						{
							v_appData.PersonalFeeds.Clear();
							v_appData.PersonalFeeds		= null;
						}
						if (v_appData.OverskriftDKFeeds != null)
						{
							v_appData.OverskriftDKFeeds.Clear();
							v_appData.OverskriftDKFeeds	= null;
						}
						v_appData						= new AppData();
					}

					// With p_fetchfeeds false, the fresh instance keeps empty feed and category
					// lists.
					if (p_fetchfeeds)
					{
						AppData.FetchFeeds(ref v_appData, true);
						AppData.FetchDefaultCategories(ref v_appData);
					}
				}
				// Generated once per installation and kept through the next save; SendUsageData
				// sends it as the uid parameter.
				if (v_appData.UniqueID == null)
				{
					v_appData.UniqueID					= System.Guid.NewGuid().ToString();
				}

				v_appData.PersonalFeeds.CheckAndFixFetchedCount();
			}
			catch(Exception v_exception)
			{
				clsLog.debug(v_exception.Message + " - " + v_exception.StackTrace);
			}
			return v_appData;
		}

		/// <summary>
		/// Clamps the stored geometry to the screen size given by the caller and then applies it to
		/// the form; for example, on a 1920x1080 area a stored height of 30 (not above 40) becomes
		/// 580, a width of 2000 becomes 780, and a top of -5 becomes 25.
		/// </summary>
		internal void checkAndFixApplicationDimensions(int p_maxWidth, int p_maxHeight, Control p_form)
		{
			if (this.ApplicationHeight <= MinimumApplicationHeight || this.ApplicationHeight > p_maxHeight)
			{
				this.ApplicationHeight	= DefaultApplicationHeight;
			}
			if (this.ApplicationWidth <= MinimumApplicationWidth || this.ApplicationWidth > p_maxWidth)
			{
				this.ApplicationWidth	= DefaultApplicationWidth;
			}

			if (this.ApplicationTop < 0 || this.ApplicationTop > p_maxHeight)
			{
				this.ApplicationTop		= DefaultApplicationTop;
			}

			if (this.ApplicationLeft < 0 || this.ApplicationLeft > p_maxWidth)
			{
				this.ApplicationLeft	= DefaultApplicationLeft;
			}

			// Each form property is assigned only when it differs from the stored value.
			if (p_form.Width != ApplicationWidth)
			{
				p_form.Width			= this.ApplicationWidth;
			}
			if (p_form.Height != ApplicationHeight)
			{
				p_form.Height			= this.ApplicationHeight;
			}
			if (p_form.Top != ApplicationTop)
			{
				p_form.Top				= this.ApplicationTop;
			}
			if (p_form.Left != ApplicationLeft)
			{
				p_form.Left				= this.ApplicationLeft;
			}
		}

		static internal void FetchFeeds(ref AppData	p_appData)
		{
			FetchFeeds(ref p_appData, false);
		}
		/// <summary>
		/// Downloads the repository's default feed list and merges it into PersonalFeeds.
		/// </summary>
		static internal void FetchFeeds(ref AppData	p_appData, bool p_forceFetch)
		{
			XmlDocument v_xmldoc;

			RssFeed v_feed		= new RssFeed();

			// A forced fetch clears the validators, so the request is unconditional and always
			// returns the full list.
			if (p_forceFetch)
			{
				v_feed.ETag			= null;
				v_feed.LastModified	= null;
			}
			else
			{
				v_feed.ETag			= p_appData.FeedsETag;
				v_feed.LastModified	= p_appData.FeedsLastModified;
			}			

			v_xmldoc			= v_feed.fetchFromURL(RepositoryURL + coDefaultFeeds);

			// The validators returned by this request are stored even when no document came back.
			p_appData.FeedsETag		= v_feed.ETag;
			p_appData.FeedsLastModified = v_feed.LastModified;

			v_feed.Dispose();
			v_feed				= null;

			try
			{
				if (v_xmldoc != null)
				{
					XmlNode v_itemNode		= null,
							v_child			= null;

					if (v_xmldoc.ChildNodes.Count > 0)
					{
						// The document element is the list, with or without an XML declaration.
						v_child		= v_xmldoc.DocumentElement;
						for (int i=0;i<v_child.ChildNodes.Count;i++)
						{
							v_itemNode	= v_child.ChildNodes[i];
							
							RssFeed v_newFeed	= new RssFeed();

							// Each entry is read by position: a title attribute, then the URL as
							// the first child and the category as the second; entries without
							// the attribute or with fewer children leave those fields unset.
							if (v_itemNode.Attributes["title"] != null)
							{
								v_newFeed.Title		= v_itemNode.Attributes["title"].InnerText;
							}
							if (v_itemNode.ChildNodes.Count>=1)
							{
								v_newFeed.URL			= v_itemNode.ChildNodes[0].InnerText;
							}
							if (v_itemNode.ChildNodes.Count>=2)
							{
								v_newFeed.Category		= v_itemNode.ChildNodes[1].InnerText;
							}
							v_itemNode.RemoveAll();
							v_itemNode			= null;

							// Marks the feed as never fetched.
							v_newFeed.LastFetch	= System.DateTime.MinValue;
							v_newFeed.fillFeedItemsMD5();
							
							p_appData.PersonalFeeds.AddOnlyUnique(v_newFeed, false);

							v_newFeed				= null;
						}
						v_child.RemoveAll();
						v_child					= null;

						v_xmldoc.RemoveAll();
						v_xmldoc				= null;
					}
				}
			}
			catch(Exception v_exception)
			{
				clsLog.debug(v_exception.Message + " - " + v_exception.StackTrace);
			}
		}

		/// <summary>
		/// Downloads the repository's category list and merges it into Categories, or falls back to
		/// the built-in defaults when no document comes back.
		/// </summary>
		static internal void FetchDefaultCategories(ref AppData	p_appData)
		{
			XmlDocument v_xmldoc;

			RssFeed v_feed		= new RssFeed();
			v_feed.ETag			= p_appData.Categories.ETag;
			v_feed.LastModified = p_appData.Categories.LastModified;

			v_xmldoc			= v_feed.fetchFromURL(RepositoryURL + coDefaultCategories);

			p_appData.Categories.ETag			= v_feed.ETag;
			p_appData.Categories.LastModified	= v_feed.LastModified;

			v_feed.Dispose();
			v_feed				= null;

			
			try
			{
				if (v_xmldoc != null)
				{
					Categories	v_internalCategories = new Categories();

					XmlNode v_itemNode		= null,
						v_child			= null;

					bool v_containsUnknownCategory = false;

					if (v_xmldoc.ChildNodes.Count > 0)
					{
						v_child		= v_xmldoc.DocumentElement;
						for (int i=0;i<v_child.ChildNodes.Count;i++)
						{
							v_itemNode	= v_child.ChildNodes[i];
							String	v_categoryName = v_itemNode.InnerText;
							
							if (v_categoryName != null ) 
							{ 
								// Names are trimmed and blanks skipped; the unknown category is
								// detected case-insensitively here.
								v_categoryName = v_categoryName.Trim();

								if (v_categoryName.Length > 0)
								{
									Category v_category = new Category();
									v_category.Name = v_categoryName;

									if (String.Compare(v_category.Name, AppData.UnknownCategory, true) == 0)
									{
										v_containsUnknownCategory = true;
									}

									v_internalCategories.Add(v_category);

									v_category = null;
								}
							}

							v_itemNode.RemoveAll();
							v_itemNode =null;
						}
						v_child.RemoveAll();
						v_child			= null;
					}
					// Guarantees the unknown category is in the downloaded set before the merge.
					if (!v_containsUnknownCategory)
					{
						v_internalCategories.Add( AppData.UnknownCategory);
					}

					if (p_appData.Categories == null)
					{
						p_appData.Categories = new Categories();
						for (int i=0; i<v_internalCategories.Count; i++)
						{
							p_appData.Categories.Add(v_internalCategories[i]);
						}
					}
					else
					{
						// Merge keeps the existing order and appends only downloaded categories
						// with no case-insensitive match; for example, existing [News, Sport] plus
						// downloaded [sport, Tech] gives [News, Sport, Tech].
						for (int i=0; i<v_internalCategories.Count; i++)
						{
							bool v_categoryNameAlreadyExists = false;

							Category v_category = v_internalCategories[i];

							for (int j=0; j<p_appData.Categories.Count; j++)
							{
								Category v_existingCategory = p_appData.Categories[j];

								if (v_category.Equals(v_existingCategory))
								{
									v_categoryNameAlreadyExists = true;
									break;
								}
							}

							if (!v_categoryNameAlreadyExists)
							{
								p_appData.Categories.Add(v_category);
							}

							v_category = null;
						}
					}

					if (v_internalCategories != null)
					{
						v_internalCategories.Clear();
						v_internalCategories = null;
					}

					v_xmldoc.RemoveAll();
					v_xmldoc				= null;
				}
				else
				{
					// Wasn't able to fetch external categories

					// Look out for UnknownCategory in default list

					bool v_containsUnknownCategory = false;
					// Fallback appends all eleven resource names through Add(string), which does
					// not check for existing entries, and then adds the unknown category if none
					// matched exactly.
					for (int i=0; i<prDefaultFeedCategories.Length; i++)
					{
						if (prDefaultFeedCategories[i].Equals(UnknownCategory))
						{
							v_containsUnknownCategory = true;
						}

						p_appData.Categories.Add(prDefaultFeedCategories[i]);
					}

					if (!v_containsUnknownCategory)
					{
						p_appData.Categories.Add( UnknownCategory);
					}
				}
			}
			catch(Exception v_exception)
			{
				clsLog.debug(v_exception.Message + " - " + v_exception.StackTrace);
			}
}

		/// <summary>
		/// Fills the shared eleven-slot array from the RssFeed_defCat1 to RssFeed_defCat11 resource
		/// strings.
		/// </summary>
		private void initDefaultCategories()
		{
			prDefaultFeedCategories[0]		= frm1000Kilder.AppResources.getString("RssFeed_defCat1");
			prDefaultFeedCategories[1]		= frm1000Kilder.AppResources.getString("RssFeed_defCat2");
			prDefaultFeedCategories[2]		= frm1000Kilder.AppResources.getString("RssFeed_defCat3");
			prDefaultFeedCategories[3]		= frm1000Kilder.AppResources.getString("RssFeed_defCat4");
			prDefaultFeedCategories[4]		= frm1000Kilder.AppResources.getString("RssFeed_defCat5");
			prDefaultFeedCategories[5]		= frm1000Kilder.AppResources.getString("RssFeed_defCat6");
			prDefaultFeedCategories[6]		= frm1000Kilder.AppResources.getString("RssFeed_defCat7");
			prDefaultFeedCategories[7]		= frm1000Kilder.AppResources.getString("RssFeed_defCat8");
			prDefaultFeedCategories[8]		= frm1000Kilder.AppResources.getString("RssFeed_defCat9");
			prDefaultFeedCategories[9]		= frm1000Kilder.AppResources.getString("RssFeed_defCat10");
			prDefaultFeedCategories[10]		= frm1000Kilder.AppResources.getString("RssFeed_defCat11");
		}
		
		/// <summary>
		/// Refreshes the advertisement texts from the repository; the list is replaced only when a
		/// document comes back.
		/// </summary>
		internal void FetchDefaultCommercials()
		{
			if (Commercials == null)
			{
				Commercials		= new Commercials();
			}

			// With an empty list the validators are cleared, so the request is unconditional and
			// cannot be answered with an empty not-modified result.
			if (Commercials.Count == 0)
			{
				Commercials.ETag = "";
				Commercials.LastModified = "";
			}

			XmlDocument v_xmldoc;

			RssFeed v_feed		= new RssFeed();
			v_feed.ETag			= Commercials.ETag;
			v_feed.LastModified = Commercials.LastModified;

			v_xmldoc			= v_feed.fetchFromURL(RepositoryURL + coDefaultCommercials);

			Commercials.ETag			= v_feed.ETag;
			Commercials.LastModified	= v_feed.LastModified;

			v_feed.Dispose();
			v_feed				= null;

			try
			{
				if (v_xmldoc != null)
				{
					// Old entries are removed only after a new document arrived, so a failed or
					// unchanged fetch keeps the current texts.
					Commercials.Clear();
					XmlNode v_itemNode		= null,
						v_child			= null;

					if (v_xmldoc.ChildNodes.Count > 0)
					{
						v_child		= v_xmldoc.DocumentElement;
						for (int i=0;i<v_child.ChildNodes.Count;i++)
						{
							v_itemNode	= v_child.ChildNodes[i];
							// Each child element's inner text becomes one Commercial's Data.
							Commercials.Add(v_itemNode.InnerText);
							v_itemNode.RemoveAll();
							v_itemNode			= null;
						}
					}
					v_child.RemoveAll();
					v_child					= null;

					v_xmldoc.RemoveAll();
					v_xmldoc				= null;
				}
			}
			catch(Exception v_exception)
			{
				clsLog.debug(v_exception.Message + " - " + v_exception.StackTrace);
			}
		}

		/// <summary>
		/// Reports anonymous counts through a single GET request; the response body is ignored and
		/// every failure is only logged.
		/// </summary>
		internal void SendUsageData()
		{
			HttpWebResponse v_response = null;

			try
			{
				// Query carries the installation id, PSC, category and feed counts, a fixed
				// version and application name, the OS version and the registration flag; values
				// are concatenated as they are.
				String v_url = RepositoryURL + coUsageDataURL 
							   + "?" 
							   + "uid="
							   + UniqueID 
							   + "&" 
							   + "psc=" 
							   + PSC
							   + "&"
							   + "cc="
							   + this.Categories.Count
							   + "&"
							   + "fc="
							   + this.PersonalFeeds.Count
							   + "&"
							   + "v=" + Form1000Kilder.Version
							   + "&"
							   + "a=" + Form1000Kilder.ApplicationName
							   + "&"
							   + "os="
							   + RssFeed.getOSVersion()
							   + "&"
							   + "r="
							   + clsRegistry.isRegistered().ToString();


				v_response = RssFeed.getResponse(v_url);

				if (v_response != null)
				{
					if (v_response.StatusCode != System.Net.HttpStatusCode.OK)
					{
						clsLog.debug("Statuscode != 200 :" + v_response.StatusCode);
					}
				}
			}
			catch(System.Net.WebException v_webException)
			{
				clsLog.debug("WebException:" + v_webException.Message + " - " + v_webException.StackTrace + " - " + v_webException.Status + " - " + v_webException.Response);
			}
			catch(Exception v_exception)
			{
				clsLog.debug(v_exception.Message + " - " + v_exception.StackTrace);
			}
			finally
			{
				// Closing the response releases the connection whether or not the request
				// succeeded.
				if (v_response != null)
				{
					v_response.Close();
					v_response = null;
				}
			}
		}
		/// <summary>
		/// In category mode, returns a map from category name to one feed per category; in feed
		/// mode it returns an empty map.
		/// </summary>
		internal Hashtable categorizeFeeds()
		{
			Hashtable v_ht = new Hashtable();

			if (this.SortByFeedOrCategory == SortByCategory)
			{
				// Group feeds per category

				Hashtable v_feedCategories = new Hashtable();

				for (int i=0; i<this.PersonalFeeds.Count; i++)
				{
					if (this.PersonalFeeds[i].Enabled)
					{
						String	v_categoryName = null;
						// Null or blank categories are grouped under UnknownCategory; keys are
						// case-sensitive here, so "Sport" and "sport" form separate groups.
						if (this.PersonalFeeds[i].Category == null || this.PersonalFeeds[i].Category.Trim().Length == 0)
						{
							v_categoryName = UnknownCategory;
						}
						else
						{
							v_categoryName = this.PersonalFeeds[i].Category;
						}

						RssFeeds	v_feedsForSameCategory	= null;
						if (!v_feedCategories.ContainsKey(v_categoryName))
						{
							v_feedsForSameCategory = new RssFeeds();
							v_feedCategories.Add(v_categoryName, v_feedsForSameCategory);
						}
						else
						{
							v_feedsForSameCategory = (RssFeeds) v_feedCategories[v_categoryName];
						}
						v_feedsForSameCategory.Add(this.PersonalFeeds[i]);
					}
				}
				foreach (String v_categoryName in v_feedCategories.Keys)
				{
					RssFeeds	v_theFeeds				= (RssFeeds) v_feedCategories[v_categoryName];
					RssFeed		v_feed					= null;
					// A category with one feed maps to that feed object itself.
					if (v_theFeeds.Count == 1)
					{
						if (v_theFeeds[0].Enabled)
						{
							v_feed							= v_theFeeds[0];
						}
					}
					else
					{
						// Several feeds are merged into a new feed holding all their items;
						// FetchedCount is taken from the last enabled feed that has items; for
						// example, feeds with 3, 0 and 2 items give 5 items and the third feed's
						// count.
						v_feed							= new RssFeed();
						v_feed.Category					= v_categoryName;
						for (int j=0; j<v_theFeeds.Count;j++)
						{
							if (v_theFeeds[j].Enabled && v_theFeeds[j].Items.Count > 0)
							{
								v_feed.FetchedCount			= v_theFeeds[j].FetchedCount;
								for (int k=0; k<v_theFeeds[j].Items.Count;k++)
								{
									v_feed.Items.Add(v_theFeeds[j].Items[k], true);
								}
							}
						}
					}
					if (v_feed != null)
					{
						v_ht.Add(v_categoryName, v_feed);
					}
				}

				v_feedCategories.Clear();
				v_feedCategories				= null;
			}
			return v_ht;
		}

		/// <summary>
		/// Keeps only the entries whose feed is non-null and enabled; this map decides which
		/// categories the move methods treat as visible.
		/// </summary>
		internal Hashtable usedCategories(Hashtable p_categorisedFeeds)
		{
			Hashtable v_ht = new Hashtable();
			foreach (String v_category in p_categorisedFeeds.Keys)
			{
				RssFeed	v_feed					= (RssFeed) p_categorisedFeeds[v_category];

				if (!v_ht.ContainsKey(v_category) && v_feed != null && v_feed.Enabled)
				{
					v_ht.Add(v_category, v_feed);
				}
				v_feed							= null;
			}
			return v_ht;
		}

		internal RssFeeds enabledFeeds()
		{
			RssFeeds	v_res				= new RssFeeds();
			for (int i=0; i<this.PersonalFeeds.Count; i++)
			{
				if (this.PersonalFeeds[i].Enabled)
				{
					v_res.Add(this.PersonalFeeds[i]);
				}
			}
			return v_res;
		}

		/// <summary>
		/// In category mode the count is the number of used categories, otherwise the number of
		/// enabled feeds.
		/// </summary>
		internal int getFeedCount(RssFeeds p_enabledFeeds, Hashtable p_usedCategories)
		{
			int	v_feedCount				= 0;
			if (this.SortByFeedOrCategory == SortByCategory)
			{
				v_feedCount				= p_usedCategories.Count;
			}
			else
			{
				v_feedCount				= p_enabledFeeds.Count;
			}
			return v_feedCount;
		}
		/// <summary>
		/// Asks every feed in both lists to drop its old items.
		/// </summary>
		internal void RemoveOldItemsFromFeeds()
		{
			for (int i=0;i<this.PersonalFeeds.Count; i++)
			{
				this.PersonalFeeds[i].removeOldItems();
			}
			for (int i=0;i<this.OverskriftDKFeeds.Count; i++)
			{
				this.OverskriftDKFeeds[i].removeOldItems();
			}
		}
	}

	/// <summary>
	/// Ordered category list; the validators belong to the category download, and XmlSerializer
	/// writes only a collection's items, so they are not stored in the data file.
	/// </summary>
	[Serializable]
	public class Categories : System.Collections.CollectionBase
	{
		private string prETag = "";
		public string ETag
		{
			set { prETag = value; }
			get { return prETag; }
		}

		private string prLastModified = "";
		public string LastModified
		{
			set { prLastModified = value; }
			get { return prLastModified; }
		}
		public Categories() 
		{
			this.prETag = "";
			this.prLastModified = "";
		}

		public Category this[int p_categoryno]
		{
			get
			{
				return this.getItem(p_categoryno);
			}
		}
		
		/// <summary>
		/// Appends without a duplicate check, unlike Add(Category), which skips names that match
		/// case-insensitively.
		/// </summary>
		public void Add(String p_name)
		{
			Category	v_category	= new Category();
			v_category.Name			= p_name;
			this.List.Add(v_category);
		}
		public void Add(Category	p_category)
		{
			bool hasAlreadyCategory = false;

			for (int j=0; j < this.List.Count; j++)
			{
				Category	v_category	= (Category) this.List[j];
				if (String.Compare(p_category.Name, v_category.Name, true)==0)
				{
					hasAlreadyCategory = true;
					break;
				}
			}

			if (!hasAlreadyCategory)
			{
				this.List.Add(p_category);
			}
		}

		private Category getItem(int Index)
		{
			return (Category) List[Index];
		}

		/// <summary>
		/// Adds the feed's category when no case-insensitive match exists.
		/// </summary>
		internal void CheckCategoryForNewFeed(RssFeed p_feed)
		{
			if (!this.Contains(p_feed.Category))
			{
				Add(p_feed.Category);
			}
		}
		/// <summary>
		/// Moves the category after the next category that has enabled feeds, skipping categories
		/// without them.
		/// </summary>
		internal void MoveCategoryDown(int p_category, AppData p_appData)
		{
			try
			{
				Hashtable	v_catFeeds			= p_appData.categorizeFeeds();
				Hashtable	v_usedcats			= p_appData.usedCategories(v_catFeeds);

				ArrayList v_ar					= new ArrayList();
				int		v_currentIndex			= -1;

				for (int j=0; j<p_appData.Categories.Count; j++)
				{
					if (p_appData.Categories[j].Name != null)
					{
						if (v_usedcats.ContainsKey(p_appData.Categories[j].Name))
						{
							v_ar.Add(j);
							if (j==p_category)
							{
								v_currentIndex	= v_ar.Count -1;
							}
						}
					}
				}

				// Trace with all categories used: [A,B,C] and p_category 0 give next index 1;
				// removing A leaves [B,C], and inserting at 1 gives [B,A,C]; for the last used
				// category the lookup is out of range, and the catch leaves the list unchanged.
				int		v_nextindex				= int.Parse(v_ar[v_currentIndex+1].ToString() );

				if (v_nextindex <= this.List.Count)
				{
					Category			v_category		= this.getItem(p_category);

					this.List.RemoveAt(p_category);
					this.List.Insert(v_nextindex, v_category);
				}
			}
			catch(Exception v_exception)
			{
				clsLog.debug(v_exception.Message + " - " + v_exception.StackTrace);
			}
		}
		/// <summary>
		/// Moves the category before the previous category that has enabled feeds, by moving that
		/// previous category to the selected position.
		/// </summary>
		internal void MoveCategoryUp(int p_category, AppData p_appData)
		{
			try
			{
				Hashtable	v_catFeeds			= p_appData.categorizeFeeds();
				Hashtable	v_usedcats			= p_appData.usedCategories(v_catFeeds);

				ArrayList v_ar					= new ArrayList();
				int		v_currentIndex			= -1;

				for (int j=0; j<p_appData.Categories.Count; j++)
				{
					if (p_appData.Categories[j].Name != null)
					{
						if (v_usedcats.ContainsKey(p_appData.Categories[j].Name))
						{
							v_ar.Add(j);
							if (j==p_category)
							{
								v_currentIndex	= v_ar.Count -1;
							}
						}
					}
				}

				// Trace: [A,B,C] with p_category 2 gives previous index 1; removing B leaves
				// [A,C], and inserting at 2 gives [A,C,B]; the first used category (index 0 in
				// v_ar) is not moved.
				if (v_currentIndex >= 1)
				{
					int			v_previndex				= int.Parse(v_ar[v_currentIndex-1].ToString() );
					Category	v_category			= this.getItem(v_previndex);
					
					this.List.RemoveAt(v_previndex);
					this.List.Insert(p_category, v_category);
				}
			}
			catch(Exception v_exception)
			{
				clsLog.debug(v_exception.Message + " - " + v_exception.StackTrace);
			}
		}
		/// <summary>
		/// Moves the category to index 0, whether or not it has feeds; an invalid index is only
		/// logged.
		/// </summary>
		internal void MoveCategoryToTop(int p_category, AppData p_appData)
		{
			try
			{
				Category			v_category		= this.getItem(p_category);

				this.List.RemoveAt(p_category);
				this.List.Insert(0, v_category);
			}
			catch(Exception v_exception)
			{
				clsLog.debug(v_exception.Message + " - " + v_exception.StackTrace);
			}
		}

		/// <summary>
		/// Case-insensitive linear search that stops at the first match.
		/// </summary>
		internal bool Contains(string p_categoryName)
		{
			bool v_res = false;

			for (int i=0; i<this.List.Count && !v_res; i++)
			{
				Category v_category = (Category) this.List[i];
				v_res = (String.Compare(v_category.Name, p_categoryName, true) == 0);
			}

			return v_res;
		}

	}
	[Serializable]
	public class Category
	{
		private string	prName;
		public string Name
		{
			set { prName= value; }
			get { return prName; }
		}

		/// <summary>
		/// Both overloads compare names case-insensitively; they do not override object.Equals.
		/// </summary>
		internal bool Equals(Category p_category)
		{
			return String.Compare(this.Name, p_category.Name, true) == 0;
		}

		internal bool Equals(string p_categoryName)
		{
			return String.Compare(this.Name, p_categoryName, true) == 0;
		}
	}

	/// <summary>
	/// Advertisement texts, shown in rotation through getCurrentCommercial.
	/// </summary>
	[Serializable]
	public class Commercials :System.Collections.CollectionBase
	{
		/// <summary>
		/// Static, so the rotation position is shared by every Commercials instance and survives
		/// replacing the list.
		/// </summary>
		private static int prCommercialPosition		= 0;

		private string prETag = "";
		public string ETag
		{
			set { prETag = value; }
			get { return prETag; }
		}

		private string prLastModified = "";
		public string LastModified
		{
			set { prLastModified = value; }
			get { return prLastModified; }
		}
		public Commercials() 
		{
			this.prETag = "";
			this.prLastModified = "";
		}
		/// <summary>
		/// Returns the entry at the shared position and advances it with wraparound; for example,
		/// with 3 entries and position 2 it returns the third entry and resets the position to 0;
		/// returns null for an empty list.
		/// </summary>
		internal Commercial getCurrentCommercial()
		{
			Commercial v_retval = null;

			if (this.List.Count > 0)
			{
				// A list replaced by a shorter one starts the rotation again.
				if (prCommercialPosition >= this.List.Count)
				{
					prCommercialPosition	= 0;
				}
				v_retval					= (Commercial) List[prCommercialPosition];
				prCommercialPosition++;
				if (prCommercialPosition >= this.List.Count)
				{
					prCommercialPosition	= 0;
				}
			}
			return v_retval;
		}
		public Commercial this[int p_commercialno]
		{
			get
			{
				return this.getItem(p_commercialno);
			}
			set
			{
				this.List[p_commercialno]	= value;
			}
		}

		public void Add(String p_data)
		{
			Commercial	v_commercial	= new Commercial();
			v_commercial.Data			= p_data;
			this.List.Add(v_commercial);
		}
		public void Add(Commercial	p_commercial)
		{
			this.List.Add(p_commercial);
		}
		internal Commercial getItem(int Index)
		{
			return (Commercial) List[Index];
		}
	}
	[Serializable]
	public class Commercial
	{
		private string	prData;
		public string Data
		{
			set { prData	= value; }
			get { return prData; }
		}
	}
	class clsLog
	{
		internal static void debug(string p_message)
		{
			System.Diagnostics.Trace.WriteLine(p_message, Form1000Kilder.ApplicationName);
		}
	}
}
