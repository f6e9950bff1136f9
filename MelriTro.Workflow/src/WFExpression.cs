/*
 * Base node of the workflow expression tree. It records the source line and column where an
 * expression starts, plus a WFExpressionType tag naming the kind of node; all three are set once
 * in the constructor and only read afterwards.
 */
namespace MelriTro.Workflow
{
    public class WFExpression
    {
        private int _columnIndex;
        private int _lineIndex;
        private WFExpressionType _expressionType;

        public WFExpression(int columnIndex, int lineIndex, WFExpressionType expressionType)
        {
            _columnIndex = columnIndex;
            _lineIndex = lineIndex;
            _expressionType = expressionType;
        }

        public new string ToString()
        {
            return string.Format("WFExpression: [line index: {0}, column Index: {1}, expression type: {2}]", _lineIndex, _columnIndex, _expressionType);
        }

        public int ColumnIndex
        {
            get
            {
                return _columnIndex;
            }
        }

        public int LineIndex
        {
            get
            {
                return _lineIndex;
            }
        }

        public WFExpressionType ExpressionType
        {
            get
            {
                return _expressionType;
            }
        }
    }
}
