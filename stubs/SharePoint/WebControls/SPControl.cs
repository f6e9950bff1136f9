// Stand-in for Microsoft SharePoint Server: not that product; only the members this code base calls.
using System.Web;

namespace Microsoft.SharePoint.WebControls
{
    public class SPControl : System.Web.UI.Control
    {
        /// <summary>The web of the current SPContext (no request pipeline here).</summary>
        public static SPWeb GetContextWeb(HttpContext context)
        {
            return SPContext.Current == null ? null : SPContext.Current.Web;
        }

        public static SPSite GetContextSite(HttpContext context)
        {
            return SPContext.Current == null ? null : SPContext.Current.Site;
        }
    }
}
