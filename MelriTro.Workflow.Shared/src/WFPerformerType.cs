namespace MelriTro.Workflow.Shared
{
    /// <summary>
    /// An Enum indicates the Types of Performers
    /// </summary>
    public enum WFPerformerType : byte
    {
        /// <summary>
        /// The performer is the person identified by userId
        /// </summary>
        Person = 1,

        /// <summary>
        /// The identify a person from a role defined by Role Id
        /// </summary>
        PersonFromRole = 2,

        /// <summary>
        /// To identify a Team from Role Id
        /// </summary>
        TeamFromRole = 3,

        /// <summary>
        /// this is the app role id
        /// that is i added this cos we may need
        /// to get person from this role
        /// </summary>
        ApplicationRole = 4
    }
}
