/*
 * Resolves a processor from the product type and asks it for a script's schema as text, passing
 * the script properties, the script bytes and a JSON string, then wraps that text in an output
 * marked successful. Nothing is caught, so a failed lookup or processor call reaches the caller
 * unchanged.
 */
using Talberen.Core.ServerInfrastructure.Interfaces;
using Talberen.IntSvr.Business.Helpers;
using Talberen.Server.Description;
using Talberen.IntSvr.Business.ProcessorActions.Interfaces;
using Newtonsoft.Json;
using System;
using System.Xml.Linq;

namespace Talberen.IntSvr.Business.ProcessorActions.Actions
{
    public class GetSchemaActionData : IInputData
    {
        public String ProductType { get; set; }
        public Byte[] ScriptBlob { get; set; }
        public XDocument ScriptProps { get; set; }
        public String JsonString { get; set; }
    }

    public class GetSchemaActionOutputData : IOutputData
    {
        /// <summary>
        /// Holds the processor's text exactly as it was returned.
        /// </summary>
        public string JSonString { get; set; }
    }
    
    /// <summary>
    /// Asks the processor for the schema as a JSON string.
    /// </summary>
    public class GetSchemaAction : IAction
    {
        public IOutputData Action(IInputData actionData)
        {
            // A wrong input type gives null here and a NullReferenceException on the next line.
            GetSchemaActionData actionInputData = actionData as GetSchemaActionData;
            IServerProcessor processor = ProcessorHelper.GetProcessor<IServerProcessor>(actionInputData.ProductType);
            // Same call as CreateRFQAction; the generic type argument decides whether text or
            // bytes are returned.
            string result = processor.GetRFQBlob<string>(actionInputData.ScriptProps, actionInputData.ScriptBlob, actionInputData.JsonString);
            GetSchemaActionOutputData getSchemaAction = new GetSchemaActionOutputData();
            getSchemaAction.Success = true;
            getSchemaAction.JSonString = result;
            return getSchemaAction;
        }
    }
}
