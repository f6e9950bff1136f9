/*
 * Assigns workflow performers for a process step, either from recipients posted in the current
 * HTTP request or from the user who is running the process. Process first looks for per-recipient
 * form fields keyed by performer definition and process definition IDs, and stores one performer
 * for each recipient that has a login name. If none is stored, it looks up the current user's
 * active account and stores that user. If no account is found, it hands the whole context to the
 * select-from-role resolver instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Web;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;
using Microsoft.Extensions.Logging;
namespace MelriTro.WF
{
    public partial class PerformerResolutionManagerGetFromUserProfileImpl : PerformerResolutionManagerCommon, IPerformerResolutionManager
    {
        /// <summary>
        /// Filled from the "column" and "portalroot" argument keys. Each is null when its key is
        /// absent, since a Hashtable lookup of a missing key returns null.
        /// </summary>
        private string column;
        private string portalRoot;
        private readonly IUserService userService = null;
        private readonly IGroupService groupService = null;
        private readonly ILogger<PerformerResolutionManagerGetFromUserProfileImpl> logger = null;
        private readonly IPerformerService performerService = null;
        private ILoggerFactory logFactory = null;
        private readonly ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl = null;

        /// <summary>
        /// The base class receives the group and user services in the reverse order of this
        /// constructor's parameters. The logger is built from the factory passed in, not injected.
        /// </summary>
        public PerformerResolutionManagerGetFromUserProfileImpl(string theArguments, IUserService userService, IGroupService groupService, IPerformerService performerService, ILoggerFactory logFactory) : base(groupService, userService, logFactory)
        {
            this.userService = userService;
            this.groupService = groupService;
            this.performerService = performerService;
            this.logFactory = logFactory;
            this.logger = new Logger<PerformerResolutionManagerGetFromUserProfileImpl>(logFactory);

            // Keys are read in lower case, so the argument string must use exactly these
            // spellings. A value that is not a string makes the cast throw.
            Hashtable myArgs = Utils.ParseArguments(theArguments);
            this.column = (string)myArgs["column"];
            this.portalRoot = (string)myArgs["portalroot"];
        }


        /// <summary>
        /// Tries the posted form first and the current user second. The role resolver is the last
        /// resort, used only when no form performer was stored and no active account matched.
        /// </summary>
        public bool Process(PerformerResolutionManagerProcessContext theContext)
        {
            logger.LogDebug("Existing PerformerResolutionManagerGetFromUserProfileImpl");
            bool processed = false;
            WFPerformerDefModel thePerformerDef = theContext.PerformerDefModel;
            WFProcessModel theProcess = theContext.Process;
            WFProcDefModel theProcessDef = theProcess.WFProcDefModel;

            // Outside a web request the whole form path is skipped, and resolution goes straight
            // to the current-user fallback.
            if (HttpContext.Current != null)
            {
                HttpRequest theRequest = HttpContext.Current.Request;
                Guid theProcessDefID = theProcessDef.ID;
                Guid thePerformerDefID = thePerformerDef.ID;
                string thePerformerDefIDAsString = thePerformerDefID.ToString();

                // For performer definition P and process definition D the key is "Performer_P_D".
                // Its non-empty value becomes the performer name on every recipient stored from
                // the form.
                string isPoolStr = theRequest["Performer_" + thePerformerDefIDAsString + "_" + theProcessDef.ID.ToString()];
                if (isPoolStr != null && isPoolStr.Length > 0)
                {
                    // GetValues returns every posted value for the key, so one request can carry
                    // several recipient IDs for the same performer and process definitions.
                    string[] RecipientIDs = theRequest.Form.GetValues("RecipientId_" + thePerformerDefIDAsString + "_" + theProcessDefID.ToString());
                    if (RecipientIDs != null && RecipientIDs.Length > 0)
                    {

                        if (theProcess != null)
                        {

                            foreach (string aRecipientID in RecipientIDs)
                            {
                                // Empty IDs are skipped. For ID "3" the login field is
                                // "RecipientLoginName_3_P_D".
                                if (aRecipientID.Length > 0)
                                {
                                    string theDisplayName = null,
                                           theUsername = null,
                                           theEmail = null;

                                    // Only the first posted value of each field is used, and
                                    // missing fields leave the variable null.
                                    string[] values = theRequest.Form.GetValues("RecipientFullName_" + aRecipientID.ToString() + "_" + thePerformerDefIDAsString + "_" + theProcessDefID.ToString());
                                    if (values != null && values.Length > 0)
                                    {
                                        theDisplayName = values[0];
                                    }
                                    values = theRequest.Form.GetValues("RecipientLoginName_" + aRecipientID.ToString() + "_" + thePerformerDefIDAsString + "_" + theProcessDefID.ToString());
                                    if (values != null && values.Length > 0)
                                    {
                                        theUsername = values[0];
                                    }
                                    values = theRequest.Form.GetValues("RecipientEmail_" + aRecipientID.ToString() + "_" + thePerformerDefIDAsString + "_" + theProcessDefID.ToString());
                                    if (values != null && values.Length > 0)
                                    {
                                        theEmail = values[0];
                                    }
                                    // A login name is the only required field. Recipients without
                                    // one are ignored and do not count as processed.
                                    if (theUsername != null && theUsername.Length > 0)
                                    {
                                        theDisplayName = SVUtility.SafeToString(theDisplayName);
                                        theEmail = SVUtility.SafeToString(theEmail);

                                        WFPerformerModel thePerformer = new WFPerformerModel(theProcess.ID, isPoolStr, theUsername,
                                            Guid.Empty,  theEmail,theDisplayName,theUsername);
                                        // Each stored performer gets a fresh ID, so posting the
                                        // same recipient twice stores two rows.
                                        thePerformer.ID = Guid.NewGuid();
                                        performerService.Store(thePerformer);
                                        // Set after any single store, which is enough to skip the
                                        // current-user fallback below.
                                        processed = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Reached when there was no HTTP context, no pool value, no recipient IDs, or no
            // recipient with a login name.
            if (!processed)
            {
                Hashtable options = theContext.Options;
                string ownerName = theContext.CurrentUserName;
                // Blocks on the async lookup through .Result. Only an active account with this
                // exact user name in the process's tenant matches.
                ServiceResponse<List<Object>> response = userService.Get(theContext.Process.TenantId, x => x.UserName == theContext.CurrentUserName  && x.State == UserStates.Active).Result;
                IList personDetails = (IList)response.Result;
                   
                if (personDetails != null && personDetails.Count > 0)
                {
                    // If several accounts match, only the first one returned becomes the
                    // performer.
                    UserModel person = (UserModel)personDetails[0];
                    string FullName = person.DisplayName;
                    string Email = person.Email;
                    string UserName = person.UserName;

                    // Here the performer name comes from the performer definition, not from a
                    // request value as on the form path.
                    WFPerformerModel thePerformer = new WFPerformerModel(theProcess.ID, thePerformerDef.Name, UserName,
                                            Guid.Empty,Email,FullName,UserName);
                    thePerformer.ID = Guid.NewGuid();
                    performerService.Store(thePerformer);
                }
                else
                {
                    logger.LogInformation("GetPerson returned an empty list, so delegating to the select from role implementation.");

                    // Given a null argument string, the role resolver receives the unchanged
                    // context and does all further resolution itself.
                    PerformerResolutionManagerSelectFromRoleImpl theImp = new PerformerResolutionManagerSelectFromRoleImpl(null, performerService, userService, groupService, logFactory, configurationFactoryDefaultImpl);
                    theImp.Process(theContext);
                }
            }
            logger.LogDebug("Existing PerformerResolutionManagerGetFromUserProfileImpl");
            // Returns true on every path, so the result does not tell callers whether any
            // performer was stored.
            return true;
        }

        public List<UserModel> GetPool(PerformerResolutionManagerGetPoolContext theContext)
        {
            // Returns null rather than an empty list, so callers must check for null before
            // iterating.
            return null;
        }

        /// <summary>
        /// Performers are resolved without user input, so there is no markup to render.
        /// </summary>
        public string GetMarkup(PerformerResolutionManagerGetMarkupContext theContext)
        {
            // Returns an empty string rather than null.
            return string.Empty;
        }
    }

}
