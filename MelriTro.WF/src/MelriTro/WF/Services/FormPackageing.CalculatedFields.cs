/*
 * Rewrites the calculated-field expressions of form views into calls to SV-prefixed script
 * functions, and runs the per-view XSL processing pipeline. ProcessCalculatedField applies an
 * ordered chain of regex rewrites, and each match evaluator reads the shared target field to turn
 * relative paths into paths under the field being calculated. The XML helpers copy attributes and
 * textbox content between XSL nodes and carry maxLength settings from the view definition onto
 * bound controls. ProcessXslModifications runs a fixed sequence of steps for each view and ends by
 * serializing the collected per-form state to one file per view. The button pass loads, patches
 * and saves both stored variants of each view file.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.Xml;
using MelriTro.DAL;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Services;
using MelriTro.Workflow;
using MelriTro.WF.Common;
using _Utils = MelriTro.SharedInfra.Services.Utils;

namespace MelriTro.WF.Services
{
    internal partial class FormPackageing : IFormPackageing
    {
        /// <summary>
        /// Turns one expression into script text by running one regex pass per supported function,
        /// in a fixed order, over the result of the previous pass. theTarget is stored in the
        /// target field before any pass runs, because every evaluator reads it to anchor relative
        /// paths. Most capture groups use [^)]+, so an argument ends at the first ")" and a call
        /// with nested parentheses matches only up to the inner close paren. The whole result goes
        /// through ScriptEncode once more at the end, after the evaluators have already encoded
        /// their own pieces.
        /// </summary>
        private string ProcessCalculatedField(string theTarget, string theExpression)
        {
            string result = theExpression;
            target = theTarget;
            // round( matches only where the rest of the line contains none of xdMath:, number(,
            // floor(, count( or translate(, because the lookahead is checked at the start of the
            // argument with .* reaching to the end; those cases are left for their own passes.
            string pattern = @"round\(((?!.*xdMath:.*|.*number\(.*|.*floor\(.*|.*count\(.*|.*translate\(.*)[^\)]+)+\)";
            if (Regex.IsMatch(result, pattern))
            {
                result = Regex.Replace(result, pattern, new MatchEvaluator(ReplaceRound));
            }

            // This pass must run before the plain xdMath:Nz pass, otherwise the inner Nz would be
            // rewritten first and sum(...) would no longer match. For example,
            // sum(xdMath:Nz(my:amount)) with target /my:root/my:grp becomes
            // SVSum('/my:root/my:grp/my:amount'), with the path shown before encoding.
            pattern = @"sum\(xdMath:Nz\(([^)]+)\)\)";
            if (Regex.IsMatch(result, pattern)) result = Regex.Replace(result, pattern, new MatchEvaluator(ReplaceSum));

            pattern = @"xdMath:Nz\(([^)]+)\)";
            if (Regex.IsMatch(result, pattern)) result = Regex.Replace(result, pattern, new MatchEvaluator(ReplaceNz));
            pattern = @"xdMath:Avg\(([^)]+)\)";
            if (Regex.IsMatch(result, pattern)) result = Regex.Replace(result, pattern, new MatchEvaluator(ReplaceAvg));
            pattern = @"xdMath:Max\(([^)]+)\)";
            if (Regex.IsMatch(result, pattern)) result = Regex.Replace(result, pattern, new MatchEvaluator(ReplaceMax));
            pattern = @"xdMath:Min\(([^)]+)\)";
            if (Regex.IsMatch(result, pattern)) result = Regex.Replace(result, pattern, new MatchEvaluator(ReplaceMin));
            pattern = @"xdDate:AddDays\(([^)]+)\)";
            if (Regex.IsMatch(result, pattern)) result = Regex.Replace(result, pattern, new MatchEvaluator(ReplaceAddDays));
            pattern = @"xdDate:AddSeconds\(([^)]+)\)";
            if (Regex.IsMatch(result, pattern)) result = Regex.Replace(result, pattern, new MatchEvaluator(ReplaceAddSeconds));
            // Runs after the round pass, whose lookahead skipped any round( that had count( after
            // it.
            pattern = @"count\(([^)]+)\)";
            if (Regex.IsMatch(result, pattern)) result = Regex.Replace(result, pattern, new MatchEvaluator(ReplaceCount));
            pattern = @"concat\(([^)]+)\)";
            if (Regex.IsMatch(result, pattern)) result = Regex.Replace(result, pattern, new MatchEvaluator(ReplaceConcat));
            // substring\( does not match substring-after( or substring-before(, because a "-"
            // follows the name there, so the order among these three passes does not change which
            // calls each one handles.
            pattern = @"substring\(([^)]+)\)";
            if (Regex.IsMatch(result, pattern)) result = Regex.Replace(result, pattern, new MatchEvaluator(ReplaceSubstring));
            pattern = @"substring-after\(([^)]+)\)";
            if (Regex.IsMatch(result, pattern)) result = Regex.Replace(result, pattern, new MatchEvaluator(ReplaceSubstringAfter));
            pattern = @"substring-before\(([^)]+)\)";
            if (Regex.IsMatch(result, pattern)) result = Regex.Replace(result, pattern, new MatchEvaluator(ReplaceSubstringBefore));
            // The fixed form string-length(normalize-space(.)) is handled before the general
            // string-length pass, which would otherwise take "normalize-space(." as its argument;
            // whitespace is allowed around each token.
            pattern = @"string\-length[\s]*\([\s]*normalize\-space[\s]*\([\s]*\.[\s]*\)[\s]*\)";
            if (Regex.IsMatch(result, pattern)) result = Regex.Replace(result, pattern, new MatchEvaluator(ReplaceStringLengthNormalizeSpace));
            pattern = @"string-length\(([^)]+)\)";
            if (Regex.IsMatch(result, pattern)) result = Regex.Replace(result, pattern, new MatchEvaluator(ReplaceStringLength));
            // Unlike the other passes, this pattern ends in .*, so the match runs from translate(
            // to the end of the line, and everything after it is handed to ReplaceStringTranslate.
            pattern = @"translate\(([^\)]+).*";
            if (Regex.IsMatch(result, pattern)) result = Regex.Replace(result, pattern, new MatchEvaluator(ReplaceStringTranslate));
            // Only the function name is replaced here; the argument and the closing parenthesis
            // stay as written, so number(x) becomes SVNumber(x). floor( is handled the same way
            // below.
            pattern = @"number\(";
            if (Regex.IsMatch(result, pattern)) result = Regex.Replace(result, pattern, new MatchEvaluator(ReplaceNumber));
            pattern = @"floor\(";
            if (Regex.IsMatch(result, pattern)) result = Regex.Replace(result, pattern, new MatchEvaluator(ReplaceFloor));
            // XPath division is written " div "; only occurrences with a space on both sides are
            // turned into " / ".
            if (!result.IndexOf(" div ").Equals(-1))
            {
                result = result.Replace(" div ", " / ");
            }
            result = _Utils.ScriptEncode(result);

            return result;
        }

        /// <summary>
        /// Builds SVSum from the inner argument of sum(xdMath:Nz(...)). A path that starts with "/"
        /// is kept as an absolute path; any other path is prefixed with target and "/". This prefix
        /// rule is shared by the round, Min, Max, Nz, Avg and Count evaluators.
        /// </summary>
        private string ReplaceSum(Match m)
        {
            string sourceName = m.Groups[1].ToString();
            return "SVSum('" + _Utils.ScriptEncode((sourceName.StartsWith("/") ? "" : target + "/") + sourceName) + "')";
        }

        /// <summary>
        /// Keeps round in the output and wraps the anchored argument in SVNz, so round(my:total)
        /// with target /my:root becomes round(SVNz('/my:root/my:total')), with the path shown
        /// before encoding.
        /// </summary>
        private string ReplaceRound(Match m)
        {
            string sourceName = m.Groups[1].ToString();
            return "round(SVNz('" + _Utils.ScriptEncode((sourceName.StartsWith("/") ? "" : target + "/") + sourceName) + "'))";
        }

        private string ReplaceMin(Match m)
        {
            string sourceName = m.Groups[1].ToString();
            return "SVMin('" + _Utils.ScriptEncode((sourceName.StartsWith("/") ? "" : target + "/") + sourceName) + "')";
        }

        private string ReplaceMax(Match m)
        {
            string sourceName = m.Groups[1].ToString();
            return "SVMax('" + _Utils.ScriptEncode((sourceName.StartsWith("/") ? "" : target + "/") + sourceName) + "')";
        }

        private string ReplaceNz(Match m)
        {
            string sourceName = m.Groups[1].ToString();
            return "SVNz('" + _Utils.ScriptEncode((sourceName.StartsWith("/") ? "" : target + "/") + sourceName) + "')";
        }

        private string ReplaceAvg(Match m)
        {
            string sourceName = m.Groups[1].ToString();
            return "SVAvg('" + _Utils.ScriptEncode((sourceName.StartsWith("/") ? "" : target + "/") + sourceName) + "')";
        }

        private string ReplaceDateToday(Match m)
        {
            return "SVDateToday()";
        }

        private string ReplaceCount(Match m)
        {
            string nodeName = m.Groups[1].ToString();
            return "SVCount('" + _Utils.ScriptEncode((nodeName.StartsWith("/") ? "" : target + "/") + nodeName) + "')";
        }

        /// <summary>
        /// Splits the argument list with SVUtility.SplitQuoted after turning &amp;quot; back into
        /// quote marks, then writes each piece ScriptEncoded in single quotes, separated by commas.
        /// If the split gives the pieces a, b and c, the output is SVSubString('&lt;target&gt;',
        /// 'a','b','c'). The target is passed as the first argument without encoding, and the
        /// pieces are not anchored to it. The concat, substring-after, substring-before,
        /// string-length and translate evaluators follow the same scheme.
        /// </summary>
        private string ReplaceSubstring(Match m)
        {
            string txt = m.Groups[1].ToString();
            txt = txt.Replace("&quot;", "\"");
            string[] func = SVUtility.SplitQuoted(txt, true);
            StringWriter sw = new StringWriter();
            for (int i = 0; i < func.Length; i++)
            {
                if (i > 0) sw.Write(",");
                sw.Write("'");
                sw.Write(_Utils.ScriptEncode(func[i]));
                sw.Write("'");
            }
            sw.Close();
            return "SVSubString('" + target + "', " + sw.ToString() + ")";
        }

        private string ReplaceNumber(Match m)
        {
            return "SVNumber(";
        }

        private string ReplaceTrueString(Match m)
        {
            return @"""true""";
        }

        private string ReplaceFalseString(Match m)
        {
            return @"""false""";
        }

        /// <summary>
        /// Same split-and-quote scheme as ReplaceSubstring, producing SVString with the unencoded
        /// target as the first argument.
        /// </summary>
        private string ReplaceString(Match m)
        {
            string sourceName = m.Groups[1].ToString();
            sourceName = sourceName.Replace("&quot;", "\"");
            string[] func = SVUtility.SplitQuoted(sourceName, true);
            StringWriter sw = new StringWriter();
            for (int i = 0; i < func.Length; i++)
            {
                if (i > 0) sw.Write(",");
                sw.Write("'");
                sw.Write(_Utils.ScriptEncode(func[i]));
                sw.Write("'");
            }
            sw.Close();
            return "SVString('" + target + "', " + sw.ToString() + ")";
        }

        private string ReplaceFloor(Match m)
        {
            return "SVFloor(";
        }

        private string ReplaceNot(Match m)
        {
            return "SVNot(";
        }

        private string ReplaceXDUtilMatch(Match m)
        {
            return "SVXDUtilMatch(";
        }

        /// <summary>
        /// When the argument splits into exactly two pieces, the first is treated as a path and
        /// anchored to target. The second is kept as a bare number if Convert.ToInt32 accepts it,
        /// or treated as a path otherwise. For example, pieces my:start and 5 with target /my:root
        /// give SVAddDays('/my:root/my:start',5), with the path shown before encoding. Because
        /// Int32 parsing allows surrounding white space, " 5" also counts as a number.
        /// </summary>
        private string ReplaceAddDays(Match m)
        {
            string match = m.Groups[1].ToString();
            match = match.Replace("&quot;", "\"");

            string[] args = SVUtility.SplitQuoted(match, true);
            // With any argument count other than two, the argument text is passed through as it
            // is, with &quot; already decoded.
            if (args != null && args.Length == 2)
            {
                // first arg is the xpath
                string arg1 = "'" + _Utils.ScriptEncode((args[0].StartsWith("/") ? "" : target + "/") + args[0]) + "'";
                arg1 += ",";

                try
                {
                    // Used only as a test: the parsed value is discarded and the original text of
                    // args[1] is what gets appended.
                    Convert.ToInt32(args[1]);
                    arg1 += args[1];
                }
                catch (Exception) // second arg not a valid number
                {
                    arg1 += "'" + _Utils.ScriptEncode((args[1].StartsWith("/") ? "" : target + "/") + args[1]) + "'";
                }

                match = arg1;
            }

            return "SVAddDays(" + match + ")";
        }

        /// <summary>
        /// Same two-argument handling as ReplaceAddDays, producing SVAddSeconds; any other argument
        /// count passes the decoded text through unchanged.
        /// </summary>
        private string ReplaceAddSeconds(Match m)
        {
            string match = m.Groups[1].ToString();
            match = match.Replace("&quot;", "\"");

            string[] args = SVUtility.SplitQuoted(match, true);
            if (args != null && args.Length == 2)
            {
                // first arg is the xpath
                string arg1 = "'" + _Utils.ScriptEncode((args[0].StartsWith("/") ? "" : target + "/") + args[0]) + "'";
                arg1 += ",";

                try
                {
                    Convert.ToInt32(args[1]);
                    arg1 += args[1];
                }
                catch (Exception) // second arg not a valid number
                {
                    arg1 += "'" + _Utils.ScriptEncode((args[1].StartsWith("/") ? "" : target + "/") + args[1]) + "'";
                }

                match = arg1;
            }

            return "SVAddSeconds(" + match + ")";

        }

        private string ReplaceConcat(Match m)
        {
            string txt = m.Groups[1].ToString();
            txt = txt.Replace("&quot;", "\"");
            string[] func = SVUtility.SplitQuoted(txt, true);
            StringWriter sw = new StringWriter();
            for (int i = 0; i < func.Length; i++)
            {
                if (i > 0) sw.Write(",");
                sw.Write("'");
                sw.Write(_Utils.ScriptEncode(func[i]));
                sw.Write("'");
            }
            sw.Close();

            return "SVConcat('" + target + "', " + sw.ToString() + ")";
        }

        private string ReplaceSubstringAfter(Match m)
        {
            string txt = m.Groups[1].ToString();
            txt = txt.Replace("&quot;", "\"");
            string[] func = SVUtility.SplitQuoted(txt, true);
            StringWriter sw = new StringWriter();
            for (int i = 0; i < func.Length; i++)
            {
                if (i > 0) sw.Write(",");
                sw.Write("'");
                sw.Write(_Utils.ScriptEncode(func[i]));
                sw.Write("'");
            }
            sw.Close();

            return "SVSubStringAfter('" + target + "', " + sw.ToString() + ")";
        }

        private string ReplaceSubstringBefore(Match m)
        {
            string txt = m.Groups[1].ToString();
            txt = txt.Replace("&quot;", "\"");
            string[] func = SVUtility.SplitQuoted(txt, true);
            StringWriter sw = new StringWriter();
            for (int i = 0; i < func.Length; i++)
            {
                if (i > 0) sw.Write(",");
                sw.Write("'");
                sw.Write(_Utils.ScriptEncode(func[i]));
                sw.Write("'");
            }
            sw.Close();

            return "SVSubStringBefore('" + target + "', " + sw.ToString() + ")";
        }

        /// <summary>
        /// Ignores the match text and always emits the length of the normalized current node of the
        /// target.
        /// </summary>
        private string ReplaceStringLengthNormalizeSpace(Match m)
        {
            return "SVNormalizeSpace('" + target + "', '.').length";
        }

        private string ReplaceStringLength(Match m)
        {
            string txt = m.Groups[1].ToString();
            txt = txt.Replace("&quot;", "\"");
            string[] func = SVUtility.SplitQuoted(txt, true);
            StringWriter sw = new StringWriter();
            for (int i = 0; i < func.Length; i++)
            {
                if (i > 0) sw.Write(",");
                sw.Write("'");
                sw.Write(_Utils.ScriptEncode(func[i]));
                sw.Write("'");
            }
            sw.Close();

            return "SVStringLength('" + target + "', " + sw.ToString() + ")";
        }

        /// <summary>
        /// Works on the whole match (group 0) rather than group 1, so after translate( is removed
        /// the text runs to the end of the line, closing parenthesis included, before it is split
        /// into arguments.
        /// </summary>
        private string ReplaceStringTranslate(Match m)
        {
            string txt = m.Groups[0].Value.Replace("translate(", "");
            txt = txt.Replace("&quot;", "\"");
            string[] func = SVUtility.SplitQuoted(txt, true);
            StringWriter sw = new StringWriter();
            for (int i = 0; i < func.Length; i++)
            {
                if (i > 0) sw.Write(",");
                sw.Write("'");
                sw.Write(_Utils.ScriptEncode(func[i]));
                sw.Write("'");
            }
            sw.Close();

            return "SVStringTranslate('" + target + "', " + sw.ToString() + ")";
        }

        /// <summary>
        /// Replaces any match with the XPath literal false(), so a function-availability test
        /// always evaluates as not available.
        /// </summary>
        private static string ReplaceFunctionAvailable(Match m)
        {
            return "false()";
        }

        /// <summary>
        /// Keeps only the first capture group, which strips the wrapper the match was found in and
        /// leaves just its argument.
        /// </summary>
        private static string ReplaceNzInXsl(Match m)
        {
            return m.Groups[1].ToString();
        }

        // This function copies attributes from the originalNode to the newNode. Useful to copy
        // all the background rendering from originalNode to newNode - but not the children.
        public static XmlElement CopyAttributes(XmlNode originalNode, XmlElement newNode)
        {
            // Each attribute is cloned, so originalNode keeps its own attributes. The clones
            // belong to originalNode's document, so newNode has to come from that same document
            // for Append to accept them.
            foreach (XmlAttribute attribNode in originalNode.Attributes)
            {
                newNode.Attributes.Append((XmlAttribute)attribNode.Clone());
            }
            return newNode;
        }

        // copies the necessary nodes to render the actual text in the textbox. This includes the textbox's
        // text options, as well as any direct value w/in the textbox, as well as an expression w/in the textbox
        private XmlElement CopyTextBoxNode(XmlNode originalNode, XmlElement newNode)
        {
            // valueNode and defaultAttributeNode are created on originalNode's document so they
            // can be appended to newNode, which is expected to belong to that document as well.
            XmlElement valueNode = null;
            XmlElement defaultAttributeNode;
            string attribElement = "xsl:attribute";
            string valueElement = "xsl:value-of";
            string chooseElement = "xsl:choose";
            string numElement = "xd:num";

            // first copy the textbox attributes w/ no value text or expression
            foreach (XmlAttribute attribNode in originalNode.Attributes)
            {
                newNode.Attributes.Append((XmlAttribute)attribNode.Clone());
            }
            // next, copy the child nodes. Child nodes can be a value-of directly, or an attribute
            // copy on an expression. These have to shown last in the new node so that the visible rendering
            // is done last
            foreach (XmlNode childNode in originalNode.ChildNodes)
            {
                // An xsl:value-of child is wrapped in <xsl:attribute name="value">, so its text
                // sets the control's value attribute instead of being output as content.
                if (childNode.Name.Equals(valueElement))
                { //copy the value-of directly, putting it in an xsl:attribute w/ name "value"
                    valueNode = (XmlElement)originalNode.OwnerDocument.CreateElement(attribElement, "http://www.w3.org/1999/XSL/Transform");
                    valueNode.SetAttribute("name", "value");
                    valueNode.AppendChild(childNode.CloneNode(true));
                    newNode.AppendChild(valueNode);
                }
                else
                {
                    if (childNode.Name == attribElement && childNode.SelectSingleNode("@name") != null)
                    { // copy the attribute node
                        // The rename is made on the source child itself, so the source document
                        // also ends up with name="value" in place of xd:num.
                        if (childNode.SelectSingleNode("@name").Value == numElement)
                        {
                            childNode.SelectSingleNode("@name").Value = "value";
                        }
                        if (childNode.NextSibling != null && childNode.NextSibling.Name == chooseElement && childNode.SelectSingleNode("@name").Value.ToString() == "style")
                        {
                            defaultAttributeNode = (XmlElement)originalNode.OwnerDocument.CreateElement(attribElement, "http://www.w3.org/1999/XSL/Transform");
                            defaultAttributeNode.SetAttribute("name", "value");
                            defaultAttributeNode.AppendChild(childNode.NextSibling.CloneNode(true));
                        }
                        else if (childNode.NextSibling != null && childNode.NextSibling.Name == chooseElement)
                        {
                            // ReplaceChild first removes the following xsl:choose from the source
                            // and then puts it in place of this attribute's first child. The
                            // conditional output becomes the attribute's content before the
                            // attribute is cloned into newNode.
                            childNode.ReplaceChild(childNode.NextSibling, childNode.FirstChild);
                        }
                        XmlNode attribNode = newNode.AppendChild(childNode.CloneNode(true));
                    }
                    else
                    {
                        if (childNode.Name == chooseElement)
                        {
                            // A choose whose first xsl:when starts with an xsl:attribute named
                            // contentEditable is copied as it is, because it already emits an
                            // attribute. Any other choose is wrapped in an xsl:attribute named
                            // value, like a value-of.
                            if (childNode.FirstChild != null &&
                                childNode.FirstChild.Name == "xsl:when" &&
                                childNode.FirstChild.FirstChild != null &&
                                childNode.FirstChild.FirstChild.Name == "xsl:attribute" &&
                                childNode.FirstChild.FirstChild.Attributes["name"] != null &&
                                childNode.FirstChild.FirstChild.Attributes["name"].Value == "contentEditable")
                            {
                                newNode.AppendChild(childNode.CloneNode(true));
                            }
                            else
                            {
                                defaultAttributeNode = (XmlElement)originalNode.OwnerDocument.CreateElement(attribElement, "http://www.w3.org/1999/XSL/Transform");
                                defaultAttributeNode.SetAttribute("name", "value");
                                defaultAttributeNode.AppendChild(childNode.CloneNode(true));
                                newNode.AppendChild(defaultAttributeNode);
                            }
                        }
                        else
                        {
                            // DATSA-98512 replaced newNode.AppendChild(childNode) with newNode.AppendChild(childNode.Clone())--.Net currently changes the child node to then parentage of newNode, in effect removing the child from the source xhtml doc.
                            XmlNode n = newNode.AppendChild(childNode.Clone());
                        }
                    }
                }
            }

            return newNode;
        }

        private void SetMaxLength(XmlElement node, XmlDocument xsf, string viewName)
        {
            // Looks up the xmlToEdit entries of the named view; viewName is placed directly inside
            // the quoted XPath predicate.
            XmlNamespaceManager nsmgr = _Utils.LoadXmlNamespace(xsf);
            // editWith control to get maxlength
            XmlNodeList editWith = xsf.SelectNodes("//xsf:view [@name='" + viewName + "']/xsf:editing/xsf:xmlToEdit", nsmgr);
            if (editWith != null && editWith.Count > 0)
            {
                XmlNode xmlToEditEntry = null;
                if (node.Attributes != null && node.Attributes["xd:binding"] != null && node.Attributes["xd:binding"].Value != null)
                {
                    string xdBindingValue = node.Attributes["xd:binding"].Value;

                    // Only the last path step of the binding is compared. For example, the binding
                    // my:grp/my:name and the item /my:root/my:grp/my:name both reduce to my:name
                    // and match. With no "/" present, LastIndexOf gives -1 and the whole string is
                    // used.
                    int lastIndex = xdBindingValue.LastIndexOf("/");
                    if (lastIndex >= 0)
                        xdBindingValue = xdBindingValue.Substring(lastIndex + 1);

                    foreach (XmlNode xmlToEdit in editWith)
                    {
                        if (xmlToEdit.Attributes != null && xmlToEdit.Attributes["item"] != null && xmlToEdit.Attributes["item"].Value != null)
                        {
                            string itemValue = xmlToEdit.Attributes["item"].Value;

                            // LastIndexOf returns -1 when there is no "/", so the +1 makes
                            // Substring start at 0 and keep the whole item value.
                            string itemValueWithoutPreffix = itemValue.Substring(itemValue.LastIndexOf("/") + 1);
                            if (xdBindingValue == itemValueWithoutPreffix)
                            {
                                xmlToEditEntry = xmlToEdit;
                                // The first matching entry wins; later entries with the same last
                                // step are ignored.
                                break;
                            }
                        }
                    }
                }
                if (xmlToEditEntry != null)
                {
                    XmlNode editWithNode = xmlToEditEntry.SelectSingleNode("xsf:editWith", nsmgr);
                    if (editWithNode != null && editWithNode.Attributes != null && editWithNode.Attributes["maxLength"] != null)
                    {
                        // The view definition spells the attribute maxLength, while the attribute
                        // written to the control node is lowercase maxlength.
                        node.SetAttribute("maxlength", editWithNode.Attributes["maxLength"].Value);
                    }
                }
            }
        }

        private void ProcessXslModifications(XmlDocument theManifest, string thePublicPath)
        {
            DateTime start = DateTime.Now;
            // Both tables are created once and passed to ProcessXslStructure for every view, so
            // entries added for one view are still there when the next view is processed.
            Hashtable dataViews = new Hashtable();
            Hashtable dataSources = new Hashtable();
            foreach (FormView view in viewFiles)
            {
                ProcessXslExpressionBox(view);
                ProcessXslTextBox(view, theManifest);
                ProcessXslBulletedList(view, theManifest);
                ProcessXslDatePickerTextBox(view);
                ProcessXslRepeatingCaptions(view, theManifest);
                ProcessXslRepeatingTable(view, theManifest);
                ProcessXslRepeatingSection(view, theManifest);
                ProcessSchema();
                ProcessXslStructure(view, theManifest, dataViews, dataSources);
                ProcessXslImages(view, thePublicPath);

                // ProcessFormZombie runs last for each view, so the state it serializes includes
                // what the earlier steps for that view stored in the instance fields.
                ProcessWorkflowCustomControls(view, theManifest);
                ProcessButtonPressHandler(view);
                ProcessUrlControls(view);
                ProcessFormZombie(view);
            }
        }

        private void ProcessFormZombie(FormView theView)
        {
            // Only the first entry of formCompletionDelegationControls is used, and it must be a
            // Hashtable; when the list is null or empty, null is passed on.
            Hashtable formCompletionDelegation = null;
            if ((formCompletionDelegationControls != null) && (formCompletionDelegationControls.Count > 0))
                formCompletionDelegation = (Hashtable)formCompletionDelegationControls[0];

            // The constructor receives the current values of the collected instance fields, so
            // this snapshot reflects everything gathered up to this point of the pipeline.
            FormZombie aZombie = new FormZombie(repeatingSections, calculatedJavascript,
                                                actionJavascript, customValidationsJavascript,
                                                currentUserControls, formNameControls, assignmentControls,
                                                workflowParticipantControls, myPrefix, nonBlankFields, lookupControls,
                                                talberenWebServiceControls, elements, attachmentControls, currencyInfo,
                                                formHierarchyControls, formDataExchangeControls, commentControls, queryControls,
                                                fieldChangeLookupJavascript, fieldChangeTalberenWebServiceJavascript,
                                                fieldChangeQueryJavascript, fieldChangePoolJavascript, includeComments,
                                                commentLength, includeAssignments, includeProcesses,
                                                includeAttachments, dependentFields, fields, sharePointUsersControls,
                                                formValidationControls, formValidationJavascript,
                                                attachmentValidationJavascript, repeatingSectionCaptions,
                                                sharePointUserMapControls, urlControls, historyControls, solutionVersion, templateXml, 
                                                buttonList, formCompletionDelegation, objTalberenF4Help, webServiceLookupControls, isComposerForm, fieldPacks, encryptFields);

            // Writes one file per view, named from tmpDir and the view name, holding the
            // BinaryFormatter image of the FormZombie.
            string name = _Utils.FormZombieFileName(tmpDir, theView.Viewname);
            Stream s = File.OpenWrite(name);

            BinaryFormatter b = new BinaryFormatter();
            b.Serialize(s, aZombie);
            s.Close();
        }

        private void ProcessButtonPressHandler(FormView theView)
        {
            // Browsers that support/want XML handle this differently - so process XML and HTML seperately		
            ProcessButtonPressHandler(Constants.eXMLDOCUMENT_MSXML3, theView);
            ProcessButtonPressHandler(Constants.eXMLDOCUMENT_MSXML6, theView);
        }

        private void ProcessButtonPressHandler(int theMsxmlVersion, FormView theView)
        {
            // Parses the view file of the given variant as XML, patches a and button elements in
            // memory, and writes the file back only if something changed.
            string input = _Utils.ReadFile(_Utils.GetViewFilename(theMsxmlVersion, theView.Filename));
            bool foundButton = false;
            XmlDocument v = new XmlDocument();
            v.LoadXml(input);

            XmlNamespaceManager nsmgr = _Utils.LoadXmlNamespace(v);
            // An unprefixed name in XPath 1.0 matches only elements in no namespace, so //a and
            // //button find only elements written without a namespace.
            XmlNodeList buttonNodes = v.SelectNodes("//a", nsmgr);

            foreach (XmlNode buttonCandidate in buttonNodes)
            {
                // A missing or empty id is given a new GUID. Existing non-empty ids are kept, so
                // running this pass twice does not change ids again.
                if ((buttonCandidate.Attributes["id"] == null) || (buttonCandidate.Attributes["id"].Value.Length == 0))
                {
                    if (buttonCandidate.Attributes["id"] == null)
                    {
                        XmlAttribute att;
                        att = v.CreateAttribute("id");
                        att.Value = Guid.NewGuid().ToString();
                        buttonCandidate.Attributes.Append(att);
                    }
                    else
                    {
                        buttonCandidate.Attributes["id"].Value = Guid.NewGuid().ToString();
                    }
                    foundButton = true;
                }

                // A missing or empty onmousedown is set to call
                // SVFormInternalButtonMouseDown(this); a handler that already has text is left
                // untouched.
                if ((buttonCandidate.Attributes["onmousedown"] == null) || (buttonCandidate.Attributes["onmousedown"].Value.Length == 0))
                {
                    if (buttonCandidate.Attributes["onmousedown"] == null)
                    {
                        XmlAttribute att;
                        att = v.CreateAttribute("onmousedown");
                        buttonCandidate.Attributes.Append(att);
                        att.Value = "javascript:SVFormInternalButtonMouseDown(this)";
                        buttonCandidate.Attributes.Append(att);
                    }
                    else
                    {
                        buttonCandidate.Attributes["onmousedown"].Value = "javascript:SVFormInternalButtonMouseDown(this)";
                    }

                    foundButton = true;
                }
            }

            buttonNodes = v.SelectNodes("//button", nsmgr);

            foreach (XmlNode buttonCandidate in buttonNodes)
            {
                if ((buttonCandidate.Attributes["id"] == null) || (buttonCandidate.Attributes["id"].Value.Length == 0))
                {
                    if (buttonCandidate.Attributes["id"] == null)
                    {
                        XmlAttribute att;
                        att = v.CreateAttribute("id");
                        att.Value = Guid.NewGuid().ToString();
                        buttonCandidate.Attributes.Append(att);
                    }
                    else
                    {
                        buttonCandidate.Attributes["id"].Value = Guid.NewGuid().ToString();
                    }
                    foundButton = true;
                }

                if ((buttonCandidate.Attributes["onmousedown"] == null) || (buttonCandidate.Attributes["onmousedown"].Value.Length == 0))
                {
                    if (buttonCandidate.Attributes["onmousedown"] == null)
                    {
                        XmlAttribute att;
                        att = v.CreateAttribute("onmousedown");
                        buttonCandidate.Attributes.Append(att);
                        att.Value = "javascript:SVFormInternalButtonMouseDown(this)";
                        buttonCandidate.Attributes.Append(att);
                    }
                    else
                    {
                        buttonCandidate.Attributes["onmousedown"].Value = "javascript:SVFormInternalButtonMouseDown(this)";
                    }

                    foundButton = true;
                }
            }

            // foundButton is set whenever an id or a handler was added, so an unchanged file is
            // neither rewritten nor followed by theView.Update.
            if (foundButton)
            {
                input = _Utils.GetString(v);
                _Utils.WriteFile(_Utils.GetViewFilename(theMsxmlVersion, theView.Filename), input);
                theView.Update();
            }
        }

        private void ProcessWorkflowCustomControls(FormView theView, XmlDocument theManifest)
        {
            // Like the button handler pass, this runs once for each of the two view file variants.
            ProcessWorkflowCustomControls(Constants.eXMLDOCUMENT_MSXML3, theView, theManifest);
            ProcessWorkflowCustomControls(Constants.eXMLDOCUMENT_MSXML6, theView, theManifest);
        }
    }
}
