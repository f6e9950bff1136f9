using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;

namespace SVOAuth
{
    /// <summary>
    /// SharePoint add-in sign-in: the site's app redirect page, opened as the given user, answers with
    /// a form that carries the context token (SPAppToken) for the add-in.
    /// </summary>
    public static class Helper
    {
        private static readonly Regex TokenInput = new Regex(
            "<input[^>]*name=\"SPAppToken\"[^>]*value=\"([^\"]*)\"|<input[^>]*value=\"([^\"]*)\"[^>]*name=\"SPAppToken\"",
            RegexOptions.IgnoreCase);

        /// <summary>
        /// Returns the SPAppToken that the redirect page (absolute, or relative to siteUrl) hands out,
        /// or null when the page carries none.
        /// </summary>
        public static string GetSPAppToken(string siteUrl, string redirectUrl, string user, string password, string domain)
        {
            Uri target = Uri.IsWellFormedUriString(redirectUrl, UriKind.Absolute)
                ? new Uri(redirectUrl)
                : new Uri(new Uri(siteUrl.TrimEnd('/') + "/"), redirectUrl.TrimStart('/'));
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(target);
            request.Credentials = new NetworkCredential(user, password, domain);
            request.Proxy = WebRequest.DefaultWebProxy;
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                Match match = TokenInput.Match(reader.ReadToEnd());
                if (!match.Success) return null;
                return HttpUtility.HtmlDecode(match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value);
            }
        }
    }
}
