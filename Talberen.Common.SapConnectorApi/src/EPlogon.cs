/*
 * Obtains an SAP logon ticket, the value of the MYSAPSSO2 cookie, in one of three ways: by posting
 * a user name and password as a login form to a portal URL, by reading the cookie string of a
 * logged-on browser document, or by handing off to HttpSiteminder. The first two ways extract the
 * ticket with the same rule. They take the first cookie segment that starts with the cookie name
 * plus '=', keep what follows, turn each '!' into '%2B' and URL-decode the result. Failures are
 * raised as exceptions whose messages are built from SapConnectorResource strings, and entry and
 * exit are logged at debug level.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;
using Talberen.Common.SapConnectorApi.Resource;
using Talberen.Common.Siteminder;

namespace Talberen.Common.SapConnectorApi
{
    /// <summary>
    /// Class responsible for getting a EP logon ticket from an EP logon server.
    /// </summary>
    public class EPlogon
    {
        public const int COOKIE_TIMEOUT_MINUTES = 60;
        public const string FORM_CONTENT_TYPE = "application/x-www-form-urlencoded";
        public const string POST_METHOD = "POST";
        public const string SET_COOKIE_HEADER = "Set-Cookie";
        /// <summary>
        /// Name used to look the ticket up in the response's parsed cookie collection; the form
        /// ending in '=' below is the prefix matched when cookie strings are scanned by hand.
        /// </summary>
        private const string McstrCookieName = "MYSAPSSO2";
        private const string McstrFindCookieName = "MYSAPSSO2=";

        #region GetTicket with specified url
        /// <summary>
        /// The GetTicket function gets the ticket information
        /// by providing the combination of URL and username/password.
        /// </summary>
        /// <param name="pstrTicketIssuerUrl">url of the EP Server</param>
        /// <param name="pstrUsername">username to login to EP server</param>
        /// <param name="pstrPassword">password to login to EP server</param>
        /// <returns>Ticket Information</returns>
        public string GetTicket(string pstrTicketIssuerUrl, string pstrUsername, string pstrPassword)
        {
            TalberenLogger.Instance.LogDebug("Entering, GetTicket by specified url");

            string _strTicket = string.Empty;
            byte[] _formData = null;
            // A non-empty user name selects a form POST carrying the credentials, and an empty one
            // sends a plain GET with no body. A null user name throws here, before any request is
            // made.
            if (pstrUsername.Length > 0)
            {
                // Both credentials are URL-encoded so that characters such as '&' or '=' in a
                // password cannot split or merge the form fields.
                string _strFormData =
                    "login_submit=on&login_do_redirect=1&no_cert_storing=on&j_user=" + HttpUtility.UrlEncode(pstrUsername) +
                    "&j_password=" + HttpUtility.UrlEncode(pstrPassword) +
                    "&j_authscheme=default&uidPasswordLogon=Log%20on";
                _formData = Encoding.UTF8.GetBytes(_strFormData);
            }

            // Creating HttpWebRequest Object from the Url
            var _httpReq = (HttpWebRequest)WebRequest.Create(pstrTicketIssuerUrl);

            //Login into portal using username, password.
            var _cookieContainer = new CookieContainer();
            // Attaching a container is what makes the response's Cookies collection get filled
            // from Set-Cookie headers; the raw header scan further down is used when the ticket is
            // not found there.
            _httpReq.CookieContainer = _cookieContainer;
            if (_formData != null)
            {
                _httpReq.Method = POST_METHOD;
                _httpReq.ContentType = FORM_CONTENT_TYPE;
                // ContentLength has to be set before GetRequestStream is called and has to equal
                // the number of bytes written to that stream below.
                _httpReq.ContentLength = _formData.Length;
            }
            else
            {
                _httpReq.Method = "GET";
            }
            _httpReq.KeepAlive = true;
            _httpReq.MaximumAutomaticRedirections = 4;
            // This property is measured in kilobytes, so response headers are limited to 4 KB.
            _httpReq.MaximumResponseHeadersLength = 4;
            // Default credentials let the request authenticate as the current Windows security
            // context if the server asks for integrated authentication.
            _httpReq.Credentials = CredentialCache.DefaultCredentials;
            _httpReq.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1; GTB5; " +
                ".NET CLR 1.1.4322; .NET CLR 2.0.50727)";

            HttpWebResponse _httpWebResponse = null;
            try
            {
                // The body is only written for a POST; the stream is disposed before GetResponse
                // so the request is complete when the response is read.
                if (_formData != null)
                {
                    using (Stream _requestStream = _httpReq.GetRequestStream())
                    {
                        _requestStream.Write(_formData, 0, _formData.Length);
                    }
                }
                _httpWebResponse = (HttpWebResponse)_httpReq.GetResponse();
            }
            catch (WebException _webExcep)
            {
                // A WebException that carries a response, such as an HTTP error status, is not
                // fatal: that response is still searched for the ticket cookie. Without a
                // response, for example on a failed connection or timeout, the call fails with a
                // combined message.
                if (_webExcep.Response != null)
                {
                    _httpWebResponse = (HttpWebResponse)_webExcep.Response;
                }
                else
                {
                    throw new Exception(SapConnectorResource.IDM_TicketNotFound + " " + _webExcep.Message + "." +
                    Environment.NewLine + Environment.NewLine + SapConnectorResource.IDM_EPLogonFailed +
                    Environment.NewLine + Environment.NewLine + SapConnectorResource.IDM_ConnectionTimeOut +
                    Environment.NewLine + SapConnectorResource.IDM_IncorrectParameter);
                }
            }

            if (_httpWebResponse != null)
            {
                //Composing the cookie and retrieve the secure token ticket
                if (_httpWebResponse.Cookies != null)
                {
                    Cookie _getCookie = _httpWebResponse.Cookies[McstrCookieName];
                    if (_getCookie != null)
                    {
                        _strTicket = _getCookie.Value.Trim();
                    }
                }
                // Fallback when the cookie collection gave no ticket: the raw Set-Cookie header is
                // split on ';' and the first segment starting with the cookie name and '='
                // supplies the value. Example: 'MYSAPSSO2=Ab!c; path=/' yields 'Ab!c'.
                if (_strTicket.Length == 0)
                {
                    if (_httpWebResponse.Headers[SET_COOKIE_HEADER] != null)
                    {
                        string _getCookieString = _httpWebResponse.Headers[SET_COOKIE_HEADER];
                        string[] _totalCookies = _getCookieString.Split(';');
                        for (int _ii = 0; _ii < _totalCookies.Length; _ii++)
                        {
                            if (_totalCookies[_ii].Trim().StartsWith(McstrFindCookieName))
                            {
                                _strTicket = _totalCookies[_ii].Trim().Substring(McstrFindCookieName.Length).Trim();
                                break;
                            }
                        }
                    }
                }
                // The response is closed only after both lookups have finished reading it.
                _httpWebResponse.Close();
            }
            else
            {
                throw new Exception(SapConnectorResource.IDM_EPLogonFailed +
                Environment.NewLine + Environment.NewLine + SapConnectorResource.IDM_ConnectionTimeOut +
                Environment.NewLine + SapConnectorResource.IDM_IncorrectParameter);
            }

            if (_strTicket.Length > 0)
            {
                // Each '!' is rewritten to '%2B' so that URL-decoding turns it into '+'. Example:
                // 'Ab!c%3D' becomes 'Ab%2Bc%3D' and decodes to 'Ab+c='.
                _strTicket = HttpUtility.UrlDecode(_strTicket.Replace("!", "%2B"));
            }
            else
            {
                // An empty ticket after both lookups is reported as a failure rather than returned
                // to the caller.
                throw new Exception(SapConnectorResource.IDM_EPPortalConnectionFailed);
            }

            TalberenLogger.Instance.LogDebug("Exiting, GetTicket by specified url");
            return _strTicket;
        }
        #endregion

        #region GetTicket with browser c#
        /// <summary>
        /// The GetTicket function gets the ticket information
        /// from the EP logon browser instance.
        /// </summary>
        /// <param name="pEPLogonDocument">EP logon browser document.</param>
        /// <returns>Ticket information</returns>
        public string GetTicket(object pEPLogonDocument)
        {
            TalberenLogger.Instance.LogDebug("Entering, GetTicket for EP Logon with browser.");
            string _strTicket = string.Empty;
            // Late binding: the argument only needs a Cookie property holding a ';'-separated
            // cookie string, such as a browser document object; if the property is missing, a
            // runtime binder exception is raised.
            dynamic _epLogonDocument = pEPLogonDocument;

            // A null document is not an error, and the method then returns an empty string. A
            // non-null document whose Cookie is null or lacks the ticket cookie throws instead.
            if (_epLogonDocument != null)
            {
                if (_epLogonDocument.Cookie != null)
                {
                    string[] _totalCookies = _epLogonDocument.Cookie.Split(";".ToCharArray());
                    foreach (string _strCookie in _totalCookies)
                    {
                        // Same prefix match and '!' to '+' decoding as the URL overload, applied
                        // to the document's cookie string.
                        if (_strCookie.Trim().StartsWith(McstrFindCookieName))
                        {
                            _strTicket = _strCookie.Trim().Substring(McstrFindCookieName.Length).Trim();
                            break;
                        }
                    }
                }
                if (_strTicket.Length > 0)
                {
                    _strTicket = HttpUtility.UrlDecode(_strTicket.Replace("!", "%2B"));
                }
                else
                {
                    throw new Exception(SapConnectorResource.IDM_TicketNotFound);
                }
            }
            TalberenLogger.Instance.LogDebug("Exiting, GetTicket for EP Logon with browser.");
            return _strTicket;
        }
        #endregion

        #region  GetTicket Siteminder new
        /// <summary>
        /// The GetTicket_Siteminder function gets the ticket information
        /// by providing the combination of URL and username/password.
        /// </summary>
        /// <param name="pstrSiteMinderUrl">url of the Siteminder server</param>
        /// <param name="pstrUsername">username to login to EP server</param>
        /// <param name="pstrPassword">password to login to EP server</param>
        /// <returns>Ticket Information</returns>
        public string GetTicket_Siteminder(string pstrSiteMinderUrl, string pstrUsername, string pstrPassword)
        {
            string ticket = string.Empty;
            TalberenLogger.Instance.LogDebug("Entering, Siteminder-GetTicket by specified url");
            // Declared outside the try so its ExecutionTrace can be logged and appended to the
            // error message in the catch block.
            HttpSiteminder hs = null;
            try
            {
                hs = new Talberen.Common.Siteminder.HttpSiteminder();
                ticket = hs.GetTicket_Siteminder(pstrSiteMinderUrl, pstrUsername, pstrPassword);
                TalberenLogger.Instance.LogDebug("\nDetails of execution of siteminder: " + hs.ExecutionTrace);
                TalberenLogger.Instance.LogDebug("Passed: ticket found");
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogDebug("\n\n\nFail: " + hs.ExecutionTrace);
                // The caught exception is replaced: only its message is carried over, followed by
                // the resource texts and the Siteminder execution trace.
                throw new Exception(SapConnectorResource.IDM_TicketNotFound + "(Siteminder_3) " + ex.Message + "." +
                Environment.NewLine + Environment.NewLine + SapConnectorResource.IDM_EPLogonFailed +
                Environment.NewLine + Environment.NewLine + "-" + SapConnectorResource.IDM_ConnectionTimeOut +
                Environment.NewLine + SapConnectorResource.IDM_IncorrectParameter + hs.ExecutionTrace);
            }
            TalberenLogger.Instance.LogDebug("Exiting, Siteminder-GetTicket by specified url");
            return ticket;
        }

        #endregion
    }
}
