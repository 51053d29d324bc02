<%@ Page Language="C#" %>
<%@ Register TagPrefix="rss" Namespace="ClientSideRSS" Assembly="ClientSideRSS" %>
<%@ Register TagPrefix="rss" Namespace="CustomRSS" Assembly="CustomRSS" %>
<!DOCTYPE html>
<html>
<head><title>RSS web parts</title></head>
<body>
<h2>ClientSideRSSWebPart</h2>
<rss:ClientSideRSSWebPart ID="clientSide" runat="server" RssURL="feed.xml" RssCount="2" />
<h2>CustomRSSWebPart</h2>
<rss:CustomRSSWebPart ID="custom" runat="server" RssURL="feed.xml" RssCount="10" />
</body>
</html>
