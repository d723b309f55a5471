using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using QuameTix.Rss;

namespace QuameTix.Newsreader
{
	/// <summary>
	/// Summary description for clsLayout.
	/// </summary>
	internal class clsLayout : clsConstants
	{
		internal static readonly string ApplicationPath = Form1000Kilder.ApplicationPath;
		
		internal const string NewArticleAnchor = "#newfeed";
        
        protected const int coMaxImageWidth = 200;

        

		protected clsLayout()
		{
			
		}


		/// <summary>
		/// Generate the mouse over event - OnMouseover.
		/// </summary>
		/// <param name="p_appData">An instance of the AppData object</param>
		/// <param name="p_feed">A unique identifier for the current feed - this may not be the index of the feed</param>
		/// <param name="p_usedcategories">All the categories used in the current feed list</param>
		/// <returns>The OnMouseOver event</returns>
		protected static string mouseOverTag(AppData p_appData, int p_feed, Hashtable p_usedcategories)
		{
			string tag = "";

			if (p_appData.SortByFeedOrCategory == AppData.SortByCategory)
			{
				// Create an array list containing used categories
				ArrayList cats = new ArrayList();
				bool testNoCat = false;
				for (int cnt=0;cnt<p_appData.Categories.Count;cnt++)
				{
					if (p_appData.Categories[cnt].Name != null)
					{
						if (!testNoCat && String.Compare(p_appData.Categories[cnt].Name, AppData.UnknownCategory)==0)
						{
							testNoCat = true;
						}
						if (p_usedcategories.ContainsKey(p_appData.Categories[cnt].Name))
						{
							cats.Add(cnt);
						}
					}
				}
				// getFeed adds the unknown category when the list lacks it; its box takes the
				// index after the list.
				if (!testNoCat)
				{
					cats.Add(p_appData.Categories.Count);
				}
				// Get the correct tag
				tag = "onMouseOver=\"setFeedID(" + cats[p_feed].ToString() + ")\"";
			}
			else
			{
				tag = "onMouseOver=\"setFeedID(" + p_feed.ToString() + ")\"";
			}
			return tag;
		}

		protected static string setRowClass(string p_rowclass)
		{
			switch (p_rowclass)
			{
				case "odd": return("even"); 
				case "even": return("odd"); 

				case "newodd": return("neweven"); 
				case "neweven": return("newodd"); 

				default: return("odd");
			}
		}
		private static string formatDate (RssItem p_item)
		{
			return formatDate(p_item, null);
		}
		private static string formatDate (RssItem p_item, string p_cssclass)
		{
			string retVal = "";
			// <DIV class="dato"></DIV>
			string tagstart = "";
			if (p_cssclass != null)
			{
				tagstart = " class="+p_cssclass;
			}
			else
			{
				tagstart = " class=dato";
			}
			
			if (p_item.PubDate != DateTime.MinValue)
			{
				retVal += "<DIV" + tagstart +">" + p_item.PubDate.ToString(AppDateTimeFormat) + "</DIV>\n";
			}
			else if (p_item.dcDate != DateTime.MinValue)
			{
				retVal += "<DIV" + tagstart +">" + p_item.dcDate.ToString(AppDateTimeFormat) + "</DIV>\n";
			}
			else
			{
				retVal += "<DIV" + tagstart +">" + p_item.TimeStamp.ToString(AppDateTimeFormat) + "</DIV>\n";
			}
			return retVal;
		}




		/// <summary>
		/// Render news using the specified layout.
		/// </summary>
		/// <param name="p_layout">Id of the layout to use - see constants</param>
		/// <param name="p_userpath">Path to users appdata directory</param>
		/// <param name="p_apppath">Path to application</param>
		/// <param name="p_appData">The application data structure containing all settings</param>
		/// <returns></returns>
		internal static string RenderLayout(int p_layout, string p_userpath, string p_apppath, AppData p_appData)
		{
			string retVal = null;
			switch(p_layout)
			{
				case 1 :
					retVal = clsLayout_Default.RenderLayout(p_userpath, p_apppath, p_appData);
					break;
				case 2 :
					retVal = clsLayout_5Spalter.RenderLayout(p_userpath, p_apppath, p_appData);
					break;
				case 3 :
					retVal = clsLayout_1Spalte.RenderLayout(p_userpath, p_apppath, p_appData);
					break;
				case 4 :
					retVal = clsLayout_3Spalter.RenderLayout(p_userpath, p_apppath, p_appData);
					break;
				case 5 :
					retVal = clsLayout_Overskrifter.RenderLayout(p_userpath, p_apppath, p_appData);
					break;
				default :
					retVal = clsLayout_Default.RenderLayout(p_userpath, p_apppath, p_appData);
					break;
			}
			return retVal;
		}



