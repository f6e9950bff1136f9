/*
 * Shows an error message passed in the query string. The msgEN value is URL-decoded, while msg is
 * taken as given; because msg is read second, it replaces msgEN when both are present. The text is
 * HTML-encoded before display, and the back link posts to the current web's URL.
 */
using System;
using System.Web.UI.WebControls;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.ApplicationPages.Common;
namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// This class is used to handle exceptions details and rease reasons
    /// </summary>
    public class Error : CentralLayoutsPageBase    
    {
        protected Label lblMessage;
        protected LinkButton lbtnBack;

        protected override void OnLoad(EventArgs e)
        {
            string strMessage = string.Empty;
            if(Request.QueryString["msgEN"]!= null)
            {
                strMessage = Server.UrlDecode(Request.QueryString["msgEN"].ToString());
            }
            if (Request.QueryString["msg"] != null)
            {
                strMessage = Request.QueryString["msg"].ToString();                
            }

            lblMessage.Text = Server.HtmlEncode(strMessage);
            lbtnBack.PostBackUrl = Web.Url;
        }
    }
}
