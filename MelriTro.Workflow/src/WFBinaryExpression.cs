/*
 * Represents a binary-operator node: a left operand, an operator and a right operand. All three
 * are fixed at construction and read back through properties, and the node is typed
 * BinaryStatement.
 */
namespace MelriTro.Workflow
{
    public class WFBinaryExpression : WFExpression
    {
        private WFExpression _lhsExpression;
        private WFExpression _rhsExpression;
        private BinaryOperators _operator;
		
        /// <summary>
        /// Line and column arrive line first and are swapped into the base constructor's
        /// column-first order. The operator sits between the two operands in the argument list.
        /// </summary>
        public WFBinaryExpression(int lineIndex, int columnIndex, WFExpression lhsExpression, BinaryOperators binaryOperator, WFExpression rhsExpression) : base(columnIndex, lineIndex, WFExpressionType.BinaryStatement)
        {
            _lhsExpression = lhsExpression;
            _rhsExpression = rhsExpression;
            _operator = binaryOperator;
        }
		
        public new string ToString()
        {
            return "WFBinaryExpression: [LHS Expression: " + _lhsExpression + ", Operator: " + _operator.ToString() + ", RHS Expression: " + _rhsExpression + "]";
        }
		
        public WFExpression LhsExpression
        {
            get
            {
                return _lhsExpression;
            }
        }

        public BinaryOperators BinaryOperator
        {
            get
            {
                return _operator;
            }
        }

        public WFExpression RhsExpression
        {
            get
            {
                return _rhsExpression;
            }
        }
    }
}
