/*
 * Produces an RFQ blob. It resolves an IServerProcessor from ProductType and passes it the script
 * properties, script blob and JSON string. The returned bytes come back with Success set, and
 * processor errors propagate to the caller unchanged.
 */
using Talberen.Core.ServerInfrastructure.Interfaces;
using Talberen.IntSvr.Business.Helpers;
using Talberen.Server.Description;
using Talberen.IntSvr.Business.ProcessorActions.Interfaces;
using System;
using System.Xml.Linq;

namespace Talberen.IntSvr.Business.ProcessorActions.Actions
{
    public class CreateRFQActionData : IInputData
    {
        public String ProductType { get; set; }
        public Byte[] ScriptBlob { get; set; }
        public XDocument ScriptProps { get; set; }
        public String JsonString { get; set; }
    }

    public class CreateRFQActionOutputData : IOutputData
    {
        public Byte[] ScriptBlob { get; set; }
    }
    
    public class CreateRFQAction : IAction
    {
        public IOutputData Action(IInputData actionData)
        {
            // A wrong input type makes the cast return null, so the next line throws.
            CreateRFQActionData actionInputData = actionData as CreateRFQActionData;
            IServerProcessor processor = ProcessorHelper.GetProcessor<IServerProcessor>(actionInputData.ProductType);
            byte[] result = processor.GetRFQBlob<Byte[]>(actionInputData.ScriptProps, actionInputData.ScriptBlob, actionInputData.JsonString);

            CreateRFQActionOutputData createRFQActionOutputData = new CreateRFQActionOutputData();            
            // Success is only set once GetRFQBlob has returned, because any exception skips this
            // point.
            createRFQActionOutputData.Success = true;
            createRFQActionOutputData.ScriptBlob = result;
            return createRFQActionOutputData;
        }
    }
}