		protected static void ProcessCSS(Stream p_inputfile, string p_outputfilename)
		{
			processFile(p_inputfile, p_outputfilename);
		}

		protected static void ProcessJS(Stream p_inputfile, string p_outputfilename)
		{
			processFile(p_inputfile, p_outputfilename);
		}

		private static void processFile(Stream p_inputfile, string p_outputfilename)
		{
			FileStream fs = null;
			try
			{
				clsTemplate template = new clsTemplate();

				// Remove the old file
				if (File.Exists(p_outputfilename))
				{
					File.Delete(p_outputfilename);
				}

				// Open the new file
				fs = File.Open(p_outputfilename, FileMode.CreateNew, FileAccess.Write);

				// Add application path scheme
				template.AddReplacement("app-path", ApplicationPath);

				// process the file and fill our stream
				template.ProcessFile(p_inputfile, fs);
			}
			catch (Exception err)
			{
				clsLog.debug(err.Message + " - " + err.StackTrace);
			}
			finally
			{
				if (fs != null)
				{
					fs.Flush();
					fs.Close();
					fs=null;
				}
			}
		}

		/// <summary>
		/// Get the correct feed depending on the current sorting order
		/// </summary>
		/// <param name="p_feedNo">The identifier for the feed</param>
		/// <param name="p_appData">An instance of the Appdata object</param>
		/// <param name="p_categorizedFeeds">Feeds organized by category</param>
		/// <param name="p_usedCategories">All used categories</param>
		/// <param name="p_enabledFeeds">The a collection of all enabled feeds</param>
		/// <returns>A RssFeed object containing</returns>
		protected static RssFeed getFeed(int p_feedNo, AppData p_appData, Hashtable p_categorizedFeeds, Hashtable p_usedCategories, RssFeeds p_enabledFeeds)
		{
			RssFeed feed = null;
			if (p_appData.SortByFeedOrCategory == AppData.SortByCategory && p_categorizedFeeds != null)
			{
				ArrayList cats = new ArrayList();
				bool testNoCat = false;
				for (int cnt=0;cnt<p_appData.Categories.Count;cnt++)
				{
					if (p_appData.Categories[cnt].Name != null)
					{
						if (!testNoCat && String.Compare(p_appData.Categories[cnt].Name, AppData.UnknownCategory)==0)
						{
							testNoCat = true;
						}
						if (p_usedCategories.ContainsKey(p_appData.Categories[cnt].Name))
						{
							cats.Add(p_appData.Categories[cnt].Name);
					
						}
					}
				}
				if (!testNoCat)
				{
					cats.Add(AppData.UnknownCategory);
				}
				
				if (p_feedNo < cats.Count)
				{
					feed = (RssFeed) p_categorizedFeeds[cats[p_feedNo].ToString()];
				}
				else
				{
					feed = null;
				}
			}
			else
			{
				if (p_feedNo < p_enabledFeeds.Count)
				{
					feed = p_enabledFeeds[p_feedNo];
				}
				else
				{
					feed = null;
				}
			}
			return feed;
		}


		/// <summary>
		/// Render the longnames for a feed.
		/// </summary>
		/// <param name="p_sb">A StringBuilder containing the HTML</param>
		/// <param name="p_feed">An RssFeed object with information about the feed</param>
		protected static void addFeedTitleLong(StringBuilder p_sb, RssFeed p_feed)
		{
			if (p_feed != null)
			{
				p_sb.Append("<DIV CLASS=ItemFeedTitle>\n");
				if (p_feed.ImageURL != null && p_feed.ImageURL.Length > 0)
				{
					bool hasWidth = (p_feed.ImageWidth != null && p_feed.ImageWidth.Length > 0);
					p_sb.Append("<img src=\"");
					p_sb.Append(attributeText(p_feed.ImageURL));
					p_sb.Append("\" border=\"0\"");
					if (hasWidth)
					{
						p_sb.Append(" width=\"");
						p_sb.Append(attributeText(p_feed.ImageWidth));
						p_sb.Append("\"");
					}
					if (p_feed.ImageHeight != null && p_feed.ImageHeight.Length > 0)
					{
						p_sb.Append(" height=\"");
						p_sb.Append(attributeText(p_feed.ImageHeight));
						p_sb.Append("\"");
					}
					if (p_feed.ImageTitle != null && p_feed.ImageTitle.Length > 0)
					{
						string titleAttr = FixTitle(p_feed.ImageTitle);
						if (titleAttr.Length > 0)
						{
							p_sb.Append(" title=\"");
							p_sb.Append(titleAttr);
							p_sb.Append("\"");
						}
					}
					p_sb.Append(" align=left>");
				}
				p_sb.Append("<b>");
				p_sb.Append(htmlText(p_feed.Title));
				p_sb.Append("</b>");
				if (p_feed.Description != null && p_feed.Description.Length > 0)
				{
					p_sb.Append(" - ");
					p_sb.Append(CorrectDescription(p_feed.Description));
				}
				p_sb.Append("<br>\n");
				p_sb.Append("<SPAN CLASS=clickableHeading OnClick=\"showNews('");
				p_sb.Append(scriptArg(p_feed.Link));
				p_sb.Append("');\">");
				p_sb.Append(htmlText(p_feed.Link));
				p_sb.Append("</SPAN>\n");
				p_sb.Append("</div>\n");
			}
		}
		
