/*
 * Static helpers for workflow processing: trimming and splitting column names, lookup values and
 * quoted argument lists, formatting times and login hashes, and filling XML form data. Many
 * members simply forward to Shared.SVCoreUtility. For form data, InsertFormValues first passes
 * each field of the first row through UpdateRepeatingSectionsList, which uses
 * GetRepeatingSectionXPath to find the repeating section. It then takes the last entry of that
 * section for each row, cloning it and clearing its text via IsEmpty and ClearText when it already
 * holds data, and writes values into fields located by GetField. The random generator is static
 * state shared by every GetRandomBytes call.
 */
using System;
using System.Collections;
using System.IO;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Extensions.Logging;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;

namespace MelriTro.Workflow
{
    public class SVUtility
    {
        #region Public Members

        public const string UserSuffix = "User";
        public static readonly string ProcessUrlColumn = "Url";

        #endregion Public Members

        #region Fields (14) 

        private static string smtpServer = null;

        private static Hashtable listNames =
            Hashtable.Synchronized(new Hashtable());

        private readonly ILogger<SVUtility> logger = null;
        /// <summary>
        /// Created once and reused by all GetRandomBytes calls rather than per call.
        /// </summary>
        private static RandomNumberGenerator rng =
            RandomNumberGenerator.Create();
        private static string revision = null;
        private static Hashtable objServerEncryptionKeys =
            new Hashtable();
        private static object objLockObject = new object();
        private static Hashtable mimeTypes = new Hashtable();
        private static bool mimeTypesInitialized = false;
        private static readonly object syncLock = new object();

        #endregion Fields 

        #region Constructors (2) 

        public SVUtility(ILogger<SVUtility> logger)
        {
            this.logger = logger;
        }

        #endregion Methods 

        #region Other Methods 

        /// <summary>
        /// Returns the key unchanged, so callers get the lookup key itself as the display text.
        /// </summary>
        public static string GetString(string theKey)
        {
            return theKey;
        }

        public static XmlNamespaceManager LoadXmlNamespace
            (XmlDocument xmlDoc)
        {
            return
                MelriTro.Workflow.Shared.SVCoreUtility.LoadXmlNamespace(
                xmlDoc);
        }

        /// <summary>
        /// This is for IPF transfer back; whenever a bounceback/w/e was done to submit a new form,
        /// we need to somehow give it a default value so they will not collide
        /// </summary>
        /// <param name="procDefName"></param>
        /// <returns></returns>
        public static string GetDefaultFormName(string procDefName)
        {
            // The "G" format follows the current culture and resolves only to whole seconds, so
            // two calls for the same definition within one second return the same name.
            return procDefName + " " + DateTime.Now.ToString("G");
        }

        public static void GetRandomBytes(byte[] theBuffer)
        {
            rng.GetBytes(theBuffer);
        }

        /// <summary>
        /// Starts from a shallow clone so theFirst is left unchanged, then copies every key of
        /// theSecond over it. For example {a:1,b:2} merged with {b:3} gives {a:1,b:3}. A null
        /// theSecond returns just the copy, while theFirst must not be null.
        /// </summary>
        public static Hashtable MergeHashtables(Hashtable theFirst, Hashtable theSecond)
        {
            Hashtable theResult = (Hashtable)theFirst.Clone();
            if (theSecond != null)
            {
                foreach (object secondKey in theSecond.Keys)
                {
                    theResult[secondKey] = theSecond[secondKey];
                }
            }

            return theResult;
        }

        public static string ReplaceExtendedAttributes(string theSource, Shared.WFProcDefModel procDefModel)
        {
            return theSource;
        }

