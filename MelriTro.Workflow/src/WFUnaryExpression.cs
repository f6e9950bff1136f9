/*
 * A unary-operator node that pairs one operator with its single operand expression, tagged
 * UnaryStatement.
 */
namespace MelriTro.Workflow
{
    public class WFUnaryExpression : WFExpression
    {
        private WFExpression _expression;
        private UnaryOperators _operator;

        /// <summary>
        /// Takes the operator before the operand, and line before column; it swaps line and column
        /// into the base constructor's column-first order.
        /// </summary>
        public WFUnaryExpression(int lineIndex, int columnIndex, UnaryOperators unaryOperator, WFExpression expression) : base(columnIndex, lineIndex, WFExpressionType.UnaryStatement)
        {
            _expression = expression;
            _operator = unaryOperator;
        }

        /// <summary>
        /// Hides Object.ToString rather than overriding it, so it runs only when called on a
        /// reference typed WFUnaryExpression.
        /// </summary>
        public new string ToString()
        {
            return "Unary Expression: [expression: " + _expression + ", operator: " + _operator + "]";
        }

        public WFExpression Exp
        {
            get
            {
                return _expression;
            }
        }

        public UnaryOperators UnaryOperator
        {
            get
            {
                return _operator;
            }
        }
    }
}
