/*
 * Downloads enabled feeds on background threads while letting only a fixed number fetch at once.
 * One shared instance holds one mutex per slot; each worker blocks until it wins any free mutex,
 * records itself as the slot's owner, fetches, then releases. The owner table lets the release
 * find its mutex, since a Mutex must be released by the thread that acquired it, and lets
 * WaitForFetchToFinish poll for busy slots, beside a count of the fetches not yet finished.
 */
using System.Threading;
using System.Windows.Forms;

namespace QuameTix.Rss
{
    class FeedFetcher
    {
        Mutex[] prMutex;
        Thread[] prThreads;
        int prMaxSemaphoreValue;
        // Threads started by FetchFeeds that have not finished their fetch, queued ones included.
        int prPendingFetches;
        private static FeedFetcher prFeedFetcher;
        

        private FeedFetcher(int p_maxSemValue)
        {
            prMaxSemaphoreValue = p_maxSemValue;
            prMutex = new Mutex[prMaxSemaphoreValue];
            prThreads = new Thread[prMaxSemaphoreValue];

            for (int i = 0; i < prMaxSemaphoreValue; i++)
            {
                prMutex[i] = new Mutex();
                prThreads[i] = null;
            }
        }

        /// <summary>
        /// The size passed on the first call fixes the slot count; later calls return the same
        /// instance and ignore their argument.
        /// </summary>
        internal static FeedFetcher getInstance(int p_maxSemValue)
        {
            if (prFeedFetcher == null)
            {
                prFeedFetcher = new FeedFetcher(p_maxSemValue);
            }

            return prFeedFetcher;
        }

        private int WaitForSemaphore()
        {
            // WaitAny without a timeout blocks until this thread acquires one mutex and returns
            // its index.
            int semIx = WaitHandle.WaitAny(prMutex);
            if (semIx != WaitHandle.WaitTimeout && semIx < prThreads.Length)
            {
                prThreads[semIx] = Thread.CurrentThread;
            }
            return semIx;
        }

        /// <summary>
        /// Releases every slot this thread owns and clears its owner entry, which is what
        /// WaitForFetchToFinish counts.
        /// </summary>
        private void ReleaseSemaphore()
        {
            for (int i = 0; i < prMaxSemaphoreValue; i++)
            {
                if (prThreads[i] == Thread.CurrentThread)
                {
                    // The entry is cleared first, so it cannot clear the entry of the thread that
                    // takes the slot next.
                    prThreads[i] = null;
                    prMutex[i].ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Counts unfinished fetches and owned slots and sleeps 500 ms after each count, returning
        /// once a count finds none.
        /// </summary>
        internal void WaitForFetchToFinish()
        {
            // wait for all threads to complete
            int waitCount = prMaxSemaphoreValue;	// max number of waits
            while (waitCount > 0)
            {
                waitCount = prPendingFetches;
                for (int ix = 0; ix < prMaxSemaphoreValue; ix++)
                {
                    if (prThreads[ix] != null)
                    {
                        waitCount++;
                    }
                }
                Thread.Sleep(500);
            }
        }

        internal void FetchFeeds(RssFeeds p_feeds)
        {
            if (p_feeds != null)
            {
                for (int i = 0; i < p_feeds.Count; i++)
                {
                    if (p_feeds[i].Enabled)
                    {
                        // One thread starts per enabled feed, named after its URL; threads beyond
                        // the slot count wait in WaitForSemaphore.
                        FetcherThread ft = new FetcherThread(p_feeds[i]);
                        Thread fetcherThread = new Thread(new ThreadStart(ft.run));
                        fetcherThread.Name = "FF: " + p_feeds[i].URL;
                        Interlocked.Increment(ref prPendingFetches);
                        fetcherThread.Start();
                    }
                }
            }
        }

        private class FetcherThread
        {
            private RssFeed prFeed;
            
            internal FetcherThread(RssFeed p_feed)
            {
                prFeed = p_feed;
            }

            internal void run()
            {
                // start by waiting for semaphore is ready
                FeedFetcher.prFeedFetcher.WaitForSemaphore();


                // fetch the feed
                prFeed.Fetch();
                
                // release the mutex when you are finished
                FeedFetcher.prFeedFetcher.ReleaseSemaphore();
                Interlocked.Decrement(ref FeedFetcher.prFeedFetcher.prPendingFetches);


            }
        }
    }
}
