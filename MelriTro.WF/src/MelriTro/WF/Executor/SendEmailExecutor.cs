/*
 * Runs a scheduled workflow step that sends one email and, when the send succeeds, approves the
 * workflow assignment that queued it. Run reads the SendEmailData JSON from the job into instance
 * fields and picks HTML or plain text from the body. It resolves process expressions in Body and
 * Subject through a ProcessResolver registered on the email wrapper, and may package a form into a
 * temp folder. It then sends through either a named Server or the default mail server. finxContext
 * is shared with the resolver, the configuration lookup and the send calls, so its tenant,
 * teamspace and user are set before any of them run.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MelriTro.EmailService;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IFinxEmailWrapper;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.FR;
using MelriTro.SharedInfra.Models.IS;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.SharedInfra.Services;
using MelriTro.SVRemotable;
using MelriTro.Workflow;
using MelriTro.Workflow.Interfaces;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.MessageResolver;
using MelriTro.WF.FormPackager;
using MelriTro.WF.Interfaces;

namespace MelriTro.WF.Executor
{
    /// <summary>
    /// Implements IJob: the scheduler calls Run for the real work, and JobCallBack does nothing.
    /// </summary>
    public class SendEmailExecutor : ExecutorCommon, IJob
    {
        /// <summary>
        /// Parsed job arguments live in these instance fields rather than in locals. Run assigns
        /// each one only when its key holds a non-null value, so on a reused instance a field can
        /// keep the value from an earlier job.
        /// </summary>
        string Server;
        string To;
        string From;
        string Subject;
        string Body;
        String HostName;
        string RelativeUrl;
        Guid ProcessId;
        int Tag;
        bool IncludeAttachments;
        string FormView;
        string Format;
        bool LinkToDataFile;
        bool AttachmentAsDataFile;
        bool LinkedDoc;
        Guid ScriptId;
        Guid DataFileId;
        SharedInfra.Enums.EmailType BodyFormat;
        Encoding BodyEncoding;
        ISolutionService scriptFileService { get; set; }
        private FinxContext finxContext = null;
        private readonly IEmailService emailservice;
        private INewDataItemService dataFileService;
        private IFormNameControlService formNameControlService;
        private Dictionary<object, object> jobAruguments = new Dictionary<object, object>();
        private ILoggerFactory loggerFactory = null;
        IFinxEmailWrapper finxEmailWrapper;
        ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl;
        private readonly IProcessHandler processHandler;
        private readonly ITemplateService templateService;
        IAssignmentService assignmentService;
        IProcDefService procDefService;
        IFilePropertiesService filePropertiesService;

        //this is the internal logger used by executor
        private readonly ILogger<SendEmailExecutor> logger = null;
        /// <summary>
        /// All collaborators come from the caller. wFPluginFactory and loggerFactory also go to
        /// ExecutorCommon, and the typed logger is built from the same factory.
        /// </summary>
        public SendEmailExecutor(ILoggerFactory loggerFactory,IWFPluginFactory wFPluginFactory, ISolutionService scriptFileService, FinxContext finxContext,INewDataItemService dataFileService,IFormNameControlService formNameControlService,ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl,IEmailService emailService, IFinxEmailWrapper finxEmailWrapper, IProcessHandler processHandler, ITemplateService templateService, IAssignmentService assignmentService, IProcDefService procDefService, IFilePropertiesService filePropertiesService) : base(wFPluginFactory, loggerFactory)
        {
            this.finxContext = finxContext;
            this.dataFileService = dataFileService;
            this.formNameControlService = formNameControlService;
            this.loggerFactory = loggerFactory;
            this.scriptFileService = scriptFileService;
            this.configurationFactoryDefaultImpl = configurationFactoryDefaultImpl;
            this.emailservice = emailService;
            this.finxEmailWrapper = finxEmailWrapper;
            this.processHandler = processHandler;
            this.templateService = templateService;
            this.assignmentService = assignmentService;
            this.procDefService = procDefService;
            this.filePropertiesService = filePropertiesService;
            logger = new Logger<SendEmailExecutor>(loggerFactory);
        }


        /// <summary>
        /// Declared async with no await, so it completes at once with a null JobResponse; the email
        /// is sent only in Run.
        /// </summary>
        public async Task<JobResponse> JobCallBack(JobModel jobModel)
        {
            
            return null;
        }

        /// <summary>
        /// Returns Error only when an exception reaches the outer catch. Every other path returns
        /// Waiting with the original JobData, including an empty To, a failed send or a failure
        /// logged by the inner catch.
        /// </summary>
        public async Task<JobResponse> Run(JobModel jobModel)
        {
            logger.LogDebug("entering Run SendEmail Executor");
            // Set first because the resolver, the configuration lookup and the send calls all read
            // tenant, teamspace and user from this shared context.
            finxContext.TenantId = jobModel.TenantId;
            finxContext.TeamspaceId = jobModel.TeamspaceId;
            finxContext.LoggedInUserId = jobModel.CreatedBy;
            JobDetail jobDetails = new JobDetail();

            // The plug-in writes IncludeAttachments, FormView and Format only with includeitem, and
            // LinkToDataFile and AttachmentAsDataFile only with includedatafile: an absent or null
            // value only skips that setting.
            jobAruguments = JsonConvert.DeserializeObject<Dictionary<object, object>>(jobModel.JobData["SendEmailData"].ToString());

            //taking the required parameters from jobArguments

            if (jobAruguments["To"] != null)
            {
                // To through ItemId are read with the dictionary indexer, so each of those keys
                // must be present. A missing one throws KeyNotFoundException outside any try,
                // unlike the ContainsKey-guarded keys further down.
                To = jobAruguments["To"].ToString();
            }
            if (jobAruguments["Server"] != null)
            {
                Server = jobAruguments["Server"].ToString();
            }
            if (jobAruguments["From"] != null)
            {
                From = jobAruguments["From"].ToString();
            }
            if (jobAruguments["Subject"] != null)
            {
                Subject = jobAruguments["Subject"].ToString();
            }
            if (jobAruguments["Body"] != null)
            {
                Body = jobAruguments["Body"].ToString();
            }
            if (jobAruguments["HostName"] != null)
            {
                HostName = jobAruguments["HostName"].ToString();
            }
            if (jobAruguments["RelativeUrl"] != null)
            {
                RelativeUrl = jobAruguments["RelativeUrl"].ToString();
            }
            if (jobAruguments["ProcessId"] != null)
            {
                // A value that is not a GUID string makes the Guid constructor throw
                // FormatException, again outside the try.
                ProcessId = new Guid(Convert.ToString(jobAruguments["ProcessId"]));
            }
            if (jobAruguments["Tag"] != null)
            {
                // Tag goes through a string into Convert.ToInt32, so "7" gives 7 while "7.5"
                // throws FormatException.
                Tag = Convert.ToInt32(jobAruguments["Tag"].ToString());
            }
            if (jobAruguments["ListId"] != null)
            {
                // ListId fills ScriptId and ItemId fills DataFileId. Together they identify the
                // data item used for the form lookup and for the mail attachment.
                ScriptId = new Guid(jobAruguments["ListId"].ToString());
            }
            if (jobAruguments["ItemId"] != null)
            {
                DataFileId = new Guid(jobAruguments["ItemId"].ToString());
            }
            if (jobAruguments.ContainsKey("IncludeAttachments") && jobAruguments["IncludeAttachments"] != null)
            {
                // Convert.ToBoolean on the string accepts "True" or "False" in any case, but "1"
                // throws FormatException.
                IncludeAttachments = Convert.ToBoolean(jobAruguments["IncludeAttachments"].ToString());
            }
            if (jobAruguments.ContainsKey("FormView") && jobAruguments["FormView"] != null)
            {
                FormView = jobAruguments["FormView"].ToString();
            }
            if (jobAruguments.ContainsKey("Format") && jobAruguments["Format"] != null)
            {
                Format = jobAruguments["Format"].ToString();
            }
            if (jobAruguments.ContainsKey("LinkToDataFile") && jobAruguments["LinkToDataFile"] != null)
            {
                LinkToDataFile = Convert.ToBoolean(jobAruguments["LinkToDataFile"].ToString());
            }
            if (jobAruguments.ContainsKey("AttachmentAsDataFile") && jobAruguments["AttachmentAsDataFile"] != null)
            {
                AttachmentAsDataFile = Convert.ToBoolean(jobAruguments["AttachmentAsDataFile"].ToString());
            }
         

            try
            {
                // When To is null or empty, nothing is sent and no assignment is completed; Run
                // falls through and returns Waiting.
                if (this.To != null && this.To.Length > 0)
                {
                   

                    ArrayList theFilesToDelete = new ArrayList();

                    // Declared outside the inner try so it can be disposed after that try ends,
                    // whether or not it failed.
                    FormPackagerResults theFormPackagerResults = null;

                    ArrayList theDirectoriesToDelete = new ArrayList();

                    try
                    {
                        // HTML detection needs both "<html" and "<body" somewhere in the
                        // lowercased text, so "<p>Hi</p>" on its own counts as plain text. A null
                        // Body throws here; the inner catch logs it and no mail is sent.
                        string theLowerBody = this.Body.ToLower();
                        if (theLowerBody.IndexOf("<html") != -1 &&
                            theLowerBody.IndexOf("<body") != -1)
                        {
                            // strip out newlines from the body because they are meaningless
                            // to an html renderer anyway and they prevent some email
                            // systems from correctly parsing the message (OL, exchange, etc.)
                            // the proper characters for newlines in Html are <p></p> and <br>
                            this.Body = this.Body.Replace("\n", "");

                            this.BodyFormat = SharedInfra.Enums.EmailType.HTML;
                        }
                        else
                        {
                            // newline that works with Outlook (Windows default mail client)
                            // for plain text messages is "\r\n".
                            this.Body = this.Body.Replace("\n", "\r\n");

                            this.BodyFormat = SharedInfra.Enums.EmailType.Text;
                        }

                        // Blocks on the async lookup with Wait, so a failure arrives as an
                        // AggregateException caught by the inner catch. A null AssignmentId throws
                        // InvalidOperationException from .Value.
                        Task<WFAssignmentModel> task = Task.Run(async () => await assignmentService.GetAssignmentByID(jobModel.AssignmentId.Value));
                        task.Wait();
                        WFAssignmentModel assignmentModel = task.Result;
                        // The assignment's process supplies DefId, which selects the process
                        // definition the resolver needs.
                        WFProcessModel processModel = assignmentModel.WFProcess;

                        Task<WFProcDefModel> procdefTask = Task.Run(async () => await procDefService.GetProcDef(processModel.DefId));
                        procdefTask.Wait();
                        WFProcDefModel processDefinition = procdefTask.Result;

                        #region "Resolving expressions"
                        // ProcessResolver - To make the variables accessile to FinxEmail.
                        ProcessResolver processResolver = new ProcessResolver(this.finxContext, assignmentModel, processDefinition, filePropertiesService);
                        // Registration has to come before the two ResolveMessage calls, which use
                        // the registered resolver to fill in process variables.
                        finxEmailWrapper.RegisterMessageResolver(processResolver);

                        // Resolution runs after the newline handling above, so line breaks brought
                        // in by resolved values are neither stripped nor converted.
                        Body = finxEmailWrapper.ResolveMessage(this.Body);

                        Subject = finxEmailWrapper.ResolveMessage(this.Subject);
                        #endregion

                        // An explicit "HTML" MailFormat forces HTML even when the body tags were
                        // not found; any other value keeps the detected format. A missing
                        // MailFormat key throws and is logged by the catch below.
                        if (jobAruguments["MailFormat"].ToString() == "HTML")
                        {
                            BodyFormat = SharedInfra.Enums.EmailType.HTML;
                        }

                        BodyEncoding = System.Text.Encoding.UTF8;

                        if (logger.IsEnabled(LogLevel.Debug))
                        {
                            logger.LogDebug("To: {0}", To);
                            logger.LogDebug("From: {0}", From);
                            logger.LogDebug("Subject: {0}", Subject);
                            logger.LogDebug("BodyFormat: {0}", BodyFormat);
                            logger.LogDebug("BodyEncoding: {0}", BodyEncoding);
                        }

                        #region "Retrieve form attachment"
                        // Packaging errors stay inside this block: the catch below logs them and
                        // the email is still sent.
                        if (IncludeAttachments)
                        {
                            logger.LogInformation("Attachment is NON-NULL.");
                            try
                            {
                                // Blocks on the async lookup and casts the result to
                                // DataFileProjectionEnt. A different runtime type throws
                                // InvalidCastException. An empty DataFile collection leaves
                                // dataFile null, so the next line throws. The catch below logs
                                // both.
                                var dataFile = ((MelriTro.DAL.Entities.DataFileProjectionEnt)dataFileService.GetDataFileByIdAsync(finxContext, ScriptId, DataFileId).Result).DataFile.FirstOrDefault();

                                var FileId = dataFile.FileId;

                                // An item that already has a file skips packaging; only an item
                                // with no file but with FormXml reaches the packager.
                                if (FileId != null)
                                {
                                    logger.LogDebug("Item has a file.");
                                }
                                else if (dataFile.FormXml != null)
                                {
                                    string theUrl = string.Empty;
                                    string theViewCandidate = "";

                                    string theFormFormat = Format;
                                    // A null or empty Format falls back to mhtml.
                                    if (theFormFormat == null || theFormFormat.Length == 0)
                                    {
                                        theFormFormat = "mhtml";
                                    }
                                    // Any format starting with "hdl", in any case, selects the
                                    // headless path, which gets a single packaging attempt with no
                                    // name fallbacks.
                                    bool isHeadlessPackager = theFormFormat.ToLowerInvariant().StartsWith("hdl");
                                    // Example: Format "pdf" with FormView "Summary" gives "Summary
                                    // Attachment". Headless formats and exactly "mhtml" keep
                                    // "Summary"; the comparison is case-sensitive, so "MHTML" gets
                                    // the suffix. An empty FormView leaves the candidate empty.
                                    if (FormView != null && FormView.Length > 0)
                                    {
                                        if (isHeadlessPackager)
                                        {
                                            theViewCandidate = FormView;
                                        }
                                        else if (!isHeadlessPackager && theFormFormat == "mhtml")
                                        {
                                            theViewCandidate = FormView;
                                        }
                                        else
                                        {
                                            theViewCandidate = FormView + " Attachment";
                                        }
                                    }
                                    // Tenant and teamspace ids are joined with no separator to
                                    // form the reference id.
                                    string theReferenceId = this.finxContext.TenantId.ToString() + this.finxContext.TeamspaceId.ToString();
                                    // The factory picks the packager from the format string, and
                                    // the same instance serves every attempt below.
                                    IFormPackager thePackager = FormPackagerFactory.GetInstance().GetFormPackager(theFormFormat);

                                    theFormPackagerResults = thePackager.CreatePackageFromListItem(theUrl, theReferenceId, theViewCandidate, this.IncludeAttachments, true, false, true);

                                    // For non-headless formats, a null result leads to two
                                    // retries. With FormView "Summary" they use
                                    // "SummaryAttachment" (no space), then plain "Summary" with
                                    // the sixth argument set to true. With a null FormView those
                                    // names become "Attachment" and null.
                                    if (theFormPackagerResults == null && !isHeadlessPackager)
                                    {
                                        theViewCandidate = FormView + "Attachment";
                                        theFormPackagerResults = thePackager.CreatePackageFromListItem(theUrl, theReferenceId, theViewCandidate, this.IncludeAttachments, true, false, true);
                                        if (theFormPackagerResults == null)
                                        {
                                            theViewCandidate = FormView; // Last chance -- try the name without appending "Attachment"
                                            theFormPackagerResults = thePackager.CreatePackageFromListItem(theUrl, theReferenceId, theViewCandidate, this.IncludeAttachments, true, true, true);
                                        }
                                    }
                                    // If every attempt returned null, reading MainFile throws
                                    // NullReferenceException, which the catch logs.
                                    string theReadOnlyFormFilename = theFormPackagerResults.MainFile;

                                    DirectoryInfo theDirectoryInfo = new DirectoryInfo(System.IO.Path.GetTempPath());
                                    // A new GUID-named folder under the temp path keeps the moved
                                    // file apart from the files of other runs.
                                    DirectoryInfo di = theDirectoryInfo.CreateSubdirectory(Guid.NewGuid().ToString());
                                    FileInfo theSourceFileInfo = new FileInfo(theReadOnlyFormFilename);
                                    SVConfigurationContext svConfigurationContext = new SVConfigurationContext(finxContext, loggerFactory);
                                    IConfiguration configuration = configurationFactoryDefaultImpl.GetConfiguration(svConfigurationContext);
                                    // FormAttachmentExtension is looked up for this tenant,
                                    // teamspace and ScriptId and defaults to the packager's own
                                    // extension. A value such as "pdf" becomes ".pdf".
                                    string theExtension = configuration.GetValue("FormAttachmentExtension", thePackager.GetDefaultExt(), finxContext.TenantId.ToString(), finxContext.TeamspaceId.ToString(), ScriptId.ToString());
                                    if (!theExtension.StartsWith("."))
                                    {
                                        theExtension = "." + theExtension;
                                    }
                                    string theListItemName = "";
                                    // With the empty name, the destination is only the extension
                                    // inside the new folder, for example <temp>\<guid>\.pdf.
                                    theListItemName = SVUtility.MakeFileSystemSafe(theListItemName);
                                    string theDestinationName = di.FullName + "\\" + theListItemName + theExtension;
                                    // The packaged file is moved only when it exists, but the
                                    // folder is recorded either way.
                                    if (theSourceFileInfo.Exists)
                                    {
                                        theSourceFileInfo.MoveTo(theDestinationName);
                                        theFilesToDelete.Add(theDestinationName);
                                    }

                                    theDirectoriesToDelete.Add(di);
                                }
                            }
                            catch (Exception ex)
                            {
                                logger.LogError("Error Occured: {0}", ex);
                            }
                        }
                        #endregion

                        


                        bool success = false;
                       
                        // A null or empty Server sends through the default mail server; otherwise
                        // the named Server is tried first.
                        if (Server is null || Server == "")
                        {
                            EmailModel em = new EmailModel();

                            em.Subject = this.Subject;
                            em.Body = this.Body;
                            em.ToAddresses = this.To.Split(',');
                            em.FromAddress = this.From;

                            // The attachment always refers to the data item by DataFileId and
                            // ScriptId with LibraryType.DataFile, whether or not
                            // IncludeAttachments was set.
                            SharedInfra.Models.MailAttachment mail = new MailAttachment();
                            mail.FileId = DataFileId;
                            mail.StoreId = ScriptId;
                            mail.LibraryType = LibraryType.DataFile;

                            em.Attachments = new MelriTro.SharedInfra.Models.MailAttachment[] { mail };
                            em.EmailType = this.BodyFormat;

                            try
                            {
                                // Any exception from this send is logged here and leaves success
                                // false, so the assignment stays open.
                                success = finxEmailWrapper.SendEMail(em, (Guid)this.finxContext.TeamspaceId, (Guid)finxContext.TenantId);
                            }
                            catch (Exception exc)
                            {
                                logger.LogError("Error Occured: {0}", exc);
                            }
                        }
                        else
                        {
                            EmailModel em = new EmailModel();

                            em.Subject = this.Subject;
                            em.FromAddress = this.From;
                            em.Body = this.Body;
                            em.ToAddresses = this.To.Split(';');

                            SharedInfra.Models.MailAttachment mail = new MailAttachment();
                            mail.FileId = DataFileId;
                            mail.StoreId = ScriptId;
                            mail.LibraryType = LibraryType.DataFile;

                            em.Attachments = new MelriTro.SharedInfra.Models.MailAttachment[] { mail };
                            em.EmailType = this.BodyFormat;

                            try
                            {
                                // The overload with a fourth argument receives the Server value
                                // read from the job.
                                success = finxEmailWrapper.SendEMail(em, (Guid)this.finxContext.TeamspaceId, (Guid)finxContext.TenantId, Server);
                            }
                            catch (Exception exc)
                            {
                                #region "Bypass From Address"
                                // If sending through the named server throws, the default mail
                                // server is tried once. An exception from this retry reaches the
                                // outer catch, which logs it, leaving success false.
                                success = finxEmailWrapper.SendEMail(em, (Guid)this.finxContext.TeamspaceId, (Guid)finxContext.TenantId);
                                #endregion
                            }

                        }


                        // Process appropriate task action.
                        if (success)
                        {
                            // Only a successful send completes the assignment, always with
                            // Decision.Approved; otherwise the assignment is left as it was and
                            // the job still returns Waiting.
                            Decision decision = Decision.Approved;
                            logger.LogDebug("Message sent successfully");

                            // CompleteAssignment runs inside the scope returned by BeginTran,
                            // which is disposed when the block ends.
                            using (processHandler.BeginTran())
                            {
                                await processHandler.CompleteAssignment(jobModel.AssignmentId.Value, decision, jobModel.Comments,null);
                            }

                            logger.LogDebug("about to complete asssisgnment");

                        }
                    }
                    catch (Exception ex)
                    {
                        logger.LogError("Error Occured: {0}", ex);
                    }
                    // Runs after the inner try/catch on both success and logged failure, so the
                    // package's resources are released whenever one was created.
                    if (theFormPackagerResults != null)
                    {
                        theFormPackagerResults.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only by exceptions thrown outside the inner try, such as from Dispose.
                // This is the only path that reports JobStatus.Error.
                logger.LogError("Error Occured: {0}", ex);
                return new JobResponse() { JobId = jobModel.JobId, status = JobStatus.Error, JobData = jobModel.JobData, JobMessage = "Job_Error" };
            }
            logger.LogDebug("exiting send email Executor");
            // Waiting is returned alike after a send, a skipped send or a logged inner failure.
            // JobMessage is the same string the Error path uses.
            return new JobResponse() { JobId = jobModel.JobId, status = JobStatus.Waiting,JobData = jobModel.JobData, JobMessage = "Job_Error" };
        }

       

        
    }
}
