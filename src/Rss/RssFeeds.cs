/*
 * Holds the ordered list of subscribed feeds and identifies each feed by its URL string: adding
 * skips URLs already present, and lookups and removals act on the first match. Several operations
 * receive a position in the enabled-only list built by AppData.enabledFeeds and map it back to a
 * position in this full list through indexOf, so disabled feeds keep their place between enabled
 * ones.
 */
using System;
using System.Collections;
using System.Web;
using System.Windows.Forms;

namespace QuameTix.Rss
{
    [Serializable]
    public class RssFeeds : System.Collections.CollectionBase
    {
        /// <summary>
        /// Reading an index outside 0..Count-1 yields null through getItem, while writing one goes
        /// straight to List, which throws.
        /// </summary>
        public RssFeed this[int p_feed]
        {
            get
            {
                return getItem(p_feed);
            }
            set
            {
                List[p_feed] = value;
            }
        }

        public void Add(RssFeed p_rssFeed)
        {
            List.Add(p_rssFeed);
        }

        internal void AddFirst(RssFeed p_rssFeed)
        {
            List.Insert(0, p_rssFeed);
        }

        /// <summary>
        /// The URL comparison is an exact, case-sensitive string match; when the URL already exists
        /// the call does nothing and reports nothing.
        /// </summary>
        internal void AddOnlyUnique(RssFeed p_rssFeed, bool p_addFirst)
        {
            RssFeed rssFeed = null;
            bool feedFound = false;

            for (int i = 0; i < List.Count; i++)
            {
                rssFeed = (RssFeed)List[i];
                
                if (rssFeed.URL == p_rssFeed.URL)
                {
                    feedFound = true;
                    break;
                }
                rssFeed = null;
            }

            if (!feedFound)
            {
                if (p_addFirst)
                {
                    AddFirst(p_rssFeed);
                }
                else
                {
                    Add(p_rssFeed);
                }
            }
        }

        internal void AddOnlyUnique(RssFeed p_rssFeed)
        {
            AddOnlyUnique(p_rssFeed, true);
        }

        internal bool Remove(int p_index)
        {
            if (p_index > Count - 1 || p_index < 0) return false;
            List.RemoveAt(p_index);
            return true;
        }

        /// <summary>
        /// p_index counts only enabled feeds and is mapped by URL, so with A, B (disabled), C,
        /// index 1 names C and removes full-list position 2.
        /// </summary>
        internal bool Remove(int p_index, QuameTix.Newsreader.AppData p_appData)
        {
            if (p_index > Count - 1 || p_index < 0) return false;

            RssFeeds enabledFeeds = p_appData.enabledFeeds();
            RssFeed rssFeed = enabledFeeds.getItem(p_index);
            int ix = indexOf(rssFeed);
            
            List.RemoveAt(ix);

            return true;
        }

        /// <summary>
        /// Only the first matching feed is removed; the result tells whether one was found.
        /// </summary>
        internal bool Remove(string p_url)
        {
            bool rslt = false;

            for (int i = 0; i < List.Count; i++)
            {
                RssFeed rf = (RssFeed)List[i];
                if (rf.URL == p_url)
                {
                    List.RemoveAt(i);
                    rslt = true;
                    break;
                }
                rf = null;
            }
            return rslt;
        }

        private RssFeed getItem(int p_Index)
        {
            if (p_Index >= List.Count || p_Index < 0) return null;
            return (RssFeed)List[p_Index];
        }

        internal RssFeed getItem(string p_URL)
        {
            RssFeed rssFeed = null;

            for (int i = 0; i < List.Count; i++)
            {
                rssFeed = (RssFeed)List[i];
                if (rssFeed.URL == p_URL)
                {
                    break;
                }
                rssFeed = null;
            }

            return rssFeed;
        }

        private int indexOf(RssFeed p_feed)
        {
            int ix = -1;

            for (int i = 0; i < List.Count; i++)
            {
                if (((RssFeed)List[i]).URL.Equals(p_feed.URL))
                {
                    ix = i;
                    break;
                }
            }

            return ix;
        }

        /// <summary>
        /// Both positions come from the enabled list and are mapped to full-list positions;
        /// removing feed1 shifts feed2 left, so inserting at feed2's old index lands feed1 just
        /// after it: A, B (disabled), C with p_feed 0 maps to 0 and 2, removal gives B, C,
        /// insertion gives B, C, A. The last enabled feed stays where it is.
        /// </summary>
        internal void MoveFeedDown(int p_feed, QuameTix.Newsreader.AppData p_appData)
        {
            if (p_feed < p_appData.enabledFeeds().Count - 1 && p_feed > -1)
            {
                RssFeeds enabledFeeds = p_appData.enabledFeeds();
                RssFeed feed1 = enabledFeeds.getItem(p_feed);
                RssFeed feed2 = enabledFeeds.getItem(p_feed + 1);

                int feedInd1 = indexOf(feed1);
                int feedInd2 = indexOf(feed2);

                RssFeed rf = getItem(feedInd1);
                List.RemoveAt(feedInd1);
                List.Insert(feedInd2, rf);
            }
        }

        /// <summary>
        /// Here feed2 lies before feed1, so removal does not shift it and feed1 lands directly in
        /// front: A, B (disabled), C with p_feed 1 maps to 2 and 0 and gives C, A, B. The first
        /// enabled feed stays where it is.
        /// </summary>
        internal void MoveFeedUp(int p_feed, QuameTix.Newsreader.AppData p_appData)
        {
            if (p_feed < p_appData.enabledFeeds().Count && p_feed > 0)
            {
                RssFeeds enabledFeeds = p_appData.enabledFeeds();
                RssFeed feed1 = enabledFeeds.getItem(p_feed);
                RssFeed feed2 = enabledFeeds.getItem(p_feed - 1);

                int feedInd1 = indexOf(feed1);
                int feedInd2 = indexOf(feed2);

                RssFeed rf = getItem(feedInd1);
                List.RemoveAt(feedInd1);
                List.Insert(feedInd2, rf);
            }
        }

        /// <summary>
        /// The chosen enabled feed goes to position 0, ahead of any disabled feeds.
        /// </summary>
        internal void MoveFeedToTop(int p_feed, QuameTix.Newsreader.AppData p_appData)
        {
            if (p_feed < List.Count && p_feed > -1)
            {
                RssFeeds enabledFeeds = p_appData.enabledFeeds();
                RssFeed feed = enabledFeeds.getItem(p_feed);
                int feedInd = indexOf(feed);

                RssFeed rf = getItem(feedInd);
                List.RemoveAt(feedInd);
                List.Insert(0, rf);
            }
        }

        /// <summary>
        /// When more than three feeds have a FetchedCount of 2 or less, every feed, higher counts
        /// included, is set to 3: counts 0, 1, 2, 2, 7 make all five 3, while only three low feeds
        /// leave the list untouched.
        /// </summary>
        internal void CheckAndFixFetchedCount()
        {
            // check if feedCount is like the others if it is new
            int newFeeds = 0;
            for (int i = 0; i < List.Count; i++)
            {
                RssFeed rf = (RssFeed)List[i];
                if (rf.FetchedCount <= QuameTix.Newsreader.AppData.NewArticle)
                {
                    newFeeds++;
                }
            }

            if (newFeeds > 3)
            {
                for (int i = 0; i < List.Count; i++)
                {
                    RssFeed rf = (RssFeed)List[i];
                    rf.FetchedCount = 3;
                }
            }
        }
    }
} 