        /// <summary>
        /// Chains four masking passes, each working on the previous result and each handing
        /// SearchAndHidePasswords a different leading marker and key (password=, Pwd=, Password=)
        /// with the same replacement text. Null or empty input is returned as is.
        /// </summary>
        public static string HidePassword(string hidePWInMe)
        {
            string hiddenPWXRCMl = hidePWInMe;

            //hide the passwords from xrcml
            if (!string.IsNullOrEmpty(hidePWInMe))
            {
                hiddenPWXRCMl = ZenteVex.SVCore.SVLogUtility.SearchAndHidePasswords(hiddenPWXRCMl, "\",\"domain=", "password=", "Password=XXXXXX");
                hiddenPWXRCMl = ZenteVex.SVCore.SVLogUtility.SearchAndHidePasswords(hiddenPWXRCMl, "\",\"domain=\"", "Pwd=", "Password=XXXXXX");
                hiddenPWXRCMl = ZenteVex.SVCore.SVLogUtility.SearchAndHidePasswords(hiddenPWXRCMl, "\",\"domain=", "Password=", "Password=XXXXXX");
                hiddenPWXRCMl = ZenteVex.SVCore.SVLogUtility.SearchAndHidePasswords(hiddenPWXRCMl, "\",\"query=", "Pwd=", "Password=XXXXXX");
            }

            return hiddenPWXRCMl;
        }

        public static string GetString(XmlNode theNode, bool theIndent)
        {
            return
                MelriTro.Workflow.Shared.SVCoreUtility.GetString(
                    theNode, theIndent);
        }

        /// <summary>
        /// Same as the two-argument overload with indenting off.
        /// </summary>
        public static string GetString(XmlNode theNode)
        {
            return MelriTro.Workflow.Shared.SVCoreUtility.GetString(theNode, false);
        }

        public static string Serialize(Type theType, object o)
        {
            return MelriTro.Workflow.Shared.SVCoreUtility.Serialize(theType, o);
        }

        public static object Deserialize(Type theType, string theXml)
        {
            return MelriTro.Workflow.Shared.SVCoreUtility.Deserialize(theType, theXml);
        }

        /// <summary>
        /// Colons, forward slashes and spaces become underscores, so "a b:c/d" gives "a_b_c_d".
        /// Other characters, such as backslashes, pass through, and a null name throws.
        /// </summary>
        public static string MakeFileSystemSafe(string theFilename)
        {
            return theFilename.Replace(":", "_").
                Replace("/", "_").Replace(' ', '_');
        }

