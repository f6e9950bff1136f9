namespace MelriTro.Workflow
{
    /// <summary>
    /// enumerated unary operators
    /// </summary>
    public enum UnaryOperators
    {
        /// <summary>
        /// Unary Plus and Minus mirror the binary Plus and Minus.
        /// </summary>
        Plus,
        Minus,
        Not,
    };
}