		/// <summary>
		/// Render the shortname for a feed.
		/// </summary>
		/// <param name="p_sb"></param>
		/// <param name="p_title"></param>
		protected static void addFeedTitleCompact(StringBuilder p_sb, string p_title)
		{
			addFeedTitleCompact(p_sb, p_title, false);
		}

		/// <summary>
		/// Render the shortname for a feed.
		/// </summary>
		/// <param name="p_sb">A StringBuilder containing the HTML</param>
		/// <param name="p_title">The title of the feed</param>
		/// <param name="p_rightCol">Set to true when rendering the RightCol layout</param>
		private static void addFeedTitleCompact(StringBuilder p_sb, string p_title, bool p_rightCol)
		{
			if (!p_rightCol)
			{
				p_sb.Append("<DIV CLASS=feedTitle><P><B><NOBR>");
			}
			else
			{
				p_sb.Append("<DIV CLASS=feedTitleRight><P><B><NOBR>");
			}
			p_sb.Append(p_title);
			p_sb.Append("</NOBR></B></P></DIV>\n");
		}

		/// <summary>
		/// Add the search field in the right side of the screen
		/// </summary>
		/// <param name="p_appData">The Appdata object holding the current information</param>
		/// <returns>The "search" area as a string containing the needed HTML and JavaScript</returns>
		protected static string addNyesteFeeds(AppData p_appData)
		{
			StringBuilder stringBuilder = new StringBuilder();
			if (p_appData != null)
			{
				string rowClass = "odd";

				stringBuilder.Append("<DIV onMouseOver=\"dontShowContextMenu()\">");
				// Add search-field
				stringBuilder.Append("<DIV CLASS=\"feedTitleRight\"><P><B>"); 
				stringBuilder.Append(frm1000Kilder.AppResources.getString("clsLayout_FindFeeds"));
				stringBuilder.Append("</B></P></DIV>\n");
				stringBuilder.Append("<DIV CLASS=ItemFeedTitle><P><NOBR><A HREF=\"");
				stringBuilder.Append(ApplicationName);
				stringBuilder.Append(".html?action=showurl&url=http://www.overskrift.dk\">");
				stringBuilder.Append(frm1000Kilder.AppResources.getString("clsLayout_SearchOverskriftDK"));
				stringBuilder.Append("</A></P></NOBR></DIV>\n");
				stringBuilder.Append("<DIV CLASS=story>\n");
				
                stringBuilder.Append("<DIV CLASS=\"nyestefeed-box\"><CENTER>");
				stringBuilder.Append("<NOBR><FORM STYLE=\"margin-bottom:0;margin-top:0\" ACTION=\"");
				stringBuilder.Append(ApplicationName);
				stringBuilder.Append(".html\" METHOD=\"get\">\n");
				stringBuilder.Append("<INPUT TYPE=\"hidden\" NAME=\"action\" VALUE=\"formsubmit\">\n");
				stringBuilder.Append("<INPUT TYPE=\"hidden\" NAME=\"url\" VALUE=\"http://www.overskrift.dk/searchresult.asp\">\n");
				stringBuilder.Append("<INPUT TYPE=\"text\" NAME=\"qfs\" VALUE=\"\" size=\"15\" class=\"odk_textBox\" />\n");
				stringBuilder.Append("<INPUT TYPE=\"submit\" NAME=\"submit\" VALUE=\" ");
				stringBuilder.Append(frm1000Kilder.AppResources.getString("clsLayout_Search"));
				stringBuilder.Append(" \" />\n</FORM></NOBR></CENTER>\n</DIV>\n</DIV>\n");
				stringBuilder.Append("<DIV CLASS=\"ItemFeedTitle\"><P><NOBR><A HREF=\"NewsInABox.html?action=showurl&url=http://www.overskrift.dk\">");
				stringBuilder.Append(frm1000Kilder.AppResources.getString("clsLayout_NewFeedsFromOdk"));
				stringBuilder.Append("</A></NOBR></P></DIV>\n");
				stringBuilder.Append("<DIV CLASS=\"story\"><DIV CLASS=\"nyestefeed-box\">");

				for (int cnt=0;cnt<p_appData.OverskriftDKFeeds.Count;cnt++)
				{
					for (int feedcnt=0;feedcnt<p_appData.OverskriftDKFeeds[cnt].Items.Count && feedcnt<10;feedcnt++)
					{
						string title = p_appData.OverskriftDKFeeds[cnt].Items[feedcnt].Description;
						if (title.Length > 250)
						{
							title = title.Substring(0, 250);
						}
						title = FixTitle(title);
						stringBuilder.Append("<DIV CLASS=\"");
						stringBuilder.Append(rowClass);
						stringBuilder.Append("\"");
						if (title.Length > 0)
						{
							stringBuilder.Append(" title=\"");
							stringBuilder.Append(title);
							stringBuilder.Append("\"");
						}
						stringBuilder.Append(">\n"); 
						stringBuilder.Append("<SPAN CLASS=clickableHeading OnClick=\"showNews('");
						stringBuilder.Append(scriptArg(p_appData.OverskriftDKFeeds[cnt].Items[feedcnt].Link));
						stringBuilder.Append("');\">");
						stringBuilder.Append(htmlText(p_appData.OverskriftDKFeeds[cnt].Items[feedcnt].Title));
						stringBuilder.Append("</SPAN>\n</DIV>\n");							
						rowClass = setRowClass(rowClass);
					}
				}
				stringBuilder.Append("\n</DIV>\n</DIV>\n</DIV>\n");
			}
			return stringBuilder.ToString();
		}
		