        /// <summary>
        /// StreamReader picks the encoding from a byte-order mark and otherwise reads UTF-8. The
        /// catch rethrows, so errors such as a missing file reach the caller unchanged.
        /// </summary>
        public static string ReadFile(string theFilename)
        {
            try
            {
                using (StreamReader reader = new StreamReader(theFilename))
                    return reader.ReadToEnd();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static void WriteFile(string theFilename, string theContents)
        {
            Shared.SVCoreUtility.WriteFile(theFilename, theContents);
        }

        public static bool IsAffirmative(string s)
        {
            return Shared.SVCoreUtility.IsAffirmative(s);
        }

        public static bool IsNegative(string s)
        {
            return Shared.SVCoreUtility.IsNegative(s);
        }

        public static string SafeToString(object o)
        {
            return (o != null) ? o.ToString() : "";
        }

        /// <summary>
        /// Trims first, then removes at most one leading '[' and one trailing ']' independently. "
        /// [Due Date] " gives "Due Date" and "[Name" gives "Name".
        /// </summary>
        public static string StripBrackets(string theColumn)
        {
            theColumn = theColumn.Trim();
            if (theColumn.StartsWith("["))
                theColumn = theColumn.Substring(1);
            if (theColumn.EndsWith("]"))
                theColumn = theColumn.Substring(0, theColumn.Length - 1);
            return theColumn;
        }

        /// <summary>
        /// Keeps only the numeric ID in front of ";#": "12;#Smith" gives "12". The first
        /// digits-then-";#" match must start at index 0, so "x 12;#y", "ab;#c" or text without the
        /// marker come back unchanged.
        /// </summary>
        public static string StripName(string theName)
        {
            Match idMatch = Regex.Match(theName, @"\d+;#");
            if (idMatch.Success && (idMatch.Index == 0))
            {
                int valueStartIndex = theName.IndexOf(";#");
                theName = theName.Substring(0, valueStartIndex);
            }
            return theName;
        }

        /// <summary>
        /// Drops a leading word and ";#", then turns each remaining ";#word;#" into a comma.
        /// Traced: "3;#Alice;#5;#Bob" becomes "Alice;#5;#Bob", then ";#5;#" is replaced, giving
        /// "Alice,Bob".
        /// </summary>
        public static string StripId(string theName)
        {
            Match idMatch = Regex.Match(theName, @"\w+;#");
            if (idMatch.Success && (idMatch.Index == 0))
            {
                int valueStartIndex = theName.IndexOf(";#");
                theName = theName.Substring(valueStartIndex + 2);
            }
            idMatch = Regex.Match(theName, @";#\w+;#");
            if (idMatch.Success)
                theName = Regex.Replace(theName, @";#\w+;#", ",");
            return theName;
        }

        /// <summary>
        /// The shorter overloads fill in a comma separator, a double quote as both start and end
        /// quote, and includeQuotes false unless it is given.
        /// </summary>
        public static string[] SplitQuoted(string theText)
        {
            return SplitQuoted(theText, ",", "\"\"", false);
        }

        public static string[] SplitQuoted(string theText, bool includeQuotes)
        {
            return SplitQuoted(theText, ",", "\"\"", includeQuotes);
        }

        public static string[] SplitQuoted(string theText, string theSeparator)
        {
            return SplitQuoted(theText, theSeparator, "\"\"", false);
        }

        public static string[] SplitQuoted(string theText,
            string theSeparator, string theQuotes)
        {
            return SplitQuoted(theText, theSeparator, theQuotes, false);
        }

        /// <summary>
        /// Only the first and last characters of theQuotes are used, so "[]" also works as a pair.
        /// Every character of theSeparator goes into a negated character class, so ";," splits on
        /// either character.
        /// </summary>
        public static string[] SplitQuoted(string theText,
            string theSeparator, string theQuotes, bool includeQuotes)
        {
            ArrayList list = new ArrayList();
            string theStartQuote, theEndQuote;
            theStartQuote = Regex.Escape(theQuotes.Substring(0, 1));
            theEndQuote = Regex.Escape(theQuotes.Substring(theQuotes.Length - 1, 1));
            // With the defaults the pattern is \s*("([^"]*)"|([^,]+))\s*. Text a, "b,c" ,d yields
            // a, b,c and d, because the quoted alternative is tried first and keeps its commas.
            // Unquoted values keep inner and trailing spaces, since [^,]+ matches spaces too.
            string pattern = @"\s*(" + theStartQuote + @"([^" + theEndQuote +
                @"]*)" + theEndQuote + @"|([^" + theSeparator + @"]+))\s*";
            foreach (Match match in Regex.Matches(theText, pattern))
            {
                // Group 3 holds an unquoted value. When it is empty the match was quoted, and
                // group 1 (with quotes) or group 2 (inside only) is taken, so "" adds an empty
                // string.
                string value = match.Groups[3].Value;
                if ((value == null) || (value.Length == 0))
                {
                    if (includeQuotes)
                        list.Add(match.Groups[1].Value);
                    else list.Add(match.Groups[2].Value);
                }
                else
                    list.Add(value);
            }

            return (string[])list.ToArray(typeof(string));
        }

        /// <summary>
        /// Splits on commas with quotes removed and strips any remaining leading or trailing double
        /// quote. It keeps only key=value items, lowercasing the key and splitting at the first
        /// '='. Mode=Edit,"Url=a=b",flag gives mode→Edit and url→a=b, with flag dropped; a repeated
        /// key keeps its last value.
        /// </summary>
        public static Hashtable ParseArguments(string theArguments)
        {
            string[] arguments = SplitQuoted(theArguments);
            Hashtable theResult = new Hashtable();
            for (int i = 0, count = arguments.Length; i < count; i++)
            {
                string argument = arguments[i];
                if (argument.StartsWith("\""))
                {
                    argument = argument.Substring(1);
                }
                if (argument.EndsWith("\""))
                {
                    argument = argument.Substring(0, argument.Length - 1);
                }
                int equalSignIndex = argument.IndexOf("=");
                if (equalSignIndex != -1)
                {
                    theResult[argument.Substring(0, equalSignIndex)
                        .ToLower()] =
                        argument.Substring(equalSignIndex + 1);
                }
                else
                {
                    // simply ignore the argument
                }
            }

            return theResult;
        }

        /// <summary>
        /// This function pares the given Timespan beyond Days
        /// </summary>
        /// <param name="ts">Type Of Variable TimeSpan</param>
        /// <returns>Returns timespan in the format of Days,Hours,Minutes</returns>
        public static string GetTimeSpan(TimeSpan ts)
        {
            // Drops milliseconds and seconds, then reshapes TimeSpan.ToString() into days plus
            // hours:minutes. Traced: 1 day 2 h 30 min 45 s becomes "1.02:30:00", then "1 D
            // 02:30:00", then "1 D 02:30". Exactly two days ends as "2 D" after the zero time is
            // removed, and under a day gives "hh:mm" such as "05:15".
            if (ts.Milliseconds > 0)
            {
                ts = ts.Subtract(new TimeSpan(0, 0, 0, 0, ts.Milliseconds));
            }
            if (ts.Seconds > 0)
            {
                ts = ts.Subtract(new TimeSpan(0, 0, 0, ts.Seconds, 0));
            }

            string duration = ts.ToString();
            // Ticks below a millisecond survive the subtractions and show as a fraction. When a
            // day part also exists there are two dots, and cutting at the last one drops the
            // fraction.
            if (duration.LastIndexOf(".") != duration.IndexOf("."))
            {
                duration = duration.Substring(0, duration.LastIndexOf("."));
            }
            duration = duration.Replace(".", " D ");
            duration = duration.Substring(0, duration.LastIndexOf(":"));
            duration = duration.Replace(" 00:00", "");

            return duration;
        }

        public static void AddDefaultContextImplementations(Shared.WFContext theContext)
        {
        }

        /// <summary>
        /// Return the loginname hash in base64 format with the modified characters.
        /// This is to avoid future bounceback failures (through admin login) that could be caused by this double encoding process:
        /// -Login Page: This modification is needed because without this the login behaviour is different
        /// between Internet Explorer and Netscape 7.  There is string length difference between what is sent back by IE browser 
        /// and Netscape.  IE browser will truncate the "+" based data.  So it will be "asdfgh+qwert=" but Netscape browser will
        /// automatically replace "+" with "%2B" to make it URL friendly.
        /// -Admin.aspx on PopulateUser(uly: admin login only)
        /// </summary>
        /// <param name="theLoginName"></param>
        public static string GetLoginNameHash(string theLoginName)
        {
            // The name is lowercased and ASCII-encoded before MD5, so names differing only in case
            // hash alike, and non-ASCII characters all become '?'. The 16-byte hash is 24 Base64
            // characters before HtmlizeBase64 adjusts them.
            MD5CryptoServiceProvider md5Crypt = new MD5CryptoServiceProvider();

            // Step 1: Create Hash based on the given string
            byte[] loginNameHash =
                md5Crypt.ComputeHash(new ASCIIEncoding().
                GetBytes(theLoginName.ToLower()));

            // Step 2: Convert the Hash to base 64 data
            string loginNameHashInBase64 = Convert.ToBase64String(loginNameHash);
            loginNameHashInBase64 = Shared.SVCoreUtility.HtmlizeBase64(loginNameHashInBase64);
            return loginNameHashInBase64;
        }

        /// <summary>
        /// Applies the sortable "s" pattern plus Z without converting or checking DateTimeKind, so
        /// the caller must already hold a UTC value. Null gives an empty string.
        /// </summary>
        public static string GetUtcFormatTime(DateTime? utcTime)
        {
            string theResult = string.Empty;
            if (utcTime != null && utcTime.HasValue)
            {
                theResult = utcTime.Value.ToString("s") + "Z"; // Append Z due to UTC time
            }
            return theResult;
        }

        /// <summary>
        /// Strips all slashes from the beginning of theXPath and return what's left.
        /// </summary>
        /// <param name="theXPath"></param>
        /// <returns></returns>
        public static string StripStartingSlashes(string theXPath)
        {
            while (theXPath.StartsWith("/"))
            {
                theXPath = theXPath.Substring(1);
            }
            return theXPath;
        }

        /// <summary>
        /// When absoluteXPath begins with leadingXPath (case-insensitive), the prefix and one more
        /// character, the joining '/', are skipped: "/my:root" with "/my:root/my:a" gives "my:a". A
        /// null prefix or a non-matching path only loses its leading slashes.
        /// </summary>
        public static string StripLeadingXPath(string leadingXPath, string absoluteXPath)
        {
            if (leadingXPath != null && absoluteXPath.StartsWith(leadingXPath, StringComparison.InvariantCultureIgnoreCase))
            {
                return absoluteXPath.Substring(leadingXPath.Length + 1);
            }
            return StripStartingSlashes(absoluteXPath);
        }

        /// <summary>
        /// For completed, cancelled or in-process assignments a non-empty Disposition takes
        /// precedence. Any other state, or an empty disposition, shows the enum name.
        /// </summary>
        public static string GetStatusText(Shared.WFAssignmentModel assignmentModel)
        {
            if ((assignmentModel.Status == Shared.WFAssignmentState.Completed || assignmentModel.Status == Shared.WFAssignmentState.Cancelled)
                || assignmentModel.Status == Shared.WFAssignmentState.InProcess)
            {
                string disposition = assignmentModel.Disposition;
                if (disposition != null && disposition.Length > 0)
                {
                    return disposition;
                }
            }

            return assignmentModel.Status.ToString();
        }

        /// <summary>
        /// Each row is an ArrayList of string pairs, XPath then value. The first row alone decides
        /// the repeating section, and each row then gets its own entry in it. An empty rows list
        /// changes nothing.
        /// </summary>
        public static void InsertFormValues(XmlDocument theXmlDocument,
                XmlNamespaceManager theNamespaceManager,
                ArrayList repeatingSections, ArrayList theRows)
        {
            if (theRows.Count > 0)
            {
                ArrayList lastIndexedXPaths = new ArrayList();
                ArrayList lastXPaths = new ArrayList();
                ArrayList firstRow = ((ArrayList)theRows[0]);
                foreach (String[] entry in firstRow)
                {
                    // The argument order puts the XPath carrying the test path's [n] predicates
                    // into lastXPaths and the plain section XPath into lastIndexedXPaths.
                    UpdateRepeatingSectionsList(theXmlDocument, theNamespaceManager, repeatingSections, lastXPaths, lastIndexedXPaths, entry[0]);
                }

                // Every first-row field must map to one repeating section, or FinxException is
                // thrown before the document is touched. Elements are compared as objects, that is
                // by reference, which holds for equal entries because both come from the same
                // repeatingSections string.
                for (int i = 0, count = lastIndexedXPaths.Count; i < (count - 1); i++)
                {
                    if (lastIndexedXPaths[i] != lastIndexedXPaths[i + 1])
                    {
                        throw new FinxException("InconsistentRepeatingSections",
                            "A Workflow Participant Control must point to the same repeating group.");
                    }
                }

                XmlNode previousTemplateNode = null;
                XmlNode rowLevelParent = null;
                XmlNode repeatingSectionNode = null;
                foreach (ArrayList theRow in theRows)
                {
                    if (lastXPaths.Count > 0)
                    {
                        // Only the first collected XPath locates the template. SelectSingleNode
                        // returns the first match, and the empty loop below walks NextSibling to
                        // the last entry.
                        string currentXPath = (string)lastXPaths[0];
                        previousTemplateNode = theXmlDocument.SelectSingleNode(currentXPath, theNamespaceManager);
                        if (previousTemplateNode != null)
                        {
                            rowLevelParent = previousTemplateNode.ParentNode;
                            XmlNode repeatingSectionEntry = previousTemplateNode;
                            for (; repeatingSectionEntry.NextSibling != null; repeatingSectionEntry = repeatingSectionEntry.NextSibling) ;
                            // A last entry that already has text is deep-cloned, stripped of text
                            // and appended, while a blank one is filled in place. With one blank
                            // entry, row one fills it and row two gets a clone.
                            if (!IsEmpty(repeatingSectionEntry))
                            {
                                repeatingSectionNode = repeatingSectionEntry.CloneNode(true);
                                ClearText(repeatingSectionNode);
                                rowLevelParent.AppendChild(repeatingSectionNode);
                            }
                            else
                                repeatingSectionNode = repeatingSectionEntry;
                        }
                    }

                    XmlNode currentNode;
                    foreach (String[] entry in theRow)
                    {
                        string xpath = entry[0]; //here we are checking, for xpath 0
                        string add = entry[1];
                        currentNode = null;
                        // Fields are first sought by their last step inside the row's entry.
                        // Failing that, for example for fields outside the group, the full XPath
                        // is searched in the whole document, and a field found nowhere is skipped.
                        if (repeatingSectionNode != null)
                        {
                            currentNode = Shared.SVCoreUtility.FindNode(repeatingSectionNode,
                                                theNamespaceManager,
                                                GetField(xpath));
                        }
                        if (currentNode == null)
                        {
                            currentNode = theXmlDocument.SelectSingleNode(xpath, theNamespaceManager);
                        }
                        if (currentNode != null)
                        {
                            currentNode.InnerText = add;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empty paths and paths without a matching section add nothing, and otherwise both lists
        /// gain one item, so they stay the same length. For an absolute path with predicates, the
        /// first list gets as many '/'-steps of the test path as the section has:
        /// "/my:r/my:g[2]/my:f" with section "/my:r/my:g" gives "/my:r/my:g[2]".
        /// </summary>
        public static void UpdateRepeatingSectionsList(XmlDocument theXmlDocument, XmlNamespaceManager theManager,
                        ArrayList repeatingSections, ArrayList theIndexedList, ArrayList theUnindexedList,
                        string theTestXPath)
        {
            if (theTestXPath != null && theTestXPath.Length > 0)
            {
                string matchingXPath = GetRepeatingSectionXPath(theXmlDocument, theManager, repeatingSections, theTestXPath);
                if (matchingXPath != null)
                {
                    string updatedXPath = matchingXPath;
                    if (!theTestXPath.StartsWith("//") && theTestXPath.StartsWith("/") && theTestXPath.IndexOf("[") != -1)
                    {
                        string[] parts1 = theTestXPath.Split('/');
                        string[] parts2 = matchingXPath.Split('/');

                        updatedXPath = "";
                        for (int i = 0, count = parts2.Length; i < count; i++)
                        {
                            updatedXPath += parts1[i];
                            if (i < (count - 1))
                            {
                                updatedXPath += "/";
                            }
                        }
                    }
                    theIndexedList.Add(updatedXPath);
                    theUnindexedList.Add(matchingXPath);
                }
            }
        }

        /// <summary>
        /// Reduces the element to what follows "my:repeating_content" (found case-insensitively) or
        /// else to its last step. It returns the first section in which rsXPath + "/" + that
        /// remainder selects a node. ".../my:repeating_content/my:f" leaves "/my:f" and so is
        /// tested as a descendant search "rs//my:f". The result is null when nothing matches or the
        /// list is null.
        /// </summary>
        private static string GetRepeatingSectionXPath(XmlDocument theXmlDocument, XmlNamespaceManager theManager,
            ArrayList repeatingSections, string theElement)
        {
            string theRepeatingSectionXPath = null;

            int index = -1;
            index = theElement.ToLowerInvariant().IndexOf(@"my:repeating_content");
            if (index != -1)
            {
                theElement = theElement.Substring(index +  @"my:repeating_content".Length);
            }
            else
            {
                int dashIndex = theElement.LastIndexOf(@"/");
                if (dashIndex != -1)
                {
                    theElement = theElement.Substring(dashIndex + 1);
                }
            }

            if (repeatingSections != null)
            {
                foreach (string rsXPath in repeatingSections)
                {
                    if (theXmlDocument.SelectSingleNode(rsXPath + "/" + theElement, theManager) != null)
                    {
                        theRepeatingSectionXPath = rsXPath;
                        break;
                    }
                }
            }

            return theRepeatingSectionXPath;
        }


        /// <summary>
        /// Recursive: a node is empty when no Text node below it has non-whitespace content.
        /// Attributes are not among ChildNodes, and CDATA nodes are not Text, so neither counts as
        /// content.
        /// </summary>
        public static bool IsEmpty(XmlNode theNode)
        {
            bool result = true;
            if (theNode.ChildNodes != null)
            {
                for (int i = 0; i < theNode.ChildNodes.Count; i++)
                {
                    XmlNode childNode = theNode.ChildNodes[i];
                    if (childNode.NodeType == XmlNodeType.Text)
                    {
                        string nodeText = childNode.InnerText;
                        if (!string.IsNullOrWhiteSpace(nodeText))
                        {
                            result = false;
                            break;
                        }
                    }
                    else
                    {
                        result = IsEmpty(theNode.ChildNodes[i]);
                        if (!result)
                        {
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Removes every Text node in the subtree but keeps elements and attributes, so a cloned
        /// entry keeps its shape with blank fields.
        /// </summary>
        public static void ClearText(XmlNode theNode)
        {
            if (theNode.ChildNodes != null)
            {
                for (int i = 0; i < theNode.ChildNodes.Count; i++)
                {
                    XmlNode childNode = theNode.ChildNodes[i];
                    if (childNode.NodeType == XmlNodeType.Text)
                    {
                        childNode.ParentNode.RemoveChild(childNode);
                        //Node has been removed so decrement i to avoid miscounting that processing all nodes.
                        i--;
                    }
                    else
                    {
                        ClearText(childNode);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the step after the last '/': "/my:r/my:g[2]/my:f" gives "my:f", and a path
        /// without '/' is returned whole.
        /// </summary>
        public static string GetField(string theXPath)
        {
            string field = theXPath;
            int lastIndex = theXPath.LastIndexOf("/");
            if (lastIndex != -1)
            {
                field = theXPath.Substring(lastIndex + 1);
            }
            return field;
        }

        #endregion Other Methods

        /// <summary>
        /// Holds four identifiers for a list item. WebGuid is fixed at construction, while the
        /// other three can be reassigned.
        /// </summary>
        public class ListItemDetail
        {
            private string webGuid;
            private string ListGuid;
            private string referenceId;
            private string listItemId;

            public string WebGuid
            {
                get { return webGuid; }
            }

            public string listGuid
            {
                get { return ListGuid; }
                set { ListGuid = value; }
            }

            public string ReferenceId
            {
                get { return referenceId; }
                set { referenceId = value; }
            }

            public string ListItemId
            {
                get { return listItemId; }
                set { listItemId = value; }
            }

            public ListItemDetail(string webGuid, string listGuid, string referenceId, string listItemId)
            {
                this.webGuid = webGuid;
                // this.listGuid names the property, whose setter stores into the ListGuid field.
                this.listGuid = listGuid;
                this.referenceId = referenceId;
                this.listItemId = listItemId;
            }
        }
    }
}
