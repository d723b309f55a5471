/*
 * Fetches a feed over HTTP or from a file, works out whether the root element is RSS, RDF or Atom,
 * and merges the channel data and items into this object. Fetch decides whether it is time to go
 * to the network, using FeedMinutesBetweenFetches from the syndication tags, then TTL, then a 60
 * minute default. fetchFromURL sends conditional requests with the stored ETag and Last-Modified
 * and keeps the new values; getXMLText picks a text encoding and getXMLDocument loads the XML.
 * readXML then hands the root to readRSS, readRDF or readATOM, and all three end in readChannel
 * and readItem. A hash table keyed by the MD5 of each item's lowercased link lasts between
 * fetches, so only items with unseen links are added. Static helpers also parse feed: subscription
 * links and find feeds linked from an HTML page.
 */
#region Using directives

using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Security.Cryptography;
using System.Xml;
using QuameTix.Newsreader;

#endregion

namespace QuameTix.Rss
{
	/// <summary>RSS Feed meta data</summary>
    [Serializable()] 
    public class RssFeed
	{
        /// <summary>
        /// Timeout for each HTTP request in milliseconds, assigned to HttpWebRequest.Timeout, so
        /// 15000 means 15 seconds.
        /// </summary>
        private const int coRequestTimeout = 15000;
        /// <summary>
        /// Minimum gap in minutes that Fetch uses when the feed gives neither an update schedule
        /// nor a TTL.
        /// </summary>
        private const double coMinutesBetweenFetches = 60d;
        /// <summary>
        /// Values for prFeedType. readXML sets one of them from the document's root element name,
        /// and coUnknown means nothing is read.
        /// </summary>
        private const int coUnknown = -1;
        private const int coRSS = 0;
        private const int coATOM = 1;
        private const int coRDF = 2;

        /// <summary>Maximum number of items kept in a feed</summary>
        public const int MaxNumberOfItemsInFeed = 100;

        /// <summary>
        /// Equal to the value of an unset DateTime, so a new feed's LastFetch compares equal to it
        /// and Fetch treats the feed as due at once.
        /// </summary>
        private static readonly DateTime coNeverFetched = DateTime.MinValue;

        /// <summary>
        /// Maps the MD5 hex of an item's lowercased link to the time it was recorded. It outlives
        /// each fetch, so readChannel skips items whose links were seen before, and
        /// fillFeedItemsMD5 rebuilds it from an item list.
        /// </summary>
        private Hashtable prFeedItemsMD5;
        private DateTime prLastFetch;
        /// <summary>
        /// Incremented on every Fetch call, whether or not a download happens, and copied onto
        /// every item at the end of Fetch.
        /// </summary>
        private int prFetchedCount;

        /// <summary>
        /// Set only by setFeedMinutesBetweenFetches from the update period and frequency tags. While
        /// it stays -1, Fetch falls back to TTL and then to the 60 minute default.
        /// </summary>
        private double prFeedMinutesBetweenFetches = -1; //-1=unknown
        private String prTitle = "";
        private String prLink = "";
        private String prDescription = "";
        private String prImageTitle = "";
        private String prImageURL = "";
        private String prImageWidth = "";
        private String prImageHeight = "";
        private String prImageLink = "";
        private String prImageDescription = "";
        private String prURL = "";
        /// <summary>
        /// Minutes from the channel's ttl element, or -1 when the element is absent or its text is
        /// not an integer.
        /// </summary>
        private int prTTL = -1;
        /// <summary>
        /// Validators from the last response, sent back as If-None-Match and If-Modified-Since.
        /// fetchFromURL replaces them with whatever the next response carries, which may be null.
        /// </summary>
        private String prETag = "";
        private String prLastModified = "";
        private String prCategory = "";
        /// <summary>
        /// Count from the updateFrequency element. setFeedMinutesBetweenFetches divides the length
        /// of the update period by it.
        /// </summary>
        private int prUpdateFrequency = -1;
        private bool prEnabled = true;
        /// <summary>
        /// Reset to coUnknown at the start of every readXML call, then set from the root element
        /// found.
        /// </summary>
        private int prFeedType = coUnknown;

        /// <summary>
        /// Excluded from binary serialization, so a deserialized feed starts with a null error
        /// message.
        /// </summary>
        [NonSerialized()] private String prLastErrorMessage;

        //rss;channel;link
        //rss;channel;image
        //rss;channel;syn:updatePeriod
        //rss;channel;syn:updateFrequency
        //rdf;channel;link
        //rdf;channel;image
        //rdf;channel;syn:updatePeriod
        //rdf;channel;syn:updateFrequency
        //atom;link
        //atom;image

		/// <summary>RssFeeds last date/time for fetch</summary>
        public DateTime LastFetch
        {
            get
            {
                return this.prLastFetch;
            }//get
            set
            {
                this.prLastFetch = value;
            }//set
        }//LastFetch
        
		/// <summary>Minutes between fetches from RSS Feed</summary>
        public double FeedMinutesBetweenFetches
        {
            get
            {
                return this.prFeedMinutesBetweenFetches;
            }//get
            set
            {
                this.prFeedMinutesBetweenFetches = value;
            }//set
        }//FeedMinutesBetweenFetches

		/// <summary>RssFeed title</summary>
        public String Title
        {
            get
            {
                return this.prTitle;
            }//get
            set
            {
                this.prTitle = value;
            }//set
        }//Title

		/// <summary>RssFeed link</summary>
        public String Link
        {
            get
            {
                return this.prLink;
            }//get
            set
            {
                this.prLink = value;
            }//set
        }//Link

		/// <summary>RssFeed description</summary>
        public String Description
        {
            get
            {
                return this.prDescription;
            }//get
            set
            {
                this.prDescription = value;
            }//set
        }//Description

		/// <summary>RssFeed image title</summary>
        public String ImageTitle
        {
            get
            {
                return this.prImageTitle;
            }//get
            set
            {
                this.prImageTitle = value;
            }//set
        }//ImageTitle

		/// <summary>RssFeed image url</summary>
        public String ImageURL
        {
            get
            {
                return this.prImageURL;
            }//get
            set
            {
                this.prImageURL = value;
            }//set
        }//ImageURL

		/// <summary>RssFeed image width</summary>
        public String ImageWidth
        {
            get
            {
                return this.prImageWidth;
            }//get
            set
            {
                this.prImageWidth = value;
            }//set
        }//ImageWidth

		/// <summary>RssFeed image height</summary>
        public String ImageHeight
        {
            get
            {
                return this.prImageHeight;
            }//get
            set
            {
                this.prImageHeight = value;
            }//set
        }//ImageHeight

		/// <summary>RssFeed image link</summary>
        public String ImageLink
        {
            get
            {
                return this.prImageLink;
            }//get
            set
            {
                this.prImageLink = value;
            }//set
        }//ImageLink

		/// <summary>RssFeed image description</summary>
        public String ImageDescription
        {
            get
            {
                return this.prImageDescription;
            }//get
            set
            {
                this.prImageDescription = value;
            }//set
        }//ImageDescription

		/// <summary>RssFeed url</summary>
        public String URL
        {
            get
            {
                return this.prURL;
            }//get
            set
            {
                this.prURL = value;
            }//set
        }//URL

		/// <summary>RssFeed ttl</summary>
        public int TTL
        {
            get
            {
                return this.prTTL;
            }//get
            set
            {
                this.prTTL = value;
            }//set
        }//TTL

		/// <summary>RssFeed etag</summary>
        public String ETag
        {
            get
            {
                return this.prETag;
            }//get
            set
            {
                this.prETag = value;
            }//set
        }//ETag

		/// <summary>RssFeed LastModified</summary>
        public String LastModified
        {
            get
            {
                return this.prLastModified;
            }//get
            set
            {
                this.prLastModified = value;
            }//set
        }//LastModified

		/// <summary>RssFeed Category</summary>
        public String Category
        {
            get
            {
                return this.prCategory;
            }//get
            set
            {
                this.prCategory = value;
            }//set
        }//Category

		/// <summary>RssFeed UpdatePeriode</summary>
        public String UpdatePeriode
        {
            get
            {
                return this.prUpdatePeriode;
            }//get
            set
            {
                this.prUpdatePeriode = value;
            }//set
        }//UpdatePeriode
        
        /// <summary>RssFeed UpdateFrequency</summary>
        public int UpdateFrequency
        {
            get
            {
                return this.prUpdateFrequency;
            }//get
            set
            {
                this.prUpdateFrequency = value;
            }//set
        }//UpdateFrequency
        
		/// <summary>RssFeed enabled (fetch/update)</summary>
        public bool Enabled
        {
            get
            {
                return this.prEnabled;
            }//get
            set
            {
                this.prEnabled = value;
            }//set
        }//Enabled
        
		/// <summary>This RssFeeds collection of RssItemss </summary>
        public RssItems Items;
        
        /// <summary>
        /// Has no initializer and is not set in the constructor, so it stays null until an
        /// updatePeriod element is read. setFeedMinutesBetweenFetches checks for null before using
        /// it.
        /// </summary>
        private String prUpdatePeriode;
        
		/// <summary>Number of times the feed has been fetched </summary>
        public int FetchedCount
        {
            get
            {
                return this.prFetchedCount;
            }//get
            set
            {
                this.prFetchedCount = value;
            }//set
		}//FetchedCount
		
