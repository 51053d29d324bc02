using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.Office.Server.Diagnostics;
using Microsoft.SharePoint.WebPartPages;

namespace ClientSideRSS
{
    [Guid("b4de117e-edbe-442d-8dad-5d83e800c2c5")]
    public class ClientSideRSSWebPart : Microsoft.SharePoint.WebPartPages.WebPart
    {
		#region Variables
		/// <summary>
		/// Once set by HandleException, every later lifecycle step is skipped, so the error message
		/// stays the only output.
		/// </summary>
		private bool _error = false;
        
		string _rssURL = null;

		string _rssCount = "10";
		#endregion
        
		#region Properties
		[WebBrowsable(true)]
		[Personalizable(PersonalizationScope.Shared)]
		[WebDisplayName("RSS URL")]
		[WebDescription("Provide the URL of the RSS feed. Some RSS feeds may require appending '?format=xml' to load correctly")]
		[Category("RSS Properties")]
		public string RssURL
		{
			get
			{
				// A null URL is turned into an empty string so that HtmlEncode and the trim check
				// always get a string.
				if (_rssURL == null)
				{
					_rssURL = "";
				}
				return _rssURL;
			}
			set
			{
				_rssURL = value;
			}
		}

		[WebBrowsable(true)]
		[Personalizable(PersonalizationScope.Shared)]
		[WebDisplayName("Maximum Number to Display")]
		[WebDescription("Provide the maximum number of items to display from the RSS feed")]
		[Category("RSS Properties")]
		public string RssCount
		{
			get
			{
				if (_rssCount == null)
				{
					_rssCount = "10";
				}
				return _rssCount;
			}
			set
			{
				// Null, empty or non-numeric input falls back to 10, and the value is stored as
				// the text of the parsed int. For example, "25" gives "25", " 7 " gives "7" and
				// "abc" gives "10", so the hidden rssCount div always holds an integer string.
				int count = 10;

				try
				{
					if (!string.IsNullOrEmpty(value))
					{
						if (!int.TryParse(value, out count))
						{
							count = 10;
						}						
					}
				}

				catch{}

				_rssCount = count.ToString();
			}
		}
		#endregion

		#region Constructors
		public ClientSideRSSWebPart()
        {
			// With All, every personalizable property, including the feed URL and count, is
			// included when the part is exported.
			this.ExportMode = WebPartExportMode.All;
		}
		#endregion
        
		#region Methods

		#region Override Methods
		protected override void CreateChildControls()
        {
            if (!_error)
            {
                try
                {
                    // We are going to use the chrome provided by SharePoint
                    this.ChromeType = PartChromeType.BorderOnly;

                    // Create the inner controls of the this web part
                    base.CreateChildControls();
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            if (!_error)
            {
                try
                {
                    base.OnLoad(e);

                    // Creates the child controls of this web part
                    this.EnsureChildControls();
                }

                catch (Exception ex)
                {
                    HandleException(ex);
                }
            }
        }

		protected override void OnPreRender(EventArgs e)
        {
			if (!_error)
            {
                try
                {
					// An empty or whitespace-only URL shows only the prompt. No stylesheet, script
					// or feed markup is added.
					if (string.IsNullOrEmpty(_rssURL) || _rssURL.Trim() == "")
					{
						Controls.Add(new LiteralControl("Please configure this web part and provide the RSS feed"));
						return;
					}

					// Resources that are missing or unreadable come back as null and are skipped,
					// so the page still renders without them.
					string cssInclude = GetFileStreamText("ClientSideRSS.rss.css");

					if (!string.IsNullOrEmpty(cssInclude))
					{
						Controls.Add(new LiteralControl(cssInclude));
					}

					string ajaxCode = GetFileStreamText("ClientSideRSS.rssajax.js");

					if (!string.IsNullOrEmpty(ajaxCode))
					{
						Controls.Add(new LiteralControl("<script>" + ajaxCode + "</script>"));
					}

					string scriptDivId = "<div id='DIVID" + ID + "'>";

					Controls.Add(new LiteralControl(scriptDivId));

					Controls.Add(new LiteralControl("<div class=\"rss\" id=\"chan\">"));

					Controls.Add(new LiteralControl("</p>"));

					Controls.Add(new LiteralControl("<div id=\"chan_link\"></div>"));

					Controls.Add(new LiteralControl("<div id=\"chan_description\"></div>"));

					Controls.Add(new LiteralControl("<div id=\"chan_image_link\"></div>"));

					Controls.Add(new LiteralControl("<div id=\"chan_items\"></div>"));

					Controls.Add(new LiteralControl("<div id=\"chan_pubDate\"></div>"));

					Controls.Add(new LiteralControl("<div id=\"chan_copyright\"></div>"));

					Controls.Add(new LiteralControl("</div>"));

					// The URL is editor-supplied text written into markup, so it is HTML-encoded
					// before it goes into the hidden div.
					Controls.Add(new LiteralControl("<div id='rssUrl' style='display:none'>" + System.Web.HttpUtility.HtmlEncode(RssURL) + "</div>"));

					Controls.Add(new LiteralControl("<div id='errorMsg'></div>"));

					// The setter only ever stores integer text, so the count is written as it
					// stands.
					Controls.Add(new LiteralControl("<div id='rssCount' style='display:none'>" + RssCount + "</div>"));

					string divIdToGet = "<SCRIPT type=\"text/javascript\">getFile('divIdToGet')</SCRIPT>";

					// The control ID is put into the getFile call and also into the wrapper div id
					// ("DIVID" + ID), so the two have to stay in step.
					divIdToGet = divIdToGet.Replace("divIdToGet", ID);

					Controls.Add(new LiteralControl(divIdToGet));

					Controls.Add(new LiteralControl("</div>"));
				}

                catch (Exception ex)
                {
                    HandleException(ex);
                }
            }
        }
		#endregion

		#region Private Methods
		/// <summary>
		/// Returns the text of the embedded resource with this manifest name. It returns null when
		/// the resource is absent or reading throws, and the failure is logged.
		/// </summary>
		private string GetFileStreamText(string filePath)
		{
			string fileText = null;

			try
			{
				using (System.IO.Stream MyFileStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(filePath))
				{
					if (MyFileStream != null)
					{
						using (System.IO.StreamReader MyStreamReader = new System.IO.StreamReader(MyFileStream))
						{
							if (MyStreamReader != null)
							{
								fileText = MyStreamReader.ReadToEnd();
							}
						}
					}
				}
			}

			catch (Exception ex)
			{
				string exceptionText = string.Format("{0} {1} {2}", ex.Message, ex.InnerException, ex.StackTrace);
				PortalLog.LogString("[ClientSideRSS.ClientSideRSSWebPart.GetFileStreamText] Exception Occurred: {0}", exceptionText);
			}

			return fileText;
		}

		private void HandleException(Exception ex)
		{
			// The flag is set first so that later stages do nothing after the controls are
			// cleared.
			_error = true;

			// Clear any controls that were added and show an error
			Controls.Clear();
			// The exception message is shown in place of the part's content. The full details go
			// only to the portal log.
			Controls.Add(new LiteralControl(ex.Message));

			string exceptionText = string.Format("{0} {1} {2}", ex.Message, ex.InnerException, ex.StackTrace);
			PortalLog.LogString("[ClientSideRSS.ClientSideRSSWebPart] Exception Occurred: {0}", exceptionText);
		}
		#endregion
		#endregion
	}
}