		/// <summary>
		/// Generate the right side of the page - all news that will not fit in the middle area are added here.
		/// </summary>
		/// <param name="p_appData">The Appdata object holding the current information</param>
		/// <param name="p_startFeed">The first feed to add</param>
		/// <param name="p_categorizedFeeds">Hashtable containing the feeds organized by category</param>
		/// <param name="p_usedCategories">A Hashtable with all the categories that are used</param>
		/// <param name="p_enabledFeeds">A list of all enabled feeds</param>
		/// <returns>HTML and JavaScript to render the right col</returns>
		protected static string addRightCol(AppData p_appData, int p_startFeed, Hashtable p_categorizedFeeds, Hashtable p_usedCategories, RssFeeds p_enabledFeeds)
		{
			string rowClass = "odd";

			string rightCol = null;		

			StringBuilder sb = new StringBuilder();

			int feedcount = p_appData.getFeedCount(p_enabledFeeds, p_usedCategories);
			for (int cnt=p_startFeed;cnt<feedcount;cnt++)
			{
				RssFeed feed = getFeed(cnt, p_appData, p_categorizedFeeds, p_usedCategories, p_enabledFeeds);

				if (feed != null)
				{
					rowClass = "odd";
					sb.Append("<DIV ");
					sb.Append(mouseOverTag(p_appData, cnt, p_usedCategories));
					sb.Append(">");

					if (p_appData.SortByFeedOrCategory == AppData.SortByCategory)
					{
						if (feed.Category != null && feed.Category.Length > 0)
						{
							addFeedTitleCompact(sb, System.Web.HttpUtility.HtmlEncode(feed.Category), true);
						}
						else
						{
							addFeedTitleCompact(sb, AppData.UnknownCategory, true);
						}
					}
					else
					{
						addFeedTitleCompact(sb, htmlText(feed.Title), true);
					}
					sb.Append("<div class=story>\n<div class=rightcol-box>\n");
					for (int cnt2=0;cnt2<feed.Items.Count && cnt2<p_appData.MaxNewsItemsInEachCategory;cnt2++)
					{
						string title = feed.Items[cnt2].Description;
						
						if (feed.Items[cnt2].FetchedCount <= AppData.NewArticle)
						{
							if (rowClass.Equals("odd"))
							{
								rowClass = "newodd";
							}
							else if (rowClass.Equals("even"))
							{
								rowClass = "neweven";
							}
						}
						else
						{
							if (rowClass.Equals("newodd"))
							{
								rowClass = "odd";
							}
							else if (rowClass.Equals("neweven"))
							{
								rowClass = "even";
							}
						}

						if (title.Length > 250)
						{
							title = title.Substring(0, 250);
						}
						title = FixTitle(title);
						if (rowClass.StartsWith("new"))
						{
							sb.Append("<a name=\"");
							sb.Append(NewArticleAnchor);
							sb.Append("\"></a>");
						}
						sb.Append("<DIV CLASS=\"");
						sb.Append(rowClass);
						sb.Append("\"");
						if (title.Length > 0)
						{
							sb.Append(" TITLE=\"");
							sb.Append(title);
							sb.Append("\"");
						}
						sb.Append(">\n"); 

						sb.Append("<SPAN CLASS=clickableHeading OnClick=\"showNews('");
						sb.Append(scriptArg(feed.Items[cnt2].Link));
						sb.Append("');\">");
						sb.Append(htmlText(feed.Items[cnt2].Title));
						sb.Append("</SPAN>\n");
						if (p_appData.SortByFeedOrCategory == AppData.SortByCategory 
							&& feed.Items[cnt2].FeedTitle != null && feed.Items[cnt2].FeedTitle.Length >0)
						{
							sb.Append(" <SPAN CLASS=\"kildeangivelse\"> (" + htmlText(feed.Items[cnt2].FeedTitle) + ")</SPAN>");
						}
						
						sb.Append("</DIV>\n");							
					
						rowClass = setRowClass(rowClass);
					}
					sb.Append("</DIV>\n</div></div>\n");
				}
			}
			rightCol = sb.ToString();

			sb.Length = 0;
			sb = null;

			return rightCol;
		}						