		/// <summary>Last error message </summary>
		public String LastErrorMessage
		{
			get
			{
				return this.prLastErrorMessage;
			}//get
			set
			{
				this.prLastErrorMessage = value;
			}//set
		}//LastErrorMessage

        /// <summary>RssFeed constructor</summary>
		public RssFeed()
		{
            // Repeats the field initializers. prUpdatePeriode stays null and
            // prFeedMinutesBetweenFetches stays -1, so a fresh feed is scheduled by TTL or by the
            // default.
            this.prEnabled = true;
            this.prTitle = "";
            this.prLink = "";
            this.prDescription = "";
            this.prImageTitle = "";
            this.prImageURL = "";
            this.prImageWidth = "";
            this.prImageHeight = "";
            this.prImageLink = "";
            this.prImageDescription = "";
            this.prETag = "";
            this.prLastModified = "";
            this.prCategory = "";
            this.prUpdateFrequency = -1;
            this.prTTL = -1;
            // Both collections start empty. readChannel adds to them together, so every item it
            // adds has its link hash in prFeedItemsMD5.
            this.Items = new RssItems();
            this.prFeedItemsMD5 = new Hashtable();
        }//constructor

		/// <summary>Copy constructor, creates a copy of existing object</summary>
        internal RssFeed getCopy()
        {
            // The copy gets new item objects from each item's getCopy, unlike setValues, which
            // shares the item references.
            RssFeed v_feed = new RssFeed();

            v_feed.Enabled = this.prEnabled;
            v_feed.FetchedCount = this.prFetchedCount;
            v_feed.Category = this.prCategory;
            v_feed.Description = this.prDescription;
            v_feed.ETag = this.prETag;
            v_feed.FeedMinutesBetweenFetches = this.prFeedMinutesBetweenFetches;
            v_feed.ImageURL = this.prImageURL;
            v_feed.ImageWidth = this.prImageWidth;
            v_feed.ImageHeight = this.prImageHeight;
            v_feed.ImageTitle = this.prImageTitle;
            v_feed.ImageLink = this.prImageLink;
            v_feed.ImageDescription = this.prImageDescription;
            v_feed.LastFetch = this.prLastFetch;
            v_feed.LastModified = this.prLastModified;
            v_feed.Link = this.prLink;
            v_feed.Title = this.prTitle;
            v_feed.UpdateFrequency = this.prUpdateFrequency;
            v_feed.UpdatePeriode = this.prUpdatePeriode;
            v_feed.TTL = this.prTTL;
            v_feed.URL = this.prURL;
            // The error message is copied here as well, even though serialization leaves it out.
            v_feed.LastErrorMessage = this.prLastErrorMessage;
            
            v_feed.Items = new RssItems();
            for(int intPos=0;intPos<this.Items.Count;intPos++)
            {
                v_feed.Items.Add(this.Items[intPos].getCopy());
            }//for

            // Rebuilds the copy's own hash table from its copied items. This also drops items
            // whose lowercased link repeats, and sets each kept item's FetchedCount to the copy's
            // FetchedCount copied above.
            v_feed.fillFeedItemsMD5(v_feed);

            return v_feed;
        }//getCopy

		/// <summary>Sets object values based on existing object</summary>
        internal void setValues(RssFeed p_feed)
        {
            // Overwrites every stored field from p_feed, including LastFetch and the validators,
            // so the next Fetch schedules and sends conditional headers exactly as p_feed would.
            this.prEnabled = p_feed.Enabled;
            this.prFetchedCount = p_feed.FetchedCount;
            this.prCategory = p_feed.Category;
            this.prDescription = p_feed.Description;
            this.prETag = p_feed.ETag;
            this.prTTL = p_feed.TTL;
            this.prFeedMinutesBetweenFetches = p_feed.FeedMinutesBetweenFetches;
            this.prImageURL = p_feed.ImageURL;
            this.prImageWidth = p_feed.ImageWidth;
            this.prImageHeight = p_feed.ImageHeight;
            this.prImageTitle = p_feed.ImageTitle;
            this.prImageDescription = p_feed.ImageDescription;
            this.prImageLink = p_feed.ImageLink;
            this.prLastFetch = p_feed.LastFetch;
            this.prLastModified = p_feed.LastModified;
            this.prLink = p_feed.Link;
            this.prTitle = p_feed.Title;
            this.prUpdateFrequency = p_feed.UpdateFrequency;
            this.prUpdatePeriode = p_feed.UpdatePeriode;
            this.prURL = p_feed.URL;
            this.prLastErrorMessage = p_feed.LastErrorMessage;
            // The list is cleared and refilled with the same item objects that p_feed holds, so
            // later changes to those items show in both feeds.
            this.Items.Clear();
            for (int intPos = 0; intPos < p_feed.Items.Count; intPos++)
            {
                this.Items.Add(p_feed.Items[intPos]);
            }//for

            // Rebuilds this feed's hash table from the items just copied. Duplicates found at this
            // step are removed from this.Items, and each kept item takes the FetchedCount copied
            // from p_feed.
            this.fillFeedItemsMD5(this);
        }//setValues

		/// <summary>Dispose </summary>
        internal void Dispose()
        {
            // Clears and drops both collections. Afterwards Items is null, so the feed is not
            // meant to be fetched or read again.
            if (this.Items != null)
            {
                this.Items.Clear();
                this.Items = null;
            }//if
            if (this.prFeedItemsMD5 != null)
            {
                this.prFeedItemsMD5.Clear();
                this.prFeedItemsMD5 = null;
            }//if
        }//Dispose

		/// <summary>fills hashtable with items</summary>
        internal void fillFeedItemsMD5()
        {
            // Deduplicates this feed's own items against a freshly cleared table.
            fillFeedItemsMD5(this);
        }//fillFeedItemsMD5

		/// <summary>fills hashtable with items</summary>
        internal void fillFeedItemsMD5(RssFeed p_feed)
        {
            // The table is emptied first, so the result depends only on p_feed's current items and
            // not on links recorded by earlier fetches.
            if (this.prFeedItemsMD5 != null)
            {
                this.prFeedItemsMD5.Clear();
            }//if
            else
            {
                this.prFeedItemsMD5 = new Hashtable();
            }//else

            //add items to hashtable
            for(int intPos=0;intPos<p_feed.Items.Count;intPos++)
            {
                //calculate md5
                String v_md5 = this.getMD5(p_feed.Items[intPos]);
                // The first item with a given lowercased link is kept. For items with links A, B
                // and a, the third hashes the same as the first and is removed.
                if(!this.prFeedItemsMD5.ContainsKey(v_md5))
                {
                    //fill hashtable
                    this.prFeedItemsMD5.Add(v_md5,DateTime.Now);
                    // Kept items are stamped with the owning feed's fetch count.
                    p_feed.Items[intPos].FetchedCount = p_feed.FetchedCount;
                }//if
                else
                {
                    //remove item from list
                    p_feed.Items.Remove(intPos);
                    // Stepping the index back makes the loop look again at the position the
                    // removed entry left, where the next item now sits. Without it, that item
                    // would be skipped.
                    intPos--;
                }//else
            }//for
        }//fillFeedItemsMD5

		/// <summary>calculates MD5 from item</summary>
        private String getMD5(RssItem p_item)
        {
            //using link as hashkey - seems the most reliable in RSS feeds from the major news sites (cnn, bbc and so on)
            String v_md5 = getMD5(p_item.Link.ToLower(), null, false);
            // Only the link takes part in the hash and it is lowercased first, so two items whose
            // links differ only in letter case count as the same item, whatever their titles or
            // descriptions.
            return v_md5;
        }//getMD5

		/// <summary>calculates MD5 from p_text + p_salt</summary>
        internal static String getMD5(String p_text, String p_salt, bool p_UpperCase)
        {
            // Hashes the UTF-8 bytes of the salt followed by the text with MD5 and returns hex
            // digits, two per byte. A null or empty salt means the text is hashed alone.
            String v_md5 = "";

            byte[] buffer = null;
            
            if (p_salt != null && p_salt.Length > 0)
            {
                buffer = ASCIIEncoding.UTF8.GetBytes(p_salt + p_text);
            }//if
            else
            {
                buffer = ASCIIEncoding.UTF8.GetBytes(p_text);
            }//else

            MD5CryptoServiceProvider cryptoTransformMD5 = new MD5CryptoServiceProvider();
            buffer = cryptoTransformMD5.ComputeHash(buffer);

            StringBuilder v_sb = new StringBuilder();

            foreach (byte b in buffer)
            {
                // The x2 format pads each byte to two digits, so a byte of 10 becomes 0a and the
                // 16 hash bytes always give 32 characters.
                v_sb.Append(b.ToString("x2"));
            }//foreach

            cryptoTransformMD5.Clear();
            cryptoTransformMD5 = null;
            buffer = null;

            // The case flag changes only the letter digits a to f. Item deduplication passes
            // false, so the table keys are lower case.
            if (p_UpperCase)
            {
                v_md5 = v_sb.ToString().ToUpper();
            }//if
            else
            {
                v_md5 = v_sb.ToString().ToLower();
            }//else
            v_sb.Length = 0;
            v_sb = null;

            return v_md5;
        }//getMD5

		/// <summary>Fetch RSS Feed</summary>
        internal bool Fetch()
        {
            // Without a file name, Fetch takes the scheduled network path.
            return Fetch(null);
        }//fetch

