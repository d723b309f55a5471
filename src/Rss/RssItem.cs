/*
 * Defines a news item and a list of items that can be kept newest first. An item's effective date
 * is its PubDate, or its dcDate when PubDate is DateTime.MinValue, or its TimeStamp when both are
 * unset; sorted insertion compares items by this date. Both constructors stamp TimeStamp with the
 * local time of creation, so a new item has a fallback date.
 */
using System;
using System.Collections;

namespace QuameTix.Rss
{
    [Serializable]
	public class RssItem
	{
        #region private storages
        private string prTitle = "";
        private string prLink = "";
        private string prDescription = "";
        private DateTime prPubDate = DateTime.MinValue;
        private DateTime prDcDate = DateTime.MinValue;
        private DateTime prTimeStamp = DateTime.MinValue;
        private string prFeedTitle = "";
        /// <summary>
        /// FetchedCount is not serialized, so a deserialized item comes back with 0.
        /// </summary>
        [NonSerialized()]
        private int prFetchedCount = 0;
        #endregion

        public RssItem()
		{
            prTitle = "";
            prLink = "";
            prDescription = "";
            prPubDate = DateTime.MinValue;
            prDcDate = DateTime.MinValue;
            // The field initializers are overwritten here; TimeStamp takes the current local time
            // rather than MinValue.
            prTimeStamp = DateTime.Now;
            prFeedTitle = "";
		}

        public RssItem(string p_title, string p_link, string p_description)
        {
            prTitle = p_title;
            prLink = p_link;
            prDescription = p_description;
            prPubDate = DateTime.MinValue;
            prDcDate = DateTime.MinValue;
            prTimeStamp = DateTime.Now;
            prFeedTitle = "";
        }

		public string Title
		{
			get
			{
				return prTitle;
			}
			set
			{
                prTitle = value;
			}
		}

		public string Link
		{
			get
			{
				return prLink;
			}
			set
			{
                prLink = value;
			}
		}

		public string Description
		{
			get
			{
				return prDescription;
			}
			set
			{
                prDescription = value;
			}
		}

        public DateTime PubDate
        {
            get
            {
                 return prPubDate;
            }
            set
            {
                prPubDate = value;
            }
        }

        public DateTime dcDate
        {
            get
            {
                return prDcDate;
            }
            set
            {
                prDcDate = value;
            }
        }

        public DateTime TimeStamp
        {
            get
            {
                return prTimeStamp;
            }
            set
            {
                prTimeStamp = value;
            }
        }

        public string FeedTitle
        {
            get
            {
                return prFeedTitle;
            }
            set
            {
                prFeedTitle = value;
            }
        }

        public int FetchedCount
        {
            get
            {
                return prFetchedCount;
            }
            set
            {
                prFetchedCount = value;
            }
        }

        /// <summary>
        /// The copy takes every serialized field, and its TimeStamp replaces the creation time the
        /// constructor set; FetchedCount is not copied and stays 0.
        /// </summary>
        internal RssItem getCopy()
        {
            RssItem ri = new RssItem();

            ri.Title = this.Title;
            ri.Link = this.Link;
            ri.Description = this.Description;
            ri.PubDate = this.PubDate;
            ri.dcDate = this.dcDate;
            ri.TimeStamp = this.TimeStamp;
            ri.FeedTitle = this.FeedTitle;

            return ri;
        }
	}

    [Serializable]
    public class RssItems : System.Collections.CollectionBase
    {

        /// <summary>
        /// The indexer is read-only; items are changed through Add, AddFirst and Remove.
        /// </summary>
        public RssItem this[int p_item]
        {
            get
            {
                return getItem(p_item);
            }
        }

        /// <summary>
        /// Null items are ignored here, and the item is appended without looking at dates.
        /// </summary>
        public void Add(RssItem rssItem)
        {
            if (rssItem != null)
            {
                List.Add(rssItem);
            }
        }
        
        /// <summary>
        /// With sorted set, the list is scanned from the front for the first item whose effective
        /// date is not later than the new one, and the new item goes in before it; with dates
        /// 10:00, 09:00, 08:00, a new 09:00 item lands at index 1, ahead of the existing 09:00, and
        /// a 07:00 item finds no place and is appended.
        /// </summary>
        public void Add(RssItem rssItem, bool sorted)
        {
            if (sorted)
            {
                // insert according to pubDate, dcDate or timestamp
                int insPlace = -1;
                if (this.List.Count > 0)
                {
                    int countr = 0;
                    DateTime itemDate = rssItem.PubDate;

                    if (itemDate == DateTime.MinValue)
                    {
                        itemDate = rssItem.dcDate;

                        if (itemDate == DateTime.MinValue)
                        {
                            itemDate = rssItem.TimeStamp;
                        }
                    }

                    // see where this rssItem should reside
                    while (insPlace < 0 && countr < List.Count)
                    {
                        RssItem tmpItem = (RssItem)List[countr];
                        DateTime tmpdate = tmpItem.PubDate;

                        if (tmpdate == DateTime.MinValue)
                        {
                            tmpdate = tmpItem.dcDate;
                            if (tmpdate == DateTime.MinValue)
                            {
                                tmpdate = tmpItem.TimeStamp;
                            }
                        }
                        tmpItem = null;

                        // Using >= puts a new item before existing items of equal date, so among
                        // ties the latest added comes first.
                        if (DateTime.Compare(itemDate, tmpdate) >= 0)
                        {
                            // OK, do insertion here
                            insPlace = countr;
                        }
                        else
                        {
                            countr++;
                        }
                    }

                    // No existing item is older or equal, so the new item is the oldest and goes
                    // at the end.
                    if (insPlace == -1)
                    {
       					// OK, just add item to list
	                    List.Add(rssItem);
                    }
                    else
                    {
                        List.Insert(insPlace, rssItem);
                    }
                }
                else
                {
       				// OK, just add item to list
	                List.Add(rssItem);
                }
            }
            else
            {
                List.Add(rssItem);
            }
        }

        /// <summary>
        /// Puts the item at the front without looking at its date; null is ignored.
        /// </summary>
        internal void AddFirst(RssItem rssItem)
        {
            if (rssItem != null)
            {
                List.Insert(0, rssItem);
            }
        }

        /// <summary>
        /// Returns false and leaves the list unchanged for an index outside 0..Count-1.
        /// </summary>
        internal bool Remove(int index)
        {
            if (index < List.Count && index >= 0)
            {
                List.RemoveAt(index);
                return true;
            }

            return false;
        }


        /// <summary>
        /// Negative indexes yield null; any other index goes straight to List.
        /// </summary>
        private RssItem getItem(int Index)
        {
            if (Index >= 0)
            {
                return (RssItem)List[Index];
            }
            return null;
        }
    }
}