		/// <summary>
		/// Render a large news item
		/// </summary>
		/// <param name="p_appData">An instance of the Appdata object</param>
		/// <param name="p_sb">A StringBuilder containing the HTML</param>
		/// <param name="p_feed"></param>
		protected static void addTopStory(AppData p_appData, StringBuilder p_sb, RssFeed p_feed)
		{
			addTopStory(p_appData, p_sb, p_feed, false);
		}

		/// <summary>
		/// Render a large news item
		/// </summary>
		/// <param name="p_appData">An instance of the Appdata object</param>
		/// <param name="p_sb">A StringBuilder containing the HTML</param>
		/// <param name="p_feed">Information about the feed and the top story</param>
		/// <param name="p_addDate">Add date and time as a distinct item</param>
		protected static void addTopStory(AppData p_appData, StringBuilder p_sb, RssFeed p_feed, bool p_addDate)
		{
			if (p_feed != null && p_feed.Items.Count > 0)
			{				
				if (p_feed.Items[0].FetchedCount <= AppData.NewArticle)
				{
					p_sb.Append("<a name=\"");
					p_sb.Append(NewArticleAnchor);
					p_sb.Append("\"></a>");
				}
				if (p_appData.SortByFeedOrCategory == AppData.SortByCategory
					&& p_feed.Items[0].FeedTitle != null && p_feed.Items[0].FeedTitle.Length >0)
				{
					if (p_feed.Items[0].FetchedCount <= AppData.NewArticle)
					{
						p_sb.Append("<DIV CLASS=\"NewItemFeedTitle\"><P>");
					}
					else
					{
						p_sb.Append("<DIV CLASS=\"ItemFeedTitle\"><P>");
					}
					p_sb.Append(htmlText(p_feed.Items[0].FeedTitle));
					p_sb.Append("</P></DIV>\n");
					
					p_sb.Append("<DIV class=story><DIV class=storySpace>");
					p_sb.Append("<H1>");
				}
				else
				{
					p_sb.Append("<DIV class=story><DIV class=storySpace>");
					if (p_feed.Items[0].FetchedCount <= AppData.NewArticle)
					{
						p_sb.Append("<H1 class=newodd>");
					}
					else
					{
						p_sb.Append("<H1>");
					}
				}
				p_sb.Append(htmlText(p_feed.Items[0].Title));
				p_sb.Append("</H1>\n");
				if (p_addDate)
				{
					p_sb.Append(formatDate(p_feed.Items[0]));
				}
				if (p_feed.Items[0].Description.Length > 0)
				{
					p_sb.Append(CorrectDescription(p_feed.Items[0].Description));
					p_sb.Append("<BR>\n");
				}
				p_sb.Append("<SPAN CLASS=readMoreLink OnClick=\"showNews('");
				p_sb.Append(scriptArg(p_feed.Items[0].Link));
				p_sb.Append("');\">");
				p_sb.Append(frm1000Kilder.AppResources.getString("clsLayout_ReadMore"));
				p_sb.Append("</SPAN></DIV></DIV>\n");
			}
		}
			
		/// <summary>
		/// Render a medium news item
		/// </summary>
		/// <param name="p_appData">An instance of the Appdata object</param>
		/// <param name="p_sb">A StringBuilder containing the HTML</param>
		/// <param name="p_feed"></param>
		/// <param name="p_indx"></param>
		protected static void addSubStory(AppData p_appData, StringBuilder p_sb, RssFeed p_feed, int p_indx)
		{
			addSubStory(p_appData, p_sb, p_feed, p_indx, false);
		}

