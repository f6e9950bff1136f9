/*
 * A numeric literal node tagged Literal. Its value is kept as a double, so a whole number such as
 * 5 is stored as 5.0.
 */
namespace MelriTro.Workflow
{
    public class WFLiteral : WFExpression
    {
        private double _value;
		
        public WFLiteral(int lineIndex, int columnIndex, double value) : base(columnIndex, lineIndex, WFExpressionType.Literal)
        {
            _value = value;
        }

        public double Val
        {
            get
            {
                return _value;
            }
        }
    }
}
