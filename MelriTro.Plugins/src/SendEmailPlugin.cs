/*
 * Turns workflow arguments into a scheduled email job. The XML overload parses the argument string
 * and resolves placeholders against the passed XML and, when that is not the submitted form,
 * against the form XML as well; a body naming $EmailTemplate pulls body and subject from the
 * template service. It then switches the context to the tenant's system account. When a connection
 * string and query are both given, it replaces the recipients with the distinct addresses a SQL
 * query returns. Finally, when server, from, to and body are all non-empty, it adds a SendEmail
 * job whose start is offset by the send delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using MelriTro.FR.Constant;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.Workflow.Shared;
using Microsoft.Extensions.Logging;
using MelriTro.DAL;
using System.IO.Compression;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;
using System.Linq;
using Newtonsoft.Json;
using MelriTro.SharedInfra.Models.UG;
using System.Net.Mail;
using System.Text;
using Constants = MelriTro.Workflow.Shared.Constants;

namespace MelriTro.Plugins
{
    public class SendEmailPlugin : PluginHelper.PluginCommon, IWFPluginAction
    {
        /// <summary>
        /// Filled during the query step with the item's properties; query parameters are looked up
        /// in it by name.
        /// </summary>
        public FileProperties fileProperties { get; set; }
        public IFilePropertiesService filePropertiesservice { get; set; }
        /// <summary>
        /// userId and username are set from the system account and later become the job's CreatedBy
        /// and RunnerUserName; with no system account they keep their defaults.
        /// </summary>
        private Guid userId { get; set; }
        private string username { get; set; }
        private ILogger logger;
        public SendEmailPlugin(ILoggerFactory loggerFactory, FinxContext finxContext) : base(loggerFactory, finxContext)
        {
            filePropertiesService = filePropertiesService;
            this.logger = new Logger<SendEmailPlugin>(loggerFactory);
        }
        /// <summary>
        /// The parameterless event does nothing and reports false; the work is done by the overload
        /// that takes the XML.
        /// </summary>
        public bool OnWorkFlowEvent()
        {
            return false;
        }
        public override bool OnWorkFlowEvent(string theXml)
        {
            logger.LogDebug("Entering");
            // Gather the arguments. 
            Hashtable theInputHash = ParseArguments(arguments);
            string theConnectionString = null;
            string theQuery = null;
            string theArguments = null;
            string theSendDelay = "0";
            string theServer = null;
            string theTo = null;
            string theFrom = null;
            string theSubject = null;
            string theEmailBody = null;
            bool theIncludeItems = false;
            string theFormView = null;
            string format = "";
            // Subject of the email template, when one is used.
            string templateSubject = string.Empty;
            // Assigned only on the send path, from whether a template subject exists.
            string mailFormat;

            // Whether the plugin was invoked with the submitted form.
            bool isFormSubmit = (theXml == FormXml);

            // Specify the plugin should the datafiles of the request form should be included as the
            // body or Attachment of an email. Default is the None.
            EmailDataFile theEmailDataFile = EmailDataFile.None;

            // Keys are matched after lowering them; unknown keys are ignored, and if two keys
            // differ only in case, whichever is enumerated last wins.
            foreach (string theKey in theInputHash.Keys)
            {
                string theargument = theKey.ToLower();
                switch (theargument)
                {
                    case "senddelay":
                        // The first pass substitutes against the XML passed in; when that is not
                        // the submitted form, a second pass against FormXml resolves what is left.
                        // To, from, subject and body use the same two passes.
                        theSendDelay = ProcessArgumentSubstitutions((string)theInputHash[theKey], theXml);
                        if (!isFormSubmit)
                        {
                            theSendDelay = ProcessArgumentSubstitutions(theSendDelay, FormXml);
                        }
                        break;
                    case "server":
                        // Server, connection string, query, arguments, form view and format are
                        // taken literally, without substitution.
                        theServer = (string)theInputHash[theKey];
                        break;
                    case "to":
                        theTo = ProcessArgumentSubstitutions((string)theInputHash[theKey], theXml);
                        if (!isFormSubmit)
                        {
                            theTo = ProcessArgumentSubstitutions(theTo, FormXml);
                        }
                        break;
                    case "from":
                        theFrom = ProcessArgumentSubstitutions((string)theInputHash[theKey], theXml);
                        if (!isFormSubmit)
                        {
                            theFrom = ProcessArgumentSubstitutions(theFrom, FormXml);
                        }
                        break;
                    case "subject":
                        theSubject = ProcessArgumentSubstitutions((string)theInputHash[theKey], theXml);
                        if (!isFormSubmit)
                        {
                            theSubject = ProcessArgumentSubstitutions(theSubject, FormXml);
                        }
                        break;
                    case "body":
                        theEmailBody = ProcessArgumentSubstitutions((string)theInputHash[theKey], theXml);
                        if (!isFormSubmit)
                        {
                            theEmailBody = ProcessArgumentSubstitutions(theEmailBody, FormXml);
                        }
                        if (theEmailBody.Contains("$EmailTemplate."))
                        {
                            // Takes everything after the first '.' in the body and trims it, so a
                            // body of "$EmailTemplate.Welcome " gives the name "Welcome".
                            string templateName = theEmailBody.Substring(theEmailBody.IndexOf('.') + 1).Trim();
                            // Looks the template up by name with the fixed value 1033, blocking
                            // until the lookup finishes.
                            var templateResult = System.Threading.Tasks.Task.Run(async () => await templateService.GetByName(1033, templateName));
                            templateResult.Wait();
                            ResponseStatus status = templateResult.Result.ResponseStatus;

                            // When the template is not found the body becomes a fixed message;
                            // otherwise the template's value replaces the body and its subject is
                            // kept for the send step.
                            if (status == ResponseStatus.NotFound)
                            {
                                theEmailBody = "Tempalte Not Found with the Given Name: templateName";
                            }
                            else
                            {
                                GetAppTemplate templatedata = templateResult.Result.Result;
                                theEmailBody = templatedata.Value;
                                templateSubject = templatedata.Subject;
                            }

                        }
                        break;
                    case "connectionstring":
                        theConnectionString = (string)theInputHash[theKey];
                        break;
                    case "query":
                        theQuery = (string)theInputHash[theKey];
                        break;
                    case "arguments":
                        theArguments = (string)theInputHash[theKey];
                        break;
                    case "includeitem":
                        // Accepts true, on, 1 or yes in any case; anything else, including null,
                        // is false.
                        theIncludeItems = IsAffirmative((string)theInputHash[theKey]);
                        break;
                    case "formview":
                        theFormView = (string)theInputHash[theKey];
                        break;
                    case "format":
                        format = (string)theInputHash[theKey];
                        break;
                    case "includedatafile":
                        // Parsing is case-sensitive and throws on a name that is not an
                        // EmailDataFile member, which ends the whole event with an exception.
                        theEmailDataFile = (EmailDataFile)Enum.Parse(typeof(EmailDataFile), theInputHash[theKey].ToString(),
                                false);
                        break;

                    default:
                        break;
                }
            }

            // Fetches the tenant's users filtered to system accounts and blocks on the call; the
            // first match is written into finxContext.LoggedInUserId and kept for the job.
            var systemUser = System.Threading.Tasks.Task.Run(async () => await userService.Get(finxContext.TenantId.Value, x => x.IsSystemAccount == true));
            systemUser.Wait();
            List<object> userObject = systemUser.Result.Result;
            if (userObject.Count > 0)
            {
                finxContext.LoggedInUserId = ((UserModel)userObject[0]).UserId;
                userId = ((UserModel)userObject[0]).UserId;
                username = ((UserModel)userObject[0]).UserName;
                logger.LogDebug("System Account" + username);
            }

            // If the connection string and the query string exist, then its possible 
            // this form is designed to make a database connection with these values.      
            if (theConnectionString != null && theConnectionString.Length > 0
                                            && theQuery != null && theQuery.Length > 0)
            {
                // This path runs only when connection string and query are both non-empty, and its
                // result replaces any to address from the arguments.
                logger.LogDebug("Connection string supplied.");
                // Place arguments in a string array.
                string[] argsArr = theArguments == null ? new string[0] : theArguments.Split(',');

                // Get the column name.
                // Odbc does not support parameterized queries, 
                // so a SqlConnection is being used.
                using (SqlConnection conn = new SqlConnection(theConnectionString))
                {
                    // Any failure inside, including an unknown field, is logged and rethrown, so
                    // no email job is queued.
                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        conn.Open();
                        cmd.CommandText = theQuery;
                        // Put the fields in a format the database can accept
                        string[] filteredArgsArr = new string[argsArr.Length];
                        for (int i = 0; i < argsArr.Length; i++)
                        {
                            // Trims spaces and square brackets from both ends, so " [Email]"
                            // becomes "Email", the form used to look up the property.
                            filteredArgsArr[i] = argsArr[i].Trim(new char[] { ' ', '[', ']' });
                        }
                        // Now build the set of parameters that fill out the 
                        // query.
                        var theRequest = filePropertiesService.GetFileProperties(finxContext, StoreId, librarytype, ItemId);
                        // Result blocks on the property lookup for the current store, library type
                        // and item.
                        fileProperties = theRequest.Result;

                        for (int i = 0; i < filteredArgsArr.Length; i++)
                        {
                            try
                            {
                                var theValue = filteredArgsArr[i];
                                FileProperty theColumn = null;
                                try
                                {
                                    // A failing indexer lookup, such as an unknown name, is turned
                                    // into the field error.
                                    theColumn = fileProperties[theValue];
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception("Plugin.SendEmailPlugin.FieldError");
                                }

                                // The first argument is the parameter "@theField"; each further one
                                // adds its position to the name: "@theField1", "@theField2", ...
                                string theName = i == 0 ? "@theField" : "@theField" + i;
                                // The SQL type follows the property's .NET type: int maps to Int,
                                // DateTime to DateTime, and anything else is sent as NVarChar
                                // text.
                                if (theColumn.Type == typeof(int))
                                {
                                    cmd.Parameters.Add(theName, SqlDbType.Int);
                                    cmd.Parameters[theName].Value = Convert.ToInt32(theColumn.Value);
                                }
                                else if (theColumn.Type == typeof(DateTime))
                                {
                                    cmd.Parameters.Add(theName, SqlDbType.DateTime);
                                    cmd.Parameters[theName].Value = Convert.ToDateTime(theColumn.Value);
                                }
                                else
                                {
                                    cmd.Parameters.Add(theName, SqlDbType.NVarChar);
                                    cmd.Parameters[theName].Value = Convert.ToString(theColumn.Value);
                                }
                            }
                            catch (Exception theException)
                            {
                                // Errors from the lookup or the value conversion are logged and
                                // reported as the same field error.
                                logger.LogError(theException.ToString());
                                // This was not a column in the data base.
                                throw new Exception("Plugin.SendEmailPlugin.FieldError");
                            }
                        }

                        // Use a hash table to make sure the list is unique.
                        Hashtable theEmailsHash = new Hashtable();
                        // Reads the first column of every row as a string, so the query must
                        // return the address as non-null text in column 0.
                        var reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            string theEmail = reader.GetString(0);
                            theEmailsHash[theEmail.ToLower()] = theEmail;
                        }

                        // Join the values in the hash table together.
                        bool first = false;
                        StringWriter theWriter = new StringWriter();
                        ICollection vals = theEmailsHash.Keys;
                        foreach (string theVal in vals)
                        {
                            if (first)
                            {
                                theWriter.Write(";");
                            }

                            theWriter.Write((string)theEmailsHash[theVal]);
                            first = true;
                        }

                        theWriter.Close();
                        // The joined list replaces theTo outright; a query with no rows gives an
                        // empty string, which later stops the email from being queued.
                        theTo = theWriter.ToString();
                    }

                    catch (Exception e)
                    {
                        logger.LogError("Exception thrown: {0}", e.ToString());
                        throw;
                    }
                }
            }

            // Check to see if a mail server was given.
            bool sendImmediately = true;
            // Without a server the email is not queued at all.
            if (theServer == null || theServer.Length == 0)
            {
                sendImmediately = false;
            }

            // Check to see if there is a valid from address
            bool hasToAddress = true;
            // This flag is false when the from address is empty.
            if (theFrom == null || theFrom.Length == 0)
            {
                hasToAddress = false;
            }

            // Check to see if valid Email has been entered.
            if (sendImmediately && hasToAddress && theTo != null && theTo.Length > 0
                && theFrom != null && theFrom.Length > 0 && theEmailBody != null && theEmailBody.Length > 0)
            {
                // Server, from, to and body must all be non-empty, while the subject may be null.
                // The start is the local time plus the delay in days, so "0.5" starts twelve hours
                // from now.
                logger.LogDebug("About to send  email job to Job Manager");
                // Create the job.
                DateTime scheduledJob = DateTime.Now.AddDays(Convert.ToDouble(theSendDelay));

                // jobdata holds the flat email fields and is nested under "SendEmailData" in data
                // for the executor.
                Dictionary<object, object> jobdata = new Dictionary<object, object>();
                var data = new Dictionary<object, object>();
                // Build the data for this workflow job.


                jobdata.Add("Server", theServer);
                jobdata.Add("To", theTo);
                jobdata.Add("From", theFrom);

                // A template subject overrides the subject argument and marks the mail as HTML;
                // otherwise MailFormat is an empty string.
                if (!string.IsNullOrEmpty(templateSubject))
                {
                    theSubject = templateSubject;
                    mailFormat = "HTML";
                }
                else
                {
                    mailFormat = string.Empty;
                }
                jobdata.Add("MailFormat", mailFormat);
                jobdata.Add("Subject", theSubject);
                jobdata.Add("Body", theEmailBody);
                // hostName and relativeURL are converted with ToString, so both must be set by
                // this point.
                jobdata.Add("HostName", hostName.ToString());
                jobdata.Add("RelativeUrl", relativeURL.ToString());
                jobdata.Add("ProcessId", processId.ToString());
                jobdata.Add("Tag", internalTag.ToString());
                jobdata.Add("ListId", listId.ToString());
                jobdata.Add("ItemId", Convert.ToString(ItemId));
                // Including data file - true or false
                if (theIncludeItems)
                {
                    // These keys are added only when includeitem is affirmative; FormView and
                    // Format are passed as given, possibly null or empty.
                    jobdata.Add("IncludeAttachments", "true");
                    jobdata.Add("FormView", theFormView);
                    jobdata.Add("Format", format);
                }

                // For any value other than None, two flags are written as "true" or "false":
                // BothLinkAndAttachment sets both, DataFileAsAttachment only the attachment flag
                // and LinkToDataFile only the link flag.
                switch (theEmailDataFile)
                {
                    case EmailDataFile.None:
                        break;
                    default:
                        bool _AttachmentAsDataFile = theEmailDataFile == EmailDataFile.DataFileAsAttachment
                            || theEmailDataFile == EmailDataFile.BothLinkAndAttachment;
                        bool _LinkToDataFile = theEmailDataFile == EmailDataFile.LinkToDataFile
                            || theEmailDataFile == EmailDataFile.BothLinkAndAttachment;
                        jobdata.Add("LinkToDataFile", _LinkToDataFile.ToString().ToLower());
                        jobdata.Add("AttachmentAsDataFile", _AttachmentAsDataFile.ToString().ToLower());
                        break;
                }

                data.Add("SendEmailData", jobdata);

                // Schedule the job.
                Guid jobid = Guid.NewGuid();
                // The job is created by and runs as the system account found earlier, and its
                // start date carries the send delay.
                JobModel job = new JobModel
                {
                    JobData = data,
                    MoreInfo = "",
                    StartDate = scheduledJob,
                    JobId = jobid,
                    Type = "SendEmail",
                    CreatedBy = userId,
                    ClassName = "SendEmail",
                    AssignmentId = assignmentId,
                    TenantId = TenantId,
                    TeamspaceId = TeamSpaceId,
                    RunnerUserName = username,
                    Comments = "",
                    CronExpression = "",
                    ProcessId = processId,
                    ProductType = ProductType.FormRunner,
                    FileId = ItemId,
                    FileStoreId = listId,
                    JobName = "sendEmail"
                };

                // AddJob is awaited on a worker thread and blocked on; a failure surfaces from
                // Wait as an AggregateException.
                var isAdded = System.Threading.Tasks.Task.Run(async () => await jobManager.AddJob(job, false, (byte)JobExecutionType.LocalHost));
                isAdded.Wait();
                var result = isAdded.Result;
            }

            // Reached whenever nothing threw, whether or not a job was queued.
            logger.LogDebug("Exiting");
            // Always return true.
            return true;
        }

        /// <summary>
        /// Compares the lowercased input, so "YES" and "On" also count as affirmative.
        /// </summary>
        public bool IsAffirmative(string s)
        {
            if (s == null) return false;
            string val = s.ToLower();
            return val == "true" || val == "on" || val == "1" || val == "yes";
        }
    }
}
