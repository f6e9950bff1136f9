/*
 * Turns the performers of a workflow swimlane into stored performer records for a process, and
 * lists candidate users for reassignment. Process first reads recipients posted in the current web
 * request's form. Their field names are keyed by the performer definition ID and the process
 * definition ID, and any recipient the swimlane lacks is stored. Only if that stores nobody does
 * it fall back to the user of a person definition or to the users of the application role named in
 * the constructor arguments. GetPool uses the same role to build a pool, leaving out users already
 * acting on open assignments for the same activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Web;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MelriTro.SharedInfra.IServices;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared.Exceptions;
using MelriTro.Workflow.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;

namespace MelriTro.WF
{
    /// <summary>
    /// Implements the performer-resolution contract for swimlanes backed by an application role;
    /// ProcessForPersonType, used for person definitions, is inherited from the base class.
    /// </summary>
    public class PerformerResolutionManagerApplicationRoleImpl : PerformerResolutionManagerCommon, IPerformerResolutionManager
    {
        /// <summary>
        /// Role name parsed from the applicationrole constructor argument and used by both Process
        /// and GetPool; it is null when the argument is absent, since a Hashtable lookup of a
        /// missing key yields null.
        /// </summary>
        private string roleName;

        private readonly IUserService userService = null;
        private readonly IGroupService groupService = null;
        private readonly IPerformerService performerService = null;
        private readonly ILogger<PerformerResolutionManagerSiteGroupImpl> logger = null;

        public PerformerResolutionManagerApplicationRoleImpl(string args, IUserService userService, IGroupService groupService, IPerformerService performerService, ILoggerFactory logFactory) : base(groupService, userService, logFactory)
        {
            this.userService = userService;
            this.groupService = groupService;
            this.performerService = performerService;
            logger = new Logger<PerformerResolutionManagerSiteGroupImpl>(logFactory);

            // Only the applicationrole entry of the parsed argument table is used by this class.
            Hashtable theArguements = Utils.ParseArguments(args);
            roleName = (string)theArguements["applicationrole"];
        }

        /// <summary>
        /// Contributes no markup: the result is always an empty string.
        /// </summary>
        public string GetMarkup(PerformerResolutionManagerGetMarkupContext theContext)
        {
            string theRetValue = string.Empty;
            try
            {
                return theRetValue;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Does no work and always reports success.
        /// </summary>
        public bool Execute(PerformerResolutionManagerProcessContext theContext)
        {
            return true;
        }

        /// <summary>
        /// Returns true whenever it completes; errors surface only as exceptions.
        /// </summary>
        public bool Process(PerformerResolutionManagerProcessContext theContext)
        {
            logger.LogDebug("Entering : Process(PerformerResolutionManagerProcessContext theContext) ");


            Hashtable theOptions = theContext.Options;
            bool foundPerformersFromContext = false;
            WFProcessModel theProcess = theContext.Process;
            WFPerformerDefModel thePerformerDefModel = theContext.PerformerDefModel;
            WFProcDefModel theProcDefModel = theProcess.WFProcDefModel;
            // Posted recipients are read only when a web request is present; otherwise control
            // goes straight to the fallback below.
            if (HttpContext.Current != null)
            {
                logger.LogInformation("In a Web context.");
                // Check for form submission first

                HttpRequest theRequest = HttpContext.Current.Request;
                Guid theProcDefId = theProcDefModel.ID;
                Guid theThingId = thePerformerDefModel.ID;
                string theListGuidName = theThingId.ToString();
                // The field name is suffixed with the performer definition ID, then the process
                // definition ID, as in Performer_{defId}_{procDefId}; its value is the swimlane
                // name chosen on the form and is used as the performer name for every posted
                // recipient.
                string formSwimlaneName = theRequest["Performer_" + theListGuidName + "_" + theProcDefId.ToString()];
                if (formSwimlaneName != null && formSwimlaneName.Length > 0)
                {
                    string[] checkAssignedToIds;
                    // Form.GetValues returns every value posted under one name, so several
                    // recipients can be submitted for a single swimlane.
                    checkAssignedToIds = theRequest.Form.GetValues("RecipientId_" + theListGuidName.ToString() + "_" + theProcDefId.ToString());
                    if (checkAssignedToIds != null && checkAssignedToIds.Length > 0 && theProcess != null)
                    {
                        foreach (string thisAssignedToId in checkAssignedToIds)
                        {
                            if (thisAssignedToId.Length > 0)
                            {
                                string theDisplayName = null;
                                string theName = null;
                                string theEmail = null;
                                string[] checkAssignedToInfo;
                                // Each recipient's details are read from fields named by recipient
                                // ID, performer definition ID and process definition ID; only the
                                // first value of each field is used, and a missing field leaves
                                // that detail null.
                                checkAssignedToInfo = theRequest.Form.GetValues("RecipientFullName_" + thisAssignedToId.ToString() + "_" + theListGuidName + "_" + theProcDefId.ToString());
                                if (checkAssignedToInfo != null && checkAssignedToInfo.Length > 0)
                                {
                                    theDisplayName = checkAssignedToInfo[0];
                                }
                                checkAssignedToInfo = theRequest.Form.GetValues("RecipientLoginName_" + thisAssignedToId.ToString() + "_" + theListGuidName + "_" + theProcDefId.ToString());
                                if (checkAssignedToInfo != null && checkAssignedToInfo.Length > 0)
                                {
                                    theName = checkAssignedToInfo[0];
                                }
                                checkAssignedToInfo = theRequest.Form.GetValues("RecipientEmail_" + thisAssignedToId.ToString() + "_" + theListGuidName + "_" + theProcDefId.ToString());
                                if (checkAssignedToInfo != null && checkAssignedToInfo.Length > 0)
                                {
                                    theEmail = checkAssignedToInfo[0];
                                }
                                // The login name is the performer key, so a recipient without one
                                // is skipped even if a display name or email was posted.
                                if (theName != null && theName.Length > 0)
                                {
                                    logger.LogInformation("About to check existence of user in swimlane.");
                                    if (logger.IsEnabled(LogLevel.Debug))
                                    {
                                        logger.LogDebug("Swimlane: {0}", formSwimlaneName);
                                        logger.LogDebug("Process ID: {0}", theProcess.ID);
                                        logger.LogDebug("Key: {0}", theName);
                                    }
                                    // Skips recipients already stored under this swimlane name and
                                    // key for this process, so resubmitting the form does not
                                    // create duplicates.
                                    var theUsersForPerformer =
                                        performerService.QueryByPerformerNameAndKey(formSwimlaneName, theName, theProcess.ID);

                                    if (theUsersForPerformer == null || theUsersForPerformer.Count() == 0)
                                    {
                                        logger.LogInformation("User in swimlane does not exist.  About to store.");

                                        // Do not permit nulls for the display name or email, they are not nullable.
                                        theDisplayName = string.IsNullOrEmpty(theDisplayName) ? "" : theDisplayName.Trim();
                                        theEmail = string.IsNullOrEmpty(theEmail) ? "" : theEmail.Trim();
                                        // Posted recipients have no known user ID, so Guid.Empty
                                        // is stored; the login name is passed both as the key and
                                        // as the final constructor argument.
                                        WFPerformerModel newPerformer = new WFPerformerModel(theProcess.ID, formSwimlaneName, theName, Guid.Empty, theEmail, theDisplayName, theName) { ID = Guid.NewGuid() };
                                        performerService.Store(newPerformer);
                                        // The flag is set only when a record is actually stored;
                                        // if every posted recipient already existed, the fallback
                                        // below still runs.
                                        foundPerformersFromContext = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (!foundPerformersFromContext)
            {
                string currentUser = theContext.CurrentUserName;

                try
                {
                    List<UsersForRoleModel> theUsersForRole = new List<UsersForRoleModel>();
                    // Person definitions resolve their configured UserID through the inherited
                    // helper; every other type is treated as the application role.
                    if (thePerformerDefModel.Type == WFPerformerType.Person) //person
                    {
                        theUsersForRole = ProcessForPersonType(thePerformerDefModel.UserID);
                    }
                    else // role
                    {
                        // The async role lookup runs on the thread pool and is blocked on through
                        // Result so this synchronous method can use it; a faulted task surfaces as
                        // an AggregateException.
                        var ienu = Task.Run(async () =>
                        {
                            return await userService.GetUsersForRole(roleName);
                        });
                        ServiceResponse<List<UsersForRoleModel>> result = ienu.Result;
                        // A failure response becomes a WorkflowException carrying the service's
                        // errors.
                        if (result != null && result.ResponseStatus == ResponseStatus.Failure)
                        {
                            throw new WorkflowException(result.Errors);
                        }
                        List<UsersForRoleModel> res = result.Result;

                        // Builds new models that copy only the ID, first and last name, user name
                        // and email of each role member.
                        foreach (UsersForRoleModel e in res)
                        {
                            UsersForRoleModel m = new UsersForRoleModel();

                            m.UserId = e.UserId;
                            m.FirstName = e.FirstName;
                            m.LastName = e.LastName;
                            m.UserName = e.UserName;
                            m.Email = e.Email;

                            theUsersForRole.Add(m);
                        }

                        // Sorting by UserName makes the performers below get stored in a
                        // predictable order.
                        theUsersForRole.Sort(
                            delegate (UsersForRoleModel x, UsersForRoleModel y)
                            {
                                return x.UserName.CompareTo(y.UserName);
                            }
                       );
                        // Filter out the current user if they don't want to include themselves.
                        string includeSelf = theOptions["IncludeSelf"] != null ? theOptions["IncludeSelf"].ToString() : "true";
                        bool includeSelfAffirmative = SVUtility.IsAffirmative(includeSelf);
                        if (!includeSelfAffirmative)
                        {
                            theUsersForRole.RemoveAll(delegate (UsersForRoleModel x)
                            {
                                return (x.UserName == currentUser);
                            });
                        }
                        if (thePerformerDefModel.Type == WFPerformerType.Person)
                        {
                            int i = 0;
                            if (theUsersForRole != null && theUsersForRole.Count > i)
                            {
                                UsersForRoleModel l = theUsersForRole[i];
                                theUsersForRole.Clear();
                                theUsersForRole.Add(l);
                            }
                        }
                    }

                    if (theUsersForRole != null && theUsersForRole.Count > 0)
                    {
                        for (int i = 0; i < theUsersForRole.Count; i++)
                        {
                            UsersForRoleModel thisUser = theUsersForRole[i];
                            logger.LogInformation("About to check existence of user in swimlane.");
                            string key = thisUser.UserName;
                            if (logger.IsEnabled(LogLevel.Debug))
                            {
                                logger.LogDebug("Swimlane: {0}", thePerformerDefModel.Name);
                                logger.LogDebug("Process ID: {0}", theProcess.ID);
                                logger.LogDebug("Key: {0}", key);

                            }
                            // The same duplicate check as the form path, but keyed by the
                            // definition's own Name instead of a posted swimlane name.
                            IEnumerable<WFPerformerModel> theUsersForPerformer =
                                performerService.QueryByPerformerNameAndKey(thePerformerDefModel.Name, key, theProcess.ID);
                            if (theUsersForPerformer == null || theUsersForPerformer.Count() == 0)
                            {
                                logger.LogInformation("User in swimlane does not exist.  About to store.");
                                string displayName = thisUser.DisplayName;
                                string email = thisUser.Email;
                                // Unlike posted recipients, role members are stored with their
                                // real UserId.
                                WFPerformerModel newPerformer = new WFPerformerModel(theProcess.ID, thePerformerDefModel.Name, key, thisUser.UserId, email, displayName, key) { ID = Guid.NewGuid() };
                                performerService.Store(newPerformer);
                                foundPerformersFromContext = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // log AND throw
                    logger.LogError("Exception thrown: {0}", ex.ToString());
                    // A bare throw keeps the original stack trace after the error has been logged.
                    throw;
                }
            }

            logger.LogDebug("Exiting : Process(PerformerResolutionManagerProcessContext theContext) ");
            return true;
        }
        /// <summary>
        /// Builds the candidate pool for an assignment. The activity and performer definitions come
        /// from the context when supplied and are otherwise looked up in the process definition.
        /// The result is empty when the performer definitions, the activity or the matching
        /// performer definition is not found, or when RoleID is null.
        /// </summary>
        public List<UserModel> GetPool(PerformerResolutionManagerGetPoolContext PoolContext)
        {
            WFPerformerType type = WFPerformerType.PersonFromRole;

            List<UserModel> usermodel = new List<UserModel>();
            var theProcess = PoolContext.Process;
            var theAssignment = PoolContext.Assignment;
            WFProcDefModel procDefModel = theProcess.WFProcDefModel;

            var procDefVersions = PoolContext.WFPerformerDef;
            if (procDefVersions != null)
            {
                var theActivityDef = PoolContext.ActivityDefModel;
                if (theActivityDef == null)
                {
                    // Falls back to the activity definition of this process definition whose
                    // InternalTag matches the assignment's.
                    theActivityDef =
                    procDefModel.WFActivityDef.Where(
                        x => x.ProcDefID == procDefModel.ID && x.InternalTag == theAssignment.InternalTag).FirstOrDefault();
                }
                if (theActivityDef != null)
                {
                    // Get the WFPerformerDefModel object associated with this WFAssignmentModel object by examining the Performer
                    // property of the WFActivityDefModel object bound to this WFAssignmentObject.
                    var theWFPerformerDefinition = PoolContext.PerformerDefModel;
                    if (theWFPerformerDefinition == null)
                    {
                        // The performer definition is matched by name against the activity's
                        // Performer property, within the same process definition.
                        theWFPerformerDefinition = procDefVersions.Where(x => x.Name == theActivityDef.Performer && x.ProcDefID == procDefModel.ID).FirstOrDefault();
                    }
                    if (theWFPerformerDefinition != null && theWFPerformerDefinition.ID != null)
                    {
                        type = theWFPerformerDefinition.Type;

                        if (theWFPerformerDefinition.RoleID != null)
                        {
                            // Members come from the role named in the constructor arguments; the
                            // definition's RoleID only decides whether the lookup happens.
                            var ienu = Task.Run(async () =>
                            {
                                return await userService.GetUsersForRole(roleName);
                            });
                            ServiceResponse<List<UsersForRoleModel>> Result = ienu.Result;
                            if (Result != null && Result.ResponseStatus == ResponseStatus.Failure)
                            {
                                throw new WorkflowException(Result.Errors);
                            }
                            List<UsersForRoleModel> userList = Result.Result;
                            // Collects the actors of this process's assignments that share the
                            // activity's InternalTag and are still To_be_Handled or
                            // Handled_Complete_Pending.
                            IEnumerable<string> assignActor = theProcess.WFAssignment.Where(x => x.ProcessId == theProcess.ID
                                                                                        && x.InternalTag == theAssignment.InternalTag
                                                                                        && (x.Status == WFAssignmentState.To_be_Handled
                                                                                        || x.Status == WFAssignmentState.Handled_Complete_Pending)).Select(x => x.Actor);
                            // Those actors are left out of the pool; for example, role [ann, bob,
                            // cy] with bob on a pending assignment yields ann and cy. assignActor
                            // is a deferred query, so it is evaluated again for each user checked.
                            userList.RemoveAll(x => assignActor.Contains(x.UserName));
                            foreach (UsersForRoleModel rolemodel in userList)
                            {
                                UserModel usrmodel = new UserModel { UserId = rolemodel.UserId, UserName = rolemodel.UserName, FirstName = rolemodel.FirstName, LastName = rolemodel.LastName, Email = rolemodel.Email };

                                usermodel.Add(usrmodel);
                            }
                        }
                    }
                }
                else if (theAssignment != null)
                {
                    // No activity definition was found, so only a debug message is logged and the
                    // empty pool is returned.
                    logger.LogDebug("WFActivityDefModel for WFAssignment '" + theAssignment.ID.ToString() + "' could not be found.  Internal error.");
                }
                else
                {
                    logger.LogDebug("WFActivityDefModel for null WFAssignment could not be found.  Internal error.");
                }
            }
            return usermodel;
        }
    }

}