		/// <summary>Fetch RSS Feed from file/URL</summary>
        internal bool Fetch(string p_filename)
        {
            // Stays false when nothing is downloaded, when the root element is of no known type,
            // or when no item with a title or description is read.
            bool v_ok = false;
            
            XmlDocument v_xmlDoc = null;
            
            if(p_filename == null)
            {
                // The interval comes from the first source that is set: FeedMinutesBetweenFetches,
                // else TTL, else 60 minutes. The feed is fetched when it was never fetched or when
                // LastFetch plus the interval is already past. For example, with LastFetch at
                // 10:00 and TTL 30, calls before 10:30 return false without contacting the server.
                if(this.FeedMinutesBetweenFetches == -1)
                {
                    if (this.TTL == -1)
                    {
                        if ((this.LastFetch == coNeverFetched) || (this.LastFetch.AddMinutes(coMinutesBetweenFetches).Ticks < System.DateTime.Now.Ticks))
                        {
                            clsLog.debug("RssFeed fetch: " + this.URL);
                            v_xmlDoc = this.fetchFromURL();
                        }//if
                        else
                        {
                            //do not fetch - not "time" to fetch yet
                            System.Diagnostics.Debug.WriteLine("RssFeed not fetched (too short time between fetches):" + this.URL);
                        }//else
                    }//if
                    else
                    {
                        if ((this.LastFetch == coNeverFetched) || (this.LastFetch.AddMinutes(this.TTL).Ticks < System.DateTime.Now.Ticks))
                        {
                            clsLog.debug("RssFeed fetch: " + this.URL);
                            v_xmlDoc = this.fetchFromURL();
                        }//if
                        else
                        {
                            //do not fetch - not "time" to fetch yet
                            System.Diagnostics.Debug.WriteLine("RssFeed not fetched (too short time between fetches):" + this.URL);
                        }//else
                    }//else
                }//if
                else
                {
                    if ((this.LastFetch == coNeverFetched) || (this.LastFetch.AddMinutes(this.FeedMinutesBetweenFetches).Ticks < System.DateTime.Now.Ticks))
                    {
                        clsLog.debug("alpRssFeed fetch: " + this.URL);
                        v_xmlDoc = this.fetchFromURL();
                    }//if
                    else
                    {
                        //do not fetch - not "time" to fetch yet
                        System.Diagnostics.Debug.WriteLine("alpRssFeed not fetched (too short time between fetches):" + this.URL);
                    }//else
                }//else
            }//if
            else
            {
                // A file is always read, whatever the schedule, LastFetch and validators say.
                v_xmlDoc = readFile(p_filename);
            }//else
            
            // Counted on every call, including skipped and failed ones, so FetchedCount numbers
            // attempts rather than downloads.
            prFetchedCount++;

            if(v_xmlDoc != null)
            {
                // LastFetch moves here only when a document arrived. A 304 answer sets it inside
                // fetchFromURL instead, and other failures leave it as it was, so a failing feed
                // stays due on every call.
                this.LastFetch = System.DateTime.Now;
                v_ok = readXML(v_xmlDoc);
                // The parsed content now lives in the feed's fields and items, so the document
                // tree is emptied to release it.
                v_xmlDoc.RemoveAll();
                v_xmlDoc = null;
            }//if

            // Every item is stamped with the current count, including items kept from earlier
            // fetches.
            if (this.Items != null && this.Items.Count > 0)
            {
                for (int v_i = 0; v_i < this.Items.Count; v_i++)
                {
                    this.Items[v_i].FetchedCount = prFetchedCount;
                }//for
            }//if

            return v_ok;
        }//Fetch

		/// <summary>Read Feed XML</summary>
        private bool readXML(XmlDocument p_xmlDoc)
        {
            bool v_ok = false;

            XmlNode v_xmlNode = null;

            // The document's top-level nodes are scanned in order. The XML declaration and
            // comments have other names and are passed over. The first element whose lowercased
            // name starts with feed, rss or rdf and has children decides the type, so rdf:RDF
            // counts as RDF.
            this.prFeedType = coUnknown;

            //finding feedtype - RSS, RDF or ATOM
            for (int v_i = 0; v_i < p_xmlDoc.ChildNodes.Count; v_i++)
            {
                if (p_xmlDoc.ChildNodes[v_i].Name.ToLower().StartsWith("feed") && p_xmlDoc.ChildNodes[v_i].ChildNodes.Count > 0)
                {
                    this.prFeedType = coATOM;
                    v_xmlNode = p_xmlDoc.ChildNodes[v_i];
                    break;
                }//if
                else if (p_xmlDoc.ChildNodes[v_i].Name.ToLower().StartsWith("rss") && p_xmlDoc.ChildNodes[v_i].ChildNodes.Count > 0)
                {
                    this.prFeedType = coRSS;
                    v_xmlNode = p_xmlDoc.ChildNodes[v_i];
                    break;
                }//if
                else if (p_xmlDoc.ChildNodes[v_i].Name.ToLower().StartsWith("rdf") && p_xmlDoc.ChildNodes[v_i].ChildNodes.Count > 0)
                {
                    this.prFeedType = coRDF;
                    v_xmlNode = p_xmlDoc.ChildNodes[v_i];
                    break;
                }//if
            }//for

            //fetch metadata and items - depending on feed type
            switch (this.prFeedType)
            {
                //rss/channel
                case coRSS:
                    {
                        v_ok = readRSS(v_xmlNode);
                    }//case
                    break;

                //rdf
                case coRDF:
                    {
                        v_ok = readRDF(v_xmlNode);
                    }//case
                    break;

                //feed
                case coATOM:
                    {
                        v_ok = readATOM(v_xmlNode);
                    }//case
                    break;
                    
                // With an unknown type, v_xmlNode is null and the method returns false without
                // reading anything.
                default: break;
            }//switch

            // Emptying the root discards the parsed nodes before the caller also clears the
            // document.
            if(v_xmlNode != null) 
            {
                v_xmlNode.RemoveAll();
                v_xmlNode = null;
            }//if

            return v_ok;
        }//readXML

		/// <summary>Fetch feed from file</summary>
        internal System.Xml.XmlDocument readFile(string p_filename)
        {
            // Returns null on any failure, after logging it, so Fetch then leaves LastFetch and
            // the feed data unchanged.
            System.Xml.XmlDocument v_doc = null;
            try
            {
                // The file's bytes are parsed as they are, so its byte order mark or XML
                // declaration decides how they are decoded.
                System.IO.MemoryStream v_sreader = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(p_filename));
                System.Xml.XmlTextReader v_xmlreader = new System.Xml.XmlTextReader(v_sreader);
                // With no resolver, the reader does not load external DTDs or entities that the
                // file refers to.
                v_xmlreader.XmlResolver = null;
                v_doc = new System.Xml.XmlDocument();
                v_doc.Load(v_xmlreader);
                v_xmlreader.Close();
                v_xmlreader = null;
                
                v_sreader.Close();
                v_sreader = null;
            }
            catch (XmlException e)
            {
                clsLog.debug("XmlException:" + e.Message + e.StackTrace);
                v_doc = null;
            }
            catch (Exception e)
            {
                clsLog.debug("Exception:" + e.Message + " - " + e.StackTrace + " - " + e.Source);
                v_doc = null;
            }
            return v_doc;
        }//readFile
		

//RSS;channel;image;title              
//RSS;channel;image;url
//RSS;channel;image;link
//RSS;channel;image;width
//RSS;channel;image;height
//RSS;channel;image;description
//
//RSS;channel;title
//RSS;channel;description
//RSS;channel;link
//
//RSS;channel;item;title
//RSS;channel;item;description
//RSS;channel;item;link
//RSS;channel;item;content:encoded
//RSS;channel;item;pubDate
//RSS;channel;item;dc:date
//
//ATOM;title
//ATOM;tagline
//ATOM;link
//ATOM;entry;title
//ATOM;entry;link[@href][@rel]
//ATOM;entry;content
//ATOM;entry;summary
//ATOM;entry;created
//ATOM;entry;modified
//ATOM;entry;atom:created

        internal static System.Net.HttpWebResponse getResponse(String p_url)
        {
            // Sends an unconditional request, which is what discoverFeeds uses.
            return getResponse(p_url, null, null);
        }//getResponse

        /// <summary>
        /// Builds a GET request with the stored validators as conditional headers and returns the
        /// response. Exceptions from GetResponse reach the caller, including the WebException
        /// raised for 304 or 404 answers.
        /// </summary>
        internal static System.Net.HttpWebResponse getResponse(String p_url, String p_Etag, String p_lastModified)
        {
            System.Net.HttpWebRequest v_request = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(p_url);
            
            try
            {
                if (p_lastModified != null && p_lastModified.Length > 0)
                {
                    // DateTime.Parse turns the stored header text into the IfModifiedSince
                    // property. If parsing throws, the request goes without that header, since
                    // the raw text cannot be added as a header of this name.
                    v_request.IfModifiedSince = DateTime.Parse(p_lastModified);
                }//if
            }//try
            catch (Exception e)
            {
                clsLog.debug(e.Message + " - p_lastModified:" + p_lastModified);
            }//catch
            
            if(p_Etag != null && p_Etag.Length > 0)
            {
                v_request.Headers.Add("If-None-Match", p_Etag);
            }//if
            
            v_request.Timeout = coRequestTimeout;
            
            // An empty proxy makes the request go straight to the server rather than through a
            // configured proxy.
            v_request.Proxy = GlobalProxySelection.GetEmptyWebProxy();
            // Each request uses its own connection, which is neither kept open nor pipelined.
            v_request.KeepAlive=false;
            v_request.Pipelined=false;
            
            v_request.ProtocolVersion = HttpVersion.Version11;
            v_request.AllowAutoRedirect=true;
            v_request.Method = "GET";
            v_request.Accept = "*/*";
            // The agent string includes the operating system description from getOSVersion.
            v_request.UserAgent = "Mozilla/4.0 (compatible; " + Form1000Kilder.ApplicationName + " " + Form1000Kilder.Version + "; " + getOSVersion() + "; http://www.feedtool.example/agent)";
            
            System.Net.HttpWebResponse v_response = (System.Net.HttpWebResponse)v_request.GetResponse();
            return v_response;
        }//getResponse

