/*
 * A function-call node that holds the called name and its argument expressions, tagged
 * FunctionStatement.
 */
namespace MelriTro.Workflow
{
    public class WFFunctionCall : WFExpression
    {
        private string _functionName;
        private WFExpressionCollection _arguments;
		
        public WFFunctionCall(int lineIndex, int columnIndex, string functionName, WFExpressionCollection arguments) : base(columnIndex, lineIndex, WFExpressionType.FunctionStatement)
        {
            _functionName = functionName;
            // Keeps the caller's collection itself rather than a copy, so later changes to that
            // collection show through Arguments.
            _arguments = arguments;
        }

        public string FunctionName
        {
            get
            {
                return _functionName;
            }
        }

        public WFExpressionCollection Arguments
        {
            get
            {
                return _arguments;
            }
        }
    }
}
