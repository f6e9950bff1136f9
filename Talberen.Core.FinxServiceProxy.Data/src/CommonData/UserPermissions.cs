namespace Talberen.Core.FinxServiceProxy.Data.CommonData
{
    /// <summary>
    /// This class is used to provide permission information for user.
    /// </summary>
    /// <remarks>it contains all global permission of teamspace configurations.</remarks>
    public class UserPermissions
    {
        /// <summary>
        /// Permission to chane to runner role.
        /// </summary>
        /// <remarks>true : user has runner permission, false : user does not have runner permission</remarks>
        public bool Runner { get; set; }

        /// <summary>
        /// Permission to chane to Author role.
        /// </summary>
        /// <remarks>true : user has Author permission, false : user does not have Author permission</remarks>
        public bool Author { get; set; }

        /// <summary>
        /// Permission to chane to Revise role.
        /// </summary>
        /// <remarks>true : user has Revise permission, false : user does not have Revise permission</remarks>
        public bool Revise { get; set; }

        /// <summary>
        /// Permission to chane to Local Schedule role.
        /// </summary>
        /// <remarks>true : user has Local Schedule permission, false : user does not have Local Schedule permission</remarks>
        public bool LocalSchedule { get; set; }
    }
}
