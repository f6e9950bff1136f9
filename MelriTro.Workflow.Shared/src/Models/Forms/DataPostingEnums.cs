namespace MelriTro.Workflow.Shared.Models.Forms
{
    /// <summary>
    /// The type of parameter mapping target control
    /// </summary>
    public enum WFControlType
    {
        /// <summary>
        /// Zero is None, the default for an unset mapping target.
        /// </summary>
        None = 0,
        WorkflowParticipant = 1,
        WorkflowHistory = 2
    }

    /// <summary>
    /// Ordered by resolution attempt: Original first, then Pool, then Fallback.
    /// </summary>
    public enum ParticipantResolverResultType
    {
        /// <summary>
        /// Assigned Performer is the original one
        /// </summary>
        Original = 0,

        /// <summary>
        /// Original one won't work
        /// Pulling one assignment from Pool
        /// </summary>
        Pool = 1,

        /// <summary>
        /// Original and Pool didn't work
        /// Assiging the first one
        /// </summary>
        Fallback = 2,
        Resolved = 3,
        Users,
        RoleTable,
        PersonFromGroup,
        GroupDefaultParticipant,
        MismatchedTeamspace

    }

    /// <summary>
    /// Implicit values from 0, so SQL is the default driver.
    /// </summary>
    public enum DatabaseDriverType
    {
        SQL, //To support SQL Server Database
        ORACLE, //To support Oracle Database
        DB2,//To support DB2 Database
        MYSQL,//To Support MySql Database
        OracleLegacy
    }
}
