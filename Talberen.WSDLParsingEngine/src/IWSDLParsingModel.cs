/*
 * Defines a contract that lists a WSDL's operation names and parses one named operation into a
 * list of element details, plus an enum of element scopes.
 */
using System.Collections.Generic;

namespace Talberen.WSDLParsingEngine
{
    public interface IWSDLParsingModel
    {
        List<InfopathElementDetails> ParseWSDL(string strOperationName);
        List<string> GetWSDLOperations();
    }
    public enum InfopathElementScope
    {
        Input,
        Output,
        Fault,
        InputSOAPHeader,
        OutputSOAPHeader,
        NonServiceField,
        Unknown,
        Group,
        InputArray,
        OutputArray,
        Input_Primary,
        Output_Primary
    }
}
