/*
 * Renders the headline layout: the stylesheet and script are written beside the page, then
 * NewsInABox_overskrifter.html is filled into NewsInABox.html under p_userpath, and that path is
 * returned. The first two feeds become mainstories0 and mainstories1, each a list of headline rows
 * rather than story blocks, and feeds from position 2 fill the right column. Each row shows the
 * item title as a clickable heading that calls showNews with the item link, carries a shortened
 * description as its tooltip, and switches its CSS class from row to row. Errors in the main try
 * are logged through clsLog.debug, not thrown.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using QuameTix.Rss;
using System.Web;

namespace QuameTix.Newsreader
{
	/// <summary>
	/// Summary for clsLayout_Overskrifter.
	/// </summary>
	internal class clsLayout_Overskrifter : clsLayout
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
				LayoutStreamReader = frm1000Kilder.AppResources.getTemplate("NewsInABox_overskrifter.html");
				if( File.Exists(rFileName) )
				{
					File.Delete( rFileName );
				}
				LayoutStreamWriter = File.Open( rFileName, FileMode.Create );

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
				int count = p_appData.getFeedCount(feeds,usedCategories);

				// Two boxes at most; with count 1, only mainstories0 is set.
				for(int i=0;i<2 && i < count;i++)
				{
					try{
						StringBuilder temp = new StringBuilder();
						RssFeed feed = getFeed(i,p_appData,categoryFeeds,usedCategories,feeds);
						//if feed is not empty..
						if(feed != null)
						{
							temp.Append("<DIV ");
							temp.Append(mouseOverTag(p_appData,i,usedCategories));
							temp.Append(">\n");
							if(p_appData.SortByFeedOrCategory == AppData.SortByCategory)
							{
								addFeedTitleCompact(temp,HttpUtility.HtmlEncode(feed.Category));
							}
							else
							{
								addFeedTitleLong(temp,feed);
							}
							// Reset for each feed, so every box starts with an "odd" row;
							// setRowClass supplies the class for each following row.
							string rowClass = "odd";
							for(int j=0;j<feed.Items.Count && j<p_appData.MaxNewsItemsInEachCategory;j++)
							{
								//Limit length of description word used as the title attiribute
								String description = feed.Items[j].Description;
								// The cut is made on the raw text, before FixTitle, so the escaped
								// tooltip can be longer than 250 characters. A 400-character
								// description keeps its first 250.
								if(description.Length > 250)
								{
									description = description.Substring(0,250);
								}
								//Escape all the nasty chars
								description = FixTitle(description);
								temp.Append("<DIV CLASS=\"");
								temp.Append(rowClass);
								temp.Append("\" TITLE=\"");
								temp.Append(description);
								temp.Append("\">\n");
								temp.Append("<SPAN CLASS=clickableHeading OnClick=\"showNews('");
								// The link sits in a JavaScript string inside an HTML attribute,
								// so it is JavaScript-escaped first and then HTML-encoded; the
								// browser removes the HTML layer before the script sees the
								// string.
								temp.Append(HttpUtility.HtmlEncode(HttpUtility.JavaScriptStringEncode(feed.Items[j].Link)));
								temp.Append("');\">");
								// HTML-encoding keeps the title's text from adding markup to the
								// row.
								temp.Append(HttpUtility.HtmlEncode(feed.Items[j].Title));
								temp.Append("</SPAN>\n");
								// In category mode one box mixes items from several feeds, so each
								// item's own feed title is added in brackets when it is not empty.
								if(p_appData.SortByFeedOrCategory == AppData.SortByCategory && feed.Items[j].FeedTitle != null && feed.Items[j].FeedTitle.Length > 0)
								{
									temp.Append(" <SPAN CLASS=\"kildeangivelse\">"+ " (" + HttpUtility.HtmlEncode(feed.Items[j].FeedTitle) + ")");
								}
								temp.Append("</SPAN></DIV>\n");
								//Write another classname
								rowClass = setRowClass(rowClass);
							}
							// clean up
							feed = null;
							temp.Append("</DIV>\n");
						}
						// Outside the null check, so a null feed gives its placeholder an empty
						// string.
						tpl.AddReplacement("mainstories"+i.ToString(),temp.ToString());
					}
					catch (System.Exception ex)
					{
						clsLog.debug(ex.Message + " - " + ex.StackTrace);
					}
				}


				//Write the right column
				try
				{
					// Positions 0 and 1 are used by the main boxes, so the right column needs a
					// third feed and starts at position 2.
					if(count >= 3)
					{
						String tempstr = addRightCol(p_appData,2,categoryFeeds,usedCategories,feeds);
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
				// The tables are cleared only after ProcessFile returned; an earlier exception
				// skips this and goes to the outer catch.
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
				// The error is only logged; rFileName is returned anyway, and the finally block
				// closes the streams.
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
					// Flush before Close writes any buffered output from ProcessFile to the file.
					LayoutStreamWriter.Flush();
					LayoutStreamWriter.Close();
					LayoutStreamWriter = null;
				}
			}

			return rFileName;
		}
	}
}