		/// <summary>
		/// Render a medium news item
		/// </summary>
		/// <param name="p_appData">An instance of the Appdata object</param>
		/// <param name="p_sb">A StringBuilder containing the HTML</param>
		/// <param name="p_feed"></param>
		/// <param name="p_indx"></param>
		/// <param name="p_addDate"></param>
		protected static void addSubStory(AppData p_appData, StringBuilder p_sb, RssFeed p_feed, int p_indx, bool p_addDate)
		{
			if (p_feed != null && p_feed.Items[p_indx] != null)
			{				
				if (p_feed.Items[p_indx].FetchedCount <= AppData.NewArticle)
				{
					p_sb.Append("<a name=\"");
					p_sb.Append(NewArticleAnchor);
					p_sb.Append("\"></a>");
				}
				if (p_appData.SortByFeedOrCategory == AppData.SortByCategory
					&& p_feed.Items[p_indx].FeedTitle != null && p_feed.Items[p_indx].FeedTitle.Length >0)
				{
					if (p_feed.Items[p_indx].FetchedCount <= AppData.NewArticle)
					{
						p_sb.Append("<DIV CLASS=\"NewItemFeedTitle\"><P>");
					}
					else
					{
						p_sb.Append("<DIV CLASS=\"ItemFeedTitle\"><P>");
					}
					p_sb.Append(htmlText(p_feed.Items[p_indx].FeedTitle));
					p_sb.Append("</P></DIV>");
					
					p_sb.Append("<DIV class=story><DIV class=storySpace>");
					p_sb.Append("<H2>");
				}
				else
				{
					p_sb.Append("<DIV class=story><DIV class=storySpace>");
					if (p_feed.Items[p_indx].FetchedCount <= AppData.NewArticle)
					{
						p_sb.Append("<H2 class=newodd>");
					}
					else
					{
						p_sb.Append("<H2>");
					}
				}
				p_sb.Append(htmlText(p_feed.Items[p_indx].Title));
				p_sb.Append("</H2>\n");
				if (p_addDate)
				{
					p_sb.Append(formatDate(p_feed.Items[p_indx]));
				}
				if (p_feed.Items[p_indx].Description.Length > 0)
				{
					p_sb.Append(CorrectDescription(p_feed.Items[p_indx].Description));
					p_sb.Append("<BR>\n");
				}
				p_sb.Append("<SPAN CLASS=readMoreLink OnClick=\"showNews('");
				p_sb.Append(scriptArg(p_feed.Items[p_indx].Link));
				p_sb.Append("');\">");
				p_sb.Append(frm1000Kilder.AppResources.getString("clsLayout_ReadMore"));
				p_sb.Append("</SPAN>\n");
				p_sb.Append("<BR>\n</DIV>\n</DIV>\n");
			}
		}

		/// <summary>
		/// Render a small news item
		/// </summary>
		/// <param name="p_appData">An instance of the Appdata object</param>
		/// <param name="p_sb">A StringBuilder containing the HTML</param>
		/// <param name="p_feed"></param>
		/// <param name="p_indx"></param>
		protected static void addSubSubStory(AppData p_appData, StringBuilder p_sb, RssFeed p_feed, int p_indx)
		{
			addSubSubStory(p_appData, p_sb, p_feed, p_indx, false);
		}

		/// <summary>
		/// Render a small news item
		/// </summary>
		/// <param name="p_appData">An instance of the Appdata object</param>
		/// <param name="p_sb">A StringBuilder containing the HTML</param>
		/// <param name="p_feed"></param>
		/// <param name="p_indx"></param>
		/// <param name="p_addDate"></param>
		protected static void addSubSubStory(AppData p_appData, StringBuilder p_sb, RssFeed p_feed, int p_indx, bool p_addDate)
		{
			if (p_feed != null && p_feed.Items[p_indx] != null)
			{				
				if (p_feed.Items[p_indx].FetchedCount <= AppData.NewArticle)
				{
					p_sb.Append("<a name=\"");
					p_sb.Append(NewArticleAnchor);
					p_sb.Append("\"></a>");
				}
				if (p_appData.SortByFeedOrCategory == AppData.SortByCategory
					&& p_feed.Items[p_indx].FeedTitle != null && p_feed.Items[p_indx].FeedTitle.Length >0)
				{
					if (p_feed.Items[p_indx].FetchedCount <= AppData.NewArticle)
					{
						p_sb.Append("<DIV CLASS=\"NewItemFeedTitle\">");
					}
					else
					{
						p_sb.Append("<DIV CLASS=\"ItemFeedTitle\">");
					}
					p_sb.Append(htmlText(p_feed.Items[p_indx].FeedTitle));
					p_sb.Append("</DIV>");
					p_sb.Append("<DIV class=story><DIV class=storySpace>");
					p_sb.Append("<H3>");
				}
				else
				{
					p_sb.Append("<DIV class=story><DIV class=storySpace>");
					if (p_feed.Items[p_indx].FetchedCount <= AppData.NewArticle)
					{
						p_sb.Append("<H3 class=newodd>");
					}
					else
					{
						p_sb.Append("<H3>");
					}
				}
				p_sb.Append(htmlText(p_feed.Items[p_indx].Title));
				p_sb.Append("</H3>\n");
				if (p_addDate)
				{
					p_sb.Append(formatDate(p_feed.Items[p_indx]));
				}
				if (p_feed.Items[p_indx].Description.Length > 0)
				{
					p_sb.Append(CorrectDescription(p_feed.Items[p_indx].Description));
					p_sb.Append("<BR>\n");
				}
				p_sb.Append("<SPAN CLASS=readMoreLink OnClick=\"showNews('");
				p_sb.Append(scriptArg(p_feed.Items[p_indx].Link));
				p_sb.Append("');\">");
				p_sb.Append(frm1000Kilder.AppResources.getString("clsLayout_ReadMore"));
				p_sb.Append("</SPAN></DIV></DIV>\n");
				p_sb.Append("<BR>\n");
			}
		}