        internal static String getOSVersion()
        {
            //The operating system of the platform.

            System.OperatingSystem v_os = Environment.OSVersion;
            // Platform Win32Windows with minor version 0, 10 or 90 gives one of three names, and
            // Win32NT gives Windows NT with major and minor, so 6.1 becomes Windows NT 6.1.
            // Anything else stays Unknown.
            string v_strVersion = "Unknown";

            //Gets an enumerated value that identifies the operating
            //system platform.
            switch (v_os.Platform)
            {
                // Operating system is Windows 95 or Windows 98.
                case PlatformID.Win32Windows:
                    switch (v_os.Version.Minor)
                    {
                        case 0:
                            v_strVersion = "Windows 95";
                            break;
                        case 10:
                            v_strVersion = "Windows 98";
                            break;
                        case 90:
                            v_strVersion = "Windows Me";
                            break;
                        default:
                            break;
                    }//switch
                    break;

                // Operating system is Windows NT.
                case PlatformID.Win32NT:
                    v_strVersion = "Windows NT " + v_os.Version.Major + "." + v_os.Version.Minor;
                    break;

                default: break;
            }//switch

            return v_strVersion;
        }

        internal System.Xml.XmlDocument fetchFromURL()
        {
            // Uses the feed's own URL, and fetchFromURL sends the feed's stored validators.
            return fetchFromURL(this.prURL);
        }//fetchFromURL

		/// <summary>Fetch feed from plain URL</summary>
        internal System.Xml.XmlDocument fetchFromURL(String p_url)
        {
            // Returns the parsed document only for a 200 answer. Every failure returns null after
            // logging, and LastErrorMessage tells the caller what went wrong for web errors other
            // than 304.
            System.Xml.XmlDocument v_doc = null;

            System.Net.HttpWebResponse v_response = null;
            try
            {
                v_response = getResponse(p_url, this.prETag, this.prLastModified);
                
                // The validators are replaced by whatever this response carries. Headers.Get
                // returns null for a missing header, and getResponse skips null values on the next
                // request.
                this.prETag = v_response.Headers.Get("ETag");
                this.prLastModified = v_response.Headers.Get("Last-Modified");

                // A status that GetResponse does not throw for, but that is not 200, leaves the
                // document null.
                if (v_response.StatusCode == HttpStatusCode.OK)
                {
                    v_doc = RssFeed.getXMLDocument(v_response);
                    // A successful download clears any earlier error.
                    this.LastErrorMessage = null;
                }//if
                else
                {
                    clsLog.debug("Statuscode != 200 :" + v_response.StatusCode);
                    v_doc = null;
                }//else

                if(v_response != null)
                {
                    v_response.Close();
                    v_response = null;
                }//if
            }//try
            catch (XmlException e)
            {
                clsLog.debug("XmlException:" + e.Message + " - URL:" + p_url + " - " + e.StackTrace);
                System.Diagnostics.Debug.WriteLine("XmlException:" + e.Message + " - URL:" + p_url + " - " + e.StackTrace);
                v_doc = null;
            }//catch
            catch (WebException e)
            {
                // GetResponse throws for a 304 Not Modified answer, so an unchanged feed arrives
                // here. The status is recognised from the message text containing (304).
                if (e.Message.IndexOf("(304)") > 0)
                {
                    //RSS feed has not changed since last download
                    clsLog.debug("URL:" + p_url + " Not changed (304)");
                    // An unchanged feed counts as fetched, so the schedule starts again from now
                    // and no new data is read.
                    this.LastFetch = System.DateTime.Now;
                }//if
                else if (e.Message.IndexOf("(404)") > 0)
                {
                    //RSS feed can not be found
                    clsLog.debug("URL:" + p_url + " Not found (404)");
                    // The 404 message comes from the application's resources. Other web errors
                    // store the exception message itself.
                    this.LastErrorMessage = Newsreader.frm1000Kilder.AppResources.getString("RssFeed_HTTPErrorMessage404");
                }//else if
                else
                {
                    this.LastErrorMessage = e.Message;
                    clsLog.debug("WebException:" + e.Message + " - URL:" + p_url + " - " + e.StackTrace + " - " + e.Status + " - " + e.Response);
                    System.Diagnostics.Debug.WriteLine("WebException:" + e.Message + " - URL:" + p_url + " - " + e.StackTrace + " - " + e.Status + " - " + e.Response);
                }//else
                // The error's response holds the connection until it is closed.
                if (e.Response != null)
                {
                    e.Response.Close();
                }//if
                v_doc = null;
            }//catch
            catch (Exception e)
            {
                clsLog.debug("Exception:" + e.Message + " - URL:" + p_url + " - " + e.StackTrace + " - " + e.Source);
                System.Diagnostics.Debug.WriteLine("Exception:" + e.Message + " - URL:" + p_url + " - " + e.StackTrace + " - " + e.Source);
                v_doc = null;
            }//catch
            return v_doc;
        }//fetchFromURL

		/// <summary>extracts content from HttpWebResponse</summary>
        internal static string getXMLText(System.Net.HttpWebResponse resp)
        {
            //get encoding from contenttype
            String v_encoding = "utf-8";
            // The encoding is chosen in this order: the response's ContentEncoding, its
            // CharacterSet, a charset= in Content-Type, then a check of the first 60 bytes for an
            // XML declaration or byte order mark, with UTF-8 as the default.
            System.IO.Stream resp_stream = resp.GetResponseStream();

            //read of first 60 bytes - to try getting the xml header - if present
            int buffsize= 60;
            int v_ByteOffset = 0;
            byte[] buff = new byte[buffsize];
            
            // Any name that Encoding.GetEncoding rejects is replaced by UTF-8 further down, when
            // the reader is created.
            if(resp.ContentEncoding.Length > 0)
            {
                v_encoding = resp.ContentEncoding;
            }//if
            else if(resp.CharacterSet.Length > 0)
            {
                v_encoding = resp.CharacterSet;
            }//if
            else
            {
                int v_charset_pos = resp.ContentType.ToLower().IndexOf("charset=");
                // A match at position 0 is ignored because the test is greater than zero. For
                // text/xml; charset=ISO-8859-1, everything after charset= is taken, here
                // ISO-8859-1.
                if(v_charset_pos > 0)
                {
                    v_encoding = resp.ContentType.Substring(v_charset_pos + 8);
                }//if
                else
                {
                    // The body is read into memory, so after the check it is decoded from the
                    // start, or from just after a byte order mark, in the encoding found.
                    System.IO.MemoryStream v_body = new System.IO.MemoryStream();
                    resp_stream.CopyTo(v_body);
                    resp_stream = v_body;
                    v_body.Position = 0;
                    v_body.Read(buff,0,buff.Length);
                    
                    // When the buffer starts like an XML declaration, its bytes are turned into
                    // one char per byte and split on spaces, newlines and question marks to find
                    // the encoding attribute.
                    if(buff[0] == 0x3C && buff[1] == 0x3F && buff[2] == 0x78 && buff[3] == 0x6D)
                    {
                        string v_encodingFromHeader = "";
                        
                        StringBuilder v_sb = new StringBuilder();
                        
                        for(int v_i = 0; v_i < buff.Length; v_i++)
                        {
                            v_sb.Append((char)buff[v_i]);
                        }//for
                        string[] v_xmlHeaderParts = v_sb.ToString().Split(new char[]{' ','\n','?'});
                        
                        for(int v_i = 0; v_i < v_xmlHeaderParts.Length; v_i++)
                        {
                            // For encoding="ISO-8859-1" the first quote is at 9 and the last at
                            // 20, so the text between them, ISO-8859-1, is taken. Single quotes
                            // are tried when no double quote is found, and only the first part
                            // starting with encoding is examined.
                            if(v_xmlHeaderParts[v_i].StartsWith("encoding"))
                            {
                                int v_first = v_xmlHeaderParts[v_i].IndexOf("\"");
                                if(v_first < 0)
                                {
                                    v_first = v_xmlHeaderParts[v_i].IndexOf("'");
                                }//if
                                int v_last = v_xmlHeaderParts[v_i].LastIndexOf("\"");
                                if(v_last < 0)
                                {
                                    v_last = v_xmlHeaderParts[v_i].LastIndexOf("'");
                                }//if
                                if(v_first > 0 && v_last > 0)
                                {
                                    v_encodingFromHeader = v_xmlHeaderParts[v_i].Substring(v_first + 1, v_last - v_first - 1);
                                }//if
                                break;
                            }//if
                        }//for
                        v_sb.Length = 0;
                        v_sb = null;
                        
                        v_xmlHeaderParts = null;
                        
                        if(v_encodingFromHeader.Length > 0)
                        {
                            v_encoding = v_encodingFromHeader; //charset from xmldoc-encoding
                        }//if
                        else
                        {
                            v_encoding = "utf-8";
                        }//else
                    }//if
                    else if(buff[0] == 0xEF && buff[1] == 0xBB && buff[2] == 0xBF) 
                    {
                        // A byte order mark fixes the encoding. v_ByteOffset is the number of
                        // leading bytes left out of the decoding, so the mark does not reach the
                        // text.
                        v_encoding = "UTF-8";
                        v_ByteOffset = 3;
                    }//else if
                    else if(buff[0] == 0x00 && buff[1] == 0x00 && buff[2] == 0xFE && buff[3] == 0xFF)
                    {
                        v_encoding = "UTF-32BE";
                        v_ByteOffset = 4;
                    }//else if
                    else if(buff[0] == 0xFF && buff[1] ==0xFE && buff[2] == 0x00  && buff[3] == 0x00)
                    {
                        // Checked before the two-byte tests below, because a UTF-32LE mark starts
                        // with the same two bytes as a UTF-16LE mark.
                        v_encoding = "UTF-32LE";
                        v_ByteOffset = 4;
                    }//else if
                    else if(buff[0] == 0xFE && buff[1] == 0xFF) 
                    {
                        v_encoding = "UTF-16BE";
                        v_ByteOffset = 2;
                    }//else if
                    else if(buff[0] == 0xFF && buff[1] ==0xFE)
                    {
                        v_encoding = "UTF-16LE";
                        v_ByteOffset = 2;
                    }//else if
                    else
                    {
                        v_encoding = "utf-8"; //the default if the xml-definition does not specify encoding and not one is specified in the contenttype
                    }//else
                    v_body.Position = v_ByteOffset;
                }//else
            }//else
            
            System.IO.StreamReader resp_sr = null;
            try
            {
                // GetEncoding throws for names it does not know, and the catch then reads the
                // stream as UTF-8.
                resp_sr = new System.IO.StreamReader(resp_stream, System.Text.Encoding.GetEncoding(v_encoding));
            }
            catch(Exception e)
            {
                clsLog.debug("Exception:" + e.Message + " while reading stream. " + Environment.NewLine + "contentEncoding:" + v_encoding + "." + Environment.NewLine + "Stacktrace:" + e.StackTrace);
                
                v_encoding = "utf-8";
                resp_sr = new System.IO.StreamReader(resp_stream, System.Text.Encoding.GetEncoding(v_encoding));
            }

            System.Text.StringBuilder output=new System.Text.StringBuilder();
            
            buff = null;
            
            // ReadToEnd decodes the stream with the chosen encoding.
            output.Append(resp_sr.ReadToEnd());
            // The response is closed here, so callers must not use it after getXMLText returns.
            resp.Close();
            resp = null;
            if(resp_sr != null)
            {
                resp_sr.Close();
                resp_sr = null;
            }//if
            if(resp_stream != null)
            {
                resp_stream.Close();
                resp_stream = null;
            }//if
            return output.ToString();
        }//getXMLText

