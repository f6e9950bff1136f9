/*
 * Expands bracketed tokens in an argument string in three passes. The first pass fills fixed
 * tokens for the current user and the site, the second fills XPath tokens from a form XML
 * document, and the last looks up any remaining bracketed names in a JSON object of promoted
 * fields. Each pass works on the output of the one before, so text inserted by an earlier pass can
 * itself be matched by a later pattern. When escapeSql is true, user, XML and JSON values have
 * their single quotes doubled for SQL string literals. An XPath or JSON lookup that throws leaves
 * its token as written.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow.Shared.Interfaces;

namespace MelriTro.Workflow.Shared.Common
{
    public class ArgumentProcessor : IArgumentProcessor
    {
        private readonly ILogger<ArgumentProcessor> _logger;

        public ArgumentProcessor(ILogger<ArgumentProcessor> logger)
        {
            _logger = logger;
        }

        public string ProcessArgumentSubstitutions(string theArguments, UserModel currentUser, 
                    XmlDocument formXmlDoc, XmlNamespaceManager xmlNamespaceManager,
                    bool escapeSql, string siteUrl, string siteRelativeUrl,
                    string relativeFormElementId, JObject promotedJson)
        {
            _logger.LogDebug("Entering");

            _logger.LogDebug("Arguments: {0}", theArguments);
            _logger.LogDebug("Relative Form Element ID: {0}", relativeFormElementId);

            // constants to be replaced

            string retVal = theArguments;

                _logger.LogInformation("Context is non-null.");
                if (currentUser != null)
                {
                    // When UserName, Email or DisplayName is null, its token is replaced with an
                    // empty string.
                    retVal = retVal.Replace("[$CurrentUser.LoginName]", (escapeSql == true)? currentUser.UserName?.Replace("'", "''") : currentUser.UserName);
                    retVal = retVal.Replace("[$CurrentUser.Email]", (escapeSql == true) ? currentUser.Email?.Replace("'", "''") : currentUser.Email);
                    retVal = retVal.Replace("[$CurrentUser.Name]", (escapeSql == true) ? currentUser.DisplayName?.Replace("'", "''") : currentUser.DisplayName);

                    if ((currentUser.UserName != null) && (currentUser.UserName.Length > 0))
                    {
                        int domainStart = currentUser.UserName.IndexOf("\\");
                        if (domainStart != -1)
                        {
                            string theUserName = currentUser.UserName.Substring(domainStart + 1);
                            string theDomain = currentUser.UserName.Substring(0, currentUser.UserName.IndexOf("\\"));
                            retVal = retVal.Replace("[$CurrentUser.UserName]", (escapeSql == true) ? theUserName.Replace("'", "''") : theUserName);
                            retVal = retVal.Replace("[$CurrentUser.UserDomain]", (escapeSql == true) ? theDomain.Replace("'", "''") : theDomain);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(siteUrl))
                {
                    // Site values are inserted without the quote doubling that escapeSql applies
                    // to user values.
                    retVal = retVal.Replace("[$Site.Url]", siteUrl);

                    Uri theUri = new Uri(siteUrl);
                    retVal = retVal.Replace("[$Site.Authority]", theUri.GetLeftPart(UriPartial.Authority));
                }

                if (!string.IsNullOrEmpty(siteRelativeUrl))
                {
                    retVal = retVal.Replace("[$Site.ServerRelativeUrl]", siteRelativeUrl);
                }
            
            if (formXmlDoc != null)
            {
                _logger.LogInformation("Xml is non-null.");
                // Matches only tokens whose text starts with / or . and has at least two
                // characters, such as "[/my:form/my:title]" or "[./field]". Tokens such as
                // "[Title]" are left for the JSON pass.
                string pattern = @"\[([/.][^\]]+)\]";
                retVal = Regex.Replace(retVal, pattern, (match) => ReplaceXmlValue(match, formXmlDoc, xmlNamespaceManager, relativeFormElementId, escapeSql));
            }

            if (promotedJson != null)
            {
                _logger.LogInformation("List item is non-null.");
                // Runs last because it matches any bracketed text that contains no ]. Run earlier,
                // it would also take the XPath tokens as JSON keys.
                string pattern = @"\[([^\]]+)\]";
                retVal = Regex.Replace(retVal, pattern, (match) => ReplaceSharePointColumnValue(match, promotedJson, escapeSql));
            }

            
            _logger.LogDebug("Return: {0}", retVal);

            _logger.LogDebug("Exiting");

            return retVal;
        }


        /// <summary>
        /// Returns the text of every node the XPath selects, joined by commas: nodes "a" and "b"
        /// give "a,b". An XPath that selects nothing gives an empty string, so the token
        /// disappears.
        /// </summary>
        private string ReplaceXmlValue(Match m, XmlDocument formXmlDoc, XmlNamespaceManager xmlNamespaceManager, string relativeFormElementId, bool escapeSql)
        {
            _logger.LogDebug("Entering");

            string retVal;

            string stringXPath = m.Groups[1].ToString();
            retVal = m.Groups[0].ToString();


            _logger.LogDebug("XPath: {0}", stringXPath);
            _logger.LogDebug("Initial Return: {0}", retVal);


            if (formXmlDoc != null)
            {
                try
                {
                    StringWriter writer = new StringWriter();
                    // Despite its name, true means a value has already been written, so a comma
                    // goes before every value after the first.
                    bool first = false;

                    XmlNodeList xmlNodeList = null;
                    // When an element id is given, the XPath is first run relative to the element
                    // whose SVFormElementId attribute equals that id. If that element is missing
                    // or the relative query finds nothing, the whole document is queried instead.
                    if ((relativeFormElementId != null) && (relativeFormElementId.Length > 0))
                    {
                        XmlNode relativeNode = formXmlDoc.SelectSingleNode("//*[@SVFormElementId='" + relativeFormElementId + "']", xmlNamespaceManager);
                        if (relativeNode != null)
                        {
                            xmlNodeList = relativeNode.SelectNodes(stringXPath, xmlNamespaceManager);
                        }
                    }
                    if ((xmlNodeList == null) || (xmlNodeList.Count == 0))
                    {
                        xmlNodeList = formXmlDoc.SelectNodes(stringXPath, xmlNamespaceManager);
                    }

                    foreach (XmlNode node in xmlNodeList)
                    {
                        if (first)
                        {
                            writer.Write(",");
                        }

                        // Attribute nodes give their Value; other nodes give InnerText, which
                        // joins the text of all their descendants.
                        if (node.NodeType == XmlNodeType.Attribute)
                        {
                            writer.Write((escapeSql == true)? node.Value.Replace("'", "''") : node.Value);
                        }
                        else
                        {
                            writer.Write((escapeSql == true)? node.InnerText.Replace("'", "''") : node.InnerText);
                        }
                        first = true;
                    }

                    writer.Close();

                    retVal = writer.ToString();
                }
                catch (Exception e)
                {
                    _logger.LogWarning("Exception thrown (continuing): {0}", e.ToString());
                    // Errors such as an invalid XPath or an unknown prefix land here, and the
                    // token is rebuilt exactly as it appeared, because group 0 is "[" + group 1 +
                    // "]".
                    retVal = "[" + stringXPath + "]";
                }
            }

            _logger.LogDebug("Return: {0}", retVal);

            _logger.LogDebug("Exiting");

            return retVal;
        }


        /// <summary>
        /// Uses the bracket contents as a property name in the promoted-field JSON and converts the
        /// value with SVUtility.SafeToString. Any exception restores the original token.
        /// </summary>
        private string ReplaceSharePointColumnValue(Match m, JObject promotedFieldJson,  bool escapeSql)
        {
            _logger.LogDebug("Entering");

            string retVal = m.Groups[0].ToString();
            string stringKeyName = m.Groups[1].ToString();

            try
            {
                retVal = SVUtility.SafeToString(promotedFieldJson[stringKeyName]);
                if (escapeSql == true)
                {
                    retVal = retVal.Replace("'", "''");
                }
            }
            catch (Exception e)
            {
                _logger.LogWarning("Exception thrown (continuing): {0}", e.ToString());
                retVal = "[" + stringKeyName + "]";
            }

            _logger.LogDebug("Exiting");

            return retVal;
        }

    }
}
