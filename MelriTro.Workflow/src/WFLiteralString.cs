/*
 * A string literal node tagged LiteralString that stores the text as given and returns it through
 * Val.
 */
namespace MelriTro.Workflow
{
    public class WFLiteralString : WFExpression
    {
        private string _value;
		
        public WFLiteralString(int lineIndex, int columnIndex, string value) : base(columnIndex, lineIndex, WFExpressionType.LiteralString)
        {
            _value = value;
        }
		
        public string Val
        {
            get
            {
                return _value;
            }
        }
    }
}
