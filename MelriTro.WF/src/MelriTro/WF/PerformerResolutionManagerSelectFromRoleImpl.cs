/*
 * Resolves workflow performers and candidate user pools from user and group lookups. Process
 * stores a performer record directly for person-type definitions other than "Originator" and
 * "ProcessOwner", and hands every other definition to the base class. GetPool finds the activity
 * and performer definitions, either from the context or by matching them against the process
 * definition. It then loads the members of the performer's RoleID group in the context's teamspace
 * and removes users who already hold the assignment. GetUserList returns that same group
 * membership unfiltered. Each asynchronous service call is wrapped in Task.Run and blocked on
 * through Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Services;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Exceptions;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.IServices;

namespace MelriTro.WF
{
	public class PerformerResolutionManagerSelectFromRoleImpl : PerformerResolutionManagerListCommon, IPerformerResolutionManager
	{
		private readonly IUserService userService = null;
		private readonly ILogger<PerformerResolutionManagerSelectFromRoleImpl> logger = null;
		private readonly IPerformerService performerService = null;
		private readonly IGroupService groupService = null;

		public PerformerResolutionManagerSelectFromRoleImpl(string theArguments, IPerformerService performerService,
											    IUserService userService, IGroupService groupService, ILoggerFactory loggerFactory,
												ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl)
			: base(performerService, groupService, userService, configurationFactoryDefaultImpl, loggerFactory)
		{
			this.performerService = performerService;
			this.userService = userService;
			this.groupService = groupService;
			logger = new Logger<PerformerResolutionManagerSelectFromRoleImpl>(loggerFactory);
		}

		/// <summary>
		/// The common call that either returns a defined user.
		/// </summary>
		/// <returns></returns>
		public override bool Process(PerformerResolutionManagerProcessContext theContext)
		{
			logger.LogDebug("Entering PerformerResolutionManagerSelectFromRoleImpl: Process() "); // for debugging only to the File ILogger
			bool retVal = true;
			WFPerformerDefModel performerDefModel = theContext.PerformerDefModel;
			WFProcessModel process = theContext.Process;

			// Only named person performers are resolved here; "Originator", "ProcessOwner" and all
			// non-person types fall through to base.Process.
			if (performerDefModel.Type == WFPerformerType.Person &&
				performerDefModel.Name != "Originator" &&
				performerDefModel.Name != "ProcessOwner")
			{
				logger.LogInformation("Type is user.  Processing here.");
				WFPerformerModel performerModel = null;
				string theHardcodedUser = performerDefModel.UserID;
				// Blocking on Result makes the lookup synchronous, and any exception thrown inside
				// the task surfaces wrapped in an AggregateException.
				var userTask = Task.Run(async () => { return await userService.GetByName(theHardcodedUser); });
				var userServiceResponse = userTask.Result;

				if (userServiceResponse != null)
				{
					// A FAILED status is turned into a WorkflowException that carries the
					// service's error list.
					if (userServiceResponse.ResponseStatus == ResponseStatus.FAILED)
					{
						throw new WorkflowException(userServiceResponse.Errors);
					}
				}
				var theUser = userServiceResponse.Result;

				// The definition's UserID fills two constructor arguments, and the display details
				// come from the looked-up user. A fresh Guid gives each call its own record ID.
				performerModel = new WFPerformerModel(process.ID, performerDefModel.Name,
													  performerDefModel.UserID, theUser.UserId,
													  theUser.Email, theUser.DisplayName,
													  performerDefModel.UserID)
				{ ID = Guid.NewGuid() };
				performerService.Store(performerModel);

			} else
			{
				retVal = base.Process(theContext);
			}
			logger.LogDebug("Entering PerformerResolutionManagerSelectFromRoleImpl: Process() "); // for debugging only to the File ILogger

			// The direct path always returns true; the delegated path returns whatever the base
			// class decides.
			return retVal;
		}

		public override List<UserModel> GetPool(PerformerResolutionManagerGetPoolContext PoolContext)
		{
			WFPerformerType defaultPerformerType = default(WFPerformerType);
			List<UserModel>  retVal              = new List<UserModel>();

			WFProcessModel    theProcess    = PoolContext.Process;
			WFAssignmentModel theAssignment = PoolContext.Assignment;
			WFProcDefModel    procDefModel  = theProcess.WFProcDefModel;

			var performerDefs = PoolContext.WFPerformerDef;
			// Without performer definitions the method returns an empty pool.
			if (performerDefs != null)
			{
				WFActivityDefModel theActivityDef = PoolContext.ActivityDefModel;
				if (theActivityDef == null)
				{
					// Fallback: the activity definition is the first one with this process
					// definition's ID and the assignment's InternalTag.
					theActivityDef = procDefModel.WFActivityDef.Where(x => x.ProcDefID == procDefModel.ID
																		 && x.InternalTag == theAssignment.InternalTag)
																		.FirstOrDefault();
				}
				if (theActivityDef != null)
				{
					WFPerformerDefModel performerDef = PoolContext.PerformerDefModel;
					if (performerDef == null)
					{
						// Fallback: the performer definition is matched by the activity's
						// Performer name within the same process definition.
						performerDef = performerDefs.Where(x => x.Name == theActivityDef.Performer && x.ProcDefID == procDefModel.ID).FirstOrDefault();
					}
					// The group lookup runs only when a performer definition was found; otherwise
					// the pool stays empty.
					if (performerDef?.ID != null)
					{
						defaultPerformerType = performerDef.Type;

						// A definition without a RoleID has no group to draw from, so the result
						// stays empty.
						if (performerDef.RoleID != null)
						{
							var usersInGroupTask = Task.Run(async () => { return await groupService.GetUserInGroupByNameAndTeamspace(performerDef.RoleID, PoolContext.TeamspaceId); });
							var usersInGroupResponse = usersInGroupTask.Result;

							if (usersInGroupResponse != null)
							{
								// A FAILED group lookup aborts pool building with a
								// WorkflowException.
								if (usersInGroupResponse.ResponseStatus == ResponseStatus.FAILED)
								{
									throw new WorkflowException(usersInGroupResponse.Errors);
								}
							}
							var usersInGroup = usersInGroupResponse.Result;

							// With no assignment, actors of every Assigned or Delegated assignment
							// on this activity are excluded. With an assignment, only its actor is
							// excluded. For example, group {a, b, c} with b assigned gives the
							// pool {a, c}.
							if (PoolContext.Assignment == null)
							{
								var assignActor = theProcess.WFAssignment
															.Where(x => x.ProcessId == theProcess.ID &&
																	   x.InternalTag == theActivityDef.InternalTag
																	   && (x.Status == WFAssignmentState.Assigned
																		  || x.Status == WFAssignmentState.Delegated))
															.Select(x => x.Actor);

								// The assignActor query is deferred, so it is re-run for each user
								// that RemoveAll tests. Matching is by UserName.
								usersInGroup.RemoveAll(x => assignActor.Contains(x.UserName));
							} else
							{
								usersInGroup.RemoveAll(x => x.UserName == PoolContext.Assignment.Actor); //for execution the add user to the pool is based on assignment actor
							}

							foreach (var user in usersInGroup)
							{
								// Only the ID, name and email fields are copied into the pool
								// entries; DisplayName is left unset here.
								UserModel addUser = new UserModel
								{
									UserId = user.UserId,
									UserName = user.UserName,
									FirstName = user.FirstName,
									LastName = user.LastName,
									Email = user.Email
								};
								retVal.Add(addUser);
							}
						}
					}
				} else
				{
					// A missing activity definition is only logged, and the caller receives an
					// empty list.
					if (theAssignment != null)
					{
						logger.LogDebug("WFActivityDefModel for WFAssignment '" + theAssignment.ID.ToString() + "' could not be found.  Internal error.");
					} else
					{
						logger.LogDebug("WFActivityDefModel for null WFAssignment could not be found.  Internal error.");
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Gets the user list
		/// </summary>
		/// <param name="theContext"></param>
		/// <returns></returns>
		public override List<UserModel> GetUserList(PerformerResolutionManagerGetMarkupContext theContext)
		{
			List<UserModel> theUsers = new List<UserModel>();

			WFPerformerDefModel thePerformer = theContext.PerformerDefModel;

			// Unlike GetPool, this takes the service's Result straight away with no status check.
			// It also excludes no current actors, so every group member is listed.
			var usersInGroupTask = Task.Run(async () => { return await groupService.GetUserInGroupByNameAndTeamspace(thePerformer.RoleID, theContext.TeamspaceId); });
			var usersInGroup = usersInGroupTask.Result.Result;

			foreach (var user in usersInGroup)
			{
				// DisplayName is copied here as well, because this list is used for display
				// markup.
				UserModel newuser = new UserModel();
				newuser.UserId = user.UserId;
				newuser.DisplayName = user.DisplayName;
				newuser.FirstName = user.FirstName;
				newuser.LastName = user.LastName;
				newuser.UserName = user.UserName;
				newuser.Email = user.Email;
				theUsers.Add(newuser);
			}
			return theUsers;
		}
	}
}
