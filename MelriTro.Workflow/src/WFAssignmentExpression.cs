/*
 * Represents an assignment node in a parsed workflow expression. It holds a target expression and
 * the right-hand-side expression whose value the target receives, and the base class tags it as
 * AssignmentStatement.
 */
namespace MelriTro.Workflow
{
    public class WFAssignmentExpression : WFExpression
    {
        private WFExpression variable;
        private WFExpression _rhsExpression;
		
        /// <summary>
        /// Takes line before column but passes them to the base constructor in its column-first
        /// order.
        /// </summary>
        public WFAssignmentExpression(int lineIndex, int columnIndex, WFExpression variable, WFExpression rhsExpression) : base(columnIndex, lineIndex, WFExpressionType.AssignmentStatement)
        {
            this.variable = variable;
            _rhsExpression = rhsExpression;
        }
		
        public new string ToString()
        {
            return "WFAssignmentExpression: [RHS expression: " + _rhsExpression + ", variable: " + variable + "]";
        }
		
        public WFExpression Rhs
        {
            get
            {
                return _rhsExpression;
            }
        }

        public WFExpression Variable
        {
            get
            {
                return variable;
            }
        }
    }
}
