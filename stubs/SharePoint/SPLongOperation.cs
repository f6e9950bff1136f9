// Stand-in for Microsoft SharePoint Server: not that product; only the members this code base calls.
using System;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint
{
    /// <summary>A long server-side operation of a page; End redirects to the page that follows it.</summary>
    public class SPLongOperation : IDisposable
    {
        public SPLongOperation(Page page) { }

        public string LeadingHTML { get; set; }
        public string TrailingHTML { get; set; }

        public void Begin() { }

        public void End(string strRedirectPage, SPRedirectFlags rgfRedirect, HttpContext context, string queryString)
        {
            SPUtility.Redirect(strRedirectPage, rgfRedirect, context, queryString);
        }

        public void Dispose() { }
    }
}
