using System.Collections.Generic;
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using MelriTro.Workflow.Shared.Models;
using MelriTro.Workflow.Shared;
using MelriTro.WF.Models;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.FR;
using Newtonsoft.Json;

namespace MelriTro.WF.Performers
{
	/// <summary>
	/// Class to hold information about an expected performer. The runtime or worker instance manager will fill more information about the performer.
	/// </summary>
	public class PerformerDefInfo
	{
		/// <summary>
		/// Fields are set only by the constructor; no member changes them afterwards.
		/// </summary>
		private string performerDefName = null;
		private List<ActorInfo> actorInfos = null;
		private WFPerformerType performerType;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="thePerformerDefName">Performer name</param>
		/// <param name="theActorInfos">Actor name and logon name pairs.</param>
		/// <param name="thePerformerType">A <see cref="WFPerformerType"/> type.</param>
		public PerformerDefInfo(string thePerformerDefName, List<ActorInfo> theActorInfos, WFPerformerType thePerformerType)
		{
			performerDefName = thePerformerDefName;
			// The list reference is stored as given, so later changes the caller makes to it show
			// through ActorInfos; it may also be null, as nothing checks it.
			actorInfos = theActorInfos;
			performerType = thePerformerType;
		}

		internal string PerformerDefName
		{
			get
			{
				return performerDefName;
			}
		}

		/// <summary>
		/// Returns the stored list itself, so callers that modify it change this definition.
		/// </summary>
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
	}
}
