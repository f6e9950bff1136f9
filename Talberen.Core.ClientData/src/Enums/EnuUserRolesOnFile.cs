namespace Talberen.Core.ClientData.Enums
{
    using System;

    /// <summary>
    /// Enum EnuUserRolesOnFile
    /// </summary>
    public enum EnuUserRolesOnFile
    {
        /// <summary>
        /// Defines the None work with out roles
        /// </summary>
        None = 1,

        /// <summary>
        /// Defines the creator reviewer
        /// </summary>
        Creator = 2,

        /// <summary>
        /// Defines the Reviewer
        /// </summary>
        Reviewer = 4
    }
}
