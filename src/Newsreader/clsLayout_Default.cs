using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Web;
using QuameTix.Logging;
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
				RssFeed feed = getFeed(0,p_appData,categoryFeeds,usedCategories,feeds);

				int count = p_appData.getFeedCount(feeds,usedCategories);

				//Top story
				StringBuilder temp = new StringBuilder();
				StringBuilder temp2 = new StringBuilder();
				StringBuilder temp3 = new StringBuilder();
				try
				{
					temp3.Append("<DIV ");
					temp3.Append(mouseOverTag(p_appData,0,usedCategories));
					temp3.Append(">\n");
					if(p_appData.SortByFeedOrCategory == AppData.SortByCategory)
					{
						addFeedTitleCompact(temp3,HttpUtility.HtmlEncode(feed.Category));
					}
					else
					{
						addFeedTitleLong(temp3,feed);
					}
					addTopStory(p_appData,temp3,feed,true);
					temp3.Append("</DIV>\n");
					tpl.AddReplacement("topstory",temp3.ToString());

					//Left multiple
					temp2.Append("<DIV ");
					temp2.Append(mouseOverTag(p_appData,0,usedCategories));
					temp2.Append(">");
					temp.Append("<DIV ");
					temp.Append(mouseOverTag(p_appData,0,usedCategories));
					temp.Append(">");
					//Drop first story because its counted as topstory
					for(int i=1;i<feed.Items.Count && i<p_appData.MaxNewsItemsInEachCategory;i++)
					{
						if(i%2 == 0)
						{
							addSubStory(p_appData,temp2,feed,i,true);
						}
						else
						{
							addSubStory(p_appData,temp,feed,i,true);
						}
					}
					temp2.Append("</DIV>\n");
					temp.Append("</DIV>\n");
				}
				catch (System.Exception ex)
				{
					clsLog.debug(ex.Message + " - " + ex.StackTrace);
				}

				//Write left col 1st part
				try
				{
					if(count > 1)
					{
						feed = getFeed(1,p_appData,categoryFeeds,usedCategories,feeds);
						temp.Append("<DIV ");
						temp.Append(mouseOverTag(p_appData,1,usedCategories));
						temp.Append(">");
						if(p_appData.SortByFeedOrCategory == AppData.SortByCategory)
						{
							addFeedTitleCompact(temp,HttpUtility.HtmlEncode(feed.Category));
						}
						else
						{
							addFeedTitleLong(temp,feed);
						}
						if(feed.Items.Count > 0)
						{
							addSubStory(p_appData,temp,feed,0,true);
						}
						temp.Append("</DIV>\n<HR>\n");
						tpl.AddReplacement("mainstories1",temp.ToString());

						//Left col 2nd part
						temp.Remove(0,temp.Length);
						temp.Append("<DIV ");
						temp.Append(mouseOverTag(p_appData,1,usedCategories));
						temp.Append(">");
						for(int i=1;i<feed.Items.Count && i < p_appData.MaxNewsItemsInEachCategory;i++)
						{
							addSubSubStory(p_appData,temp,feed,i,true);
						}
						temp.Append("</DIV>\n");
						tpl.AddReplacement("mainstories2",temp.ToString());
					}
				}
				catch (System.Exception ex)
				{
					clsLog.debug(ex.Message + " - " + ex.StackTrace);
				}

				//Write right col 1st part
				try
				{
					if(count >= 3)
					{
						feed = getFeed(2,p_appData,categoryFeeds,usedCategories,feeds);
						temp2.Append("<DIV ");
						temp2.Append(mouseOverTag(p_appData,2,usedCategories));
						temp2.Append(">");
						if(p_appData.SortByFeedOrCategory == AppData.SortByCategory)
						{
							addFeedTitleCompact(temp2,HttpUtility.HtmlEncode(feed.Category));
						}
						else
						{
							addFeedTitleLong(temp2,feed);
						}
						//Freakishly the feed had zero items
						//causing a AOR in the next habit
						if(feed.Items.Count > 0)
						{
							addSubStory(p_appData,temp2,feed,0,true);
						}
						temp2.Append("</DIV>\n<HR>\n");
						tpl.AddReplacement("mainstories3",temp2.ToString());

						//Right col 2nd part
						temp2.Remove(0,temp2.Length);
						temp2.Append("<DIV ");
						temp2.Append(mouseOverTag(p_appData,2,usedCategories));
						temp2.Append(">");
						for(int i=1;i<feed.Items.Count && i < p_appData.MaxNewsItemsInEachCategory;i++)
						{
							addSubSubStory(p_appData,temp2,feed,i,true);
						}
						temp2.Append("</DIV>\n");
						tpl.AddReplacement("mainstories4",temp2.ToString());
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
