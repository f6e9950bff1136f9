namespace MelriTro.Workflow
{
    /// <summary>
    /// The type of the image tree node
    /// </summary>
    public enum WFExpressionType
    {
        /// <summary>
        /// Node kinds of the expression tree; LiteralString is kept separate from numeric Literal.
        /// </summary>
        BinaryStatement,
        UnaryStatement,
        IdentifierStatement,
        AssignmentStatement,
        FunctionStatement,
        Literal,
        LiteralString
    };
}
