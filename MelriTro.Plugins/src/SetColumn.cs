/*
 * Sets metadata properties of the current file from workflow arguments: each argument key names a
 * target property, and its value is a literal, a reference to another property, or a $ directive.
 * OnWorkFlowEvent loads the file's properties once and resolves every key into a value. It hands
 * each value to AddToSymbolTable, which converts it according to the property's InternalType and
 * records it in symTable. Only after all keys resolve are the collected values copied onto the
 * properties and saved in one Update call, so any key that throws leaves the stored file
 * untouched. Async services are awaited by blocking on Task.Run results.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.Plugins.PluginHelper;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.DAL;
using MelriTro.Workflow.Shared;


namespace MelriTro.Plugins
{
    public class SetColumn : PluginCommon, IWFPluginAction
    {
        private ILogger logger = null;
        /// <summary>
        /// Maps each target property title to its converted value; Hashtable.Add throws on a key
        /// already present, so two argument keys that reduce to the same title, such as "[Title]"
        /// and "Title", fail.
        /// </summary>
        Hashtable symTable = new Hashtable();

        public SetColumn(ILoggerFactory loggerFactory, FinxContext finxContext) : base(loggerFactory, finxContext)
        {
            logger = new Logger<SetColumn>(loggerFactory);
        }

        public bool OnWorkFlowEvent()
        {

            logger.LogDebug("Entering OnWorkFlowEvent of SetColumn");
            WFParms wfp = new WFParms();
            wfp.parse(this.arguments, true);

            // All we need are the arguments.
            string[] keys = wfp.getKeys();
            // Loaded once and used both to read source values and to write targets, so a property
            // reference reads the value stored before this run, not one set by an earlier key.
            FileProperties fields = base.GetFileProperties(finxContext,true);                  
            
            foreach (string fld in keys)
            {
                logger.LogDebug("About to process key: {0}", fld);
                // The &quot; decoding runs before any branch test, so an argument arriving as
                // &quot;abc&quot; becomes "abc" and is handled as a quoted literal.
                string value = wfp.getParm(fld);

                //Need unencoded value
                value = value.Replace("&quot;", "\"");
                logger.LogDebug("Key: {0}, Value: {1}", fld, value);

                // Brackets are stripped, so a key of "[Status]" targets the property titled
                // Status.
                string target = this.getFieldTitle(fld);
                logger.LogDebug("Target: {0}", target);

                MelriTro.SharedInfra.Models.UG.FileProperty fileProperty = null;
                // Any failure of the lookup is logged and replaced by an exception whose message
                // names the title, discarding the original exception type.
                try
                {
                    fileProperty = fields[target];

                }
                catch (Exception ex)
                {
                    logger.LogError("Exception thrown in setting up the SpField: {0} - Stack Trace is : {1}", ex.Message, ex.StackTrace);
                    string exceptionMessage = string.Format("SetColumnPlugin: The field '{0}' could not be retrieved.", target);
                    throw new Exception(exceptionMessage);

                }

                // A read-only target aborts the whole run before anything is saved.
                if (fileProperty.IsReadonly)
                {
                    throw new Exception("'" + target + "' is read only field");
                }

                string sValue = value;

                // A value referring to another property copies that property's current value as a
                // string; when the source value is null nothing is recorded and the target keeps
                // its stored value.
                if (isField(value))
                {

                    logger.LogDebug("Value is of type  field");

                    try
                    {
                        string source = getFieldTitle(value);

                        if (fields[source]?.Value != null)
                        {
                            sValue = fields[source].Value.ToString();

                            //Check for duplicate Filename.
                            if (target == "Title")
                            {
                                // A Title target is first checked for an existing data item with
                                // the same name in the process's library; a null result from the
                                // check means the name is free.
                                Guid ProcessID = processId;
                                WFProcessModel theProcess = Task.Run(async () => await this.processService.GetProcess(ProcessID)).Result;

                                var response = Task.Run(async () => await dataFileService.CheckDataItemByNameAsync(finxContext, theProcess.LibraryId, theProcess.SolutionId_LibraryId, sValue));

                                // response.Result blocks for the task, and its Result is the
                                // service payload; only a null payload records the new title.
                                if (response.Result.Result == null)
                                    this.AddToSymbolTable(target, sValue, fileProperty);
                                else
                                {
                                    logger.LogError("Duplicate File Name: {0}", sValue);
                                    throw new FinxException("Duplicate File Name {0} ", sValue);
                                }
                            }
                            else
                            {
                                this.AddToSymbolTable(target, sValue, fileProperty);
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged and rethrown with the original stack, so the caller
                        // still sees the failure.
                        this.logger.LogError("Exception thrown: {0}-Stack Trace is {}", ex.Message, ex.StackTrace);
                        logger.LogError("Make certain that the field '{0}' is exported from the InfoPath form.", value);
                        throw;
                    }

                }

                else if (value.IndexOf("[$") == 0)
                {

                    // Values starting with "[$" go through ProcessArgumentSubstitutions with a
                    // null content type id, and the result is recorded as a string.
                    string thecontentTypeId = null;
                    sValue = this.ProcessArgumentSubstitutions(value, thecontentTypeId);
                    this.AddToSymbolTable(target, sValue, fileProperty);
                }

                else if (value.IndexOf("$", 0) == 0)
                {

                    // Directive names are matched case-insensitively, and a value starting with
                    // "$" that matches none of the five records nothing, leaving the target
                    // unchanged.
                    if (value.ToLower().StartsWith("$format"))
                    {
                        // The pattern captures the quoted format text as group 1 and the second
                        // argument, optionally in brackets, as group 2, and each match is replaced
                        // by ReplaceFormatFunction; for $Format("x", [Amount]) group 1 is x and
                        // group 2 is [Amount].
                        sValue = Regex.Replace(value, @"\$Format\([\s]*\""([^\""]+)\""[\s]*,[\s]*([\[]?[^\]\)]+[\]]?)[\s]*\)", new MatchEvaluator(this.ReplaceFormatFunction));
                        this.AddToSymbolTable(target, sValue, fileProperty);
                    }

                    else if (value.ToLower().StartsWith("$date"))
                    {
                        // Everything after the five characters of "$Date" goes to
                        // processDateDirective, so "$date+3" passes "+3"; the possibly null
                        // DateTime is recorded as is rather than as a string.
                        DateTime? d = this.processDateDirective(value.Substring("$Date".Length, value.Length - "$Date".Length));
                        this.AddToSymbolTable(target, d, fileProperty);
                    }

                    else if (value.ToLower().StartsWith("$regexpextract"))
                    {
                        // Single quotes become double quotes first so that $RegExpExtract('p',
                        // [F]) fits the same double-quoted pattern.
                        value = value.Replace("'", "\"");
                        sValue = Regex.Replace(value, @"\$RegExpExtract\([\s]*\""([^\""]+)\""[\s]*,[\s]*([\[]?[^\]\)]+[\]]?)[\s]*\)", new MatchEvaluator(this.ReplaceRegExpExtractFunction));
                        this.AddToSymbolTable(target, sValue, fileProperty);
                    }

                    else if (value.ToLower().StartsWith("$name"))
                    {
                        // $Name and $Revision likewise pass the text after the directive name to
                        // their helpers and record the returned string.
                        string n = processNameTemplateDirective(value.Substring("$Name".Length, value.Length - "$Name".Length));
                        this.AddToSymbolTable(target, n, fileProperty);
                    }

                    else if (value.ToLower().StartsWith("$revision"))
                    {
                        string n = this.processRevisionDirective(value.Substring("$Revision".Length, value.Length - "$Revision".Length));
                        this.AddToSymbolTable(target, n, fileProperty);
                    }
                }

                else if (value.Length >= 2 && (value.Substring(0, 1) == "\"" && value.Substring(value.Length - 1, 1) == "\"" ||
                    value.Substring(0, 1) == "'" && value.Substring(value.Length - 1, 1) == "'"))
                {
                    // Strips the first and last character, so 'abc' or "abc" becomes abc, then
                    // runs argument substitution on the inner text.
                    value = value.Substring(1, value.Length - 1);
                    value = value.Substring(0, value.Length - 1);
                    value = this.ProcessArgumentSubstitutions(value);
                    this.AddToSymbolTable(target, value, fileProperty);
                }

                else
                {
                    // Anything else, such as a bare word, is recorded verbatim.
                    this.AddToSymbolTable(target, sValue, fileProperty);
                }
            }

            // Copying happens only after every key has resolved, and each key is a title already
            // looked up in fields.
            foreach (DictionaryEntry de in this.symTable)
            {
                fields[de.Key.ToString()].Value = de.Value;
            }



            // The result of the single Update call becomes the plugin's result.
            Task<bool> t = Task.Run<bool>(async () => await filePropertiesService.Update(fields, finxContext));
            return t.Result;
        }
        /// <summary>
        /// Removes every [ and ] anywhere in the token, not just at the ends; "[A[1]]" becomes
        /// "A1".
        /// </summary>
        private string getFieldTitle(string token)
        {
            string tmp = token.Replace("[", "");
            tmp = tmp.Replace("]", "");
            return tmp;
        }
        /// <summary>
        /// Converts a resolved value by the property's InternalType before recording it: no type or
        /// an unrecognised type stores the value unchanged, a User type stores a user id, and an
        /// enum type stores the underlying integral value.
        /// </summary>
        private void AddToSymbolTable(string target, object sValue, FileProperty field)
        {
            if (field.InternalType == null)
            {
                this.symTable.Add(target, sValue);
            }
            else if (field.InternalType == typeof(DAL.User))
            {
                // Compares the lowercased value with the user id, email, user name and "first
                // last" name of users in TenantId whose State is 0, so "Ann Lee" can match through
                // the full-name test; the first match's UserId is stored.
                string sValueLower = sValue.ToString().ToLower();
                var users = ((Task<SharedInfra.ServiceResponse<System.Collections.Generic.List<object>>>)userService.Get(TenantId, x => x.State == 0 && (x.UserId.ToString().ToLower() == sValueLower || x.Email.ToLower() == sValueLower || x.UserName.ToLower() == sValueLower || (x.FirstName + " " + x.LastName).ToLower() == sValueLower))).Result.Result;
                if (users.Count > 0)
                {
                    this.symTable.Add(target, ((SharedInfra.Models.UserModel)users[0]).UserId);
                }
                else
                {
                    throw new Exception(string.Format("SetColumnPlugin: No user found for criteria {0}.", sValue));
                }
            }
            else if (field.InternalType.BaseType == typeof(Enum))
            {
                try
                {
                    // Enum.Parse ignores case and also accepts numeric text; GetName rejects
                    // numbers that name no member, so for an enum with Low = 0 and High = 1,
                    // "high" stores 1 while "7" fails.
                    object e = Enum.Parse(field.InternalType, sValue.ToString(), true);
                    if (Enum.GetName(field.InternalType, e) != null)
                    {
                        object c = Convert.ChangeType(e, Enum.GetUnderlyingType(field.InternalType));
                        this.symTable.Add(target, c);
                    }
                    else
                    {
                        throw new Exception(string.Format("SetColumnPlugin: Could not convert to enum {0}", field.InternalType.Name));
                    }
                }
                catch
                {
                    // Every parse or check failure, including the one thrown just above, surfaces
                    // as the same conversion message.
                    throw new Exception(string.Format("SetColumnPlugin: Could not convert to enum {0}", field.InternalType.Name));
                }
            }
            else
            {
                this.symTable.Add(target, sValue);
            }

        }
    }
}
