/*
 * Publishes a script and derives a service description from the outcome. The publish properties
 * are serialized to XML, the first converted script is paired with them, and the processor picked
 * by the properties' product type publishes them. The result's WSDL contents and operations info
 * then go to WSDLGenerator together with the service name, and the returned WSDL text, the updated
 * script bytes and the script properties text fill the output. Errors from conversion or
 * publishing are not caught.
 */
using System;
using System.Collections.Generic;
using Talberen.Core.ServerInfrastructure.Entities;
using Talberen.Core.ServerInfrastructure.Interfaces;
using MelriTro.SharedInfra.Models.IS;
using Talberen.IntSvr.Business.Helpers;
using Talberen.Server.Description;
using Talberen.IntSvr.Business.ProcessorActions.Interfaces;
using System.Xml.Serialization;
using MelriTro.SharedInfra;


namespace Talberen.IntSvr.Business.ProcessorActions.Actions
{
    public class PublishActionData : IInputData
    {
        public List<ServerScriptEntity> ScriptInfo { get; set; }
        public PublishProperties PublishProperties { get; set; }
    }

    public class PublishActionOutputData : IOutputData
    {
        public String Wsdl { get; set; }
        public List<ServerScriptEntity> ScriptEntities { get; set; }
        public Byte[] UpdatedBlob { get; set; }
        public String ScriptProp { get; set; }
    }
    
    /// <summary>
    /// Publishes a script and builds WSDL for the service from the publish result.
    /// </summary>
    public class PublishAction : IAction
    {
        public IOutputData Action(IInputData actionData)
        {
            PublishActionData actionInputData = actionData as PublishActionData;

            // The properties travel as an XML string built by EntityConverter, and only the first
            // script returned by GetScriptInfo is published.
            PublishData publishData = new PublishData
            {
                PropsXml = EntityConverter.GetPropsXml<PublishProperties>(actionInputData.PublishProperties),
                Scriptinfo = EntityConverter.GetScriptInfo(actionInputData.ScriptInfo)[0]
            };

            // The processor is chosen by the product type in the publish properties.
            IServerProcessor processor = ProcessorHelper.GetProcessor<IServerProcessor>(actionInputData.PublishProperties.ProductType.ToString());
            FormsResult result = processor.Publish(publishData);
            // Empty string when the result is null; any error while building the WSDL is reported
            // only as Error_Generating_WSDL.
            string wsdl = GetWsdlContents(actionInputData.PublishProperties.ServiceName, result);
                        
            PublishActionOutputData publishActionOutputData = new PublishActionOutputData();
            publishActionOutputData.Success = true;
            publishActionOutputData.Wsdl = wsdl;
            // A null result would throw here even though GetWsdlContents allowed it.
            publishActionOutputData.UpdatedBlob = result.Scriptinfo.ScriptBlob;
            // The script properties are handed back as text rather than as an object.
            publishActionOutputData.ScriptProp = result.Scriptinfo.ScriptProps.ToString();
            return publishActionOutputData;
        }
        /// <summary>
        /// Called after Publish; it needs the publish result's WSDL contents and operations info.
        /// </summary>
        private static string GetWsdlContents(string serviceName, FormsResult result)
        {
            var responseEndPoint = string.Empty;

            if (result != null)
            {
                try
                {
                    WSDLGenerator wsdlGenerator = new WSDLGenerator();
                    // Both WsdlContents and OperationsInfo must be non-null and have a root
                    // element; if either is null, the access throws inside the try and is reported
                    // under the WSDL error code.
                    responseEndPoint = wsdlGenerator.GenerateWSDL(result.WsdlContents.Root, serviceName, result.OperationsInfo.Root);
                }
                catch
                {
                    throw new FinxException("Error_Generating_WSDL", "Error while generating WSDL");
                }
            }
            return responseEndPoint;
        }
    }
}
