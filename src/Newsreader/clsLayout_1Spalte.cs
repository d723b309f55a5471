/*
 * Writes the shared stylesheet and script next to the page, then fills the one-column HTML
 * template into NewsInABox.html under p_userpath and returns that path. Text for each template
 * placeholder is collected in a clsTemplate first, and ProcessFile then copies the template with
 * those replacements into the output stream. The first feed from getFeed fills the top story, and
 * the feeds from position 1 on go to the right column. Exceptions raised while building the page
 * are logged through clsLog.debug and swallowed, so the path comes back even when the file is
 * empty or incomplete.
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
	/// Summary for clsLayout_1Spalte.
	/// </summary>
	internal class clsLayout_1Spalte : clsLayout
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
			System.IO.Stream LayoutStreamReader = null;
			FileStream LayoutStreamWriter = null;

			try
			{
				LayoutStreamReader = frm1000Kilder.AppResources.getTemplate("NewsInABox_1spalte.html");
				if( File.Exists(rFileName) )
				{
					// The output name is fixed, so each render replaces the page written by the
					// previous one.
					File.Delete( rFileName );
				}
                LayoutStreamWriter = File.Open(rFileName, FileMode.Create);

				//get the comm
				Commercial thisComm = p_appData.Commercials.getCurrentCommercial();
				//if user has specified it, enable the commercial spots
				if (thisComm != null && p_appData.ShowCommsBox)
				{
					// The commercial's Data is concatenated without encoding, so whatever markup
					// it holds is placed in the page as is.
					tpl.AddReplacement("reklame","<DIV onMouseOver=\"dontShowContextMenu()\">" + "<DIV CLASS=feedTitle><p><B>" + frm1000Kilder.AppResources.getString("Commercial_Header")  + "</B></P></DIV><DIV CLASS=story><DIV CLASS=\"reklame-box\">\n" + thisComm.Data + "\n</DIV>\n</DIV>\n</DIV>\n");
				}

				if (p_appData.ShowHeader)
				{
					tpl.AddReplacement("header","<tr>\n<td colspan=4>\n<DIV class=topBorder>\n<table cellspacing=0 cellpadding=0 border=0 width=100%>\n<tr>\n<td height=38 class=notile  background=\"" + ApplicationPath + "grafik/NewsInABoxsytnp.png\">\n<div id=flttgt style=\"font-smooth:always;font-weight: bold;font-family:verdana;font-size:24px;color:white;position:relative;width:700;height:30;top:3;left:200;text-align:center;filter:blendTrans(duration=7)\"></div>\n</td>\n</tr>\n</table>\n</div>\n</td>\n</tr>");
				}
				tpl.AddReplacement("nyestefeeds", addNyesteFeeds(p_appData));

				Hashtable categoryFeeds = p_appData.categorizeFeeds();
				Hashtable usedCategories = p_appData.usedCategories(categoryFeeds);
				RssFeeds feeds = p_appData.enabledFeeds();
				// categoryFeeds, usedCategories and feeds are passed unchanged to getFeed,
				// mouseOverTag and addRightCol, so a position such as 0 names the same feed in
				// each call.
				RssFeed feed = getFeed(0,p_appData,categoryFeeds,usedCategories,feeds);

				int count = p_appData.getFeedCount(feeds,usedCategories);

				//Top story
				StringBuilder temp = new StringBuilder();
				try
				{
					temp.Append("<DIV ");
					temp.Append(mouseOverTag(p_appData,0,usedCategories));
					temp.Append(">\n");
					if(p_appData.SortByFeedOrCategory == AppData.SortByCategory)
					{
						addFeedTitleCompact(temp,HttpUtility.HtmlEncode(feed.Category));
					}
					else
					{
						addFeedTitleLong(temp,feed);
					}
					addTopStory(p_appData,temp,feed);
					temp.Append("<hr>\n");
					// Starts at 1 because addTopStory has written item 0. With 8 items and
					// MaxNewsItemsInEachCategory 5, items 1 to 4 are added, so the box shows five
					// items in total.
					for(int i=1;i<feed.Items.Count && i < p_appData.MaxNewsItemsInEachCategory;i++)
					{
						addSubStory(p_appData,temp,feed,i);
					}
					temp.Append("</DIV>\n");
					tpl.AddReplacement("topstory",temp.ToString());
				}
				catch (System.Exception ex)
				{
					// A failure in this block only leaves the topstory placeholder without
					// replacement; rendering goes on with the right column.
					clsLog.debug(ex.Message + " - " + ex.StackTrace);
				}
				feed = null;

				//Write the right column
				try
				{
					// Position 0 is used by the top story, so the right column needs at least a
					// second feed and starts at position 1.
					if(count >= 2)
					{
						String tempstr = addRightCol(p_appData,1,categoryFeeds,usedCategories,feeds);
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
				// This cleanup runs only when ProcessFile returned normally; an exception above
				// skips it and goes straight to the outer catch.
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
				// The method still returns rFileName after this, so the file at that path may be
				// empty or only partly written.
				clsLog.debug(ex.Message + System.Environment.NewLine + ex.StackTrace);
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
                    // Runs on every path, so both streams are closed even after a failure; Flush
                    // pushes buffered output to the file before the close.
                    LayoutStreamWriter.Flush();
                    LayoutStreamWriter.Close();
					LayoutStreamWriter = null;
				}
			}

			return rFileName;
		}
	}
}
