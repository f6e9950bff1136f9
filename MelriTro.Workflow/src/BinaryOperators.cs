/*
 * Names the two-operand operators an expression can use: arithmetic, comparisons, logical And/Or,
 * and the Contains and Like matches.
 */
using MelriTro.Workflow.Shared;

namespace MelriTro.Workflow
{
    /// <summary>
    /// Binary opearators
    /// </summary>
    public enum BinaryOperators
    {
        Plus,
        Minus,
        Times,
        Divide,
        Greater,
        LessThan,
        Equal,
        NotEqual,
        GreaterEqual,
        LessEqual,
        And,
        Or,
        Contains,
        Like,
    };
}
