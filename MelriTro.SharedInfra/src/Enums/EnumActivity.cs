namespace MelriTro.SharedInfra.Enums
{
    /// <summary>
    /// Defines Resource Activities
    /// </summary>
    public enum EnumActivity
    {
        /// <summary>
        /// Implicit numbering from 0; append new members only.
        /// </summary>
        Create,
        Update,
        Delete,
        CustomerEdit,
        AsIs,
        None = 101,
    }
}
