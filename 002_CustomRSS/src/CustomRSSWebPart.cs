namespace CustomRSS
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls.WebParts;
    using System.IO;
    using System.Reflection;
    using Microsoft.Office.Server.Diagnostics;
    using Microsoft.SharePoint.WebPartPages;

    /// <summary>
    /// This sample web part shows how to connect to an Rss Feed URL and display formatted RSS content.
    /// </summary> 
    [Guid("b4de117e-edbe-442d-8dad-5d83e800c2c5")]
    public class CustomRSSWebPart : Microsoft.SharePoint.WebPartPages.WebPart
    {
        /// <summary>
        /// Once set, CreateChildControls, OnLoad and OnPreRender skip their work, so the error text
        /// that HandleException placed is what stays on the page.
        /// </summary>
        private bool _error = false;
        private string _rssURL = null;
        private string _rssCount = "10";
        /// <summary>
        /// Initializes a new instance of the CustomRSSWebPart class.
        /// </summary>
        public CustomRSSWebPart()
        {
            // Export keeps every property, including the feed URL and item count.
            this.ExportMode = WebPartExportMode.All;
        }

        /// <summary>
        /// The url to the RSS Feed.
        /// </summary>
        [Category("RSS Properties")]
        [WebDisplayName("RSS URL")]
        [WebDescription("Provide the URL of the RSS feed. Some RSS feeds may require appending '?format=xml' to load correctly")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        public string RssURL
        {
            get
            {
                // Never returns null, so the HTML encoding below always gets a string.
                if (this._rssURL == null)
                {
                    _rssURL = "";
                }
                return this._rssURL;
            }

            set
            {
                this._rssURL = value;
            }
        }

        /// <summary>
        /// The maximum number of items to display from the RSS feed.
        /// </summary>
        [Category("RSS Properties")]
        [WebDisplayName("Maximum Number to Display")]
        [WebDescription("Provide the maximum number of items to display from the RSS feed")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        public string RssCount
        {
            get
            {
                // Null is mapped back to the default, so readers always see a count.
                if (this._rssCount == null)
                {
                    _rssCount = "10";
                }
                return this._rssCount;
            }

            set
            {
                // TryParse sets count to 0 when it fails, so the fallback below has to put 10
                // back.
                int count = 10;
                try
                {
                    if (!String.IsNullOrEmpty(value))
                    {
                        if (!int.TryParse(value, out count))
                        {
                            count = 10;
                        }
                    }
                }
                catch
                {

                }
                // Stored as the text of an int, so the hidden rssCount element only ever holds
                // digits; null, empty or unparsable input ends up as "10", e.g. "abc" becomes "10"
                // and " 25 " becomes "25".
                this._rssCount = count.ToString();
            }
        }

        /// <summary>
        /// Sets the chrome and creates the child controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            if (!_error)
            {
                try
                {
                    // Border only, so the part has no title bar.
                    ChromeType = PartChromeType.BorderOnly;
                    base.CreateChildControls();
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            }
        }

        /// <summary>
        /// OnLoad
        /// </summary>
        /// <param name="e">e arg</param>
        protected override void OnLoad(EventArgs e)
        {
            if (!_error)
            {
                try
                {
                    base.OnLoad(e);
                    // Builds the child controls during load, so they exist before OnPreRender adds
                    // the feed markup.
                    this.EnsureChildControls();
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            }
        }

        /// <summary>
        /// OnPreRender, adds the controls
        /// </summary>
        /// <param name="e">e parm</param>
        protected override void OnPreRender(EventArgs e)
        {
            if (!_error)
            {

                try
                {
                    //Validate URL string exists, otherwise we don't need to do anything else
                    if (string.IsNullOrEmpty(_rssURL) || _rssURL.Trim() == "")
                    {
                        // Returning here leaves the part without the stylesheet, script or hidden
                        // elements, so no request is made for an unset feed.
                        this.Controls.Add(new LiteralControl("Please configure this web part and provide the RSS feed"));
                        return;
                    }

                    //Load the CSS layout
                    string cssinfo = this.GetFileStreamText("CustomRSS.rss.css");
                    if (!string.IsNullOrEmpty(cssinfo))
                        this.Controls.Add(new LiteralControl(cssinfo));

                    //Retrieve the JavaScript
                    string scriptinfo = this.GetFileStreamText("CustomRSS.rssajax.js");
                    if (!string.IsNullOrEmpty(scriptinfo))
                        this.Controls.Add(new LiteralControl("<script>" + scriptinfo + "</script>"));

                    //Create a div unique to this web part.
                    string divinfo = "<div id='DIVID'>";
                    // Appending the control ID gives the outer div a distinct id per instance,
                    // e.g. ID "g_1" gives "DIVIDg_1"; getFile receives the bare ID and the script
                    // is expected to add the same prefix.
                    divinfo = divinfo.Replace("DIVID", "DIVID" + this.ID);
                    this.Controls.Add(new LiteralControl(divinfo));

                    //This is the default SharePoint Out of the Box CSS class for the RSS Web Part
                    this.Controls.Add(new LiteralControl("<div class=\"rss\" id=\"chan\">"));

                    //This div represents the RSS channel link
                    this.Controls.Add(new LiteralControl("</p>"));
                    this.Controls.Add(new LiteralControl("<div id=\"chan_link\"></div>"));

                    //This div represents the RSS channel description
                    this.Controls.Add(new LiteralControl("<div id=\"chan_description\"></div>"));

                    //This div represents the channel image link
                    this.Controls.Add(new LiteralControl("<div id=\"chan_image_link\"></div>"));
                    
                    //Div represents the channel items, 
                    this.Controls.Add(new LiteralControl("<div id=\"chan_items\"></div>"));

                    //Div representing the channel publish date
                    this.Controls.Add(new LiteralControl("<div id=\"chan_pubDate\"></div>"));

                    //Div representing the channel copyright info
                    this.Controls.Add(new LiteralControl("<div id=\"chan_copyright\"></div>"));
                   
                    //Close the unique RSS info tag
                    this.Controls.Add(new LiteralControl("</div>"));

                    //Add kludgey div's so we can access in javascript.

                    //Hidden Div holds the url value
                    this.Controls.Add(new LiteralControl("<div id='rssUrl' style='display:none'>" + HttpUtility.HtmlEncode(this.RssURL) + "</div>"));

                    //Div holds any error message to display to the user.
                    this.Controls.Add(new LiteralControl("<div id='errorMsg'></div>"));

                    //Hidden div holds the count of rows to display
                    this.Controls.Add(new LiteralControl("<div id='rssCount' style='display:none'>" + this.RssCount + "</div>"));
                    
                    //Do the actual RSS Processing, calling a function written in Javascript that was loaded above.
                    string getStuff = "<SCRIPT type=\"text/javascript\">getFile('IDD')</SCRIPT>";
                    //Pass in the function the id of the div to remove the style from.  That method will be written to populate info.
                    getStuff = getStuff.Replace("IDD", this.ID);
                    // This inline call runs when the browser reaches it, so it must come after the
                    // hidden rssUrl and rssCount elements that it reads.
                    this.Controls.Add(new LiteralControl(getStuff));

                    //Close off the unique div tag for this web part
                    this.Controls.Add(new LiteralControl("</div>"));

                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            }
        }

        /// <summary>
        /// Helper function for loading any embedded resource files.
        /// </summary>
        /// <param name="filePath">the file path</param>
        /// <returns>The file information</returns>
        private string GetFileStreamText(string filePath)
        {
            string textInfo = null;
            try
            {
                //From the current assembly, (of this class), lets read an embedded resource.
                using (Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(filePath))
                {
                    // A name that is not found gives a null stream, and the method then returns
                    // null rather than throwing.
                    if (stream != null)
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            if (reader != null)
                            {
                                //Read the entire contents.
                                textInfo = reader.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and null is returned, so a bad resource leaves out only that
                // piece and the rest of the page still renders.
                string msg = string.Format("{0} {1} {2}", ex.Message, ex.InnerException, ex.StackTrace);
                //log the error.
                PortalLog.LogString("[CustomRSS.CustomRSSWebPart.GetFileStreamText] Exception Occurred: {0}", msg); 
            }

            return textInfo;
        }

        /// <summary>
        /// Occurs when an error happens during render or on pre render.  Simply collect the error information and
        /// dump it to the ULS logs.  Show the user the error message.
        /// </summary>
        /// <param name="ex">The exception or error</param>
        private void HandleException(Exception ex)
        {
            // Clearing the controls removes any half-built markup, leaving just the message.
            this._error = true;
            this.Controls.Clear();
            // The exception message is placed on the page as raw text with no encoding.
            this.Controls.Add(new LiteralControl(ex.Message));
            string msg = string.Format("{0} {1} {2}", ex.Message, ex.InnerException, ex.StackTrace);
            //log the error.
            PortalLog.LogString("[CustomRSS.CustomRSSWebPart] Exception Occurred: {0}", msg); 
        }
    }
}