		/// <summary>extracts content from HttpWebResponse and converts it to an XmlDocument</summary>
        internal static System.Xml.XmlDocument getXMLDocument(System.Net.HttpWebResponse resp)
        {
            // Decodes the body with getXMLText and loads it through an XmlTextReader with no
            // resolver. An XmlException from malformed content propagates to the caller, and
            // fetchFromURL catches it and returns a null document.
            string v_xmlText = RssFeed.getXMLText(resp);

            //create an XmlTestReader so that the Byte order marks will be automatically removed
            System.IO.StringReader v_sr = new System.IO.StringReader(v_xmlText);
            System.Xml.XmlTextReader v_xmlTextReader = new System.Xml.XmlTextReader(v_sr);
            v_xmlTextReader.XmlResolver = null;

            //now create an XMLDocument and load the source
            System.Xml.XmlDocument v_xmlDoc = new System.Xml.XmlDocument();
            v_xmlDoc.Load(v_xmlTextReader);
            v_xmlTextReader.Close();
            v_xmlTextReader = null;
            
            v_sr.Close();
            v_sr = null;
            
            return v_xmlDoc;
        }//getXMLDocument
        
		/// <summary>Read RSS XML feed</summary>
        private bool readRSS(XmlNode p_xmlNode)
        {
            bool v_ok = false;

            XmlNode v_xmlNode = null;
            // Takes the first child named exactly channel, matched case-sensitively, that has
            // children. RSS items live inside that element.
            for (int v_i = 0; v_i < p_xmlNode.ChildNodes.Count; v_i++)
            {
                //read RSS meta data
                if (p_xmlNode.ChildNodes[v_i].Name == "channel" && p_xmlNode.ChildNodes[v_i].ChildNodes.Count > 0)
                {
                    v_xmlNode = p_xmlNode.ChildNodes[v_i];
                    break;
                }//if
            }//for
            
            // Items normally build up across fetches because the hash table keeps earlier links.
            // When the lowercased URL contains qxl after its first character, both are cleared
            // first, so this fetch replaces the list.
            if(this.URL.ToLower().IndexOf("qxl") > 0)
            {
                this.Items.Clear();
                this.prFeedItemsMD5.Clear();
            }//if
                
            if (v_xmlNode != null)
            {
                // The channel node is emptied after reading, since its content now lives in the
                // feed's fields and items.
                v_ok = readChannel(v_xmlNode);
                v_xmlNode.RemoveAll();
                v_xmlNode = null;
            }//if

            return v_ok;
        }//readRSS

        /// <summary>Read RDF XML feed</summary>
        private bool readRDF(XmlNode p_xmlNode)
        {
            bool v_ok = false;

            XmlNode v_xmlNode = null;
            for (int v_i = 0; v_i < p_xmlNode.ChildNodes.Count; v_i++)
            {
                //read RSS meta data
                if (p_xmlNode.ChildNodes[v_i].Name == "channel" && p_xmlNode.ChildNodes[v_i].ChildNodes.Count > 0)
                {
                    v_xmlNode = p_xmlNode.ChildNodes[v_i];
                    break;
                }//if
            }//for

            if (this.URL.ToLower().IndexOf("qxl") > 0)
            {
                this.prFeedItemsMD5.Clear();
                this.Items.Clear();
            }//if
                
            // The channel element is read first for title, link, schedule and any items it
            // contains.
            if (v_xmlNode != null)
            {
                v_ok = readChannel(v_xmlNode);
                v_xmlNode.RemoveAll();
                v_xmlNode = null;
            }//if
            
            // In RDF the item elements sit beside channel under the root, so the root is read as a
            // channel too. That second pass decides the return value only when the channel pass
            // found no item. Because the channel node is already empty, its data is not read
            // twice.
            if(!v_ok)
            {
                v_ok = readChannel(p_xmlNode);
            }//if
            else
            {
                readChannel(p_xmlNode);
            }//else

            return v_ok;
        }//readRDF

        /// <summary>Read Atom XML feed</summary>
        private bool readATOM(XmlNode p_xmlNode)
        {
            bool v_ok = false;
            
            if(this.URL.ToLower().IndexOf("qxl") > 0)
            {
                this.prFeedItemsMD5.Clear();
                this.Items.Clear();
            }//if

            // Atom keeps title, links and entries directly under the feed element, so that element
            // itself is read as the channel.
            if (p_xmlNode != null)
            {
                v_ok = readChannel(p_xmlNode);
            }//if

            return v_ok;
        }//readATOM
        
