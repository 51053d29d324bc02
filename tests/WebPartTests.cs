using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Xunit;

namespace Tests
{
    /// Both parts, each run through a page's real lifecycle.
    public class WebPartTests
    {
        public static TheoryData<Type> Parts = new TheoryData<Type> { typeof(ClientSideRSS.ClientSideRSSWebPart), typeof(CustomRSS.CustomRSSWebPart) };

        static WebPart Part(Type type, string url)
        {
            WebPart part = (WebPart)Activator.CreateInstance(type);
            // This ID shows up in the panel's div id and in the getFile argument.
            part.ID = "part1";
            // Both part types have an RssURL property, so reflection sets it on either type.
            type.GetProperty("RssURL").SetValue(part, url);
            return part;
        }

        static string Count(WebPart part, string value)
        {
            var property = part.GetType().GetProperty("RssCount");
            property.SetValue(part, value);
            return (string)property.GetValue(part);
        }

        static string Render(WebPart part)
        {
            Page page = new Page();
            page.Controls.Add(part);
            StringWriter writer = new StringWriter();
            ((IHttpHandler)page).ProcessRequest(new HttpContext(new HttpRequest("default.aspx", "http://localhost/default.aspx", ""), new HttpResponse(writer)));
            return writer.ToString();
        }

        [Theory, MemberData(nameof(Parts))]
        public void RssCountKeepsANumberElseTen(Type type)
        {
            WebPart part = Part(type, "feed.xml");
            // Surrounding spaces are trimmed, and a non-numeric or null count falls back to "10".
            Assert.Equal("7", Count(part, " 7 "));
            Assert.Equal("10", Count(part, "abc"));
            Assert.Equal("10", Count(part, null));
        }

        [Theory, MemberData(nameof(Parts))]
        public void UnsetOrBlankUrlGivesThePromptAlone(Type type)
        {
            // Whitespace counts as unset, just like null.
            foreach (string url in new[] { null, "  " })
            {
                string html = Render(Part(type, url));
                Assert.Contains("Please configure this web part and provide the RSS feed", html);
                Assert.DoesNotContain("DIVID", html);
                Assert.DoesNotContain("getFile", html);
            }
        }

        [Theory, MemberData(nameof(Parts))]
        public void SetUrlGivesThePanel(Type type)
        {
            // The ampersand and angle brackets check that the URL is HTML-encoded inside the
            // hidden div.
            WebPart part = Part(type, "feed.xml?a=1&b=<2>");
            Count(part, "5");
            string html = Render(part);
            int panel = html.IndexOf("<div id='DIVIDpart1'>");
            int call = html.IndexOf("<SCRIPT type=\"text/javascript\">getFile('part1')</SCRIPT></div>");
            Assert.True(panel >= 0 && call > panel, html);
            // Only the text between the panel's opening and the getFile call is checked, so the
            // hidden divs must sit inside that panel.
            string inside = html.Substring(panel, call - panel);
            Assert.Contains("<div id='rssUrl' style='display:none'>feed.xml?a=1&amp;b=&lt;2&gt;</div>", inside);
            Assert.Contains("<div id='rssCount' style='display:none'>5</div>", inside);
            Assert.Contains("<div id=\"chan_items\"></div>", inside);
            Assert.DoesNotContain("Please configure", html);
        }
    }
}
