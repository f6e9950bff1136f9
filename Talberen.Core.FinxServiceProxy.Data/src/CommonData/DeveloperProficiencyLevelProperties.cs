namespace Talberen.Core.FinxServiceProxy.Data.CommonData
{
    /// <summary>
    /// This class is used to provide developer proficiency properties for all tenant users.
    /// </summary>
    public class DeveloperProficiencyLevelProperties
    {
        /// <summary>
        /// Maximum tables allowed for all tenant users
        /// </summary>
        public int MaximumTablesAllowed { get; set; }

        /// <summary>
        /// cluster/pool join allowed or not
        /// </summary>
        public bool ClusterPoolJoinsAllowed { get; set; }

        /// <summary>
        /// Join creation and deletion is under development proficiency level or not
        /// </summary>
        public bool EnableJoinsCreationAndDeletion { get; set; }

        /// <summary>
        /// manual mismatch join is under development proficiency level or not
        /// </summary>
        public bool EnableManualMismatchJoins { get; set; }

        /// <summary>
        /// Left outer join is under development proficiency level or not
        /// </summary>
        public bool EnableLeftOuterJoin { get; set; }

        /// <summary>
        /// Query on Infoset allowed or not.
        /// </summary>
        public bool EnableQueryOnInfoset { get; set; }
    }
}
