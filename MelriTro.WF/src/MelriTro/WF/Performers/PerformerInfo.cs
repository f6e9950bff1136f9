using System.Collections.Generic;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Models;
using Microsoft.Extensions.Logging;
using MelriTro.SharedInfra.IServices;
using MelriTro.Workflow.Shared.Models;
using MelriTro.WF.Models;
using MelriTro.Workflow.Shared;


namespace MelriTro.WF.Performers
{
	/// <summary>
	/// Class to hold the most up to date performer information in the runtime/worker.
	/// </summary>
	public class PerformerInfo
	{
		/// <summary>
		/// Performer name.
		/// </summary>
		string performerDefName = null;

		/// <summary>
		/// User name and logon name pairs.
		/// </summary>
		List<ActorInfo> actorInfos = null;

		/// <summary>
		/// Site-level actors, held apart from actorInfos; the constructor takes them fourth, after
		/// the performer type, not beside the other actor list.
		/// </summary>
		List<ActorInfo> siteActorInfos = null;

		/// <summary>
		/// Performer type.
		/// </summary>
		WFPerformerType performerType;

		List<ActorInfo> assignedUsers;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="thePerformerDefName">Performer name</param>
		/// <param name="theActorInfos">Actor name and logon name pairs.</param>
		/// <param name="thePerformerType">A <see cref="WFPerformerType"/> type.</param>
		/// <param name="theAssignedUsers">Actors who are assigned to this performer.</param>
		internal PerformerInfo(string thePerformerDefName, List<ActorInfo> theActorInfos, WFPerformerType thePerformerType, List<ActorInfo> theSiteActorInfos, List<ActorInfo> theAssignedUsers)
		{
			// All arguments are stored as given without null checks; the three lists are shared
			// with the caller, not copied.
			performerDefName = thePerformerDefName;
			actorInfos = theActorInfos;
			performerType = thePerformerType;
			siteActorInfos = theSiteActorInfos;
			this.assignedUsers = theAssignedUsers;
		}

		internal string PerformerDefName
		{
			get
			{
				return performerDefName;
			}
		}

		/// <summary>
		/// May be null when the creator passed null; no empty list is substituted.
		/// </summary>
		internal List<ActorInfo> AssignedUsers
		{
			get { return assignedUsers; }
		}

		internal List<ActorInfo> ActorInfos
		{
			get
			{
				return actorInfos;
			}
		}

		internal WFPerformerType PerformerType
		{
			get
			{
				return performerType;
			}
		}

		internal List<ActorInfo> SiteActorInfos
		{
			get
			{
				return siteActorInfos;
			}
		}
	}
}
