/*
 * Logs a user in through a SiteMinder-style HTML login form using scripted HTTP requests, and
 * returns the MYSAPSSO2 ticket from the final response. GetTicket_Siteminder drives a fixed
 * sequence. ReadLongUrl first resolves the start URL, and the login page is then fetched. GetTags
 * collects the form's "sm" hidden fields, which are posted with USER and PASSWORD. The non-empty
 * cookies from that answer are carried in a second POST to its Location, and the ticket is read
 * from that reply's cookies or headers. Every step appends to the shared strbExecutionStatus
 * builder, and a copy of it becomes ExecutionTrace when the call ends.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Web;


namespace Talberen.Common.Siteminder
{
    public class HttpSiteminder
    {
        public const int COOKIE_TIMEOUT_MINUTES = 60;
        public const string FORM_CONTENT_TYPE = "application/x-www-form-urlencoded";
        public const string POST_METHOD = "POST";
        public const string SET_COOKIE_HEADER = "Set-Cookie";

        /// <summary>
        /// Holds the step-by-step trace for one GetTicket_Siteminder call. The call replaces it
        /// with a new builder at its start, and ReadLongUrl and both ShowResponse overloads append
        /// to it. Two calls running at once on one instance would therefore write into the same
        /// trace.
        /// </summary>
        StringBuilder strbExecutionStatus = new StringBuilder();
        private string executionTrace = string.Empty;

        /// <summary>
        /// Holds a copy of the trace taken in the finally block, so it is set whether the call
        /// returns or throws. It is not updated while a call is still running.
        /// </summary>
        public string ExecutionTrace
        {
            get { return executionTrace; }
            set { executionTrace = value; }
        }

        /// <summary>
        /// Returns the MYSAPSSO2 value, or an empty string when the last response carries it
        /// neither as a cookie nor in any header. Any exception from the requests or the parsing is
        /// written into the trace and rethrown.
        /// </summary>
        public string GetTicket_Siteminder(string pstrSiteMinderUrl, string pstrUsername, string pstrPassword)
        {
            string ticket = string.Empty;
            CookieContainer cookies = null;
            HttpWebRequest req = null;

            HttpWebResponse response = null;
            string responseString = null;

            StreamWriter requestWriter;
            NameValueCollection col = null;

            string strURI = null;
            string strParams = null;
            string strLoginParams = null;
            string responseDetails = null;
            try
            {
                strParams = "";
                strbExecutionStatus = new StringBuilder();

                strbExecutionStatus.AppendLine("Start Trace here: " + 
                    System.DateTime.Now.ToLongDateString() + ", " +  System.DateTime.Now.ToLongTimeString());

                strbExecutionStatus.AppendLine("Url: " + pstrSiteMinderUrl);
                strbExecutionStatus.AppendLine("User: " + pstrUsername);
                // The password is traced only as <empty> or <hidden>, never its text.
                strbExecutionStatus.AppendLine("Password: " + 
                    (string.IsNullOrEmpty(pstrPassword) ? "<empty>" : "<hidden>"));
                strURI = pstrSiteMinderUrl;

                strbExecutionStatus.AppendLine("-----------------------------------------------------------------------------------------");
                strbExecutionStatus.AppendLine("Step 1: Open connection to URI.  This will be intercepted and redirected to SiteMinder login screen.");
                strbExecutionStatus.AppendLine("Requesting page-basic-url: " + strURI);

                // The URL is replaced by the redirect target unless it already carries
                // smagentname=. All later steps request the resolved URL.
                strURI = ReadLongUrl(strURI, ref strbExecutionStatus);

                strbExecutionStatus.AppendLine("Requesting page-long-url: " + strURI);

                req = (HttpWebRequest)WebRequest.Create(strURI);
                req.AllowAutoRedirect = false;
                // With AllowAutoRedirect off, a 302 comes back as the response and is not
                // followed. A 4xx or 5xx status makes GetResponse throw a WebException, which ends
                // up in the catch.
                response = (HttpWebResponse)req.GetResponse();
                // This overload reads the body to its end, so this response's stream cannot be
                // read again afterwards.
                ShowResponse(response);

                int i = 0;
                responseDetails = null;

                strbExecutionStatus.AppendLine("-----------------------------------------------------------------------------------------");
                strbExecutionStatus.AppendLine("Step 2: Get the redirection location");
                // The status is only traced when it is not 302 Found; the steps go on in either
                // case.
                if (response.StatusCode != HttpStatusCode.Found)
                {
                    strbExecutionStatus.AppendLine("Page status: " + response.StatusCode.ToString() + "\nStatus Description: " + response.StatusDescription);
                    if (response.Cookies.Count > 0)
                    {
                        for (i = 0; i <= response.Cookies.Count - 1; i++)
                        { responseDetails = responseDetails + response.Cookies[i].Name + " = " + response.Cookies[i].Value + "\n"; }
                    }
                }

                responseDetails = "";
                if (response.Headers.Count > 0)
                { for (i = 0; i <= response.Headers.Count - 1; i++) { responseDetails = responseDetails + response.Headers[i] + "\n"; } }

                strbExecutionStatus.AppendLine("-----------------------------------------------------------------------------------------");
                strbExecutionStatus.AppendLine("Step 3: Open a connection to the redirect and load the login form, from this screen we will capture the required form fields.");
                strbExecutionStatus.AppendLine("Requesting page > " + strURI);

                // strURI has not changed since step 1, so the same URL is requested again. This
                // body is the one GetTags parses.
                req = (HttpWebRequest)WebRequest.Create(strURI);
                req.AllowAutoRedirect = false;
                response = (HttpWebResponse)req.GetResponse();
                // The body is read once into a string because it is needed both for the trace and
                // for GetTags.
                responseString = Response2String(response);
                ShowResponse(responseString);

                strbExecutionStatus.AppendLine("-----------------------------------------------------------------------------------------");
                strbExecutionStatus.AppendLine("Step 4: Create the form data to post back to the server");
                col = GetTags(responseString);
                foreach (string key in col.Keys)
                {
                    // Each pair ends with "&", so the fields smfoo = "a b" and smbar = "x" produce
                    // "smfoo=a+b&smbar=x&". Only the values are URL-encoded, not the names.
                    strParams = strParams + key + "=" + HttpUtility.UrlEncode(col[key]) + "&";
                }

                strbExecutionStatus.AppendLine("Tags Found: " + strParams);

                //Need to add some specific tags
                strLoginParams = strLoginParams + "postpreservationdata=&";
                // strLoginParams starts as null, and C# treats null as empty in concatenation. The
                // credentials are kept out of strParams so that the "Post data" trace line shows
                // no password.
                strLoginParams = strLoginParams + "USER=" + HttpUtility.UrlEncode(pstrUsername) + "&";
                strLoginParams = strLoginParams + "PASSWORD=" + HttpUtility.UrlEncode(pstrPassword);

                strbExecutionStatus.AppendLine("\nPost data: " + strParams);
                strbExecutionStatus.AppendLine("-----------------------------------------------------------------------------------------");
                strbExecutionStatus.AppendLine("\nStep 5: Submit the data back to SiteMinder > Requesting page @" + strURI);

                req = (HttpWebRequest)WebRequest.Create(strURI);

                // A CookieContainer has to be set on the request for HttpWebRequest to fill
                // response.Cookies from the Set-Cookie headers of the answer.
                cookies = new CookieContainer();
                req.CookieContainer = cookies;
                req.ContentType = FORM_CONTENT_TYPE;
                // ContentLength counts characters. It equals the bytes written by the UTF-8
                // StreamWriter only while the body is ASCII, which UrlEncode guarantees for the
                // encoded values.
                req.ContentLength = strParams.Length + strLoginParams.Length;
                req.Method = POST_METHOD;
                req.AllowAutoRedirect = false;   

                // ContentLength must be set before GetRequestStream. Closing the writer ends the
                // body before GetResponse is called.
                requestWriter = new StreamWriter(req.GetRequestStream());
                requestWriter.Write(strParams + strLoginParams);
                requestWriter.Flush();
                requestWriter.Close();
                

                strbExecutionStatus.AppendLine("-----------------------------------------------------------------------------------------");
                strbExecutionStatus.AppendLine("\nStep 6: Important to get the cookies here (they will include the SMSESSION cookie");
                strbExecutionStatus.AppendLine("Response from > " + strURI);

                response = (HttpWebResponse)req.GetResponse();
                responseString = Response2String(response);
                ShowResponse(responseString);

                //Get the session cookie & add to our strParams
                cookies = new CookieContainer();
                foreach (Cookie c in response.Cookies)
                {
                    strbExecutionStatus.AppendLine("Siteminder cookie=" + c.Name + " , Value =" + MaskValue(c.Value));

                    // Cookies with empty values are neither forwarded nor added to the new
                    // container.
                    if (c.Value.Length > 0)
                    {
                        // After step 4, "smfoo=a+b&" with a cookie S=v becomes "smfoo=a+b&&S=v&",
                        // and the trailing "&" is cut off next. If no tags and no non-empty
                        // cookies were found, strParams is empty and that Substring(0, -1) throws
                        // ArgumentOutOfRangeException.
                        strParams = strParams + "&" + c.Name + "=" + c.Value + "&";
                        cookies.Add(c);
                    }
                }

                //Chop the remaining "&" off the end
                strParams = strParams.Substring(0, strParams.Length - 1);

                //After loading the URL, we should receive a redirect to the mysap server with a MYSAPSS02 ticket
                string destination = response.Headers["Location"];
                strbExecutionStatus.AppendLine("New URL: " + destination);
                // A missing Location header makes destination null and Create throws
                // ArgumentNullException. A relative Location fails here as well, because Create
                // needs an absolute URI.
                req = (HttpWebRequest)WebRequest.Create(destination);
                // The fresh container holds only the non-empty cookies from the login answer, so
                // they go out as Cookie headers as well as in the body.
                req.CookieContainer = cookies;
                req.ContentType = FORM_CONTENT_TYPE;
                // The body is strParams, "&" and strLoginParams, so the login fields are sent a second
                // time, now after the session cookies and hidden fields.
                req.ContentLength = strParams.Length + 1 + strLoginParams.Length;
                // HttpWebRequest uses these credentials only if the server answers with an
                // authentication challenge.
                req.Credentials = new NetworkCredential(pstrUsername, pstrPassword);
                req.Method = POST_METHOD;
                req.AllowAutoRedirect = false;
                req.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.1; WOW64; Trident/4.0; SLCC2; .NET CLR 2.0.50727; .NET CLR 3.5.30729; .NET CLR 3.0.30729; Media Center PC 6.0; .NET4.0C; .NET4.0E; MS-RTC LM 8; InfoPath.2)";

                requestWriter = new StreamWriter(req.GetRequestStream());
                requestWriter.Write(strParams + "&" + strLoginParams);
                requestWriter.Flush();
                requestWriter.Close();

                strbExecutionStatus.AppendLine("Step 6-1: Response from > " + destination);

                response = (HttpWebResponse)req.GetResponse();
                responseString = Response2String(response);
                ShowResponse(responseString);

                //Get the SSO2 cookie
                
                bool blnCookieFound = false;
                strbExecutionStatus.AppendLine("Cookies COUNT: " + response.Cookies.Count);
                strbExecutionStatus.AppendLine("Cookies: " + response.Cookies.ToString());

                // The loop does not stop at a match, so if several cookies are named MYSAPSSO2 in
                // any letter case, the last one's value is returned.
                for (i = 0; i <= response.Cookies.Count - 1; i++)
                {
                    strbExecutionStatus.AppendLine("Cookie: " + response.Cookies[i].Name + " = " + MaskValue(response.Cookies[i].Value));
                    if (response.Cookies[i].Name.Equals("MYSAPSSO2", StringComparison.InvariantCultureIgnoreCase))
                    {
                        ticket = response.Cookies[i].Value;
                        blnCookieFound = true;
                    }
                }

                strbExecutionStatus.AppendLine("MYSAPSSO2 Cookie Found in Cookies: " + blnCookieFound);

                // Fallback for when no MYSAPSSO2 cookie was parsed: each raw header value is
                // searched for the name. As with the cookies, the last matching header wins.
                if (!blnCookieFound)
                {
                    int intStart = -1, intEnd = -1;
                    strbExecutionStatus.AppendLine("headers :  " +  response.Headers.Count);
                    for (i = 0; i <= response.Headers.Count - 1; i++)
                    {
                        strbExecutionStatus.AppendLine("headers :" + i.ToString() + " = " + HeaderForTrace(response.Headers.GetKey(i), response.Headers[i]));
                        intStart = response.Headers[i].IndexOf("MYSAPSSO2", StringComparison.InvariantCultureIgnoreCase);
                        if (intStart != -1)
                        {
                            // For a header "MYSAPSSO2=AbC; path=/", intStart is 0 and intEnd is
                            // 13. That gives "MYSAPSSO2=AbC", which the Replace below turns into
                            // "AbC".
                            intEnd = response.Headers[i].IndexOf(";", intStart);
                            if (intEnd != -1)
                            {
                                ticket = response.Headers[i].Substring(intStart, intEnd - intStart);
                            }
                            else
                            {
                                ticket = response.Headers[i].Substring(intStart);
                            }
                            // The name search is case-insensitive but this Replace is not. A
                            // lowercase "mysapsso2=" prefix therefore stays in the ticket.
                            ticket = ticket.Replace("MYSAPSSO2=", "");
                            blnCookieFound = true;
                        }
                    }
                    strbExecutionStatus.AppendLine("MYSAPSSO2 Cookie Found in Headers: " + blnCookieFound);
                }


                strbExecutionStatus.AppendLine("Done");
            }
            catch (Exception ex)
            {
                // The message and the original stack trace are saved as text before rethrowing.
                // The finally block then sets ExecutionTrace again to the same content.
                strbExecutionStatus.AppendLine("-------------------" +
                    "\n\nError: " + ex.Message +
                    "\n\nStackTrace: " + ex.StackTrace);
                ExecutionTrace = strbExecutionStatus.ToString();
                throw ex;
            }
            finally
            {
                ExecutionTrace = strbExecutionStatus.ToString();
            }
            return ticket;
        }
        

        /// <summary>
        /// Turns a short entry URL into the URL it redirects to, and returns the input unchanged
        /// when it already has smagentname= or the response has no Location. The ref parameter
        /// shares its name with the field; the caller passes the field, so these lines land in the
        /// same trace.
        /// </summary>
        private string ReadLongUrl(string pstrUrl, ref StringBuilder strbExecutionStatus)
        {
            string strLongUrl = pstrUrl;

            HttpWebResponse webResponse = null;
            
            // The smagentname= check is case-insensitive. When the parameter is present, no
            // request is made at all.
            if (pstrUrl.IndexOf("smagentname=", StringComparison.InvariantCultureIgnoreCase) == -1)
            {
                strbExecutionStatus.AppendLine("ShortURL: " + pstrUrl);

                HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(pstrUrl);
                webRequest.AllowAutoRedirect = false;

                webResponse = (HttpWebResponse)webRequest.GetResponse();
                if (webResponse.Headers != null)
                {
                    if (webResponse.Headers["Location"] != null)
                    {
                        // A Location that does not start with "http" (which also covers "https")
                        // is resolved against the request URL. For example, "/login?x" keeps the
                        // request's scheme and host and replaces its path and query.
                        strLongUrl = webResponse.Headers["Location"];
                        strLongUrl = strLongUrl.Trim();
                        //If not direct URL, make a direct URL
                        if (!strLongUrl.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
                        { strLongUrl = new Uri(new Uri(pstrUrl), strLongUrl).ToString(); }
                    }

                    strbExecutionStatus.AppendLine("Print Headers: Count=" + webResponse.Headers.Count);
                    for (int i = 0; i < webResponse.Headers.Count; i++)
                    { strbExecutionStatus.AppendLine("Header Name=" + webResponse.Headers.AllKeys[i] + ",  Value=" + HeaderForTrace(webResponse.Headers.GetKey(i), webResponse.Headers[i])); }
                }
                else { strbExecutionStatus.AppendLine("Headers are NULL >>" + strLongUrl); }

                strbExecutionStatus.AppendLine("New URL: " + strLongUrl);
                webResponse.Close();
            }

            return strLongUrl;
        }

        
        /// <summary>
        /// Scans only the first "&lt;form" up to the first "&lt;/form&gt;" (found
        /// case-insensitively). It returns the name and value of each input whose name starts with
        /// "sm", compared case-insensitively. If there is no form, or "&lt;/form&gt;" does not come
        /// after "&lt;form", an empty collection is returned.
        /// </summary>
        public NameValueCollection GetTags(string responseString)
        {
            NameValueCollection col = new NameValueCollection();
            string formHTML = responseString;

            string formString = string.Empty;
            int formStart = formHTML.IndexOf("<form", StringComparison.InvariantCultureIgnoreCase);
            int formEnd = formHTML.IndexOf("</form>", StringComparison.InvariantCultureIgnoreCase);

            //If we found the form, and the end is after the start
            if (formStart != -1 && formEnd > formStart)
            {
                //Extract the Form from the Response
                formString = formHTML.Substring(formStart, formEnd - formStart + 7);

                // The substring above includes the 7 characters of "</form>". So every "<input"
                // found has a ">" after it, and the next IndexOf never returns -1.
                int intPos = 0;
                while (true)
                {
                    //Go through each "Input" field
                    intPos = formString.IndexOf("<input", intPos);

                    if (intPos == -1) { break; }

                    //Get the position of the next close tag
                    formEnd = formString.IndexOf(">", intPos);

                    //Trim the whole <input> tag
                    string strTag = formString.Substring(intPos, formEnd - intPos + 1).Trim();
                    // For <input type="hidden" name="smfoo" value="v1">, the name runs from the
                    // opening quote to the space and gives "smfoo" once the quotes are removed.
                    // The value gives "v1". The "<input", "name=" and "value=" searches are
                    // case-sensitive.
                    string strName = "";
                    string strValue = "";

                    // The name runs from "name=" to the next space later in the tag, or to the
                    // closing ">" when no space follows it.
                    int strPos = strTag.IndexOf("name=");
                    if (strPos != -1)
                    {
                        strPos = strPos + 5;
                        int strSpace = strTag.IndexOf(" ", strPos);
                        // With no space after the name, the end is the final ">" so that character
                        // is left out of the name.
                        if (strSpace == -1) { strSpace = strTag.Length - 1; }

                        //Locate the value attribute
                        int valPos = strTag.IndexOf("value=");
                        if (valPos != -1)
                        {
                            // The extra 2 after the 6 letters of "value=" skip the assumed opening
                            // quote. An unquoted value leaves valEnd at -1, and the Substring
                            // below then throws.
                            valPos = valPos + 7;
                            int valEnd = strTag.IndexOf("\"", valPos);

                            //Value = <input name="Foo" value="bar">  

                            //Parse the Value field
                            strValue = strTag.Substring(valPos, valEnd - valPos);
                            strValue = strValue.Replace("\"", "");

                            //Parse the Name field
                            strName = strTag.Substring(strPos, strSpace - strPos);
                            strName = strName.Replace("\"", "");
                            // NameValueCollection joins repeated names. Two smfoo fields with
                            // values a and b are read back by the caller as "a,b" and posted as
                            // "a%2cb".
                            if (strName.StartsWith("sm", StringComparison.InvariantCultureIgnoreCase))
                            { col.Add(strName, strValue); }
                        }
                    }

                    // The search resumes at the ">" of the current tag, so each input is visited
                    // once.
                    intPos = formEnd;
                }
            }

            return col;
        }

        /// <summary>
        /// Shows only whether a value is set, so that cookie contents and passwords never reach the
        /// trace text.
        /// </summary>
        private static string MaskValue(string value)
        {
            return string.IsNullOrEmpty(value) ? "<empty>" : "<hidden>";
        }

        /// <summary>
        /// The header name is compared case-insensitively with Set-Cookie, so all cookie values in
        /// headers are hidden in the trace.
        /// </summary>
        private static string HeaderForTrace(string name, string value)
        {
            if (string.Equals(name, SET_COOKIE_HEADER, StringComparison.InvariantCultureIgnoreCase))
            { return MaskValue(value); }
            return value;
        }

        /// <summary>
        /// Reads the whole body. StreamReader uses UTF-8 unless a byte-order mark says otherwise,
        /// and the response stream cannot be read a second time.
        /// </summary>
        private string Response2String(HttpWebResponse response)
        {
            Stream receiveStream = null;
            StreamReader readStream = null;
            string strResponse = null;

            receiveStream = response.GetResponseStream();
            readStream = new StreamReader(receiveStream);
            strResponse = readStream.ReadToEnd();

            return strResponse;

        }

        // Append response to the execution trace
        private void ShowResponse(HttpWebResponse response)
        {
            Stream receiveStream = null;
            StreamReader readStream = null;
            string strResponse = null;

            strbExecutionStatus.AppendLine("\n\nShow response: statusdescription1 : " + response.StatusDescription);

            // This consumes the body, so a caller that still needs the content must use
            // Response2String and the string overload instead.
            receiveStream = response.GetResponseStream();
            readStream = new StreamReader(receiveStream);
            strResponse = readStream.ReadToEnd();

            strbExecutionStatus.AppendLine("\n\nShow response: string1 >> " + strResponse);
        }

        private void ShowResponse(string responseString)
        {
            strbExecutionStatus.AppendLine("--------------");
            // A single Replace pass shrinks four spaces to two, not one. The changes apply only to
            // this local copy; the caller's string, which GetTags later parses, stays as it was.
            responseString = responseString.Replace("  ", " ");
            responseString = responseString.Replace("%20", "");
            strbExecutionStatus.AppendLine("\n\n\nShow response: string1 >> " + responseString);
        }
    }
}