		/// <summary>Read channel</summary>
        private bool readChannel(XmlNode p_xmlNode)
        {
            // Returns true when at least one child item or entry has a title or description, even
            // if all of them were duplicates. Metadata alone leaves the result false.
            bool v_ok = false;

            //general data
            for (int v_i = 0; v_i < p_xmlNode.ChildNodes.Count; v_i++)
            {
                // Names are lowercased, so the cases below match whatever their case. Any
                // namespace prefix stays part of the name.
                String v_nodename = p_xmlNode.ChildNodes[v_i].Name.ToLower();
                switch (v_nodename)
                {
                    //title
                    case "title":
                        this.Title = p_xmlNode.ChildNodes[v_i].InnerText;
                        break;

                    //description
                    case "tagline":
                    case "description":
                        this.Description = p_xmlNode.ChildNodes[v_i].InnerText;
                        break;

                    //link
                    case "link":
                        {
                            // Atom links carry the address in href. It is used only when the
                            // element has no text and its rel attribute is alternate, compared
                            // case-insensitively. A later non-empty link replaces an earlier one.
                            String v_link = p_xmlNode.ChildNodes[v_i].InnerText;

                            if (v_link.Length == 0 && p_xmlNode.ChildNodes[v_i].Attributes.Count > 0 && p_xmlNode.ChildNodes[v_i].Attributes["rel"] != null && String.Compare(p_xmlNode.ChildNodes[v_i].Attributes["rel"].Value, "alternate", true) == 0)
                            {
                                v_link = p_xmlNode.ChildNodes[v_i].Attributes["href"].Value;
                            }//if
                            if (v_link.Length > 0)
                            {
                                this.Link = v_link;
                            }//if
                        }//case
                        break;

                    //image
                    case "image":
                        this.readImage(p_xmlNode.ChildNodes[v_i]);
                        break;

                    //updateperiod
                    case "sy:updateperiod":
                    case "syn:updateperiod":
                        // Period and frequency may arrive in either order, so the interval is
                        // recomputed after each one and takes effect only once both are valid.
                        this.UpdatePeriode = p_xmlNode.ChildNodes[v_i].InnerText;
                        this.setFeedMinutesBetweenFetches(this.UpdatePeriode, this.UpdateFrequency);
                        break;

                    //updatefrequency
                    case "sy:updatefrequency":
                    case "syn:updatefrequency":
                        {
                            try
                            {
                                // Text that is not an integer resets the frequency to -1, which
                                // setFeedMinutesBetweenFetches ignores, so the previous interval is
                                // kept.
                                this.UpdateFrequency = int.Parse(p_xmlNode.ChildNodes[v_i].InnerText);
                            }
                            catch (Exception e)
                            {
                                this.UpdateFrequency = -1;
                                clsLog.debug("Exception while parsing 'syn:updatefrequency':" + e.Message + Environment.NewLine + e.StackTrace);
                            }
                            this.setFeedMinutesBetweenFetches(this.UpdatePeriode, this.UpdateFrequency);
                        }//case
                        break;

                    //ttl
                    case "ttl":
                        {
                            try
                            {
                                // Fetch uses TTL only while no interval came from the update tags.
                                this.TTL = int.Parse(p_xmlNode.ChildNodes[v_i].InnerText);
                            }
                            catch (Exception e)
                            {
                                this.TTL = -1;
                                clsLog.debug("Exception while parsing 'TTL':" + e.Message + Environment.NewLine + e.StackTrace);
                            }
                        }//case
                        break;

                    //item
                    //entry
                    case "item":
                    case "entry":
                        {
                            // readItem builds the item from the element's children, and gives null
                            // for an empty element. Items with neither a title nor a description
                            // are dropped before hashing, so they never take up a link in the table.
                            RssItem v_rssItem = readItem(p_xmlNode.ChildNodes[v_i]);

                            //only use items which has a description or a title (some feeds (in Portugese(?)) has items with neither a title nor a description)
                            if (v_rssItem != null && ((v_rssItem.Title != null && v_rssItem.Title.Length > 0) || (v_rssItem.Description != null && v_rssItem.Description.Length > 0)))
                            {
                                //check for duplicates by md5 hashcode
                                String v_md5 = getMD5(v_rssItem);
                                // The feed title is copied into each new item at the moment it is
                                // read, so a title element that comes after the items does not
                                // reach them.
                                if (!this.prFeedItemsMD5.ContainsKey(v_md5))
                                {
                                    //add feedtitle
                                    v_rssItem.FeedTitle = this.Title;

                                    //fill hashtable
                                    this.prFeedItemsMD5.Add(v_md5, DateTime.Now);

                                    // Table and list are updated together, which keeps the link
                                    // table in step with the items added by this path.
                                    this.Items.Add(v_rssItem, true);
                                }//if
                                else
                                {
                                    //remove item from list
                                    v_rssItem = null;
                                }//else

                                // Duplicates also set v_ok, so an unchanged feed still counts as
                                // read successfully.
                                v_ok = true;
                            }//if
                            else
                            {
                                v_rssItem = null;
                            }
                            
                        }//case
                        break;
                        
                    default:
                        break;
                }//switch
            }//for

            return v_ok;
        }//readChannel

		/// <summary>Update frequency - uses the setting for 'UpdateFrequency' and 'UpdatePeriode' if present, otherwise 'TTL' is being used</summary>
        private void setFeedMinutesBetweenFetches(string p_UpdatePeriode, int p_UpdateFrequency)
        {
            // The number of minutes in the period is divided by the frequency using integer
            // division, and only then becomes a double. Hourly with 2 gives 30, daily with 7 gives
            // 205 rather than 205.7, and hourly with 120 gives 0, which makes every Fetch call go
            // to the network. Month and year count 30 and 365 days. Unknown periods and
            // frequencies that are not positive leave the previous interval.
            if (p_UpdateFrequency != -1 && p_UpdateFrequency > 0 && p_UpdatePeriode != null && p_UpdatePeriode.Length > 0)
            {
                switch (p_UpdatePeriode.ToLower())
                {
                    case "hourly":
                        {
                            this.FeedMinutesBetweenFetches = 60 / p_UpdateFrequency;
                        }//case
                        break;

                    case "daily":
                        {
                            this.FeedMinutesBetweenFetches = 1440 / p_UpdateFrequency;
                        }//case
                        break;

                    case "weekly":
                        {
                            this.FeedMinutesBetweenFetches = 10080 / p_UpdateFrequency;
                        }//case
                        break;

                    case "monthly":
                        {
                            this.FeedMinutesBetweenFetches = 43200 / p_UpdateFrequency;
                        }//case
                        break;

                    case "yearly":
                        {
                            this.FeedMinutesBetweenFetches = 525600 / p_UpdateFrequency;
                        }//case
                        break;
                        
                    default:
                        break;
                }//switch
            }//if
        }//setFeedMinutesBetweenFetches

		/// <summary>Read image info</summary>
        private void readImage(XmlNode p_xmlNode)
        {
            // Child names are matched exactly and case-sensitively here, unlike in readChannel. A
            // repeated child overwrites the earlier value.
            for (int v_i = 0; v_i < p_xmlNode.ChildNodes.Count; v_i++)
            {
                switch (p_xmlNode.ChildNodes[v_i].Name)
                {
                    case "title":
                        this.ImageTitle = p_xmlNode.ChildNodes[v_i].InnerText;
                        break;

                    case "url":
                        this.ImageURL = p_xmlNode.ChildNodes[v_i].InnerText;
                        break;

                    case "link":
                        this.ImageLink = p_xmlNode.ChildNodes[v_i].InnerText;
                        break;

                    case "width":
                        this.ImageWidth = p_xmlNode.ChildNodes[v_i].InnerText;
                        break;

                    case "height":
                        this.ImageHeight = p_xmlNode.ChildNodes[v_i].InnerText;
                        break;

                    case "description":
                        this.ImageDescription = p_xmlNode.ChildNodes[v_i].InnerText;
                        break;

                    default:
                        break;
                }//switch
            }//for
        }//readImage

		/// <summary>Read feed item</summary>
        private RssItem readItem(XmlNode p_xmlNode)
        {
            // The item is created on the first child, so an element with no children returns null.
            // Children are read in document order and later ones overwrite earlier ones, so when
            // both description and content:encoded are present, whichever comes last becomes
            // Description.
            RssItem v_item = null;

            for (int v_i = 0; v_i < p_xmlNode.ChildNodes.Count; v_i++)
            {
                if (v_item == null)
                {
                    v_item = new RssItem();
                }//if

                String v_nodename = p_xmlNode.ChildNodes[v_i].Name.ToLower();
                switch (v_nodename)
                {
                    //title
                    case "headline":
                    case "title":
                        {
                            String v_title = p_xmlNode.ChildNodes[v_i].InnerText;
                            // Literal <br /> text is removed from titles, descriptions and
                            // content. Other markup stays.
                            v_title = v_title.Replace("<br />", "");
                            v_item.Title = v_title;
                        }//case
                        break;

                    //description
                    //summary
                    //teaser
                    //dc:description
                    case "summary":
                    case "teaser":
                    case "dc:description":
                    case "description":
                        {
                            String v_summary = p_xmlNode.ChildNodes[v_i].InnerText;
                            v_summary = v_summary.Replace("<br />", "");
                            v_item.Description = v_summary;
                        }//case
                        break;

                    //content
                    //content:encoded
                    case "content:encoded":
                    case "content":
                        {
                            String v_content = p_xmlNode.ChildNodes[v_i].InnerText;
                            v_content = v_content.Replace("<br />", "");
                            v_item.Description = v_content;
                        }//case
                        break;

                    //link
                    case "link":
                        v_item.Link = p_xmlNode.ChildNodes[v_i].InnerText;

                        // An Atom link keeps its address in href. When the element has no text but
                        // has attributes, the href value is taken.
                        if (v_item.Link.Length == 0 && p_xmlNode.ChildNodes[v_i].Attributes.Count > 0)
                        {
                            v_item.Link = p_xmlNode.ChildNodes[v_i].Attributes["href"].Value;
                        }//if
                        break;

                    //created
                    //modified
                    //pubdate
                    //date
                    //atom:created
                    case "created":
                    case "modified":
                    case "pubdate":
                    case "date":
                    case "atom:created":
                        {
                            String v_date = p_xmlNode.ChildNodes[v_i].InnerText;
                            // All these names set PubDate, so when several are present the last
                            // one wins. Text that cannot be parsed gives DateTime.MinValue.
                            v_item.PubDate = parseDate(v_date);
                        }//case
                        break;
                        
                    //dc:date
                    case "dc:date":
                        {
                            String v_date = p_xmlNode.ChildNodes[v_i].InnerText;
                            // dc:date fills a separate field and leaves the PubDate set by the
                            // other tags untouched.
                            v_item.dcDate = parseDate(v_date);
                        }//case
                        break;
                        
                    default:
                        break;
                }//switch
            }//for

            return v_item;
        }//readItem