		/// <summary>
		/// Make the HTML render outside normal layout
		/// </summary>
		/// <param name="p_desc">The string containing the HTML and text</param>
		/// <returns></returns>
		protected static string CorrectDescription(string p_desc)
		{
			string desc = p_desc;
			if (desc == null)
			{
				desc = "";
			}
			else
			{
				int oldlength = 0;
				do
				{
					oldlength = desc.Length;
					desc = desc.Replace("\n", "¤¤nl¤¤ ");
					desc = desc.Replace("  ", " ");
					desc = desc.Replace(" =", "=");
					desc = desc.Replace("= ", "=");
				} while (oldlength != desc.Length);
				int startIndx = desc.IndexOf("<");
				// The length is read at each step, since rewritten links make the text longer; a
				// tag that starts in the last three characters is too short to change.
				while (startIndx != -1 && startIndx + 3 < desc.Length)
				{
					if (desc[startIndx+1] == 'a' || desc[startIndx+1] == 'A')
					{
						try
						{
							int tegnIndx = desc.IndexOf(">", startIndx);

							string currTagStr = desc.Substring(startIndx, tegnIndx-startIndx);
							string currTagLowerStr = currTagStr.ToLower();

							string newTag = "";

							if (currTagLowerStr.IndexOf(" href=") != -1)
							{
								string showURLStr = "NewsInABox.html?action=showurl&url=";

								int hrefIndx = currTagLowerStr.IndexOf(" href=\"");
								if (hrefIndx == -1)
								{
									hrefIndx = currTagLowerStr.IndexOf(" href=");
									newTag = currTagStr.Substring(0, hrefIndx+6) + showURLStr + currTagStr.Substring(hrefIndx+6);
								}
								else
								{
									newTag = currTagStr.Substring(0, hrefIndx+7) + showURLStr + currTagStr.Substring(hrefIndx+7);
								}
								currTagLowerStr = newTag.ToLower();
								if (currTagLowerStr.IndexOf(" target=") != -1)
								{
									hrefIndx = currTagLowerStr.IndexOf(" target=\"");
									int endindx = 0;		// Position of end for target= string to remove
									if (hrefIndx == -1)
									{
										hrefIndx = currTagLowerStr.IndexOf(" target=");
										endindx = currTagLowerStr.IndexOf(" ", hrefIndx+1);
										if (endindx == -1)
										{
											endindx = currTagLowerStr.Length;
										}
									}
									else
									{
										endindx = currTagLowerStr.IndexOf("\"", hrefIndx+10) + 1;
									}
									newTag = newTag.Substring(0, hrefIndx) + newTag.Substring(endindx);
								}

								desc = desc.Substring(0, startIndx) + newTag + desc.Substring(startIndx+currTagStr.Length);
							}
							startIndx = desc.IndexOf("<", startIndx+newTag.Length+1);
						}
						catch (Exception err)
						{
							clsLog.debug(err.Message+" - "+err.StackTrace);
							desc = p_desc;
							break;
						}
					}
					else if (desc[startIndx+1] == 'i' || desc[startIndx+1] == 'I')
					{
						if (desc[startIndx+2] == 'm' || desc[startIndx+2] == 'M')
						{
							if (desc[startIndx+3] == 'g' || desc[startIndx+3] == 'G')
							{
								int tegnIndx = desc.IndexOf(">", startIndx);
								// A description cut off inside the tag is left as it is.
								if (tegnIndx == -1)
								{
									break;
								}

								string currTagStr = desc.Substring(startIndx, tegnIndx-startIndx);
								string currTagLowerStr = currTagStr.ToLower();
								if (currTagLowerStr.IndexOf(" width=") != -1)
								{
									int widthIndx = currTagLowerStr.IndexOf(" width=\"");
									int endindx = -1;
									string width = "";

									if (widthIndx == -1)
									{
										widthIndx = currTagLowerStr.IndexOf(" width=")+7;
										endindx = currTagLowerStr.IndexOf(" ", widthIndx);
										if (endindx == -1)
										{
											endindx = currTagLowerStr.IndexOf("/", widthIndx);
											if (endindx == -1)
											{
												endindx = currTagLowerStr.Length;
											}
										}
										width = currTagLowerStr.Substring(widthIndx, endindx-widthIndx);
									}
									else
									{
										widthIndx += 8;
										endindx = currTagLowerStr.IndexOf("\"", widthIndx);
										width = currTagLowerStr.Substring(widthIndx, endindx-widthIndx);
									}

									int widthInt;

									try 
									{
										widthInt = Int32.Parse(width);
									}
									catch 
									{
										try
										{
											width = width.Replace("'", "");
											widthInt = Int32.Parse(width);
										}
										catch (Exception err)
										{
											widthInt = -1;
											clsLog.debug(err.Message+" - "+err.StackTrace+" - w:"+width);
										}
									}

									string newTag = "";
									if (widthInt > coMaxImageWidth)
									{
										widthInt = coMaxImageWidth;
										newTag = currTagStr.Substring(0, widthIndx)+widthInt+currTagStr.Substring(endindx);

										currTagLowerStr = newTag.ToLower();
										if (currTagLowerStr.IndexOf(" height=") != -1)
										{
											widthIndx = currTagLowerStr.IndexOf(" height=\"");
											endindx = -1;

											if (widthIndx == -1)
											{
												widthIndx = currTagLowerStr.IndexOf(" height=");
												endindx = currTagLowerStr.IndexOf(" ", widthIndx+8);
												if (endindx == -1)
												{
													endindx = currTagLowerStr.IndexOf("/", widthIndx+8);
													if (endindx == -1)
													{
														endindx = currTagLowerStr.Length;
													}
												}
											}
											else
											{
												endindx = currTagLowerStr.IndexOf("\"", widthIndx+9)+1;
											}
											newTag = newTag.Substring(0, widthIndx) + newTag.Substring(endindx);
										}
									}
									else if (widthInt == -1)
									{
										// just use the prior found width value
										newTag = currTagStr.Substring(0, widthIndx) + width + currTagStr.Substring(endindx);
									}
									else
									{
										newTag = currTagStr.Substring(0, widthIndx)+widthInt+currTagStr.Substring(endindx);
									}
									desc = desc.Substring(0, startIndx) + newTag + desc.Substring(startIndx+currTagStr.Length);
								}
								startIndx = desc.IndexOf("<", startIndx+1);
								continue;
							}
						}
						startIndx = desc.IndexOf("<", startIndx+1);
					}
					else
					{
						startIndx = desc.IndexOf("<", startIndx+1);
					}
				}
				do
				{
					oldlength = desc.Length;
					desc = desc.Replace("¤¤nl¤¤ ", "\n");
				} while (oldlength != desc.Length);
				// The feed's scripts and event handlers would run in the page, so they are removed.
				desc = Regex.Replace(desc, @"<script\b.*?(</script\s*>|$)", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
				desc = Regex.Replace(desc, @"(?<=<[a-z](?:[^>""']|""[^""]*""|'[^']*')*)[\s/]on\w+\s*=\s*(""[^""]*""|'[^']*'|[^\s>]*)", "", RegexOptions.IgnoreCase);
			}
			return desc;
		}

		/// <summary>
		/// Correct title string to be rendered in an appropriate way
		/// </summary>
		/// <param name="p_text">The string that need to be correct</param>
		/// <returns>The corrected string</returns>
		protected static string FixTitle(string p_text)
		{
			string title = p_text;
			if (title == null)
			{
				title = "";
			}
			else
			{
				title = System.Web.HttpUtility.HtmlDecode(title);
				title = title.Replace("\"", "'");
				int startIndx = title.IndexOf("<");
				int maxStartIndx = title.Length;
				while (startIndx != -1 && startIndx <= maxStartIndx)
				{
					int tegnIndx = title.IndexOf(">", startIndx);
					if (tegnIndx != -1)
					{
						title = title.Substring(0, startIndx) + " " + title.Substring(tegnIndx+1);
					}
					else
					{
						title = title.Substring(0, startIndx);
					}
					startIndx = title.IndexOf("<");
				}
			}
			return title.Trim();
		}

		private static string htmlText(string p_text)
		{
			return System.Web.HttpUtility.HtmlEncode(System.Web.HttpUtility.HtmlDecode(p_text));
		}

		private static string attributeText(string p_text)
		{
			return System.Web.HttpUtility.HtmlAttributeEncode(System.Web.HttpUtility.HtmlDecode(p_text));
		}

		private static string scriptArg(string p_text)
		{
			return System.Web.HttpUtility.HtmlAttributeEncode(System.Web.HttpUtility.JavaScriptStringEncode(System.Web.HttpUtility.HtmlDecode(p_text)));
		}
	}
}
