namespace Talberen.Core.ClientUtility
{
    /// <summary>
    /// Enum AssemblyType
    /// </summary>
    public enum AssemblyType
    {
        /// <summary>
        /// The _ any_ CPU
        /// </summary>
        _Any_Cpu,

        /// <summary>
        /// The _32_ bit
        /// </summary>
        _32_Bit,

        /// <summary>
        /// The _64_ bit
        /// </summary>
        _64_Bit
    }
}
