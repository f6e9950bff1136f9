/*
 * A node that holds an identifier's name, tagged IdentifierStatement.
 */
namespace MelriTro.Workflow
{
    public class WFIdentifier : WFExpression
    {
        private string _identifierName;
		
        /// <summary>
        /// Unlike the other nodes, this one takes the name first, followed by line and column.
        /// </summary>
        public WFIdentifier(string Identifiername, int lineIndex, int columnIndex) : base(columnIndex, lineIndex, WFExpressionType.IdentifierStatement)
        {
            _identifierName = Identifiername;
        }
		
        public string Name
        {
            get
            {
                return _identifierName;
            }
        }
    }
}
