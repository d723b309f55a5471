// Script of the news page. setFeedID remembers the feed or category under the mouse, and the
// context menu and the links turn the page's commands into addresses of NewsInABox.html, which
// the reader reads in its BeforeNavigate2 handler and cancels.
var feedID = -1;

function setFeedID(p_id)
{
	feedID = p_id;
}

// Called over boxes that belong to no feed, so the context menu is not offered there.
function dontShowContextMenu()
{
	feedID = -1;
}

function showNews(p_url)
{
	window.location.href = "NewsInABox.html?action=showurl&url=" + encodeURIComponent(p_url);
}

function doAction(p_action)
{
	window.location.href = "NewsInABox.html?action=" + p_action + "&feedid=" + feedID;
}

function showContextMenu(p_event)
{
	var menu = document.getElementById("contextmenu");
	if (feedID < 0 || menu == null)
	{
		return true;
	}
	var e = p_event ? p_event : window.event;
	menu.style.left = (e.clientX + document.body.scrollLeft) + "px";
	menu.style.top = (e.clientY + document.body.scrollTop) + "px";
	menu.style.display = "block";
	return false;
}

function hideContextMenu()
{
	var menu = document.getElementById("contextmenu");
	if (menu != null)
	{
		menu.style.display = "none";
	}
}

document.oncontextmenu = showContextMenu;
document.onclick = hideContextMenu;
