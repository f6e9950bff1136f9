/*
 * Resolves the performers for a workflow step and stores each one as a performer record. Process
 * first looks in the current web request for recipients posted for the performer definition and
 * stores one record per recipient that has a login name. Only when none is stored does it take the
 * members of the group named by the performer definition's role, narrow them with
 * FilterUsersByLeastBusy and store one chosen at random. Each user row is an object array of id,
 * display name, login name and email, and both methods rely on those positions.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Exceptions;
using MelriTro.DAL;
using System.Collections.Generic;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Services;
using MelriTro.Workflow;
using System.Linq;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.IServices;

namespace MelriTro.WF
{
    public class PerformerResolutionManagerSelectRandomImpl : PerformerResolutionManagerCommon, IPerformerResolutionManager
    {
        /// <summary>
        /// One generator is shared by all instances, so calls made close together draw from the
        /// same sequence rather than each creating a new generator.
        /// </summary>
        static private System.Random RANDOM = new System.Random();
		private readonly IGroupService groupService						        = null;
		private readonly ILogger<PerformerResolutionManagerSelectRandomImpl> logger   = null;
		private readonly IPerformerService performerService						= null;
		private readonly IAssignmentService assignService						= null;

		public PerformerResolutionManagerSelectRandomImpl( IUserService userService, IGroupService groupService, IPerformerService performerService, IAssignmentService assignService, ILoggerFactory logFactory)
			: base(groupService, userService, logFactory)
        {
			this.groupService	         = groupService;
			this.performerService = performerService;
			this.assignService = assignService;
			logger               = new Logger<PerformerResolutionManagerSelectRandomImpl>(logFactory);
		}

        /// <summary>
        /// The result is true on every path, whether or not a performer was stored; retVal only
        /// chooses between the request path and the group path.
        /// </summary>
        public bool Process(PerformerResolutionManagerProcessContext theContext)
        {
			logger.LogDebug("Entering PerformerResolutionManagerSelectRandomImpl"); // for debugging only
			bool retVal = false;
            WFProcessModel process = theContext.Process;
            WFProcDefModel procDef = process.WFProcDefModel;
            WFPerformerDefModel performerDef = theContext.PerformerDefModel;

			// First, see if the current request has recipients posted for the performer def.
			if (System.Web.HttpContext.Current != null)
			{
                var currentRequest = System.Web.HttpContext.Current.Request;
                Guid teamSpaceId = procDef.ID;
                Guid defSpaceId = procDef.ID;
                string defSpaceIdGuidStr = defSpaceId.ToString();

				string thePerformerDefName;
				// The performer definition name comes from a posted field; if it is missing or
				// empty, nothing is read from the form and the group path runs.
				thePerformerDefName = currentRequest["Performer_" + defSpaceIdGuidStr + "_" + procDef.ID.ToString()];
				if (thePerformerDefName != null && thePerformerDefName.Length > 0)
				{
					// GetValues returns every value posted under the key, so several recipients
					// can be stored in one call.
					string[] recIds = currentRequest.Form.GetValues("RecipientId_" + defSpaceIdGuidStr+ "_" + teamSpaceId.ToString());
					if (recIds != null && recIds.Length > 0)
					{
						if (process != null)
						{
							foreach (string rid in recIds)
							{
								string recId = rid;
								if (recId.Length > 0)
								{
									string fullName = null;
									string loginName = null;
									string email = null;
									// Each recipient's details are read from fields keyed by its
									// id, and only the first posted value of each field is used.
									string[] temp = currentRequest.Form.GetValues("RecipientFullName_" + recId.ToString() + "_" + defSpaceIdGuidStr+ "_" + teamSpaceId.ToString());
									if (temp != null && temp.Length > 0)
									{
										fullName = temp[0];
									}
									temp = currentRequest.Form.GetValues("RecipientLoginName_" + recId.ToString() + "_" + defSpaceIdGuidStr+"_"+ teamSpaceId.ToString());
									if (temp != null && temp.Length > 0)
									{
										loginName = temp[0];
									}
									temp = currentRequest.Form.GetValues("RecipientEmail_" + recId.ToString() + "_" + defSpaceIdGuidStr+"_"+ teamSpaceId.ToString());
									if (temp != null && temp.Length > 0)
									{
										email = temp[0];
									}
									// A recipient without a login name is skipped; for the others,
									// SafeToString turns missing names and emails into strings,
									// and the recipient id must parse as a Guid or the constructor
									// throws.
									if ((loginName != null) && (loginName.Length > 0))
									{
										fullName = SVUtility.SafeToString(fullName);
										email = SVUtility.SafeToString(email);
										WFPerformerModel performerModel = new WFPerformerModel(process.ID, thePerformerDefName, loginName, new Guid(recId), email, fullName, loginName);
										performerModel.ID = Guid.NewGuid();
										performerService.Store(performerModel);
										retVal = true;
									}
								}
							}
						}
					}
				}
			}
            // else, go ahead and pick a user from the group.
            if (!retVal)
            {
                var options = theContext.Options;
                string currentUserName = theContext.CurrentUserName;
                IList users = null;
				// The async group calls are waited on synchronously. If no group is found, users
				// stays null and no performer is stored.
				var groupResponse = groupService.GetByName(performerDef.RoleID, true).Result;
				if (groupResponse.Result != null)
					users = groupService.GetUsersInGroup(groupResponse.Result.GroupId).Result.Result?.Select(u => (IList)new object[] { u.UserId, u.DisplayName, u.UserName, u.Email }).ToList();
				if (users != null && users.Count > 0)
				{
					// A missing IncludeSelf option counts as "true", so the current user stays
					// eligible unless the option says otherwise.
					string includeSelfString = options["IncludeSelf"] != null ? options["IncludeSelf"].ToString() : "true";
					bool includeSelf = SVUtility.IsAffirmative(includeSelfString);
					users = FilterUsersByLeastBusy(users, includeSelf, theContext.CurrentUserName, process.DefName);
					// Next(n) returns a value from 0 to n minus 1; with three remaining users the
					// index is 0, 1 or 2.
					int userIndex = RANDOM.Next(users.Count);
					var chosen_User = (IList)users[userIndex];
					string chosen_UserDisplayName = (string)chosen_User[1];
					string chosen_UserLoginName = (string)chosen_User[2];
					string chosen_UserEmail = (string)chosen_User[3];
					WFPerformerModel performerModel = new WFPerformerModel(process.ID,
																		   performerDef.Name,
																		   chosen_UserLoginName,
																		   new Guid(),
																		   chosen_UserEmail,
																		   chosen_UserDisplayName,
																		   chosen_UserLoginName);
					performerModel.ID = Guid.NewGuid();
					performerService.Store(performerModel);
				}
            }
			logger.LogDebug("Existing PerformerResolutionManagerSelectRandomImpl"); // for debugging only
			return true;
        }

        private IList FilterUsersByLeastBusy(IList users, bool includeSelf, string theCurrentUserName, string processDefinitionName)
        {
            IList filteredUsers = new ArrayList();
            int leastOutstandingAssignmentCount = int.MaxValue;

            foreach (IList user in users)
            {
                // The current user is matched by login name and left out only when includeSelf is
                // false.
                if (!includeSelf
                    && theCurrentUserName == (string)user[2])
                    continue;

                string theUserName = (string)user[2];
                int numOutstandingAssignments = 0;
                // Rows sharing the lowest count are kept: an equal count adds a tie, and a smaller
                // one clears the list and starts again. With counts 3, 1, 1 for A, B, C the list
                // goes [A], then [B], then [B, C].
                if (numOutstandingAssignments == leastOutstandingAssignmentCount)
                {
                    filteredUsers.Add(user);
                }
                else if (numOutstandingAssignments < leastOutstandingAssignmentCount)
                {
                    leastOutstandingAssignmentCount = numOutstandingAssignments;
                    filteredUsers.Clear();
                    filteredUsers.Add(user);
                }
            }

            return filteredUsers;
        }

		/// <summary>
		/// Not implemented for this implementation
		/// </summary>
		/// <param name="theContext"></param>
		/// <returns></returns>
		public List<UserModel> GetPool(PerformerResolutionManagerGetPoolContext theContext)
		{
			return null;
		}

		/// <summary>
		/// Performers are resolved without user input, so there is no markup to render.
		/// </summary>
		public string GetMarkup(PerformerResolutionManagerGetMarkupContext theContext)
		{
			return string.Empty;
		}
	}
}
