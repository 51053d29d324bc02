// Stand-in for SharePoint's Microsoft.SharePoint.WebPartPages.WebPart, the base class of both parts.
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebPartPages
{
    public class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        // Mono's WebPart throws NotImplementedException here as soon as a part renders.
        public override ContentDirection Direction
        {
            get { return ContentDirection.NotSet; }
            set { }
        }
    }
}
