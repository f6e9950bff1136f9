/*
 * Builds a web-service mapping from an uploaded script. CreateMapping deserializes JSON parameters
 * and derives the script type and the operation name from those parameters. It publishes the
 * script offline through the injected IWSDLService to obtain a WSDL. It then parses that WSDL into
 * TalberenWebServiceData and walks the generated InfoPath configuration with input and output
 * visitors bound to that data's mapping collections. JSON handling goes through one lazily created
 * static JavaScriptSerializer that every instance shares.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.IO.Pipes;
using System.Runtime;
using System.Runtime.Remoting.Messaging;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Xml;
using System.Xml.Serialization;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.IS;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.IS;
using ScriptProps = MelriTro.SharedInfra.Models.IS.ScriptProps;
using MelriTro.Workflow.Shared;
using Talberen.WSDLParsingEngine;
using MelriTro.SVRemotable;
using Microsoft.Extensions.Logging;

namespace MelriTro.WF.Services
{
    public class ImportService : IImportService
    {
        
        private readonly ILogger<ImportService> logger;
        private readonly FinxContext finxContext = null;
        private IWSDLService wsdlService = null;
       
        /// <summary>
        /// Only stores the three injected dependencies; wsdlService is the one CreateMapping
        /// actually calls.
        /// </summary>
        public ImportService(ILogger<ImportService> logger
                        , FinxContext finxContext
                        , IWSDLService wSDLService
                        )
        {
            this.logger = logger;
            this.finxContext = finxContext;
   
            this.wsdlService = wSDLService;
           
        }

        /// <summary>
        /// src holds the raw script bytes and paramsJson the WebServiceDataParameters. On success
        /// Result is an anonymous object with status "OK" and the built wsData. On a failed WSDL
        /// generation, Result holds the WSDL service's Errors and its status.
        /// </summary>
        public async Task<ServiceResponse<Object>> CreateMapping(byte[] src, string paramsJson)
        {
            var response = new ServiceResponse<Object>();
            var jsonSerializer = getSerializer();
            // A null scriptName makes the ToLower call below throw, because
            // Path.GetFileNameWithoutExtension passes null through.
            WebServiceDataParameters pWebServiceParameters = jsonSerializer.Deserialize<WebServiceDataParameters>(paramsJson);
            XmlDocument theXmlDocument = new XmlDocument();

            string strScriptFileName = string.Empty;
            string _wsdl = string.Empty;

            string mapName = Path.GetFileNameWithoutExtension(pWebServiceParameters.scriptName);

            bool isGeneric = false;
            bool isTransaction = true;
            bool repeating = pWebServiceParameters.generateRepeatingGroup;
            bool BulkUpload = pWebServiceParameters.IsBulkUpload;
            byte[] srcBytes;
            // Extensions are compared after lowercasing, so "Report.QSQ" takes the first branch
            // and becomes SapDownload. ".txr" and every other extension keep isTransaction true,
            // so they map to SapUpload. Every branch passes src through unchanged.
            if (pWebServiceParameters.scriptName.ToLower().EndsWith(".qsq"))
            {
                srcBytes = src;
                isTransaction = false;
            }
            else if (pWebServiceParameters.scriptName.ToLower().EndsWith(".txr"))
            {
                srcBytes = src;
                isTransaction = true;
            }
            else
            {
                srcBytes = src;
                isGeneric = true;
            }

			string operationName = string.Empty;
            string thirdPartyServiceName = string.Empty;
            string thirdPartyServerURL = string.Empty;
            // The SAP-credential variants are chosen for SSO type Default or Specify, or for SSO
            // None combined with EP logon Create. Example: SSO None, EP Create and IsBulkUpload
            // true give "BulkRunWithSAPCreds"; SSO None with another EP type and no bulk gives
            // "Run".
            SAPLogonTypeInfo objSAPLogonInfo = SVCoreUtility.ResolveLogonTypes(pWebServiceParameters.SAPLogonType);
            if ((objSAPLogonInfo.SSOType == LogonOption.Default) || ((objSAPLogonInfo.SSOType == LogonOption.None) && (objSAPLogonInfo.EPLogonType == LogonOption.Create)) || (objSAPLogonInfo.SSOType == LogonOption.Specify))
            {
                if (BulkUpload)
                    operationName = "BulkRunWithSAPCreds";
                else
                    operationName = "RunWithSAPCreds";
            }
            else
            {
                if (BulkUpload)
                    operationName = "BulkRun";
                else
                    operationName = "Run";
            }


            // The script is wrapped as the sole entry of a publish request, which is the shape
            // GenerateWsdl takes.
            ServerScriptEntity serverScriptEntity = new ServerScriptEntity
            {
                ScriptBlob = srcBytes
            };
            var scriptProps = new ScriptProps();
            scriptProps.ScriptName = pWebServiceParameters.scriptName;
            if(isTransaction) { scriptProps.ScriptType = "SapUpload"; }
            else
            {
                scriptProps.ScriptType = "SapDownload";
            }
            serverScriptEntity.ScriptProps = scriptProps;

            var publishEntity = new PublishRequestEntity
            {
                Scripts = new List<ServerScriptEntity> { serverScriptEntity },
                PublishProperties = new ServerPublishProperties()
            };
            // Offline publishing is requested so the service returns a WSDL for the script.
            publishEntity.PublishProperties.PublishOffline = true;

            var wsdlResponse = await wsdlService.GenerateWsdl(publishEntity);
            if (wsdlResponse.ResponseStatus == ResponseStatus.SUCCESS)
            {
                _wsdl = wsdlResponse.Result.ToString();
            }
            else
            {
                // On failure _wsdl stays empty, so the whole mapping block below is skipped and
                // this error response is returned.
                response.Result = wsdlResponse.Errors;
                response.ResponseStatus = wsdlResponse.ResponseStatus;
            }

            // A successful call whose result string is empty also skips mapping, returning the
            // response with its initial values.
            if (!string.IsNullOrEmpty(_wsdl))
            {
                // Malformed WSDL text makes LoadXml throw; nothing here catches it.
                theXmlDocument.LoadXml(_wsdl);
                // thirdPartyServiceName and thirdPartyServerURL are always empty strings at this
                // point.
                TalberenWebServiceData wsData = new TalberenWebServiceData(
                        pWebServiceParameters.wsName,
                     
                        pWebServiceParameters.description,
                        _wsdl,
                        pWebServiceParameters.groupName,
                        pWebServiceParameters.username,
                        pWebServiceParameters.password,
                        pWebServiceParameters.domain,
                        pWebServiceParameters.isWindowsAuthentication,
                        pWebServiceParameters.isUseSAPCredentials,
                        false,pWebServiceParameters.scriptName, repeating, BulkUpload, operationName, isGeneric,
                        thirdPartyServiceName, thirdPartyServerURL);

                // Parsing is keyed by the operation name chosen above, so the element list matches
                // the Run/BulkRun variant that was picked.
                WSDLParser objParser = new WSDLParser(theXmlDocument, isGeneric);
                List<InfopathElementDetails> objElements = objParser.ParseWSDL(operationName);

                // The processor combines the WSDL document, wsData and parsed elements into the
                // configuration tree walked below.
                InfoPathGeneratorConfigProcessor theProcessor =
                  new InfoPathGeneratorConfigProcessor(theXmlDocument,
                                                       wsData,
                                                       "",
                                                       objElements);
                InfoPathGeneratorConfig theConfig = theProcessor.Process();

                // Each visitor is bound to one of wsData's mapping collections, so visiting
                // affects the wsData returned in the result.
                InfoPathElementVisitorMappingDataImpl vInput =
                    new InfoPathElementVisitorMappingDataImpl(wsData.InputMappingItems);
                InfoPathElementVisitorMappingDataImpl vOutput =
                  new InfoPathElementVisitorMappingDataImpl(wsData.OutputMappingItems);

                InfoPathElementVisitorContext theContext = new InfoPathElementVisitorContext();
                // Only the root's children and their direct children are visited here. Children
                // with DataType "AllowRun" are excluded. Input and Input_Primary scopes go to
                // vInput, Output and Output_Primary go to vOutput, and any other scope is ignored.
                // One context object is shared by both visitors.
                foreach (IInfoPathElement objInputOutput in theConfig.Root.Children)
                {
                    foreach (IInfoPathElement child in objInputOutput.Children)
                    {
                        if (child.DataType != "AllowRun")
                        {
                            if (child.ElementScope.ToString().Equals(InfopathElementScope.Input.ToString()) ||
                              child.ElementScope.ToString().Equals(InfopathElementScope.Input_Primary.ToString()))
                            {
                                child.Visit(theContext, vInput);
                            }
                            else if (child.ElementScope.ToString().Equals(InfopathElementScope.Output.ToString()) ||
                              child.ElementScope.ToString().Equals(InfopathElementScope.Output_Primary.ToString()))
                            {
                                child.Visit(theContext, vOutput);
                            }
                        }
                    };
                };

                var result = new { status = "OK", data = wsData };
                response.Result = result;
                response.ResponseStatus = ResponseStatus.SUCCESS;

            }
            return response;

        }

        /// <summary>
        /// Creates the serializer on first use and raises MaxJsonLength to int.MaxValue. Later
        /// calls get the same static instance.
        /// </summary>
        protected static JavaScriptSerializer getSerializer()
        {
            if (jsSerializer == null)
            {
                jsSerializer = new JavaScriptSerializer();
                jsSerializer.MaxJsonLength = int.MaxValue;
            }

            return jsSerializer;
        }


        /// <summary>
        /// Static, so it is shared across all ImportService instances.
        /// </summary>
        static JavaScriptSerializer jsSerializer = null;
       
    }
}
