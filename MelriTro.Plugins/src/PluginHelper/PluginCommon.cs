/*
 * Gives workflow plugins shared helpers: parsing argument strings into hashtables, filling
 * placeholders in those values, converting a trailing "order by" clause to an OrderBy XML
 * fragment, walking XML nodes, writing files and reading or exporting dataset columns and rows.
 * ParseArguments splits a comma list with SplitQuoted, lowercases the keys and can pass each value
 * through ProcessArgumentSubstitutions. That method makes fixed string replacements first, then
 * runs regex passes whose MatchEvaluator callbacks read the instance fields escapeSql, useAtSign
 * and xml that the same call sets. Because those fields are per instance, substitution calls on
 * one instance should not overlap. Async service calls are awaited synchronously through
 * Task.Run(...).Result, so their failures arrive wrapped in AggregateException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using System.Xml;
using System.Threading.Tasks;
using System.Xml.Linq;

using System.IO.Compression;
using MelriTro.Workflow;
using MelriTro.SharedInfra;
using Microsoft.Extensions.Logging;
using MelriTro.Workflow.Shared;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Constant;
using MelriTro.DAL.Entities;
using MelriTro.UG;
using Newtonsoft.Json.Linq;

namespace MelriTro.Plugins.PluginHelper
{
    /// <summary>
    /// Base class with helper methods shared by workflow plugins.
    /// </summary>
    public class PluginCommon :  WFPluginActionBase
    {
        readonly ILogger<PluginCommon> logger = null; //logger Declaration
        /// <summary>
        /// Written by ReplaceFormatFunction and ReplaceSharePointColumnValue with the properties
        /// each of them fetched most recently.
        /// </summary>
        private MelriTro.SharedInfra.Models.UG.FileProperties fileproperties = null;

        /// <summary>
        /// Class constructor
        /// </summary>
        public PluginCommon(ILoggerFactory loggerFactory, FinxContext finxContext)
        {
            // The typed logger is built from the injected factory, so every helper below logs
            // under the PluginCommon category.
            logger = new Logger<PluginCommon>(loggerFactory);
            this.finxContext = finxContext;
        }

        /// <summary>
        /// Set by ProcessArgumentSubstitutions just before the XPath pass, because the
        /// ReplaceXmlValue callback takes only a Match and has no other way to reach the XML.
        /// </summary>
        string xml;
        string formXml;

        /// <summary>
        /// Loads the form item for ItemId and reads its "FormXml" property by reflection, because
        /// the service returns a plain object. Returns an empty string when the object has no such
        /// property or the property is null.
        /// </summary>
        private string GetFormXML()
        {
            // Blocks the calling thread until the service returns; a failure inside the service
            // surfaces from .Result as an AggregateException.
            var y = Task.Run(async () => await (Task<ServiceResponse<object>>)dataFileService.GetFormItemDbObject(ItemId));
            var data = y.Result.Result;

            string formXml = string.Empty;

            if (data.GetType().GetProperty("FormXml") != null
                 && data.GetType().GetProperty("FormXml").GetValue(data) != null)
            {
                formXml = data.GetType().GetProperty("FormXml").GetValue(data).ToString();
            }

            return formXml;
        }

        /// <summary>
        /// Holds the schema columns from the last GetExportListColumnsJR call.
        /// </summary>
        private List<SharedInfra.Models.DataSourceSchemaColumns> dataSourceSchemaColumns = null;
        /// <summary>
        /// Maps each field name of the named dataset to its field type. The indexer assignment
        /// overwrites, so if a field name appears twice only the last type is kept.
        /// </summary>
        public Dictionary<string, string> GetExportListColumns(string ListName)
        {
            Dictionary<string, string> rtnresult = new Dictionary<string, string>();

            var y = Task.Run(async () => await dataStoreService.GetDatasetFieldDetails(ListName, LibraryId));
            List<MelriTro.SharedInfra.Models.DataSourceSchemaColumns> prd_colns = y.Result.Result.DataStoreSchemaColumns;

            foreach (MelriTro.SharedInfra.Models.DataSourceSchemaColumns colns in prd_colns)
            {
                rtnresult[colns.FieldName] = colns.FieldType;
            }

            return rtnresult;
        }
         
        /// <summary>
        /// Each read calls GetFormXML again, so every access makes a new service round trip and
        /// nothing is cached.
        /// </summary>
        public string FormXml
        {
            get { return GetFormXML(); }
        }

        /// <summary>
        /// Serializes the node itself, including its own tag and not only its children, without
        /// indentation or line breaks, so the result is a single line of XML.
        /// </summary>
        protected string GetString(XmlNode theNode)
        {
            logger.LogDebug("Entering GetString Method");
            StringWriter sw = new StringWriter();
            XmlTextWriter xtw = new XmlTextWriter(sw);
            xtw.Formatting = Formatting.None;
            theNode.WriteTo(xtw);
            xtw.Flush();
            return sw.ToString();
        }

        /// <summary>
        /// Function removes any leading and trailing square bracket characters.
        /// </summary>
        protected string StripBrackets(string theColumn)
        {
            logger.LogDebug("Entering");
            // Trimming runs before the bracket checks, so " [Title] " becomes "Title". Spaces
            // inside the brackets stay: "[ Title ]" gives " Title ". Only one bracket is removed
            // from each end, so "[[x]]" gives "[x]".
            theColumn = theColumn.Trim();
            if (theColumn.StartsWith("["))
            {
                theColumn = theColumn.Substring(1);
            }
            if (theColumn.EndsWith("]"))
            {
                theColumn = theColumn.Substring(0, theColumn.Length - 1);
            }
            logger.LogDebug("Exiting");
            return theColumn;
        }
       
        /// <summary>
        /// Both flags are set by ProcessArgumentSubstitutions and read by the regex callbacks,
        /// which cannot take extra parameters.
        /// </summary>
        bool useAtSign = false;
        bool escapeSql = false;

        /// <summary>
        /// Escapes the value for embedding in a SQL string, if requested.
        /// </summary>
        private string EscapeSql(string theValue)
        {
            // Doubles each single quote when escapeSql is on, so "O'Neil" becomes "O''Neil".
            // Otherwise the value is returned unchanged.
            if (escapeSql)
            {
                theValue = theValue.Replace("'", "''");
            }
            return theValue;
        }

        /// <summary>
        /// Evaluator for $Format("fmt", [Field]). Group 1 is the format string and group 2 the
        /// field name, which may be bracketed. For $Format("yyyy-MM-dd", [Created]) it looks up
        /// Created and returns its value formatted as "{0:yyyy-MM-dd}". When the field is missing
        /// or anything throws, it returns the whole match unchanged, so the token stays in the
        /// text.
        /// </summary>
        protected string ReplaceFormatFunction(Match m)
        {
            logger.LogDebug("Entering ReplaceFormatFunction");
            string returnValue = null;
            String theFormat = m.Groups[1].ToString();
            String theField = m.Groups[2].ToString();
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Format: {0}", theFormat);
                logger.LogDebug("Field: {0}", theField);
            }

            // The brackets are stripped here, one on each side, because the pattern lets the field
            // name keep them.
            if (theField.StartsWith("["))
            {
                theField = theField.Substring(1);
            }
            if (theField.EndsWith("]"))
            {
                theField = theField.Substring(0, theField.Length - 1);
            }

            try
            {
                // The file properties are fetched again for every $Format match, so a string with
                // three $Format tokens makes three service calls.
                var taskResult = Task.Run(async () => await filePropertiesService.GetFileProperties(finxContext, StoreId, librarytype, ItemId));
                var filePorps = taskResult.Result;
                this.fileproperties = filePorps;
                logger.LogInformation($"About to get the field value from the list item.");
                object fieldValue = null;
                try
                {
                    // Any exception from the indexer, for example for an unknown field, is treated
                    // like a null value, so the token is left in place further down.
                    fieldValue = filePorps[theField];
                }
                catch
                {
                    fieldValue = null;
                }
                logger.LogDebug("Got the field value from the list item.");

                if (fieldValue != null)
                {
                        logger.LogInformation($"BRANCH: Value was non-null.");

                        // The format is spliced into a composite format string, so a format
                        // containing a brace makes string.Format throw, and the outer catch then
                        // returns the original token.
                        returnValue = string.Format("{0:" + theFormat + "}", fieldValue);
                }
                else
                {
                    logger.LogDebug($"BRANCH: Value was null.");
                    returnValue = m.Groups[0].ToString();
                }
            }
            catch (Exception e)
            {
                logger.LogError("Exception thrown (continuing): {0}", e.ToString());
                returnValue = m.Groups[0].ToString();
            }
            return returnValue;
        }

        /// <summary>
        /// Evaluator that applies the regex in group 1 to the value of the field named in group 2
        /// and returns the regex's first capture group. With the expression "(\d+)-" and the value
        /// "123-A" it returns "123". It returns "" when there is no match, the expression has no
        /// capture group, the field is missing or anything throws. It reads the inherited
        /// fileProperties and fetches nothing itself.
        /// </summary>
        protected string ReplaceRegExpExtractFunction(Match matchExp)
        {
            string returnValue = null;
            string expression = matchExp.Groups[1].ToString();
            String theField = matchExp.Groups[2].ToString();
            if (theField.StartsWith("["))
            {
                theField = theField.Substring(1);
            }
            if (theField.EndsWith("]"))
            {
                theField = theField.Substring(0, theField.Length - 1);
            }
            try
            {
                // A missing key or a null Value throws here, and the catch below turns that into
                // an empty result.
                var fieldValue = fileProperties[theField].Value;

                if (fieldValue != null)
                {
                    string value = fieldValue.ToString();
                    Match match = Regex.Match(value, expression);
                    if (match.Success)
                    {
                        // Groups[0] is always the whole match, so a count above one means the
                        // expression defined at least one capture group.
                        if (match.Groups.Count > 1)
                        {
                            returnValue = match.Groups[1].ToString();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.LogWarning("Exception thrown (continuing): {0}", e.ToString());
            }
            if (returnValue == null)
            {
                returnValue = "";
            }
            return returnValue;
        }

        /// <summary>
        /// Function handles environment variable substitution.
        /// </summary>
        private string ReplaceEnvironmentVariable(Match m)
        {
            // Evaluator for "[%NAME%]": the captured name is trimmed, so "[% TEMP %]" reads TEMP.
            // An unset variable yields "" and the token disappears from the output.
            logger.LogDebug("Entering ReplaceEnvironmentVariable");
            string returnValue = m.Groups[1].ToString();
            returnValue = returnValue.Trim();
            returnValue = Environment.GetEnvironmentVariable(returnValue);
            if (returnValue == null)
            {
                returnValue = "";
            }
            else
            {
                // Only a value that was found is SQL-escaped; the empty replacement for an unset
                // variable needs no escaping.
                returnValue = EscapeSql(returnValue);
            }
            logger.LogDebug("Completed ReplaceEnvironmentVariable");
            return returnValue;
        }

        private string ReplaceConfigValue(Match m)
        {
            logger.LogDebug("Entering ReplaceConfigValue");
            string returnValue = m.Groups[1].ToString();
            returnValue = returnValue.Trim();

            returnValue = "";

            if (returnValue == null)
            {
                returnValue = "";
            }
            else
            {
                returnValue = EscapeSql(returnValue);
            }
            logger.LogDebug("Completed ReplaceConfigValue");
            return returnValue;
        }

        /// <summary>
        /// Evaluator for "[/xpath]" tokens against the XML stored in the xml field. The pattern
        /// also takes one optional preceding character, which is written back in front of the
        /// result unless that character is the token's own "[". For "v=[/Form/Name]" the match is
        /// "=[/Form/Name]", so the output is "=" followed by the node text.
        /// </summary>
        private string ReplaceXmlValue(Match regexMatch)
        {
            logger.LogDebug("Entering ReplaceXmlValue");

            // Set when an enc="true" node is skipped, so that the debug log below masks the result
            // with asterisks.
            bool shouldDecrypt = false;

            String xpath = regexMatch.Groups[1].ToString();
            String returnValue = "";
            bool matched = true;
            if (useAtSign)
            {
                // With useAtSign the token counts only when the preceding character is "@". The
                // "@" itself is consumed; any other character is kept and the token is written
                // back as "[xpath]".
                if (regexMatch.Groups[0].ToString().Substring(0, 1) != "@")
                {
                    matched = false;
                    if (regexMatch.Groups[0].ToString().Substring(0, 1) != "[")
                    {
                        returnValue = regexMatch.Groups[0].ToString().Substring(0, 1);
                    }
                }
            }
            else
            {
                if (regexMatch.Groups[0].ToString().Substring(0, 1) != "[")
                {
                    returnValue = regexMatch.Groups[0].ToString().Substring(0, 1);
                }
            }

            string returnValue2 = "";
            if (matched)
            {
                try
                {
                    StringWriter sw = new StringWriter();
                    bool needsSeparator = false;

                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, LoadXml does not fetch external resources that the
                    // document refers to.
                    xmlDoc.XmlResolver = null;
                    // The XML is parsed again for every matching token, so a string with several
                    // XPath tokens reparses the document each time.
                    xmlDoc.LoadXml(xml);
                    // Registers the root element's prefixed namespace declarations, so prefixed
                    // names in the XPath resolve against the document.
                    XmlNamespaceManager nsmgr = LoadXmlNamespace(xmlDoc);
                    XmlNodeList nodes = xmlDoc.SelectNodes(xpath, nsmgr);
                    // Every selected node contributes, joined by commas: two matching nodes with
                    // texts "a" and "b" give "a,b". Attribute nodes contribute Value and other
                    // nodes InnerText.
                    foreach (XmlNode attribute in nodes)
                    {
                        if (needsSeparator)
                        {
                            sw.Write(",");
                        }
                        if (attribute.NodeType == XmlNodeType.Attribute)
                        {
                            // An attribute node has no Attributes collection (it is null), so for
                            // attributes this test is false and the value is always written.
                            if (ShouldDecrypt && attribute.Attributes != null && attribute.Attributes["enc"] != null && attribute.Attributes["enc"].Value == "true")
                            {
                               
                                logger.LogDebug("Field \"" + attribute.Name + "\" marked for encryption");
                               
                                shouldDecrypt = true;
                            }
                            else
                            {
                                sw.Write(attribute.Value);
                            }
                        }
                        else
                        {
                            // When ShouldDecrypt is on and an element has enc="true", its text is
                            // not written. The separator is still added, so the output can contain
                            // an empty slot, such as "a,".
                            if (ShouldDecrypt && attribute.Attributes["enc"] != null && attribute.Attributes["enc"].Value == "true")
                            {
                                logger.LogDebug("Field \"" + attribute.Name + "\" marked for encryption");

                                shouldDecrypt = true;
                            }
                            else
                            {
                                sw.Write(attribute.InnerText);
                            }
                        }
                        // Set after the first node so that the comma goes between values, never
                        // before the first one.
                        needsSeparator = true;
                    }
                    sw.Close();
                    returnValue2 = sw.ToString();
                }
                catch (Exception e)
                {
                    logger.LogWarning("Exception thrown (continuing): {0}", e.ToString());
                    // When parsing or selection fails, the token is restored as "[xpath]" and the
                    // preceding character kept above is still put in front.
                    returnValue2 = "[" + xpath + "]";
                }
            }
            else
            {
                returnValue2 = "[" + xpath + "]";
            }
            // Only the looked-up text is SQL-escaped; the preceding character that was carried
            // over is left as it is.
            returnValue = returnValue + EscapeSql(returnValue2);

            if (logger.IsEnabled(LogLevel.Debug))
            {
                if (shouldDecrypt)
                {
                    logger.LogDebug("Arguments after form XML replacement for XPath {0}: {1}", xpath, "*****");
                }
                else
                {
                    logger.LogDebug("Arguments after form XML replacement for XPath {0}: {1}", xpath, returnValue);
                }
            }
            logger.LogDebug("Completed ReplaceXmlValue");
            return returnValue;
        }

        /// <summary>
        /// Removes a leading "digits;#" prefix: "12;#Smith" becomes "Smith". Regex.Match returns
        /// the first match, so the cut happens only when that match starts at position 0; "Smith
        /// 12;#" is returned unchanged.
        /// </summary>
        private string StripId(string theName)
        {
            Match match = Regex.Match(theName, @"\d+;#");
            if (match.Success == true && match.Index == 0)
            {
                int startCut = theName.IndexOf(";#");
                theName = theName.Substring(startCut + 2);
            }
            return theName;

        }

        /// <summary>
        /// Subclasses can override this to reshape each column value before it is SQL-escaped and
        /// substituted; by default it only removes the numeric ";#" prefix.
        /// </summary>
        protected virtual string ModifySharePointColumnValue(String theValue)
        {
            return StripId(theValue);
        }

        /// <summary>
        /// Evaluator for any remaining "[Name]" token: it looks up the column Name in the item's
        /// file properties. It handles the optional preceding character and the "@" rule the same
        /// way ReplaceXmlValue does. If the lookup throws, returnValue2 stays "", so an unknown
        /// column turns into an empty string rather than staying as a token.
        /// </summary>
        private string ReplaceSharePointColumnValue(Match m)
        {
            String theColumn = m.Groups[1].ToString();
            String returnValue = "";
            bool matched = true;
            if (useAtSign)
            {
                if (m.Groups[0].ToString().Substring(0, 1) != "@")
                {
                    matched = false;
                    if (m.Groups[0].ToString().Substring(0, 1) != "[")
                    {
                        returnValue = m.Groups[0].ToString().Substring(0, 1);
                    }
                }
            }
            else
            {
                if (m.Groups[0].ToString().Substring(0, 1) != "[")
                {
                    returnValue = m.Groups[0].ToString().Substring(0, 1);
                }
            }
            string returnValue2 = "";
            if (matched)
            {
                try
                {
                    // The properties are fetched for every bracket token that matches, so each
                    // column reference costs one service call.
                    var taskResult = Task.Run(async () => await filePropertiesService.GetFileProperties(finxContext, StoreId, librarytype, ItemId));
                    var filePorps = taskResult.Result;
                    this.fileproperties = filePorps;

                    try
                     {
                        var fieldValue = filePorps[theColumn];
                        logger.LogDebug($"About to get the column value.");
                        returnValue2 = fieldValue.Value.ToString();
                        
                    }
                    catch (Exception)
                    {
                        
                    }
                    if (returnValue2 != null)
                    {
                        logger.LogDebug($"About to modify the SharePoint column value.");
                        // The value goes through the ModifySharePointColumnValue hook first and is
                        // then SQL-escaped, so an override sees the raw text.
                        returnValue2 = EscapeSql(ModifySharePointColumnValue(returnValue2));
                        logger.LogDebug($"Modified the SharePoint column value.");
                    }
                    else
                    {
                        returnValue2 = "[" + theColumn + "]";
                    }
                }
                catch (Exception e)
                {
                    logger.LogWarning("Exception thrown (continuing): {0}", e.ToString());
                    // If the fetch itself fails, the token is written back as "[Name]" with its
                    // preceding character kept.
                    returnValue2 = "[" + theColumn + "]";
                }
            }
            else
            {
                returnValue2 = "[" + theColumn + "]";
            }
            logger.LogDebug("Exiting");
            // The carried-over preceding character is put back in front of the column value.
            return returnValue + returnValue2;
        }

        /// <summary>
        /// Process argument substitutions for each argument in the hashtable.
        /// </summary>
        public void ProcessArgumentSubstitutions(Hashtable hashTable, string theXml)
        {
            // The keys are copied first because assigning through the indexer while enumerating
            // hashTable.Keys would throw InvalidOperationException. Every value must be a string,
            // or the cast below throws.
            ArrayList keys = new ArrayList(hashTable.Keys);
            foreach (object key in keys)
            {
                string old = (string)hashTable[key];
                hashTable[key] = ProcessArgumentSubstitutions(old, theXml);
            }
        }

        public string ProcessArgumentSubstitutions(string theArguments)
        {
            // Defaults: no form XML, so the XPath pass is skipped; no "@" tokens; no SQL escaping.
            return ProcessArgumentSubstitutions(theArguments, null, false);
        }

        public string ProcessArgumentSubstitutions(string theArguments, string theXml)
        {
            return ProcessArgumentSubstitutions(theArguments, theXml, false);
        }

        public string ProcessArgumentSubstitutions(string theArguments, string theXml, bool theUseAtSign)
        {
            return ProcessArgumentSubstitutions(theArguments, theXml, theUseAtSign, false);
        }

        /// <summary>
        /// Returns null for null input. Otherwise it replaces tokens in this fixed order: process
        /// and assignment ids, current user, site values, $Format, environment variables, "[$key$]"
        /// tokens, XPath tokens and finally column tokens. The order matters because the last pass
        /// treats every remaining "[...]" as a column name. Any token not consumed by an earlier
        /// step would be looked up as a column.
        /// </summary>
        public string ProcessArgumentSubstitutions(string theArguments, string theXml, bool theUseAtSign, bool theEscapeSqlString)
        {
            logger.LogDebug("Entering ProcessArgumentSubstitutions");
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Arguments: {0}", theArguments);
                logger.LogDebug("XML: {0}", theXml);
            }
            string returnValue = theArguments;
            // When theArguments is null, null is returned.
            if (theArguments != null)
            {
                escapeSql = theEscapeSqlString;
                if (theUseAtSign)
                {
                    // The "@" forms go first. Otherwise the plain "[$svprocessid]" replacement
                    // would turn "@[$svprocessid]" into "@42" for process id 42, leaving a stray
                    // "@".
                    returnValue = returnValue.Replace("@[$svprocessid]", processId.ToString());
                    returnValue = returnValue.Replace("@[$Process.Id]", processId.ToString());
                    returnValue = returnValue.Replace("@[$svassignmentid]", assignmentId.ToString());
                    returnValue = returnValue.Replace("@[$Assignment.Id]", assignmentId.ToString());
                }
                returnValue = returnValue.Replace("[$svprocessid]", processId.ToString());
                // The bare "$svprocessid" is replaced after the bracketed form. Done the other way
                // round, "[$svprocessid]" would become "[42]", which the column pass would then
                // look up as a column named "42".
                returnValue = returnValue.Replace("$svprocessid", processId.ToString());
                returnValue = returnValue.Replace("[$Process.Id]", processId.ToString());
                returnValue = returnValue.Replace("[$svassignmentid]", assignmentId.ToString());
                returnValue = returnValue.Replace("[$Assignment.Id]", assignmentId.ToString());
                // Decodes these two XML entities so that quotes written as entities in workflow
                // XML become literal characters before the later regex passes.
                returnValue = returnValue.Replace("&quot;", "\"");
                returnValue = returnValue.Replace("&apos;", "'");

                useAtSign = false;
                // LoggedInUserId is nullable and .Value throws InvalidOperationException when it
                // is null, so a logged-in user id is required. The user is fetched on every call.
                var y = Task.Run(async () => await userService.GetById(finxContext.LoggedInUserId.Value));
                var result = y.Result;
                var currentUser = result.Result;
                if(currentUser != null)
                {
                    if (useAtSign)
                    {
                        returnValue = returnValue.Replace("@[$CurrentUser.LoginName]", currentUser.UserName);
                        returnValue = returnValue.Replace("@[$CurrentUser.Email]", currentUser.Email);
                        returnValue = returnValue.Replace("@[$CurrentUser.Name]", currentUser.FirstName + currentUser.LastName);
                        if ((currentUser.UserName != null && currentUser.UserName.Length > 0) && (currentUser.UserName.IndexOf("\\") != -1))
                        {
                            returnValue = returnValue.Replace("@[$CurrentUser.UserName]", currentUser.UserName.Substring(currentUser.UserName.IndexOf("\\") + 1));
                            returnValue = returnValue.Replace("@[$CurrentUser.UserDomain]", currentUser.UserName.Substring(0, currentUser.UserName.IndexOf("\\")));
                        }
                    }
                    // User values go through EscapeSql, so with SQL escaping on, a name such as
                    // "O'Neil" becomes "O''Neil". The full name is first and last name joined by a
                    // space.
                    returnValue = returnValue.Replace("[$CurrentUser.LoginName]", EscapeSql(currentUser.UserName));
                    returnValue = returnValue.Replace("[$CurrentUser.Email]", EscapeSql(currentUser.Email));
                    returnValue = returnValue.Replace("[$CurrentUser.Name]", EscapeSql(currentUser.FirstName + " " + currentUser.LastName));
                  
                    if ((currentUser.UserName != null && currentUser.UserName.Length > 0) && (currentUser.UserName.IndexOf("\\") != -1)) 
                    {
                        returnValue = returnValue.Replace("[$CurrentUser.UserName]", EscapeSql(currentUser.UserName.Substring(currentUser.UserName.IndexOf("\\") + 1)));
                        returnValue = returnValue.Replace("[$CurrentUser.UserDomain]", EscapeSql(currentUser.UserName.Substring(0, currentUser.UserName.IndexOf("\\"))));
                   
                    }
                }
            }
            if (returnValue != null)
            {
                logger.LogInformation($"BRANCH: HTPP context is null.");
                // Each site token is replaced only when its value is non-empty; [$Site.Url] needs
                // both parts. Host "H" and relative URL "/r" give "H/r".
                if (hostName != null && hostName.Length > 0)
                {
                    logger.LogInformation($"BRANCH: Host name is non-null.");
                    returnValue = returnValue.Replace("[$Site.Authority]", hostName);
                }

                
                if ( relativeURL != null && relativeURL.Length > 0)
                {
                    returnValue = returnValue.Replace("[$Site.ServerRelativeUrl]", relativeURL);
                }

                if (hostName != null && hostName.Length > 0 && (relativeURL != null && relativeURL.Length > 0))
                {
                    returnValue = returnValue.Replace("[$Site.Url]", hostName + relativeURL);
                }
            }
            else
            {
                // Reached only when theArguments was null, because every replacement above returns
                // a non-null string.
                return null;
            }
            logger.LogDebug("Arguments after SharePoint environment replacement: {0}", returnValue);
            // Matches $Format( "fmt" , Field ) with optional spaces. The format may not contain a
            // double quote, and the field may be bracketed but ends at the first "]" or ")".
            string pattern = "\\$Format\\([\\s]*\\\"([^\\\"]+)\\\"[\\s]*,[\\s]*([\\[]?[^\\]\\)]+[\\]]?)[\\s]*\\)";
            if (Regex.IsMatch(returnValue, pattern))
            {
                returnValue = Regex.Replace(returnValue, pattern, new MatchEvaluator(ReplaceFormatFunction));
            }

            // Environment tokens look like "[%NAME%]"; the name may not contain "%".
            pattern = @"\[\%([^\%]+)%\]";
            if (Regex.IsMatch(returnValue, pattern))
            {
                returnValue = Regex.Replace(returnValue, pattern, new MatchEvaluator(ReplaceEnvironmentVariable));
            }
            logger.LogDebug("Arguments after environment variable replacement: {0}", returnValue);
            // Tokens shaped "[$key$]" are handed to ReplaceConfigValue; the key may not contain
            // "$".
            pattern = @"\[\$([^\$]+)\$\]";
            
            if (Regex.IsMatch(returnValue, pattern))
            {
                returnValue = Regex.Replace(returnValue, pattern, new MatchEvaluator(ReplaceConfigValue));
            }
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Arguments after zentevex.config replacement: {0}", returnValue);
            }
            // XPath tokens must start with "/" inside the brackets, which keeps "[Title]" for the
            // column pass. This pass runs only when XML was supplied.
            this.xml = theXml;
            if (xml != null && xml.Length > 0)
            {
               pattern = @".?\[(/[^\]]+)\]";
                returnValue = Regex.Replace(returnValue, pattern, new MatchEvaluator(ReplaceXmlValue));
            }
            // Regex.Replace scans left to right without overlap, so in "a=[Title]" the match is
            // "=[Title]", and "=" is kept in front of the Title value.
            pattern = @".?\[([^\]]+)\]";
            returnValue = Regex.Replace(returnValue, pattern, new MatchEvaluator(ReplaceSharePointColumnValue));
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Arguments after SharePoint column replacement: {0}", returnValue);
            }
            return returnValue;
        }

        /// <summary>
        /// Default form: comma separator, with a double quote as both left and right quote.
        /// </summary>
        private string[] SplitQuoted(string theText)
        {
            return SplitQuoted(theText, ",", "\"\"");
        }

        private string[] SplitQuoted(string theText, string theSeparator)
        {
            return SplitQuoted(theText, theSeparator, "\"\"");
        }

        /// <summary>
        /// Splits on the separator while keeping quoted runs whole. theQuotes supplies the left
        /// quote as its first character and the right quote as its last. For 'a=1, "b=x,y"' it
        /// returns "a=1" and "b=x,y". Quoting groups a value only when the quote starts the item:
        /// 'b="x,y"' splits into 'b="x' and 'y"'. The separator is placed unescaped inside a
        /// character class, so it should be a plain character.
        /// </summary>
        private string[] SplitQuoted(string theText, string theSeparator, string theQuotes)
        {
            ArrayList returnValue = new ArrayList();

            string leftQuote = Regex.Escape(theQuotes.Substring(0, 1));
            string rightQuote = Regex.Escape(theQuotes.Substring(theQuotes.Length - 1, 1));

            // The unquoted branch [^sep]+ is greedy and takes trailing spaces, so "a=1 , b" yields
            // "a=1 " with the space kept, while leading spaces are eaten by \s*.
            string expression = "\\s*(" + leftQuote + "([^" + rightQuote + "]*)" + rightQuote + "|([^" + theSeparator + "]+))\\s*";

            foreach (Match match in Regex.Matches(theText, expression))
            {
                // Group 3 is empty when the quoted branch matched; the quoted text without its
                // quotes is then in group 2, and "" for an empty quoted pair.
                string item = match.Groups[3].Value;
                if (item == null || item.Length == 0)
                {
                    returnValue.Add(match.Groups[2].Value);
                }
                else
                {
                    returnValue.Add(item);
                }
            }

            return (string[])returnValue.ToArray(typeof(string));
        }

        /// <summary>
        /// Always substitutes values, using theFormXml for XPath tokens. Items without "=" are
        /// skipped silently. Keys are lowercased, so "Name" and "name" collide and the later one
        /// wins.
        /// </summary>
        public Hashtable ParseArguments(string theArguments, string theFormXml)
        {
            string[] args = SplitQuoted(theArguments);

            Hashtable returnValue = new Hashtable();

            for (int index = 0, max = args.Length; index < max; index++)
            {
                string arg = args[index];
                // Items from the unquoted branch can still carry quote characters at either end;
                // one is removed from each end.
                if (arg.StartsWith("\""))
                {
                    arg = arg.Substring(1);
                }
                if (arg.EndsWith("\""))
                {
                    arg = arg.Substring(0, arg.Length - 1);
                }
                // Splits at the first "=", so "url=a=b" gives the key "url" and the value "a=b".
                int separatorIndex = arg.IndexOf("=");
                if (separatorIndex != -1)
                {
                    returnValue[arg.Substring(0, separatorIndex).ToLower()] = ProcessArgumentSubstitutions(arg.Substring(separatorIndex + 1), theFormXml);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Method parses a commma-separated array of key=value pairs into 
        /// a hashtable. Bracketing elements within the arguments are replaced  
        /// with their corresponding context values (substitution).
        /// </summary>
        /// <param name="theArguments">The argument string to [potentially] substitute</param>
        /// <param name="replaceArguments">Whether or not to make substitutions in the string</param>
        /// <param name="theOmitKeys">2D list of key:values of which keys to not perform substitutions on</param>
        /// <returns>The argument hashtable</returns>
        public Hashtable ParseArguments(string theArguments, bool replaceArguments, Hashtable theOmitKeys)
        {
            // Fetches the form XML itself. Unlike the other overload, an item without "=" throws,
            // and keys listed in theOmitKeys keep their raw value.
            logger.LogDebug("Entering ParseArguments");
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Arguments: {0}", theArguments);
                logger.LogDebug("Replace arguments: {0}", replaceArguments);
                logger.LogDebug("Omit keys: {0}", theOmitKeys);
            }
            string formXml = null;
            try
            {
                // If the fetch fails, formXml stays null, and ProcessArgumentSubstitutions then
                // skips the XPath pass.
                formXml = GetFormXML();
            }
            catch
            {
                // ignore
            }

            string[] args = SplitQuoted(theArguments);
            Hashtable returnValue = new Hashtable();
            for (int index = 0, max = args.Length; index < max; index++)
            {
                string arg = args[index];
                if (arg.StartsWith("\""))
                {
                    arg = arg.Substring(1);
                }
                if (arg.EndsWith("\""))
                {
                    arg = arg.Substring(0, arg.Length - 1);
                }
                int separatorIndex = arg.IndexOf("=");
                if (separatorIndex != -1)
                {
                    if (replaceArguments)
                    {
                        // Omit-key lookups use this lowercased key, so theOmitKeys must be keyed
                        // in lowercase. A key that is present but maps to null still gets
                        // substituted.
                        string k = arg.Substring(0, separatorIndex).ToLower();

                        // omit substitution for key if defined in omit key hashtable
                        if (theOmitKeys == null || theOmitKeys[k] == null)
                            returnValue[k] = ProcessArgumentSubstitutions(arg.Substring(separatorIndex + 1), formXml);
                        else
                            returnValue[arg.Substring(0, separatorIndex).ToLower()] = arg.Substring(separatorIndex + 1);
                    }
                    else
                    {
                        returnValue[arg.Substring(0, separatorIndex).ToLower()] = arg.Substring(separatorIndex + 1);
                    }
                }
                else
                {
                    string message = "Plugin paramters invalid";
                    throw new Exception(message);
                }
            }
            return returnValue;
        }

        public Hashtable ParseArguments(string theArguments, bool replaceArguments)
        {
            // No omit list: with replaceArguments true, every value is substituted.
            return ParseArguments(theArguments, replaceArguments, null);
        }

        public Hashtable ParseArguments(string theArguments)
        {
            // Parses without any substitution; values are kept as written after quote stripping.
            return ParseArguments(theArguments, false);
        }

        /// <summary>
        /// Registers every "xmlns:prefix" attribute on the document element under its prefix;
        /// Substring(6) drops "xmlns:", so xmlns:my="urn:x" registers "my". A default xmlns and
        /// declarations on descendant elements are not added, so XPath must use a prefix declared
        /// on the root.
        /// </summary>
        protected XmlNamespaceManager LoadXmlNamespace(XmlDocument xmlDoc)
        {
            logger.LogDebug("Entering LoadXmlNamespace");
            XmlNamespaceManager returnValue = new XmlNamespaceManager(xmlDoc.NameTable);
            foreach (XmlAttribute xmlnsAttr in xmlDoc.DocumentElement.Attributes)
            {
                if (xmlnsAttr.Name.IndexOf("xmlns:") == 0)
                {
                    string attrName = xmlnsAttr.Name.Substring(6);
                    returnValue.AddNamespace(attrName, xmlnsAttr.Value);
                }
            }
            logger.LogDebug("Completed LoadXmlNamespace");
            return returnValue;
        }

        /// <summary>
        /// Default hook for workflow events; returns true, and subclasses may override it.
        /// </summary>
        public virtual bool OnWorkFlowEvent(string theXml)
        {
            return true;
        }

        /// <summary>
        /// When IsDataFile is set, the lookup uses LibraryType.DataFile instead of the instance's
        /// library type.
        /// </summary>
        protected MelriTro.SharedInfra.Models.UG.FileProperties GetFileProperties(FinxContext finxContext, bool IsDataFile = false)
        {
            var librarytype = this.librarytype;
            if (IsDataFile)
                librarytype = LibraryType.DataFile;

            if (fileProperties != null)
                return fileProperties;

            var taskResult = Task.Run(async () => await filePropertiesService.GetFileProperties(finxContext, StoreId, librarytype, ItemId));
            return taskResult.Result;
            
         
        }


        /// <summary>
        /// Determines if the passed string is one that we consider 
        /// "Affirmative" in value.
        /// </summary>
        protected bool IsAffirmative(string s)
        {
            logger.LogDebug("Isaffirmative method started ");
            bool returnValue = false;

            // if non-null and one of the Affirmative tokens, we are affirmative
            if (s != null)
            {
                // Case-insensitive but not trimmed: "YES" is affirmative, " yes" is not. Null is
                // never affirmative.
                string lcase = s.ToLower();
                returnValue =
                    lcase == "true" ||
                    lcase == "on" ||
                    lcase == "1" ||
                    lcase == "yes";
            }

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Return: {0}", returnValue);
            }
            logger.LogDebug("Isaffirmative method ended ");
            return returnValue;
        }

        /// <summary>
        /// Produces only an OrderBy fragment from a trailing "order by" clause. "x order by [Title]
        /// desc, [Id]" gives &lt;OrderBy&gt;&lt;FieldRef Name='Title'
        /// Ascending='False'/&gt;&lt;FieldRef Name='Id' Ascending='True'/&gt;&lt;/OrderBy&gt;. Null
        /// or blank input returns null. Input without an order by clause returns "", because null
        /// plus "" is "".
        /// </summary>
        public string GenerateCAML(string input, Hashtable fieldDefs)
        {
            logger.LogDebug("Entering");
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Input: {0}", input);
                foreach (String s in fieldDefs.Keys)
                {
                    logger.LogDebug("Field: {0}", s);
                }
            }

            string trimChars = " ";
            string returnValue = null;
            if (input != null)
            {
                input = input.TrimEnd(trimChars.ToCharArray());
                if (input.Length > 0)
                {
                    // The clause must be at the end of the input and every field must be
                    // bracketed, each with an optional asc or desc. "order by Title" does not
                    // match and yields no OrderBy.
                    string orderRegex = ".*order[\\s]+by[\\s]+(\\[[^\\]]+\\]([\\s]+desc[\\s]*|[\\s]+asc[\\s]*)?([\\s]*,[\\s]*\\[[^\\]]+\\]([\\s]+desc[\\s]*|[\\s]+asc[\\s]*)?)*)[\\s]*$";
                    logger.LogInformation($"About to check order by.");
                    Match m = Regex.Match(input, orderRegex, RegexOptions.IgnoreCase);
                    string orderBy = "";
                    if (m.Success)
                    {
                        logger.LogInformation($"BRANCH: Order by exists.");
                        string orderByFields = m.Groups[1].ToString();
                        logger.LogDebug("Order by fields: {0}", orderByFields);
                        // Fields are split on commas, so a bracketed name that contains a comma is
                        // split into two fields.
                        string[] fields = orderByFields.Split(',');
                        orderBy = "<OrderBy>";
                        for (int i = 0; i < fields.Length; i++)
                        {
                            bool descend = false;
                            logger.LogDebug("Descend: {0}", descend);
                            fields[i] = fields[i].Trim();
                            if (fields[i].ToLower().EndsWith("desc"))
                            {
                                descend = true;
                                // Only the trailing "desc" is cut off. The brackets are still
                                // present at this point, so "[Description] desc" keeps the whole
                                // "[Description]" and then the rest is trimmed.
                                fields[i] = fields[i].Substring(0, fields[i].Length - 4);
                                fields[i] = fields[i].Trim();
                            }
                            else if (fields[i].ToLower().EndsWith("asc"))
                            {
                                // Removes the trailing "asc" the same way desc is removed above; a
                                // field with no direction keeps Ascending='True'.
                                fields[i] = fields[i].Substring(0, fields[i].Length - 3);
                                fields[i] = fields[i].Trim();
                            }
                            fields[i] = fields[i].Replace("[", "");
                            fields[i] = fields[i].Replace("]", "");
                            orderBy += "<FieldRef Name='";
                            orderBy += fields[i];
                            orderBy += "' Ascending='";
                            orderBy += (descend ? "False" : "True");
                            orderBy += "'/>";
                        }
                        orderBy += "</OrderBy>";
                        logger.LogDebug("Order by XML: {0}", orderBy);
                        // The cut is made at the first "order" anywhere in the lowercased input,
                        // not necessarily at the clause that matched.
                        int sortIndex = input.ToLower().IndexOf("order");
                        input = input.Substring(0, sortIndex);
                        logger.LogDebug("Modified input: {0}", input);
                    }
                    logger.LogInformation($"Checked order by.");
                    if (input.Trim().Length > 0)
                    {
                        try
                        {
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                    returnValue += orderBy;
                }
            }
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("CAML: {0}", returnValue);
            }
            logger.LogDebug("Entering GenerateCAML");
            return returnValue;
        }

        /// <summary>
        /// A token counts as a field when it starts with "[", its first "]" is the last character,
        /// and it contains no "/" and no "$". "[Title]" is a field; "[/Form/x]", "[$Process.Id]"
        /// and "[a]b]" are not.
        /// </summary>
        public bool isField(string token)
        {
            logger.LogDebug("Entering isField");
            bool returnValue = false;

            // filter out our recognized pseudo fields
            if (token != null &&
                token.Length > 0 &&
                token.IndexOf("[", 0) == 0 &&
                token.IndexOf("]") == token.Length - 1 &&
                token.IndexOf("/") == -1 &&
                token.IndexOf("$") == -1
                )
                returnValue = true;

            logger.LogDebug("Return: {0}", returnValue);
            logger.LogDebug("Exiting isField");
            return returnValue;
        }
        /// <summary>
        /// Parses "(n)" into the current local time plus n days: "(5)" is five days ahead and
        /// "(-3)" three days back. Every parenthesis is removed and the rest goes through
        /// substitution first, so "([%OFFSET%])" works. An empty string throws from Substring, and
        /// a non-integer throws FormatException from int.Parse.
        /// </summary>
        public DateTime processDateDirective(string nameParm)
        {
            logger.LogDebug("Entering processDateDirective");
            if (nameParm.Substring(0, 1) != "(")
            {
                string errMsg = string.Format("SetColumnPlugin: The directive '{0}' contains a syntax error.", nameParm);
                throw new Exception(errMsg);
            }
            string prefix = nameParm.Replace("(", string.Empty);
            prefix = prefix.Replace(")", string.Empty);
            prefix = ProcessArgumentSubstitutions(prefix);
            int addDays = int.Parse(prefix);
            DateTime dt = DateTime.Now;
            dt = dt.AddDays(addDays);
            logger.LogDebug("Return: {0}", dt);
            logger.LogDebug("Exiting processDateDirective");
            return dt;
        }

        /// <summary>
        /// Parses "(Scope.Name)": "Global" passes scope 3 with no store, "App" scope 2, and "Local"
        /// or no prefix scope 1 with StoreId. Only the first two dot-separated parts are used, so
        /// "(Local.A.B)" uses the name "A". Any other prefix returns the text without parentheses,
        /// for example "Other.T". Unlike the revision form, no substitution runs here.
        /// </summary>
        public string processNameTemplateDirective(string nameParm)
        {
            logger.LogDebug("Entering nameTemplateDirective");

            if (nameParm.Substring(0, 1) != "(")
            {
                string errMsg = string.Format("SetColumnPlugin: The directive '{0}' contains a syntax error.", nameParm);
                throw new Exception(errMsg);
            }

            string theTemplate = nameParm.Replace("(", string.Empty);
            theTemplate = theTemplate.Replace(")", string.Empty);

            string templateName = "";
            string[] storeNameVars = theTemplate.Split('.');
            string storeType = "";
            if (storeNameVars.Length > 1)
            {
                storeType = storeNameVars[0].ToString();
                templateName = storeNameVars[1].ToString();

            }
            else
            {
                templateName = storeNameVars[0].ToString();
            }



            if (storeType == "Global")
            {
                theTemplate = nameTemplateService.MakeNameFromTemplate(templateName, null, 3);
            }
            else if (storeType == "App")
            {
                theTemplate = nameTemplateService.MakeNameFromTemplate(templateName, null, 2);
            }
            else if (storeType == "Local" || storeType == "")
            {
                theTemplate = nameTemplateService.MakeNameFromTemplate(templateName, StoreId, 1);
            }

            return theTemplate;
        }

        /// <summary>
        /// Like processNameTemplateDirective, but accepts "(Scope.Name:rev)". Only the part before
        /// the first colon is substituted. The part after it becomes the revision, which is null
        /// when there is no colon. Anything after a second colon is ignored.
        /// </summary>
        public string processRevisionDirective(string nameParm)
        {
            logger.LogDebug("Entering RevisionDirective");
            string revision = null;
            if (nameParm.Substring(0, 1) != "(")
            {
                string errMsg = string.Format("SetColumnPlugin: The directive '{0}' contains a syntax error.", nameParm);
                throw new Exception(errMsg);
            }
            string theTemplate = nameParm.Replace("(", string.Empty);
            theTemplate = theTemplate.Replace(")", string.Empty);


            string[] splitvars = theTemplate.Split(':');
            splitvars[0] = ProcessArgumentSubstitutions(splitvars[0]);
            if (splitvars.Length > 1)
            {
                revision = splitvars[1];
            }




            string theTemplate1 = splitvars[0].ToString();
            string[] storeNameVars = theTemplate1.Split('.');
            string templateName = "";
            string storeType = "";
            if (storeNameVars.Length > 1)
            {
                storeType = storeNameVars[0].ToString();
                templateName = storeNameVars[1].ToString();
            }
            else
            { templateName = storeNameVars[0].ToString(); }

            if (storeType == "Global")
            {
                theTemplate = nameTemplateService.MakeNameFromTemplate(templateName, revision, null, 3);
            }
            else if (storeType == "App")
            {
                theTemplate = nameTemplateService.MakeNameFromTemplate(templateName, revision, null, 2);
            }
            else if (storeType == "Local" || storeType == "")
            {
                theTemplate = nameTemplateService.MakeNameFromTemplate(templateName, revision, StoreId, 1);
            }

            return theTemplate;
        }

        public string ArgString(Hashtable h, string key)
        {
            // get the token for key or return "" if not found in the hash table
            string returnvalue = "";
            try
            {
                // A non-string value throws InvalidCastException and a null key throws
                // ArgumentNullException; both are caught, so the method returns "".
                returnvalue = (string)h[key];
            }
            catch
            {
                // ignore
            }

            return returnvalue == null ? "" : returnvalue;
        }

        public void WriteFileBinary(string theFilename, byte[] theContents)
        {
            try
            {
                // FileMode.Create replaces an existing file or creates a new one. The bare throw
                // rethrows after logging with the original stack trace.
                using (FileStream fstream = new FileStream(theFilename, FileMode.Create))
                {
                    fstream.Write(theContents, 0, theContents.Length);
                }
            }
            catch (Exception e)
            {
                logger.LogWarning("Exception thrown: {0}", e.ToString());
                throw;
            }
        }
        public bool ArgBool(Hashtable h, string key)
        {
            // get the token for key or return false if not found in the hash table
            bool returnValue = false;
            try
            {
                // A missing key gives null here and ToString throws, which the catch turns into
                // false. Unlike IsAffirmative, "on" is not accepted.
                string val = h[key].ToString().ToLower();
                if (val == "true" || val == "yes" || val == "1")
                {
                    returnValue = true;
                }
            }
            catch
            {
                // ignore
            }

            return returnValue;
        }
        /// <summary>
        /// Replaces / \ : * ? &lt; &gt; and " one at a time with theReplacement: "a/b:c" with "_"
        /// gives "a_b_c". A replacement that contains one of these characters is not replaced again
        /// by the calls before it, only by the calls after it.
        /// </summary>
        public string ReplaceIllegalCharacters(string theFileName, string theReplacement)
        {
            logger.LogDebug("Entering");
            theFileName = theFileName.Replace("/", theReplacement);	// possible path separator
            theFileName = theFileName.Replace("\\", theReplacement);	// possible path separator
            theFileName = theFileName.Replace(":", theReplacement); // invalid
            theFileName = theFileName.Replace("*", theReplacement); // invalid
            theFileName = theFileName.Replace("?", theReplacement); // invalid
            theFileName = theFileName.Replace("<", theReplacement); // invalid
            theFileName = theFileName.Replace(">", theReplacement); // invalid
            theFileName = theFileName.Replace("\"", theReplacement); // invalid
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Return: {0}", theFileName);
            }
            logger.LogDebug("Exiting");
            return theFileName;
        }
        public string ReplaceIllegalCharactersInFilePath(string theFilePath, string theReplacement)
        {
            logger.LogDebug("Entering");
            // Starts at index 1, so the first segment, such as a drive "C:", keeps its colon.
            // "C:\dir\a:b.txt" with "_" gives "C:\dir\a_b.txt". Later segments cannot contain a
            // backslash after the split, but forward slashes in them are replaced.
            string[] strings = theFilePath.Split('\\');
            for (int index = 1; index < strings.Length; index++)
            {
                strings[index] = ReplaceIllegalCharacters(strings[index], theReplacement);
            }
            theFilePath = string.Join("\\", strings);
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Return: {0}", theFilePath);
            }
            logger.LogDebug("Exiting");
            return theFilePath;
        }

        protected string SafeToString(object o)
        {
            // Maps null to "" so that callers can concatenate or compare without a null check.
            return o != null ? o.ToString() : "";
        }

        public void WriteFile(string theFilename, string theContents)
        {
            logger.LogDebug("Entering");
            try
            {
                // The constructor overwrites any existing file and writes UTF-8 by default. The
                // bare throw below rethrows after logging with the original stack trace.
                using (StreamWriter swr = new StreamWriter(theFilename))
                {
                    swr.Write(theContents);
                    logger.LogDebug("Exiting");
                }
            }
            catch (Exception e)
            {
                logger.LogWarning("Exception thrown: {0}", e.ToString());
                throw;
            }
        }

        public XmlNode FindNode(XmlNode theNode, XmlNamespaceManager theNamespaceManager, string theFieldName)
        {
            logger.LogDebug("Entering");
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Field name: {0}", theFieldName);
            }
            // The start node's absolute XPath includes position predicates, so the search starts
            // at exactly this node even among same-named siblings.
            string xpath = GetXPath(theNode, true);
            string xpath0 = xpath;
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Start node XPath: {0}", xpath);
            }
            XmlNode returnValue = null;
            // The count includes the empty part before the leading "/", so "/Form/Group[2]/Row"
            // gives 4 and allows up to five upward steps.
            int size = xpath.Split('/').Length;
            for (int initialCounter = 0; initialCounter <= size; ++initialCounter)
            {
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("About to select the node at: " + xpath + "/" + theFieldName);
                }
                // Each level tries a direct child first and then a grandchild before climbing one
                // level with "/..". The nearest match wins, and the search stops at the first hit.
                returnValue = theNode.SelectSingleNode(xpath + "/" + theFieldName, theNamespaceManager);
                if (returnValue != null) break;
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("About to select the node at: " + xpath + "/*/" + theFieldName);
                }
                returnValue = theNode.SelectSingleNode(xpath + "/*/" + theFieldName, theNamespaceManager);
                if (returnValue != null) break;
                // Go up one level.
                xpath = xpath + "/..";
            }
            if (returnValue == null)
            {
                xpath = xpath0;
                for (int initialCounter = 0; initialCounter <= size; ++initialCounter)
                {
                    if (logger.IsEnabled(LogLevel.Debug))
                    {
                        logger.LogDebug("About to select the node at: " + xpath + "//*/" + theFieldName);
                    }
                    returnValue = theNode.SelectSingleNode(xpath + "//*/" + theFieldName, theNamespaceManager);
                    if (returnValue != null) break;
                    // Go up one level.
                    xpath = xpath + "/..";
                }
            }
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Return node: {0}", returnValue);
            }
            logger.LogDebug("Exiting");
            return returnValue;
        }

        /// <summary>
        /// Builds an absolute path by recursing up through the parents; the root element yields
        /// "/Name". With useIndexes, a node that has earlier same-named siblings gets a 1-based
        /// position, so the third &lt;Row&gt; gives "/Form/Row[3]". The first one gets no
        /// predicate, which XPath treats as all same-named siblings.
        /// </summary>
        private string GetXPath(XmlNode theNode, bool useIndexes)
        {
            logger.LogDebug("Entering");
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Node name: {0}", theNode.Name);
                logger.LogDebug("Use indexes: {0}", useIndexes);
            }
            string returnValue = "";
            bool indexProcessingHandled = false;
            if (theNode.ParentNode == null || theNode.ParentNode.Name == null ||
                    theNode.ParentNode == theNode.OwnerDocument)
            {
                logger.LogInformation($"BRANCH: Parent node is null.");
                returnValue = "/" + theNode.Name + (returnValue != null && returnValue.Length > 0 ? "/" + returnValue : "");
            }
            else
            {
                logger.LogInformation($"BRANCH: Parent node is NOT null.");
                if (useIndexes)
                {
                    logger.LogInformation($"BRANCH: Use indexes is true.");
                    int index = GetIndexCount(theNode);
                    if (index > 0)
                    {
                        // GetIndexCount counts earlier siblings, so adding 1 turns a count of 2
                        // into the XPath position [3].
                        returnValue = GetXPath(theNode.ParentNode, useIndexes) + "/" + theNode.Name + "[" + (index + 1) + "]" + (returnValue != null && returnValue.Length > 0 ? "/" + returnValue : "");
                        indexProcessingHandled = true;
                    }
                }
                if (!indexProcessingHandled)
                {
                    returnValue = GetXPath(theNode.ParentNode, useIndexes) + "/" + theNode.Name + (returnValue != null && returnValue.Length > 0 ? "/" + returnValue : "");
                }
            }
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Return: {0}", returnValue);
            }
            logger.LogDebug("Exiting");
            return returnValue;
        }

        /// <summary>
        /// Counts preceding siblings with the same qualified name; for the third &lt;Row&gt; under
        /// a parent this is 2. Siblings with other names, including text nodes, are skipped.
        /// </summary>
        private int GetIndexCount(XmlNode theNode)
        {
            logger.LogDebug("Entering");
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Node name: {0}", theNode.Name);
            }
            int returnValue = 0;
            string nodeName = theNode.Name;
            for (XmlNode cur = theNode.PreviousSibling; cur != null; cur = cur.PreviousSibling)
            {
                if (cur.Name == nodeName)
                {
                    returnValue++;
                }
            }
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Return: {0}", returnValue);
            }
            logger.LogDebug("Exiting");
            return returnValue;
        }
        public List<SupportingDocumentWithFileEnt> GetBindingAttachments(Guid dataItemId, string binding)
        {

            // The loaded object must be an FR_FileInfo_DataFiles. Otherwise the "as" cast gives
            // null and reading AttachmentXml below throws.
            var _dataFileResult = Task.Run(async () => await (Task<ServiceResponse<object>>)dataFileService.GetFormItemDbObject(dataItemId));
            var dataFile = _dataFileResult.Result.Result as MelriTro.DAL.Entities.FR_FileInfo_DataFiles;
            List<SupportingDocumentWithFileEnt> attachments = null;
            // Only attachment names bound to this binding are requested, and the service returns
            // their bytes.
            var filesToCopy = GetAttachmentnameWithControl(binding, dataFile.AttachmentXml);
            var _atatchmentResult = Task.Run(async () => await (Task<ServiceResponse<object>>)dataFileService.GetDataItemSupportingDocsBytes(finxContext, dataItemId, filesToCopy));
            attachments = _atatchmentResult.Result.Result as List<SupportingDocumentWithFileEnt>;

            return attachments;
        }

        /// <summary>
        /// Expects &lt;Attachments&gt;&lt;Attachment Binding=".."
        /// Name=".."/&gt;&lt;/Attachments&gt; and returns the Name of each attachment whose Binding
        /// equals binding. A matching element without a Name attribute throws a
        /// NullReferenceException.
        /// </summary>
        private static List<string> GetAttachmentnameWithControl(string binding, string attachmentXml)
        {
            List<string> result = new List<string>();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(attachmentXml);
            XmlNodeList _atachmentNodes = doc.SelectNodes("/Attachments/Attachment[@Binding='" + binding + "']");

            if (_atachmentNodes != null)
            {
                foreach (XmlNode item in _atachmentNodes)
                {
                    result.Add(item.Attributes["Name"].Value);
                }
            }

            return result;
        }

        public JArray GetExportListColumnsJR(string ListName)
        {
            JArray rtnresult = new JArray();

            // Same lookup as GetExportListColumns, but returns a JSON array.
            var y = Task.Run(async () => await dataStoreService.GetDatasetFieldDetails(ListName, LibraryId));
            var result = y.Result;

            try
            {
                // Stores the columns in a field, then emits one single-property object per column:
                // [{"Title":"Text"},{"Id":"Number"}]. Unlike the dictionary version, duplicate
                // field names stay as separate entries.
                dataSourceSchemaColumns = result.Result.DataStoreSchemaColumns;
                foreach (MelriTro.SharedInfra.Models.DataSourceSchemaColumns colns in dataSourceSchemaColumns)
                {
                    var dictObj = new JObject();
                    dictObj.Add (new JProperty(colns.FieldName, colns.FieldType));
                    
                    rtnresult.Add(dictObj);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return rtnresult;
        }

        public void ExportDataToList(string ListName, JArray rgData, string keyColumn = "")
        {
            // With no keyColumn, rows are saved. With a keyColumn, rows are upserted on that key.
            // The method waits for the write to finish, so any failure reaches the caller.
            if (string.IsNullOrEmpty(keyColumn))
            {
                // GetAwaiter().GetResult() rethrows the service's own exception instead of
                // wrapping it in AggregateException as .Result does elsewhere in this class.
                var y = Task.Run(async () => await dataStoreService.SaveDatasetData(LibraryId, ListName, rgData));
                y.GetAwaiter().GetResult();
            }
            else
            {
                var y = Task.Run(async () => await dataStoreService.UpsertDatasetData(LibraryId, ListName, rgData, keyColumn));
                y.GetAwaiter().GetResult();
            }
        }
    }
}
