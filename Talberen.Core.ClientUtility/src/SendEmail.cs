/*
 * Sends an e-mail by posting a form to an HTTP endpoint instead of talking to a mail server. Each
 * message field is stored already encoded: its UTF-8 bytes go to Base64 and then through URL
 * encoding, and the post carries base64=true so the endpoint knows to decode. Send builds the form
 * body from the stored fields, posts it to EmailComponentURL and returns the response text, or a
 * localized error message when anything fails. EmailComponentURL and the fields must be set before
 * Send is called.
 */
using System;
using System.Web;
using System.Net;
using System.Net.Cache;
using System.IO;
using Microsoft.Extensions.Logging;
using Talberen.Core.ClientUtility;
using Talberen.Core.ClientData.Resources;
using Talberen.Common.Logging;

namespace Talberen.Core.ClientUtility
{
    /// <summary>
    /// To send mails
    /// </summary>
    public class SendEmail
    {
        /// <summary>
        /// These hold the encoded form values, not the text passed in; each starts empty.
        /// </summary>
        private string _toAddress = string.Empty;
        private string _fromAddress = string.Empty;
        private string _ccAddress = string.Empty;
        private string _bccAddress = string.Empty;
        private string _subject = string.Empty;
        private string _body = string.Empty;
        private string _emailComponentURL = string.Empty;

        public SendEmail()
        {
            
        }

        /// <summary>
        /// To Address
        /// </summary>
        public string ToAddress
        {
            // Write-only; for example "Hi" gives bytes 48 69, Base64 "SGk=", stored as "SGk%3d". A
            // null value throws ArgumentNullException from GetBytes.
            set
            {
                byte[] bytePlain = System.Text.Encoding.UTF8.GetBytes(value);
                string base64IntACL = Convert.ToBase64String(bytePlain);
                // URL encoding is needed because Base64 can contain +, / and =, which carry
                // meaning in a form body.
                _toAddress = HttpUtility.UrlEncode(base64IntACL);
            }
        }

        /// <summary>
        /// From Address
        /// </summary>
        public string FromAddress
        {
            set
            {
                byte[] bytePlain = System.Text.Encoding.UTF8.GetBytes(value);
                string base64IntACL = Convert.ToBase64String(bytePlain);
                _fromAddress = HttpUtility.UrlEncode(base64IntACL);
            }
        }

        /// <summary>
        /// Subject of the message
        /// </summary>
        public string Subject
        {
            set
            {
                byte[] bytePlain = System.Text.Encoding.UTF8.GetBytes(value);
                string base64IntACL = Convert.ToBase64String(bytePlain);
                _subject = HttpUtility.UrlEncode(base64IntACL);
            }
        }

        /// <summary>
        /// Body of the message
        /// </summary>
        public string Body
        {
            set
            {

                // The body goes through the same encoding, which makes it about a third longer
                // before the URL escapes are added.
                byte[] bytePlain = System.Text.Encoding.UTF8.GetBytes(value);
                string base64IntACL = Convert.ToBase64String(bytePlain);
                _body = HttpUtility.UrlEncode(base64IntACL);
            }
        }

        /// <summary>
        /// Get/Set Email component url
        /// </summary>
        public string EmailComponentURL
        {
            get
            {
                return _emailComponentURL;
            }
            set
            {
                _emailComponentURL = value;
            }
        }

        /// <summary>
        /// Send the email
        /// </summary>
        /// <returns></returns>
        public string Send()
        {
            try
            {
                HttpWebRequest oRequest = (HttpWebRequest)System.Net.WebRequest.Create(EmailComponentURL);

                // NoCacheNoStore keeps a cached response from being returned for this post and
                // keeps the reply out of the cache.
                HttpRequestCachePolicy noCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
                oRequest.CachePolicy = noCachePolicy;
                oRequest.Method = "POST";
                // KeepAlive false closes the connection after this single request.
                oRequest.KeepAlive = false;
                // Offers the logged-on user's default credentials to the proxy if it asks for
                // them.
                oRequest.Proxy.Credentials = CredentialCache.DefaultCredentials;
                string strPostData = "to=" + _toAddress + "&from=" + _fromAddress
                    + " &subject=" + _subject + "&body=" + _body + "&cc=" + _ccAddress
                        + "&bcc=" + _bccAddress
                        + "&base64=" + HttpUtility.UrlEncode("true");
                oRequest.ContentType = "application/x-www-form-urlencoded";
                oRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; InfoPath.2; .NET CLR 2.0.50727)";

                byte[] byte1 = System.Text.Encoding.UTF8.GetBytes(strPostData);
                // ContentLength must equal the number of bytes written, so it is taken from the
                // UTF-8 bytes of the form body, not the string length.
                oRequest.ContentLength = byte1.Length;
                Stream requestStream = oRequest.GetRequestStream();
                requestStream.Write(byte1, 0, byte1.Length);
                requestStream.Close();

                // An error status from the endpoint makes GetResponse throw WebException, which
                // the catch turns into the localized message.
                HttpWebResponse oWebResonse = (HttpWebResponse)oRequest.GetResponse();
                StreamReader objReader = new StreamReader(oWebResonse.GetResponseStream());
                string responseContent = objReader.ReadToEnd();
                oWebResonse.Close();
                // The response body is returned as received; what it says is up to the endpoint.
                return responseContent;
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogError("Exception occurred while sending mail :", ex);
                // Every failure, including an unset URL, returns this message instead of throwing,
                // so callers must compare the returned text to detect failure.
                return CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "MAIL_IDM_ServerNotResponding");
            }
        }
    }
}
