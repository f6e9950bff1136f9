/*
 * Expands the placeholder tags in a notification message using one assignment, its process, the
 * process definition and the properties of the process's data file. ResolveMessage finds the
 * assignment's activity definition and performer. mergeMessage then replaces the fixed
 * [$Activity...] and [$Process...] tags and decodes two HTML entities. It finishes with regex
 * passes for $Format(...) expressions, [%name%] environment variables, [$name$] config tags and,
 * at top level only, plain [Column] names read from the data file.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Models.UG;

namespace MelriTro.Workflow.Shared.MessageResolver
{
    /// <summary>
    /// This class takes a message string and replaces all tags in the
    /// message with the values of the assignment, its process and the
    /// data file. It returns a new string equivalent to the original with
    /// the tags replaced with the values.
    /// </summary>
    public class ProcessResolver : MelriTro.SharedInfra.IFinxEmailWrapper.IMessageResolver
    {
        private IFilePropertiesService filePropertiesService;
        /// <summary>
        /// When true, single quotes in substituted environment values are doubled by EscapeSql.
        /// </summary>
        bool escapeSql;
        /// <summary>
        /// When true, a bracketed column name is merged only if the character just before it is
        /// '@'.
        /// </summary>
        bool useAtSign;

        /// <summary>
        /// Passed with the process's library and data file ids to GetFileProperties whenever a
        /// column or $Format tag needs a property.
        /// </summary>
        private FinxContext finxContext = null;
        private WFAssignmentModel assignmentModel = null;
        private WFProcDefModel procDefModel = null;
        //Constructor
        public ProcessResolver(FinxContext finxContext, WFAssignmentModel assignmentModel, WFProcDefModel procDefModel, IFilePropertiesService filePropertiesService)
        {
            this.finxContext = finxContext;
            this.assignmentModel = assignmentModel;
            this.procDefModel = procDefModel;
            this.filePropertiesService = filePropertiesService;
        }
        public string ResolveMessage(string message)
        {
            string newMsg = message;
            // process
            WFProcessModel proc = assignmentModel.WFProcess;
            //Get ActivityDef
            WFActivityDefModel aDef = procDefModel.WFActivityDef.Where(x => x.InternalTag == assignmentModel.InternalTag).SingleOrDefault();

            //Get WFPerformer
            WFPerformerModel m = proc.WFPerformer.Where(
                x => x.PerformerDefName == aDef.Performer
                    && x.LookupKey == assignmentModel.Actor
                    && x.OriginalProcId == proc.ID).FirstOrDefault();
            // The activity definition is the one whose InternalTag equals the assignment's, and
            // SingleOrDefault throws if more than one matches; the performer is the first whose
            // definition name, lookup key and original process id match the activity's performer,
            // the assignment's actor and the process id, or null when none does.
            newMsg = mergeMessage(newMsg, assignmentModel, m, false, procDefModel);
            return newMsg;
        }

        private string mergeMessage(string source, WFAssignmentModel assignment, WFPerformerModel performer, bool wrapWithMarkup, WFProcDefModel wFProcDefModel)
        {
            return mergeMessage(source, assignment, performer, wrapWithMarkup, true, wFProcDefModel);
        }

        private string mergeMessage(string source, WFAssignmentModel assignment, WFPerformerModel performer, bool wrapWithMarkup, bool topLevel, WFProcDefModel wFProcDefModel)
        {
            // A null source yields an empty string, which is also how a null activity description
            // ends up as an empty [$Activity.Description].
            if (source == null)
            {
                return "";
            }

            WFProcessModel proc = assignment.WFProcess;
            WFActivityDefModel aDef = wFProcDefModel.WFActivityDef.Where(x => x.InternalTag == assignment.InternalTag).SingleOrDefault();
            string merged = source;

            string description = null;
            // Only the fixed [$...] tags depend on this check; the later regex passes run on every
            // message.
            bool hasTags = merged.IndexOf("[$") >= 0;
            if (hasTags)
            {
                merged = merged.Replace("[$Activity.Name]", aDef.Name);
            }

            description = aDef.Description;

            // The nested call passes topLevel false, so recursion stops after one level and the
            // description gets no column merge or markup wrapping of its own.
            if (topLevel)
            {
                description = mergeMessage(description, assignment, performer, wrapWithMarkup, false, wFProcDefModel);
            }
            if (hasTags)
            {
                merged = merged.Replace("[$Activity.Description]", description);

                //Performer
                if (performer != null && performer.FullName != null && performer.FullName.Length > 0)
                {
                    // The actor is shown as the performer's FullName, else Name, else Email,
                    // whichever non-empty one comes first; with no performer the tag becomes
                    // empty.
                    merged = merged.Replace("[$Activity.Actor]", performer.FullName);
                }
                else if (performer != null && performer.Name != null && performer.Name.Length > 0)
                {
                    merged = merged.Replace("[$Activity.Actor]", performer.Name);
                }
                else if (performer != null && performer.Email != null && performer.Email.Length > 0)
                {
                    merged = merged.Replace("[$Activity.Actor]", performer.Email);
                }
                else
                {
                    merged = merged.Replace("[$Activity.Actor]", "");
                }

                DateTime dueDate = (DateTime)assignment.DueDate;
                DateTime assignedDate = (DateTime)assignment.AssignedDate;
                DateTime? completedDate = null;
                completedDate = assignment.CompletedDate;
                string dueDateStr = dueDate.ToString();
                string assignedDateStr = assignedDate.ToString();

                merged = merged.Replace("[$Activity.DueDate]", dueDateStr);
                merged = merged.Replace("[$Activity.AssignedDate]", assignedDateStr);
                // A completion date in year 1, such as an unset DateTime.MinValue, counts as not
                // completed and prints " Not Completed ".
                if (completedDate.HasValue && completedDate.Value.Year > 1)
                {
                    string completedDateStr = completedDate.Value.ToString();
                    merged = merged.Replace("[$Activity.CompletedDate]", completedDateStr);
                }
                else
                {
                    merged = merged.Replace("[$Activity.CompletedDate]", " Not Completed ");
                }
                merged = merged.Replace("[$Process.Name]", proc.Name);
                merged = merged.Replace("[$ProcessDefinition.Name]", wFProcDefModel.Name);
                merged = merged.Replace("[$Process.Comment]", proc.Note);
            }

            /** Replace '&quot' with '""' **/
            merged = merged.Replace("&quot;", "\"");

            /** Replace '&amp' with '&' **/
            merged = merged.Replace("&amp;", "&");

            // Because &quot; is decoded before &amp;, a double-escaped "&amp;quot;" ends up as
            // "&quot;" rather than a quote.
            string retMerged = merged;
            // The table-row markup is applied only at top level, so a merged description is never
            // wrapped on its own.
            if (wrapWithMarkup && topLevel)
            {
                retMerged =
                    "<TR>" +
                        "<TD vAlign=top class=ms-notif-detail colSpan=4 height=1>" + merged + "</TD></TR>";
            }

            // Matches $Format("fmt", [Name]) with optional spaces and brackets, e.g.
            // $Format("yyyy-MM-dd", [Created]) gives group 1 yyyy-MM-dd and group 2 [Created]; the
            // name cannot contain ] or ).
            string functionExpr = @"\$Format\([\s]*\""([^\""]+)\""[\s]*,[\s]*([\[]?[^\]\)]+[\]]?)[\s]*\)";
            if (Regex.IsMatch(retMerged, functionExpr))
            {
                retMerged = Regex.Replace(retMerged, functionExpr, match => ReplaceFormatFunction1(match, proc));
            }

            // v2 environment variables
            functionExpr = @"\[\%([^\%]+)%\]";
            // A tag such as [% HOME %] becomes the value of the trimmed variable name.
            if (Regex.IsMatch(retMerged, functionExpr))
            {
                retMerged = Regex.Replace(retMerged, functionExpr, ReplaceEnvironmentVariable);
            }

            // v2 config values
            functionExpr = @"\[\$([^\$]+)\$\]";
            if (Regex.IsMatch(retMerged, functionExpr))
            {
                retMerged = Regex.Replace(retMerged, functionExpr, ReplaceConfigValue);
            }

            // v2 variables
            functionExpr = @".?\[([^\]]+)\]";
            // The optional leading character is captured so ReplaceSharePointColumnValues can test
            // it for '@' and put it back, e.g. "x[Title]" gives key Title and prefix x. This pass
            // runs last, so any bracketed text still left is treated as a column name.
            if (topLevel)
            {
                retMerged = Regex.Replace(retMerged, functionExpr, match => ReplaceSharePointColumnValues(match, proc));
            }

            return retMerged;
        }

        //Function to Convert Date column to desired value
        protected string ReplaceFormatFunction1(Match m, WFProcessModel proc)
        {
            string result = null;

            // Group 1 is the .NET format string and group 2 the property name, from which one
            // leading [ and one trailing ] are removed below.
            string outputFormat = m.Groups[1].ToString();
            string propertyName = m.Groups[2].ToString();

            // remove brackets if present
            if (propertyName.StartsWith("["))
            {
                propertyName = propertyName.Substring(1);
            }
            if (propertyName.EndsWith("]"))
            {
                propertyName = propertyName.Substring(0, propertyName.Length - 1);
            }


            try
            {
                LibraryType libraryType;
                // If the data item type does not parse, libraryType keeps its default value and
                // the lookup still runs with it.
                Enum.TryParse<LibraryType>(proc.ProcessDataItemType.ToString(), out libraryType);
                // Result blocks until the file properties are loaded; any failure there goes to
                // the outer catch and leaves the $Format text unchanged.
                var props = this.filePropertiesService.GetFileProperties(this.finxContext, proc.SolutionId_LibraryId, libraryType, proc.DataFileId).Result;
                var metadata = props;
                object item = null;

                try
                {
                    // A missing or failing property lookup yields null, which also leaves the
                    // match text as it was.
                    item = metadata[propertyName].Value;
                }
                catch
                {
                    item = null;
                }
                if (item != null)
                {
                    // Builds a composite format, e.g. "yyyy-MM-dd" becomes "{0:yyyy-MM-dd}"
                    // applied to the property value.
                    result = String.Format("{0:" + outputFormat + "}", item);
                }
                else
                {
                    result = m.Groups[0].ToString();
                }
            }
            catch (Exception)
            {
                result = m.Groups[0].ToString();
            }
            return result;
        }

        private string ReplaceEnvironmentVariable(Match m)
        {
            string varName = m.Groups[1].ToString();
            // remove any leading or trailing spaces
            varName = varName.Trim();
            string value = Environment.GetEnvironmentVariable(varName);
            // An unset variable becomes an empty string; a set one is passed through EscapeSql.
            if (value == null)
            {
                value = "";
            }
            else
            {
                value = EscapeSql(value);
            }
            return value;
        }
        private string EscapeSql(string theValue)
        {
            if (escapeSql == true)
            {
                // E.g. O'Brien becomes O''Brien.
                theValue = theValue.Replace("'", "''");
            }
            return theValue;
        }

        private string ReplaceConfigValue(Match m)
        {
            string configValueName = m.Groups[1].ToString();
            // remove any leading or trailing spaces
            configValueName = configValueName.Trim();
            string value = "";
            if (value == null)
            {
                value = "";
            }
            else
            {
                value = EscapeSql(value);
            }
            return value;
        }

        private string ReplaceSharePointColumnValues(Match m, WFProcessModel proc)
        {
            // Group 1 is the column name; matched holds the captured prefix character to put back
            // in front of the result.
            string key = m.Groups[1].ToString();
            string matched = "";
            bool mergeIt = true;
            // With useAtSign, "@[Title]" merges and drops the '@', while "x[Title]" is returned
            // unchanged as "x[Title]".
            if (useAtSign == true)
            {
                // only merge if there is no '@' character before it.
                if (m.Groups[0].ToString().Substring(0, 1) != "@")
                {
                    mergeIt = false;
                    if (m.Groups[0].ToString().Substring(0, 1) != "[")
                    {
                        matched = m.Groups[0].ToString().Substring(0, 1);
                    }
                }
            }
            else
            {
                // Without useAtSign every match merges, and a prefix character other than '[' is
                // kept in front of the value.
                if (m.Groups[0].ToString().Substring(0, 1) != "[")
                {
                    matched = m.Groups[0].ToString().Substring(0, 1);
                }
            }

            string mergeResults = "";
            if (mergeIt == true)
            {
                try
                {
                    string strVal = "";
                    LibraryType libraryType;
                    Enum.TryParse<LibraryType>(proc.ProcessDataItemType.ToString(), out libraryType);
                    var props = this.filePropertiesService.GetFileProperties(this.finxContext, proc.SolutionId_LibraryId, libraryType, proc.DataFileId).Result;
                    var metadata = props;
                    try
                    {
                        // A missing key or null value throws here and is swallowed, leaving strVal
                        // empty, so the tag is replaced by an empty string.
                        FileProperty value = metadata[key];
                        strVal = value.Value.ToString();
                    }
                    catch (System.Exception)
                    {
                    }
                    if (strVal != null)
                    {
                        strVal = ModifySharePointColumnValue(strVal);
                        mergeResults = strVal;
                    }
                    else
                    {
                        mergeResults = "[" + key + "]";
                    }
                }
                catch (System.Exception)
                {
                    // Only a failure while loading the file properties restores the original [key]
                    // text.
                    mergeResults = "[" + key + "]";
                }
            }
            else
            {
                mergeResults = "[" + key + "]";
            }
            return matched + mergeResults;
        }

        // Lookup value returns "118;#Google"

        private string StripId(string theName)
        {
            // Strips a numeric id prefix only at the very start, e.g. "7;#Alpha" becomes "Alpha"
            // while "Alpha 7;#" is left as it is.
            Match match = Regex.Match(theName, @"\d+;#");
            if (match.Success && (match.Index == 0))
            {
                int nIndex = theName.IndexOf(";#");
                theName = theName.Substring(nIndex + 2);
            }
            return theName;
        }

        /// <summary>
        /// Override to reshape column values before they are merged; it applies to [Column] tags
        /// but not to $Format results.
        /// </summary>
        protected virtual string ModifySharePointColumnValue(string theValue)
        {
            // default is simply to hide the ID
            return StripId(theValue);
        }


    }

}
