/*
 * Holds one operation's name, input and output as plain strings that start empty and can be read
 * or replaced at any time through the properties, with no validation.
 */
namespace Talberen.WSDLParsingEngine
{
    public class WSDLOperation
    {
        private string strOperationName = string.Empty;
        private string strOperationInput = string.Empty;
        private string strOperationOutput = string.Empty;

        /// <summary>
        /// Leaves all three values empty.
        /// </summary>
        public WSDLOperation()
        {
        }

        public string OperationName
        {
            get { return strOperationName; }
            set { strOperationName = value; }
        }

        public string OperationInput
        {
            get { return strOperationInput; }
            set { strOperationInput = value; }
        }

        public string OperationOutput
        {
            get { return strOperationOutput; }
            set { strOperationOutput = value; }
        }
    }
}
