/*
 * Renders the default layout: the stylesheet and script are written beside the page, then
 * NewsInABox_default.html is filled into NewsInABox.html under p_userpath, and that path is
 * returned. The first feed supplies the top story, and its remaining items are dealt alternately
 * into two builders, leftCol and middleCol. These builders then carry over into the boxes of the
 * second and third feeds, each of which is split into a heading part and a rest part. Feeds from
 * position 3 fill the right column. Exceptions in the main try are logged, not thrown.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Web;
using QuameTix.Rss;

namespace QuameTix.Newsreader
{
	/// <summary>
	/// Summary for clsLayoutDefault.
	/// </summary>
	internal class clsLayout_Default : clsLayout
	{
		/// <summary>
		/// Renders the page.
		/// </summary>
		internal static string RenderLayout(string p_userpath, string p_apppath, AppData p_appData)
		{
			//CSS process
			ProcessCSS(frm1000Kilder.AppResources.getTemplate("NewsInABox_default.css"), p_userpath + "\\" + "NewsInABox_default.css");

			//JS process
			ProcessJS(frm1000Kilder.AppResources.getTemplate("NewsInABox_default.js"), p_userpath + "\\" + "NewsInABox_default.js");

			// process html
			string rFileName = p_userpath + "\\" + "NewsInABox.html";
			clsTemplate tpl = new clsTemplate();
			Stream LayoutStreamReader = null;
			FileStream LayoutStreamWriter = null;

			try
			{
				LayoutStreamReader = frm1000Kilder.AppResources.getTemplate("NewsInABox_default.html");
				if( File.Exists(rFileName) )
				{
					File.Delete( rFileName );
				}
                LayoutStreamWriter = File.Open(rFileName, FileMode.Create);

				//get the comm
				Commercial thisComm = p_appData.Commercials.getCurrentCommercial();
				//if user has specified it, enable the commercial spots
				if (thisComm != null && p_appData.ShowCommsBox)
				{
					tpl.AddReplacement("reklame","<DIV onMouseOver=\"dontShowContextMenu()\">" + "<DIV CLASS=feedTitle><p><B>" + frm1000Kilder.AppResources.getString("Commercial_Header")  + "</B></P></DIV><DIV CLASS=story><DIV CLASS=\"reklame-box\">\n" + thisComm.Data + "\n</DIV>\n</DIV>\n</DIV>\n");
				}

				if(p_appData.ShowHeader)
				{
					tpl.AddReplacement("header","<tr>\n<td colspan=4>\n<DIV class=topBorder>\n<table cellspacing=0 cellpadding=0 border=0 width=100%>\n<tr>\n<td height=38 class=notile  background=\"" + ApplicationPath + "grafik/NewsInABoxsytnp.png\">\n<div id=flttgt style=\"font-smooth:always;font-weight: bold;font-family:verdana;font-size:24px;color:white;position:relative;width:700;height:30;top:3;left:200;text-align:center;filter:blendTrans(duration=7)\"></div>\n</td>\n</tr>\n</table>\n</div>\n</td>\n</tr>");
				}
				tpl.AddReplacement("nyestefeeds", addNyesteFeeds(p_appData));


				Hashtable categoryFeeds = p_appData.categorizeFeeds();
				Hashtable usedCategories = p_appData.usedCategories(categoryFeeds);
				RssFeeds feeds = p_appData.enabledFeeds();
				// Fetched before count and outside the inner try. The same tables are reused for
				// every later getFeed, mouseOverTag and addRightCol call, so positions stay
				// consistent.
				RssFeed feed = getFeed(0,p_appData,categoryFeeds,usedCategories,feeds);

				int count = p_appData.getFeedCount(feeds,usedCategories);

				//Top story
				StringBuilder leftCol = new StringBuilder();
				StringBuilder middleCol = new StringBuilder();
				StringBuilder topStory = new StringBuilder();
				try
				{
					topStory.Append("<DIV ");
					topStory.Append(mouseOverTag(p_appData,0,usedCategories));
					topStory.Append(">\n");
					if(p_appData.SortByFeedOrCategory == AppData.SortByCategory)
					{
						addFeedTitleCompact(topStory,HttpUtility.HtmlEncode(feed.Category));
					}
					else
					{
						addFeedTitleLong(topStory,feed);
					}
					// This layout passes true as the last argument to addTopStory, addSubStory and
					// addSubSubStory, which the other layouts do not.
					addTopStory(p_appData,topStory,feed,true);
					// No substories follow in this box; the rest of feed 0 goes to the two column
					// builders below.
					topStory.Append("</DIV>\n");
					tpl.AddReplacement("topstory",topStory.ToString());

					//Left multiple
					middleCol.Append("<DIV ");
					middleCol.Append(mouseOverTag(p_appData,0,usedCategories));
					middleCol.Append(">");
					leftCol.Append("<DIV ");
					leftCol.Append(mouseOverTag(p_appData,0,usedCategories));
					leftCol.Append(">");
					//Drop first story because its counted as topstory
					for(int i=1;i<feed.Items.Count && i<p_appData.MaxNewsItemsInEachCategory;i++)
					{
						// Items alternate between columns. With 6 items and
						// MaxNewsItemsInEachCategory 6, items 1, 3 and 5 go to leftCol and items 2
						// and 4 go to middleCol.
						if(i%2 == 0)
						{
							addSubStory(p_appData,middleCol,feed,i,true);
						}
						else
						{
							addSubStory(p_appData,leftCol,feed,i,true);
						}
					}
					// Both builders are left open for further appending; nothing from them is sent
					// to the template here.
					middleCol.Append("</DIV>\n");
					leftCol.Append("</DIV>\n");
				}
				catch (System.Exception ex)
				{
					clsLog.debug(ex.Message + " - " + ex.StackTrace);
				}

				//Write left col 1st part
				try
				{
					// Needs a second feed. leftCol is not cleared first, so feed 0's odd items go
					// out in mainstories1 ahead of feed 1's heading.
					if(count > 1)
					{
						feed = getFeed(1,p_appData,categoryFeeds,usedCategories,feeds);
						leftCol.Append("<DIV ");
						leftCol.Append(mouseOverTag(p_appData,1,usedCategories));
						leftCol.Append(">");
						if(p_appData.SortByFeedOrCategory == AppData.SortByCategory)
						{
							addFeedTitleCompact(leftCol,HttpUtility.HtmlEncode(feed.Category));
						}
						else
						{
							addFeedTitleLong(leftCol,feed);
						}
						// Only item 0 of feed 1 is shown as a substory here; the check skips it
						// when the feed has no items.
						if(feed.Items.Count > 0)
						{
							addSubStory(p_appData,leftCol,feed,0,true);
						}
						leftCol.Append("</DIV>\n<HR>\n");
						tpl.AddReplacement("mainstories1",leftCol.ToString());

						//Left col 2nd part
						leftCol.Remove(0,leftCol.Length);
						leftCol.Append("<DIV ");
						leftCol.Append(mouseOverTag(p_appData,1,usedCategories));
						leftCol.Append(">");
						// Items from 1 onward of feed 1 are drawn with addSubSubStory, up to
						// MaxNewsItemsInEachCategory.
						for(int i=1;i<feed.Items.Count && i < p_appData.MaxNewsItemsInEachCategory;i++)
						{
							addSubSubStory(p_appData,leftCol,feed,i,true);
						}
						leftCol.Append("</DIV>\n");
						tpl.AddReplacement("mainstories2",leftCol.ToString());
					}
				}
				catch (System.Exception ex)
				{
					clsLog.debug(ex.Message + " - " + ex.StackTrace);
				}

				//Write middle col 1st part
				try
				{
					// Needs a third feed; middleCol still holds feed 0's even items, which lead
					// mainstories3.
					if(count >= 3)
					{
						feed = getFeed(2,p_appData,categoryFeeds,usedCategories,feeds);
						middleCol.Append("<DIV ");
						middleCol.Append(mouseOverTag(p_appData,2,usedCategories));
						middleCol.Append(">");
						if(p_appData.SortByFeedOrCategory == AppData.SortByCategory)
						{
							addFeedTitleCompact(middleCol,HttpUtility.HtmlEncode(feed.Category));
						}
						else
						{
							addFeedTitleLong(middleCol,feed);
						}
						//Freakishly the feed had zero items
						//causing a AOR in the next habit
						if(feed.Items.Count > 0)
						{
							addSubStory(p_appData,middleCol,feed,0,true);
						}
						middleCol.Append("</DIV>\n<HR>\n");
						tpl.AddReplacement("mainstories3",middleCol.ToString());

						//Middle col 2nd part
						middleCol.Remove(0,middleCol.Length);
						middleCol.Append("<DIV ");
						middleCol.Append(mouseOverTag(p_appData,2,usedCategories));
						middleCol.Append(">");
						for(int i=1;i<feed.Items.Count && i < p_appData.MaxNewsItemsInEachCategory;i++)
						{
							addSubSubStory(p_appData,middleCol,feed,i,true);
						}
						middleCol.Append("</DIV>\n");
						tpl.AddReplacement("mainstories4",middleCol.ToString());
					}
				}
				catch (System.Exception ex)
				{
					clsLog.debug(ex.Message + " - " + ex.StackTrace);
				}

				// clean up
				feed = null;

				//Write the right column
				try
				{
					// Positions 0 to 2 are used above, so the right column starts at position 3
					// and needs a fourth feed.
					if(count >= 4)
					{
						String tempstr = addRightCol(p_appData,3,categoryFeeds,usedCategories,feeds);
						tpl.AddReplacement("rightcol",tempstr);
					}
				}
				catch (System.Exception ex)
				{
					clsLog.debug(ex.Message + " - " + ex.StackTrace);
				}

				//Add application path
				tpl.AddReplacement("app-path", ApplicationPath);

				// process it all
				tpl.ProcessFile(LayoutStreamReader, LayoutStreamWriter);

				// clean up
				tpl.Dispose();
				tpl = null;
				// Reached only when ProcessFile returned; an exception earlier goes straight to
				// the outer catch.
				if (categoryFeeds != null) 
				{
					categoryFeeds.Clear();
					categoryFeeds = null;
				}
				if (usedCategories != null) 
				{
					usedCategories.Clear();
					usedCategories = null;
				}

			}
			catch (System.Exception ex)
			{
				// After logging, the finally block closes both streams, and the path of a possibly
				// incomplete file is still returned.
				clsLog.debug(ex.Message + " - " + ex.StackTrace);
			}
			finally
			{
				if(LayoutStreamReader != null)
				{
					LayoutStreamReader.Close();
					LayoutStreamReader = null;
				}

				if(LayoutStreamWriter != null)
				{
                    LayoutStreamWriter.Flush();
                    LayoutStreamWriter.Close();
					LayoutStreamWriter = null;
				}
			}

			return rFileName;
		}
	}
}
