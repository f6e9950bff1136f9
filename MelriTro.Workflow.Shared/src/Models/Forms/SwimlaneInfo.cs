namespace MelriTro.Workflow.Shared.Models.Forms
{
    using System;
    using System.Collections.Generic;
    using MelriTro.SharedInfra.Models;
    using MelriTro.SharedInfra.Models.WF;

    public class SwimlaneInfo
    {
        public Guid SwimlaneId { get; set; }                        //used to save to workflow engine
        public string Name { get; set; }                            //used to identify and label the received swimlane
        public string Description { get; set; }                     //same as above
        public List<UserModel> Users { get; set; }                  //resolved workflow users
        public List<UserModel> PoolUsers { get; set; }              //original pool users that can change in repeating controls
        /// <summary>
        /// Starts as an empty list.
        /// </summary>
        public List<UserModel> ExistingPerformers { get; set; } = new List<UserModel>();            //users previously assigned with respect to current repeating control row
        public WFPerformerType SwimlaneType { get; set; }
        public bool IsSystemSwimlane { get; set; }
        public ParticipantResolverResultType ResolverResultType { get; set; }
        /// <summary>
        /// How the swimlane users were resolved.
        /// </summary>
        public string ResolutionType { get; set; }
    }
}