		/// <summary>remove "old items" </summary>
        internal void removeOldItems()
        {
            // Removes items from the end of the list until fewer than MaxNumberOfItemsInFeed
            // remain, so 120 items become 99. Which items count as old depends on the order
            // RssItems keeps.
            while(this.Items.Count >= MaxNumberOfItemsInFeed)
            {
                this.Items.RemoveAt(this.Items.Count - 1);
            }//while
        }//removeOldItems
		
		/// <summary>Parse a date - or return DateTime.MinValue if parsing is not possible</summary>
        internal DateTime parseDate(String p_date)
        {
            // Tries four parsers in turn and returns the first success. They are DateTime.Parse in
            // the current culture, the same in en-US, two exact ISO-style patterns, and finally a
            // cleanup that strips the weekday and turns zone names into offsets before exact
            // parsing. Null, empty or unparsable text gives DateTime.MinValue.
            DateTime v_date = DateTime.MinValue;
            
            if(p_date != null && p_date.Length > 0)
            {
                try
                {
                    v_date = System.DateTime.Parse(p_date);
                }//try
                catch
                {
                    try
                    {
                        System.Globalization.CultureInfo v_ci = new System.Globalization.CultureInfo("en-US",false);
                        v_date = System.DateTime.Parse(p_date,v_ci);
                    }//try
                    catch
                    {
                        //try standard formats

                        //2005-01-21T15:12Z
                        //2005-01-21T15:12:<offset>:<offset>
                        //2005-01-21T15:12+02:00
                        try
                        {
                            // The first pattern accepts forms like 2005-01-21T15:12Z. The second
                            // accepts an offset followed by a literal :00, as in
                            // 2005-01-21T15:12+02:00, where zz takes +02.
                            String[] v_formats = new String[]{"yyyy-MM-ddTHH:mmZ","yyyy-MM-ddTHH':'mmzz':'00"};
                            System.Globalization.CultureInfo v_ci = new System.Globalization.CultureInfo("en-US",false);
                            v_date = DateTime.ParseExact(p_date, v_formats, v_ci, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
                        }//try
                        catch
                        {
                            int v_tryCounter = 0;
                            String v_dateText = p_date;
                            
                            try
                            {
                                //26 mar 2005 12:09:00 GMT
                                //dd MMM yyyy
                                //Wed Mar 7 03:47:13 -0600 2001
                                //ddd MMM dd HH:mm:ss zz00 yyyy
                                //Mon, 6 Jun 2005 10:00:06 GMT
                                //d MMM yyyy HH:mm:ss zz00
                                //d MMM yyyy HH:mm zz00
                                String[] v_formats = new String[]{"dd MMM yyyy HH':'mm':'ss zz00","ddd MMM dd HH':'mm':'ss zz00 yyyy","d MMM yyyy HH':'mm':'ss zz00","d MMM yyyy HH':'mm zz00"};
                                // Lowercasing lets the zone names match the table. Everything up
                                // to the first comma is dropped, so mon, 6 jun 2005 10:00:06 gmt
                                // becomes 6 jun 2005 10:00:06 gmt with a leading space. Without a
                                // comma, IndexOf gives -1 and nothing is removed.
                                v_dateText = v_dateText.ToLower();
                                int v_pos = v_dateText.IndexOf(",");
                                v_dateText = v_dateText.Substring(v_pos + 1);
                                
                                // The four-letter names come first, so that cest, for example, is
                                // replaced as a whole before the three-letter est could match
                                // inside it. Each row is a plain substring replacement over the
                                // whole text.
                                string[,] v_timezones = new string[,]{
                                    {"acdt", "+1030"},
                                    {"acst", "+0930"},
                                    {"adt", "-0300"},
                                    {"aedt", "+1100"},
                                    {"aest", "+1000"},
                                    {"akdt", "-0800"},
                                    {"akst", "-0900"},
                                    {"awst", "+0800"},
                                    {"cest", "+0200"},
                                    {"eest", "+0300"},
                                    {"hadt", "-0900"},
                                    {"hast", "-1000"},
                                    {"mesz", "+0200"},
                                    {"west", "+0100"},
                                    {"ast", "-0400"},
                                    {"bst", "+0100"},
                                    {"cdt", "-0500"},
                                    {"cet", "+0100"},
                                    {"cst", "-0600"},
                                    {"cxt", "+0700"},
                                    {"edt", "-0400"},
                                    {"eet", "+0200"},
                                    {"est", "-0500"},
                                    {"gmt", "+0000"},
                                    {"haa", "-0300"},
                                    {"hac", "-0500"},
                                    {"hae", "-0400"},
                                    {"hap", "-0700"},
                                    {"har", "-0600"},
                                    {"hat", "-0230"},
                                    {"hay", "-0800"},
                                    {"hna", "-0400"},
                                    {"hnc", "-0600"},
                                    {"hne", "-0500"},
                                    {"hnp", "-0800"},
                                    {"hnr", "-0700"},
                                    {"hnt", "-0330"},
                                    {"hny", "-0900"},
                                    {"ist", "+0100"},
                                    {"mdt", "-0600"},
                                    {"mez", "+0100"},
                                    {"mst", "-0700"},
                                    {"ndt", "-0230"},
                                    {"nft", "+1130"},
                                    {"nst", "-0330"},
                                    {"pdt", "-0700"},
                                    {"pst", "-0800"},
                                    {"wet", "+0000"},
                                    {"wst", "+0800"}
                                                                                 };
                                // With gmt replaced by +0000, the example above becomes 6 jun 2005
                                // 10:00:06 +0000. The d MMM yyyy HH:mm:ss zz00 pattern accepts
                                // this, with zz taking +00 and the two zeros matching literally.
                                // v_tryCounter is logged if parsing fails.
                                for(v_tryCounter = 0; v_tryCounter < v_timezones.GetLength(0); v_tryCounter++)
                                {
                                    v_dateText = v_dateText.Replace(v_timezones[v_tryCounter,0], v_timezones[v_tryCounter,1]);
                                }//for
                                
                                System.Globalization.CultureInfo v_ci = new System.Globalization.CultureInfo("en-US",false);
                                v_date = DateTime.ParseExact(v_dateText, v_formats, v_ci, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
                            }//try
                            catch(Exception e)
                            {
                                // A failure at the last stage is logged with both the original and
                                // the cleaned text.
                                clsLog.debug("Unable to parse p_date:'" + p_date + "' - date:'" + v_dateText + "' - Timezones checked:" + v_tryCounter + ":" + e.Message + " - " + e.StackTrace);
                                v_date = DateTime.MinValue;
                            }//catch
                        }//catch
                    }//catch
                }//catch
            }//if
            
            return  v_date;
        }//parseDate
        
		/// <summary>parses injected FeedURL</summary>
        /// <param name="p_url">RssFeed.URL to parse</param>
        internal void parseInjectedFeedURL(string p_url)
        {
            //based on specification on http://feedsproxy.feedburner.com/~fd?url=<escaped_url>(&title=n&category=n&desc=n)
            //
            //feed is allowed as protocol in front of URL
            //from test on feedsproxy.feedburner.com 
            //feed://<p_title>/category=<p_category>/title=<p_title>/<p_url>
            //feed://title=<p_title>/category=<p_category>/<p_url>
            //feed:category=<p_category>/title=<p_title>/<p_url>
            //feed://<p_title>/category=<p_category>/title=<p_title>/<p_url>
            //feed://<p_title>/category=<p_category>/<p_url>
            //feed://category=<p_category>/title=<p_title>/<p_url>
            //feed:http://www.bbc.co.uk/go/rss/-/news/technology/hi/sci_tech/rss.xml
            
            String v_url = p_url;
            String v_category = null;
            String v_title = null;
            
            // Only input containing feed: is parsed. Otherwise URL is set to null, Category is
            // kept, and Title is set to null only when it is empty.
            if(v_url != null && v_url.ToLower().IndexOf("feed:") >= 0)
            {
                // Both prefixes are removed wherever they occur. After that, a value that already
                // starts with http: is used as it is.
                v_url = v_url.Replace("feed://", "");
                v_url = v_url.Replace("feed:", "");

                if(!v_url.ToLower().StartsWith("http:"))
                {
                    string v_parsetest = "";
                    // v_parsetest holds the first ten lowercased characters, or stays empty for
                    // shorter input, which then fails every prefix test.
                    if(v_url.Length > 10)
                    {
                        v_parsetest = v_url.Substring(0,10);
                        v_parsetest = v_parsetest.ToLower();
                    }//if

                    // A leading command word such as subscribe is dropped together with everything
                    // up to the first slash, and the next nine characters become the new test
                    // text.
                    if(v_parsetest.StartsWith("addfeed") || v_parsetest.StartsWith("add") || v_parsetest.StartsWith("subscribe") || v_parsetest.StartsWith("addrss") || v_parsetest.StartsWith("addatom") || v_parsetest.StartsWith("addchannel"))
                    {
                        v_url = v_url.Substring(v_url.IndexOf("/") + 1);

                        if(v_url.Length > 9)
                        {
                            v_parsetest = v_url.Substring(0,9);
                            v_parsetest = v_parsetest.ToLower();
                        }//if
                    }//if
                
                    // Trace for category=News/title=Tech/ followed by the address. The category
                    // runs from index 9 to the next slash, giving News. Cutting 9 + 4 + 1 = 14
                    // characters leaves title=Tech/ and the address, and the title step then
                    // leaves just the address.
                    if(v_parsetest.StartsWith("category="))
                    {
                        v_category = v_url.Substring(9, v_url.IndexOf("/", 9) - 9);
                        v_url = v_url.Substring(9 + v_category.Length + 1);
                        
                        if(v_url.Length > 6)
                        {
                            v_parsetest = v_url.Substring(0,6);
                            v_parsetest = v_parsetest.ToLower();
                        }//if
                        
                        if(v_parsetest.StartsWith("title="))
                        {
                            v_title = v_url.Substring(6, v_url.IndexOf("/", 6) - 6);
                            v_url = v_url.Substring(6 + v_title.Length + 1);
                        }//if
                        else
                        {
                            // When title= is not right at the start, it is searched for further
                            // on. The cut removes everything up to and including the slash after
                            // the title.
                            int v_pos = v_url.ToLower().IndexOf("title=");
                            if(v_pos > 0)
                            {
                                v_title = v_url.Substring(v_pos + 6, v_url.IndexOf("/", v_pos + 6) - (v_pos + 6));
                                v_url = v_url.Substring(6 + v_title.Length + 1 + v_pos);
                            }//if
                        }//else
                    }//if
                    else
                    {
                        // The same two steps in the other order, for input where title= comes
                        // first.
                        if(v_parsetest.StartsWith("title="))
                        {
                            v_title = v_url.Substring(6, v_url.IndexOf("/", 6) - 6);
                            v_url = v_url.Substring(6 + v_title.Length + 1);
                            
                            if(v_url.Length > 9)
                            {
                                v_parsetest = v_url.Substring(0,9);
                                v_parsetest = v_parsetest.ToLower();
                            }//if

                            if(v_parsetest.StartsWith("category="))
                            {
                                v_category = v_url.Substring(9, v_url.IndexOf("/", 9) - 9);
                                v_url = v_url.Substring(9 + v_category.Length + 1);
                            }//if
                            else
                            {
                                int v_pos = v_url.IndexOf("category=");
                                if(v_pos > 0)
                                {
                                    v_category = v_url.Substring(v_pos + 9, v_url.IndexOf("/", v_pos + 9) - (v_pos + 9));
                                    v_url = v_url.Substring(9 + v_category.Length + 1 + v_pos);
                                }//if
                            }//else
                        }//if
                        else
                        {
                            //find category
                            int v_pos = v_url.ToLower().IndexOf("category=");
                            // With neither name at the front, as when a title segment leads,
                            // category= and title= are searched anywhere. Each cut removes the
                            // text up to and including the slash after the value.
                            if (v_pos > 0)
                            {
                                v_category = v_url.Substring(v_pos + 9, v_url.IndexOf("/", v_pos + 9) - (v_pos + 9));
                                v_url = v_url.Substring(9 + v_category.Length + 1 + v_pos);
                            }//if
                            
                            //find title
                            v_pos = v_url.ToLower().IndexOf("title=");
                            if (v_pos >= 0)
                            {
                                v_title = v_url.Substring(v_pos + 6, v_url.IndexOf("/", v_pos + 6) - (v_pos + 6));
                                v_url = v_url.Substring(6 + v_title.Length + 1 + v_pos);
                            }//if
                            
                            //find url
                            v_pos = v_url.ToLower().IndexOf("http:");
                            if (v_pos >= 0)
                            {
                                v_url = v_url.Substring(v_pos);
                            }//if
                            else
                            {
                                v_pos = v_url.IndexOf(".");
                                if (v_pos >= 0)
                                {
                                    String v_beforeDot = v_url.Substring(0, v_pos);
                                    v_pos = v_beforeDot.LastIndexOf("/");
                                    v_url = v_url.Substring(v_pos + 1);
                                }//if
                            }//else
                        }//else
                    }//else
                    
                    //remove duplicate http:
                    if(v_url.ToLower().IndexOf("http:") >= 0)
                    {
                        v_url = v_url.Substring(v_url.IndexOf("http:"));
                    }//if
                    else
                    {
                        v_url = "http://" + v_url;
                    }//else
                }//if
            }//if
            else
            {
                v_url = null;
                v_category = null;
                v_title = null;
            }//else

            this.URL = v_url;
            // The category is URL-decoded, so %20 becomes a space. The title is stored as
            // extracted, and only when the feed has no title yet.
            if(v_category != null && v_category.Length > 0)
            {
                this.Category = System.Web.HttpUtility.UrlDecode(v_category);
            }//if
            
            if(this.Title == null || this.Title.Length == 0)
            {
                this.Title = v_title;
            }//if
        }//parseInjectedFeedURL

		/// <summary>discoverFeeds checks document for <![CDATA[<link ].. tags and retrieves information about feeds</summary>
        /// <param name="p_url">URL to search for feeds in</param>
        /// <returns>ArrayList of RssFeed</returns>
        internal static System.Collections.ArrayList discoverFeeds(string p_url)
        {
            // Downloads the page without validators, decodes it with getXMLText and scans it as
            // plain text rather than parsing it as HTML. Each qualifying link is fetched as a new
            // feed and kept only when it yields a title or an item. Failures while getting the
            // page propagate to the caller.
            System.Net.HttpWebResponse v_response = RssFeed.getResponse(p_url);
            string v_xmlText = RssFeed.getXMLText(v_response);
            
            System.Collections.ArrayList v_feeds = new System.Collections.ArrayList();

            //remove spaces in xml attributes
            string v_urldata = v_xmlText.Replace(" =","=");
            // Spaces on either side of = are removed so that each attribute becomes a single token
            // when the text is split on spaces and newlines.
            v_urldata = v_urldata.Replace("= ","=");
            
            string[] v_datapart = v_urldata.Split(new char[]{' ','\n'});
            // rel, href and type collect values across tokens, so the three attributes may appear
            // in any order. A complete set creates a candidate and resets all three.
            string v_rel = "";
            string v_href = "";
            string v_type = "";
            int v_first;
            int v_last;

            for(int v_i = 0; v_i < v_datapart.Length; v_i++)
            {
                // A new tag starts a new set, so an href of an earlier tag is not taken.
                if(v_datapart[v_i].StartsWith("<"))
                {
                    v_rel = "";
                    v_href = "";
                    v_type = "";
                }//if
                if(v_datapart[v_i].StartsWith("rel="))
                {
                    try
                    {
                        // Substring(5) skips rel= and the opening quote, and the last quote ends
                        // the value. In rel="alternate" the last quote is at 14, giving the nine
                        // letters of alternate. A token ending in /> still works, because the last
                        // quote comes before it.
                        v_first = v_datapart[v_i].LastIndexOf("\"");
                        if(v_first > 0)
                        {
                            v_rel = v_datapart[v_i].Substring(5, v_first - 5);
                        }//if
                        else
                        {
                            v_rel = v_datapart[v_i].Substring(5);
                        }//else
                        
                        // Any rel other than alternate, compared case-insensitively, discards
                        // everything collected so far.
                        if(String.Compare(v_rel,"alternate",true) != 0)
                        {
                            v_rel = "";
                            v_href = "";
                            v_type = "";
                        }//if
                    }//try
                    catch
                    {
                    }//catch
                }//if
                else if(v_datapart[v_i].StartsWith("href="))
                {
                    try
                    {
                        v_last = v_datapart[v_i].LastIndexOf("\"");
                        if(v_last > 0)
                        {
                            // href= plus the quote is six characters, so the value runs from index
                            // 6 to the last quote. An exception from a short or odd token is
                            // swallowed and the token is ignored.
                            v_href = v_datapart[v_i].Substring(6, v_last - 6);
                        }//if
                        else
                        {
                            v_href = v_datapart[v_i].Substring(6);
                        }//else
                    }//try
                    catch
                    {
                    }//catch
                }//else if
                else if(v_datapart[v_i].StartsWith("type="))
                {
                    try
                    {
                        v_last = v_datapart[v_i].LastIndexOf("\"");
                        if(v_last > 0)
                        {
                            v_type = v_datapart[v_i].Substring(6, v_last - 6);
                        }//if
                        else
                        {
                            v_type = v_datapart[v_i].Substring(6);
                        }//else
                        // Only the exact, case-sensitive types application/rss+xml and text/xml
                        // keep the candidate. Any other type resets all three values.
                        if(String.Compare(v_type,"application/rss+xml") != 0 && String.Compare(v_type,"text/xml") != 0)
                        {
                            v_rel = "";
                            v_href = "";
                            v_type = "";
                        }//if
                    }//try
                    catch
                    {
                    }//catch
                }//else
                
                if(v_rel.Length > 0 && v_href.Length > 0 && v_type.Length > 0)
                {
                    RssFeed v_feed = new RssFeed();
                    v_feed.URL = v_href;
                    // A new feed has never been fetched, so Fetch goes to the network at once. The
                    // returned feed keeps its ETag and Last-Modified for later updates.
                    v_feed.Fetch();
                    if((v_feed.Title != null && v_feed.Title.Length != 0) || v_feed.Items.Count != 0)
                    {
                        v_feeds.Add(v_feed);
                    }//if
                    v_rel = "";
                    v_href = "";
                    v_type = "";
                }//if
            }//for
            
            return v_feeds;
        }//discoverFeeds

    }//RssFeed
    
}//QuameTix.Rss
