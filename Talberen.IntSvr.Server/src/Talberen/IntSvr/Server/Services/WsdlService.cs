/*
 * Serves published integration services: it reports whether a service exists by name or id in the
 * current tenant and teamspace, returns a service's stored WSDL with a deployment-path token
 * replaced by the current request URL, runs a service, and publishes scripts as a new service
 * version. Running builds a Run input document from the request, takes an output schema element
 * from the stored WSDL, and passes both with server parameters to ExecuteAction. Execute gets
 * those parameters from the DataPreparator singleton after filling it, while ExecuteInfoPath reads
 * them from files. Publishing and WSDL generation both validate the request, derive publish
 * properties and run PublishAction, but only Publish stores a record. Tenant, teamspace and user
 * ids come from the shared finxContext, which ExecuteInfoPath overwrites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MelriTro.SharedInfra.IServices.IS;
using MelriTro.DAL.IRepositories;
using System.Xml.Linq;
using Newtonsoft.Json;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.IS;
using Microsoft.Extensions.Logging;
using System.Web;
using MelriTro.DAL;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using MelriTro.SharedInfra.IServices;
using MelriTro.FR.Constant;
using Talberen.IntSvr.Business.DataPreparator;
using Talberen.IntSvr.Business.ProcessorActions.Interfaces;
using Talberen.IntSvr.Business.ProcessorActions.Actions;
using Talberen.UtilityFunctions.EncryptionDecryption;
using Talberen.IntSvr.Business.Validator.Data;
using Talberen.IntSvr.Business.Validator;
using Talberen.IntSvr.Business.Helpers;
using ProductType = MelriTro.FR.Constant.ProductType;

namespace Talberen.IntSvr.Server.Services
{
    /// <summary>
    /// Public operations report outcomes through a ServiceResponse, and lookups return NotFound
    /// instead of throwing. Publish validation problems, however, surface as FinxException from the
    /// helper that checks them.
    /// </summary>
    public class WsdlService : IWSDLService
    {
        private IServiceDataRepository serviceDataRepository = null;
        private readonly ISystemConfigurationRepository systemConfigurationRepository;
        private IPolicyService policyService = null;
        private IUserService userService = null;
        private ISAPService sapService = null;
        private ISAPCredentialsService sapCredsService = null;

        private IApplicationDefaultsService applicationDefaultsService = null;
        private ILicenseService licenseService = null;

        private readonly ILogger<WsdlService> logger;
        /// <summary>
        /// Request context that supplies tenant, teamspace and logged-in user ids. Methods read
        /// them through .Value, so they expect these to be set before the call; ExecuteInfoPath
        /// writes them itself.
        /// </summary>
        private readonly FinxContext finxContext;
        /// <summary>
        /// Receives the ROI logs produced by an execution, split by product type in Execute.
        /// </summary>
        private readonly MelriTro.SharedInfra.IServices.UG.IRoiService roiService;
        /// <summary>
        /// The logger is built here from the factory rather than injected, so its category is this
        /// class.
        /// </summary>
        public WsdlService(ILoggerFactory loggerFactory, FinxContext finxContext, IPolicyService policyService, IUserService userService, ISAPService sapService, ISAPCredentialsService sapCredsService, IApplicationDefaultsService applicationDefaultsService, ILicenseService licenseService, IServiceDataRepository serviceDataRepository,ISystemConfigurationRepository systemConfigurationRepository, MelriTro.SharedInfra.IServices.UG.IRoiService roiService)
        {
            this.finxContext = finxContext;
            logger = new Logger<WsdlService>(loggerFactory);

            this.userService = userService;
            this.policyService = policyService;
            this.sapService = sapService;
            this.sapCredsService = sapCredsService;
            this.applicationDefaultsService = applicationDefaultsService;
            this.licenseService = licenseService;
            this.serviceDataRepository = serviceDataRepository;
            this.systemConfigurationRepository = systemConfigurationRepository;
            this.roiService = roiService;
        }
        /// <summary>
        /// Scope comes from finxContext; the overload below does the work.
        /// </summary>
        public async Task<ServiceResponse<bool>> CheckServiceByName(string serviceName)
        {
            return await CheckServiceByName(serviceName, finxContext.TeamspaceId.Value, finxContext.TenantId.Value);
        }
        /// <summary>
        /// The repository decides what counts as a match. This method only maps its boolean to
        /// Success with true, or to NotFound with false plus a SERVICE_NOT_FOUND error.
        /// </summary>
        public async Task<ServiceResponse<bool>> CheckServiceByName(string serviceName, Guid teamspaceId, Guid tenantId)
        {

            logger.LogDebug("Entering");
            logger.LogInformation("Checking service by name for Service Name {0} , TeamSpace {1} , Tenant {2} ", serviceName, teamspaceId, tenantId);

            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            serviceResponse.Result = false;
            
            bool serviceFound = await serviceDataRepository.CheckServiceName(serviceName, teamspaceId, tenantId);
            if (serviceFound)
            {
                logger.LogDebug("Service found");
                serviceResponse.ResponseStatus = ResponseStatus.Success;
                serviceResponse.Result = true;
            }
            else
            {
                logger.LogDebug("Service not found");
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                serviceResponse.Result = false;
                serviceResponse.AddError("SERVICE_NOT_FOUND", "the given service name does not exists");
            }
            logger.LogDebug("Exiting");
            return serviceResponse;
        }
        /// <summary>
        /// Looks the service up within the current teamspace and tenant. A missing record gives
        /// NotFound with a null Result; otherwise the WSDL text has its deployment token
        /// substituted and is then parsed. A null or malformed WSDL string makes XDocument.Parse
        /// throw, and nothing here catches it.
        /// </summary>
        public async Task<ServiceResponse<XDocument>> GetWsdl(Guid serviceId)
        {
            logger.LogDebug("Entering");
            ServiceResponse<XDocument> serviceResponse = new ServiceResponse<XDocument>();
            serviceResponse.Result = null;
            logger.LogInformation("GetWsdl for Service ID {0} , TeamSpace {1} , Tenant {2} ", serviceId, finxContext.TeamspaceId.Value, finxContext.TenantId.Value);


            var serviceData = await serviceDataRepository.GetServiceDetailsById(serviceId, finxContext.TeamspaceId.Value, finxContext.TenantId.Value);
            if (serviceData == null)
            {
                // The NotFound status is set on the object AddError returns, in the same
                // statement.
                serviceResponse.AddError("SERVICE_NOT_FOUND", "the given service id does not exists").ResponseStatus = ResponseStatus.NotFound;
                return serviceResponse;
            }
            string wsdl = serviceData.WSDL;
            // Substitution works on the raw text before parsing, so the token can sit anywhere in
            // it, including inside attribute values.
            wsdl = UpdateWsdlContents(wsdl);
            serviceResponse.Result = XDocument.Parse(wsdl);
            logger.LogDebug("Exiting");
            return serviceResponse;

        }
        public async Task<ServiceResponse<XDocument>> GetWsdl(string serviceName)
        {
            // Same as the id lookup but keyed by name, with scope from finxContext.
            return await GetWsdl(serviceName, finxContext.TeamspaceId.Value, finxContext.TenantId.Value);
        }
        /// <summary>
        /// Same flow as GetWsdl by id, except the record is found by name within the given
        /// teamspace and tenant.
        /// </summary>
        public async Task<ServiceResponse<XDocument>> GetWsdl(string serviceName, Guid teamspaceId, Guid tenantId)
        {
            logger.LogDebug("Entering");
            ServiceResponse<XDocument> serviceResponse = new ServiceResponse<XDocument>();
            serviceResponse.Result = null;
            logger.LogInformation("Getting WSDL  for Service Name {0} , TeamSpace {1} , Tenant {2} ", serviceName, teamspaceId, tenantId);

            MelriTro.DAL.Entities.IS.IS_ServiceData serviceData = await serviceDataRepository.GetServiceDetails(serviceName, teamspaceId, tenantId);
            if (serviceData == null)
            {
                serviceResponse.AddError("SERVICE_NOT_FOUND", "the given service name does not exists").ResponseStatus = ResponseStatus.NotFound;
                return serviceResponse;
            }
            string wsdl = serviceData.WSDL;
            wsdl = UpdateWsdlContents(wsdl);
            serviceResponse.Result = XDocument.Parse(wsdl);
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Replaces every occurrence of the deployment-path token with the current request URL cut
        /// at the path: scheme, host, port and path stay, while query and fragment are dropped. A
        /// request for /app/svc?name=A thus gives the scheme and host followed by /app/svc. Null or
        /// empty text is returned unchanged, and the method relies on HttpContext.Current being set
        /// on the calling thread.
        /// </summary>
        private string UpdateWsdlContents(string wsdl)
        {
            logger.LogDebug("Entering");
            if (!string.IsNullOrEmpty(wsdl))
            {
                logger.LogDebug("Replacing wsdl for WinshutleServer_DeploymentPath with url");
                wsdl = wsdl.Replace("{WinshutleServer_DeploymentPath}", HttpContext.Current.Request.Url.GetLeftPart(System.UriPartial.Path));
            }
            logger.LogDebug("Exiting");
            return wsdl;
        }

        /// <summary>
        /// Runs a service for the given tenant and teamspace using execution info and server
        /// parameters loaded from fixed files rather than from DataPreparator. The result is
        /// returned as a SOAP envelope string.
        /// </summary>
        public async Task<ServiceResponse<string>> ExecuteInfoPath(ExecutionEntity executionEntity, string input, Guid tenant, Guid teamspace)
        {
            logger.LogDebug("Entering");
            dynamic inputParams = executionEntity.RunParameter;
            bool Validate = executionEntity.Validate;
            dynamic languageDetails = executionEntity.LanguageData;
            string serviceName = executionEntity.ServiceName;

            ServiceResponse<string> serviceResponse = new ServiceResponse<string>();
            serviceResponse.Result = null;

            // These assignments come before the repository call, so later code reading finxContext
            // in this request sees the given user, tenant and teamspace.
            finxContext.LoggedInUserId = executionEntity.UserId;
            finxContext.TenantId = tenant;
            finxContext.TeamspaceId = teamspace;
            var serviceData = await serviceDataRepository.GetServiceDetails(executionEntity.ServiceName, teamspace, tenant);

            // Build input schema here
            XDocument inputSchema;
            // An empty input builds the Run document from the entity in the SOAP shape. A
            // non-empty one is parsed and used as the input message as given.
            if (string.IsNullOrEmpty(input))
                inputSchema = GetInputStructureXDoc(executionEntity, PayloadType.Soap);
            else
                inputSchema = XDocument.Parse(input);

            var wsdlData = XDocument.Parse(serviceData.WSDL);
            //output data
            var output = wsdlData.Root.Descendants().Where(x => x.Name.LocalName.StartsWith("s")).First();
            // Wrapping the match in new XElement copies it, so the output schema document is
            // separate from the parsed WSDL tree.
            var outputSchema = new XDocument(new XElement(output));

            ExecuteActionData data = new ExecuteActionData();
            data.ProductType = serviceData.ProductType;
            data.ExecutionInfoXML = File.ReadAllText("D:\\infopath\\executioninfo.txt");
            data.ScriptProps = XDocument.Parse(serviceData.ServiceScriptsInfo.ScriptProps);
            data.ScriptBlob = serviceData.ServiceScriptsInfo.ScriptBlob;
            data.SoapInputMessage = inputSchema;
            data.SoapOutputSchema = outputSchema;
            data.ServerParams = XDocument.Load("D:\\infopath\\serverParams.xml");
            IAction executeAction = new ExecuteAction();
            // The as-cast gives null for any other output type; the lines below assume an
            // ExecuteActionOutputData with a Result document.
            var outputData = (executeAction.Action(data) as ExecuteActionOutputData);
            var ns = (XNamespace)"http://talberen.com/server/";
            // Moves the result root into the fixed server namespace.
            outputData.Result.Root.Name = ns + outputData.Result.Root.Name.LocalName;
            // Descendants come in document order, so each parent is renamed before its children,
            // and every child takes its parent's namespace; the whole tree ends up in the root's
            // namespace. For <Out><Row><F/></Row></Out>, Row and F both land in the server
            // namespace. Plain xmlns attributes are removed first, because a leftover
            // default-namespace declaration that disagrees with an element's new namespace would
            // make serialization fail.
            foreach (XElement descendant in outputData.Result.Root.Descendants())
            {
                descendant.Attributes("xmlns").Remove();
                descendant.Name = descendant.Parent.Name.Namespace + descendant.Name.LocalName;
            }
            // The envelope is built by string concatenation around the result's ToString output,
            // which carries no XML declaration. This gives a SOAP 1.1 envelope with the result as
            // the only Body child.
            string xml = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" + outputData.Result.ToString() + "</s:Body></s:Envelope>";

            serviceResponse.Result = xml;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }
        /// <summary>
        /// Validates the entity, resolves the service, and gathers license, policy, connection and
        /// credential data for the runner. It then prepares server parameters, runs the service,
        /// and records ROI logs when the action returns any. A FinxException from any step becomes
        /// BadRequest errors; other exceptions propagate to the caller.
        /// </summary>
        public async Task<ServiceResponse<XDocument>> Execute(ExecutionEntity executionEntity, PayloadType payloadType)
        {
            logger.LogDebug("Entering");
            ServiceResponse<XDocument> serviceResponse = new ServiceResponse<XDocument>();
            serviceResponse.Result = null;

            // A failed FormJobValidator check returns ValidationError before any repository or
            // service call.
            var validatorData = new FormJobValidator().Validate(executionEntity);
            if (!validatorData.IsValid)
            {
                logger.LogError("Validation failed for executionEntity : Error Code : " + validatorData.ErrorCode + " Error Message : " + validatorData.ErrorMessage);
                serviceResponse.AddError(validatorData.ErrorCode, validatorData.ErrorMessage).ResponseStatus = ResponseStatus.ValidationError;
                logger.LogDebug("Exiting");
                return serviceResponse;
            }
            try
            {


                dynamic inputParams = executionEntity.RunParameter;
                bool Validate = executionEntity.Validate;
                dynamic languageDetails = executionEntity.LanguageData;
                string serviceName = executionEntity.ServiceName;
                Guid userid = executionEntity.UserId;
                Guid tenantId = finxContext.TenantId.Value;
                Guid teamspaceId = finxContext.TeamspaceId.Value;
                XElement sulElement = null;
                string authDataXml = null;
                MelriTro.DAL.Entities.IS.IS_ServiceData serviceData = null;
                // A service name takes precedence over a service id. When neither is set,
                // serviceData stays null and the call ends with NotFound.
                if (!string.IsNullOrEmpty(executionEntity.ServiceName))
                {
                    serviceData = await serviceDataRepository.GetServiceDetails(executionEntity.ServiceName, teamspaceId, tenantId);
                }
                else if (executionEntity.ServiceId != Guid.Empty)
                {
                    serviceData = await serviceDataRepository.GetServiceDetailsById(executionEntity.ServiceId, teamspaceId, tenantId);
                }

                if (serviceData == null)
                {
                    logger.LogError("serviceData not found");
                    serviceResponse.AddError("SERVICE_NOT_FOUND", "Given Service does not exists").ResponseStatus = ResponseStatus.NotFound;
                    return serviceResponse;
                }
                string connectionName = serviceData.ConnectionName;

                ProductType productType = ProductType.Transaction;
                // The stored product type string is parsed by enum member name, using this
                // case-sensitive overload.
                Enum.TryParse<ProductType>(serviceData.ProductType, out productType);

                // Policy type 1 is used for every product type except Query, which uses 2; a
                // service stored with product type "Query" therefore has its policies fetched with
                // 2.
                byte policyType = 1;
                if (productType == ProductType.Query)
                {
                    policyType = 2;
                }

              
                logger.LogInformation("Setting policy type as :" + policyType.ToString());
                // License, policies and connection data are fetched for the caller's id, before
                // any system post user replaces userid below. Only the credential lookup uses the
                // substituted id.
                ServiceResponse<List<MyInfoLicenseModel>> licenseServiceResponse = await licenseService.MyLicenseInfo(userid);
                logger.LogDebug("fetched licenseData for RunnerId : " + userid);

               
                    // Policies are filtered by teamspace, user, policy type and the service's
                    // connection name.
                    ServiceResponse<List<GetPolicyModel>> policyResponse = await policyService.GetPoliciesForUser(teamspaceId, userid, policyType, connectionName);
                
                logger.LogDebug("fetched policyData for RunnerId : " + userid);
                logger.LogDebug("fetched policyData for TeamspaceId : " + teamspaceId);

                // Connection configuration is looked up by the service's connection name within
                // the teamspace and handed to PrepareServerParams below.
                ServiceResponse<SAPServerConfigurationGet> sapData = await sapService.GetByConnectionNameSAPRunner(connectionName, teamspaceId);
                logger.LogDebug("fetched sapdata for connection name : " + connectionName);


                SapCredsGet sapCredsData = new SapCredsGet();
                SapCredsGet winDowsCredsData = new SapCredsGet();

                // Credentials sent with the request win over stored ones, and no stored
                // credentials are read. The password is encrypted with EncryptionHandler_AES_nist,
                // then serialized as JSON together with the user name into ConnectionDetailStr.
                if (executionEntity.SAPCreds != null)
                {
                    logger.LogDebug("sap creds are passed by user");
                    dynamic sapCreds = executionEntity.SAPCreds;
                    sapCredsData.ConnectionDetailStr = JsonConvert.SerializeObject(new ConnectionDetail { SAPUserName = sapCreds.SAPUser, SAPPassWord = EncryptionHandler_AES_nist.EncryptString((string)sapCreds.SAPPassword, "<encryption-key-placeholder>") });
                }
                else
                {
                    // A service published with a SystemPostUser runs with that user's stored
                    // credentials when the user is found by name. If the user is not found, the
                    // caller's id is kept.
                    if (!string.IsNullOrEmpty(serviceData.SystemPostUser))
                    {
                        ServiceResponse<UserModel> userFound = await userService.GetByName(serviceData.SystemPostUser);
                        if (userFound.Result != null)
                        {
                            userid = userFound.Result.UserId;
                            logger.LogDebug("Found system post user with id:" + userid);

                        }
                    }

                    ServiceResponse<SapCredsGet> creds = await sapCredsService.GetCredsByUserID(userid, connectionName);
                    // Stored credentials count only when a record comes back with a non-empty
                    // ConnectionName. Otherwise the FinxException thrown here is turned into a
                    // BadRequest by the catch below.
                    if ((creds.Result != null) && (!string.IsNullOrEmpty(creds.Result.ConnectionName)))
                    {
                        logger.LogDebug("Sap creds fetched for user {0} and connection name {1}", userid, connectionName);
                        sapCredsData = creds.Result;
                    }
                    else
                    {
                        logger.LogError("SAP creds do not exist for the user {0} and connection name {1}", userid, connectionName);
                        throw new FinxException("SAP_ConnectionDetails_DoesNotExist", "SAP Credential doesn't exists under Account ");
                    }
                    logger.LogDebug("Windows creds fetched for user {0} ", userid);
                }

                string language = string.Empty;
                if (executionEntity.LanguageData != null)
                {
                    dynamic langObject = executionEntity.LanguageData;
                    language = langObject.SAPLanguage;
                    logger.LogDebug("Setting language");
                }

                // Fills the DataPreparator singleton, whose ExecutionInfo and ServerParams are
                // read back further down, so this call must come before those reads. The prepared
                // state lives on the shared instance rather than being returned.
                DataPreparator.Instance.PrepareServerParams(
                    policyResponse.Result,
                    sulElement,
                    "",
                    sapData.Result,
                    sapCredsData,
                    licenseServiceResponse.Result,
                    "",
                    authDataXml,
                    teamspaceId,
                    winDowsCredsData,
                    false);
                // Input is built from the entity, with payloadType choosing either JSON conversion
                // or XmlSerializer output for the parameters.
                var inputSchema = GetInputStructureXDoc(executionEntity, payloadType);
                logger.LogDebug("input Schema obtained");
                var wsdlData = XDocument.Parse(serviceData.WSDL);
                //output data
                var output = wsdlData.Root.Descendants().Where(x => x.Name.LocalName.StartsWith("s")).First();
                var outputSchema = new XDocument(new XElement(output));

                ExecuteActionData data = new ExecuteActionData();
                data.ProductType = serviceData.ProductType;
                data.ExecutionInfoXML = DataPreparator.Instance.ExecutionInfo;
                data.ScriptProps = XDocument.Parse(serviceData.ServiceScriptsInfo.ScriptProps);
                data.ScriptBlob = serviceData.ServiceScriptsInfo.ScriptBlob;
                data.SoapInputMessage = inputSchema;
                data.SoapOutputSchema = outputSchema;
                data.ServerParams = DataPreparator.Instance.ServerParams;
                logger.LogDebug("execution data is set");
                IAction executeAction = new ExecuteAction();
                var outputData = (executeAction.Action(data) as ExecuteActionOutputData);
                // Unlike ExecuteInfoPath, the result document is returned without namespace
                // rewriting or a SOAP envelope.
                serviceResponse.Result = outputData.Result;

                // User details are looked up for the logged-in user from finxContext, not for a
                // substituted system post user. The lookup runs even when no ROI logs follow.
                var userdetails = await userService.GetById(finxContext.LoggedInUserId.Value);
                // ROI logs are stored only when the action produced at least one. The converted
                // list is cast to the list type of the matching product type; product types other
                // than Transaction and Query store nothing.
                if (outputData.RoiLog != null && outputData.RoiLog.Count > 0)
                {
                    var logs = RoiLogsConverter.SetRoiLogs(outputData.RoiLog, productType, userdetails.Result);

                    if (productType == ProductType.Transaction)
                    {
                        await roiService.AddTransactionRoi(logs as List<MelriTro.SharedInfra.Models.UG.TransactionROILogs>);
                    }
                    else if (productType == ProductType.Query)
                    {
                        await roiService.AddQueryRoi(logs as List<MelriTro.SharedInfra.Models.UG.QueryROILogs>);
                    }
                }
               
            }
            catch (FinxException fex)
            {
                // Each error in the exception becomes its own response error, and the status is
                // set to BadRequest.
                foreach (var error in fex.Errors)
                {
                    logger.LogError("Error in execution : Error Code : " + error.ErrorCode + " Error Message : " + error.Message);
                    serviceResponse.AddError(error.ErrorCode, error.Message).ResponseStatus = ResponseStatus.BadRequest;
                }
                logger.LogDebug("Exiting");
                return serviceResponse;
            }
            logger.LogDebug("Exiting");
            return serviceResponse;
        }
        /// <summary>
        /// Converts the document to a JSON string with Json.NET; for &lt;a&gt;1&lt;/a&gt; the
        /// result is {"a":"1"}. The string is returned typed as object.
        /// </summary>
        private object GetOutputObject(XDocument soapOutput)
        {
            logger.LogDebug("Entering");
            dynamic outputResult = JsonConvert.SerializeXNode(soapOutput);
            logger.LogDebug("Exiting");
            return outputResult;
        }
        /// <summary>
        /// Builds a document whose root is Run, holding RunParameter, QueryParameter and
        /// LanguageData in that fixed order when each is non-null, followed by a Validate element.
        /// With Json payloads, each value's ToString text is read as JSON and wrapped in an element
        /// of that name, so {"A":"1"} as RunParameter becomes
        /// &lt;RunParameter&gt;&lt;A&gt;1&lt;/A&gt;&lt;/RunParameter&gt;. Other payloads go through
        /// GetXelementFromObject, and namespaces are stripped from the whole tree at the end.
        /// </summary>
        private XDocument GetInputStructureXDoc(ExecutionEntity executionEntity, PayloadType payloadType)
        {
            logger.LogDebug("Entering");
            XDocument xResult = new XDocument();


            XElement xRunParam = null;
            XElement xQueryParam = null;
            XElement xLanguageData = null;
            XElement xRun = new XElement("Run");
            if (payloadType == PayloadType.Json)
            {
                if (executionEntity.RunParameter != null)
                {
                    xRun.Add(JsonConvert.DeserializeXNode(executionEntity.RunParameter.ToString(), "RunParameter").Root);
                }

                if (executionEntity.QueryParameter != null)
                {
                    xRun.Add(JsonConvert.DeserializeXNode(executionEntity.QueryParameter.ToString(), "QueryParameter").Root);
                }

                if (executionEntity.LanguageData != null)
                {
                    xRun.Add(JsonConvert.DeserializeXNode(executionEntity.LanguageData.ToString(), "LanguageData").Root);
                }
            }
            else
            {
                if (executionEntity.RunParameter != null)
                {
                    xRunParam = GetXelementFromObject(executionEntity.RunParameter, "RunParameter");
                    xRun.Add(xRunParam);
                }
                if (executionEntity.QueryParameter != null)
                {
                    xQueryParam = GetXelementFromObject(executionEntity.QueryParameter, "QueryParameter");
                    xRun.Add(xQueryParam);
                }
                if (executionEntity.LanguageData != null)
                {
                    xLanguageData = GetXelementFromObject(executionEntity.LanguageData, "LanguageData");
                    xRun.Add(xLanguageData);
                }
            }
            // A bool content value is written as lowercase text, so Validate reads true or false.
            xRun.Add(new XElement("Validate", executionEntity.Validate));
            // The tree is rebuilt without namespaces, which also drops attributes on elements that
            // have child elements.
            var res = RemoveAllNamespaces(xRun);
            xResult.Add(res);

            logger.LogDebug("Exiting");
            return xResult;
        }
        /// <summary>
        /// Serializes a value with XmlSerializer and returns it as an element named elemName, with
        /// namespaces removed from its descendants. The empty prefix-to-namespace mapping keeps the
        /// serializer from adding its default xsi and xsd declarations, and OmitXmlDeclaration
        /// leaves only the element text.
        /// </summary>
        private XElement GetXelementFromObject(dynamic param, string elemName)
        {
            logger.LogDebug("Entering");
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            XmlSerializer xmlSerializer = new XmlSerializer(param.GetType(), "");
            StringWriter stringWriter = new StringWriter();
            XElement xElem = new XElement("Run");
            // Only real arrays take this path. Each item gets its own serializer for its runtime
            // type and is added under an outer element that is later renamed to elemName; two Row
            // items passed as QueryParameter give <QueryParameter><Row/><Row/></QueryParameter>.
            // Lists and other collections go through the single-object branch and are serialized
            // whole.
            if (param is Array)
            {
                XElement outerRoot = new XElement("RunParameter");
                foreach (var item in param)
                {
                    stringWriter = new StringWriter();
                    XmlWriter writer = XmlWriter.Create(stringWriter, new XmlWriterSettings() { OmitXmlDeclaration = true });
                    xmlSerializer = new XmlSerializer(item.GetType(), "");
                    xmlSerializer.Serialize(writer, item, ns);
                    string serializedString = stringWriter.ToString();
                    xElem = XDocument.Parse(serializedString).Root;
                    outerRoot.Add(xElem);
                }
                xElem = outerRoot;
            }
            else
            {
                XmlWriter writer = XmlWriter.Create(stringWriter, new XmlWriterSettings() { OmitXmlDeclaration = true });
                xmlSerializer.Serialize(writer, param, ns);
                string serializedString = stringWriter.ToString();
                xElem = XDocument.Parse(serializedString).Root;
            }

            // Only descendants lose namespace declarations and get local names here. The root
            // keeps any attributes it has until the caller rebuilds the tree with
            // RemoveAllNamespaces.
            xElem.Name = elemName;
            xElem.Descendants().Attributes().Where(x => x.IsNamespaceDeclaration).Remove();
            foreach (XElement desc in xElem.Descendants())
                desc.Name = desc.Name.LocalName;
            logger.LogDebug("Exiting");
            return xElem;
        }
        /// <summary>
        /// Rebuilds an element recursively using only local names. A leaf keeps its text value and
        /// its attributes, while an element with children keeps only its rebuilt child elements, so
        /// its attributes and any text mixed between children are dropped. For &lt;p:A
        /// x="1"&gt;&lt;p:B&gt;v&lt;/p:B&gt;&lt;/p:A&gt; the result is
        /// &lt;A&gt;&lt;B&gt;v&lt;/B&gt;&lt;/A&gt;.
        /// </summary>
        private XElement RemoveAllNamespaces(XElement xmlDocument)
        {
            logger.LogDebug("Entering");
            if (!xmlDocument.HasElements)
            {
                XElement xElement = new XElement(xmlDocument.Name.LocalName);
                xElement.Value = xmlDocument.Value;

                foreach (XAttribute attribute in xmlDocument.Attributes())
                    xElement.Add(attribute);

                logger.LogDebug("Exiting");
                return xElement;
            }
            logger.LogDebug("Exiting");
            return new XElement(xmlDocument.Name.LocalName, xmlDocument.Elements().Select(el => RemoveAllNamespaces(el)));
        }
        /// <summary>
        /// Produces a WSDL without storing anything. It validates the request, builds publish
        /// properties, and returns the Wsdl from PublishAction; the request's own PublishOffline
        /// flag decides whether connection details are fetched. Validation failures throw
        /// FinxException to the caller rather than filling the response.
        /// </summary>
        public async Task<ServiceResponse<string>> GenerateWsdl(PublishRequestEntity publishEntity)
        {
            logger.LogDebug("Entering");
            ValidatePublishProperties(publishEntity);
            ServiceResponse<string> serviceResponse = new ServiceResponse<string>();
            serviceResponse.Result = string.Empty;
            

            PublishProperties publishProperties = await GetPropertiesForPublishing(publishEntity, publishEntity.PublishProperties.PublishOffline);

            PublishActionData data = new PublishActionData();
            data.PublishProperties = publishProperties;
            data.ScriptInfo = publishEntity.Scripts;

            IAction publishAction = new PublishAction();
            var outputData = publishAction.Action(data);
            serviceResponse.Result = (outputData as PublishActionOutputData).Wsdl;
            logger.LogDebug("Exiting");
            return serviceResponse;

        }
        /// <summary>
        /// A missing or empty script list fails at once with Scripts_Cannot_Be_Emtpy. Otherwise
        /// messages are collected and thrown together as Invalid_Publish_Params, so a request with
        /// a null blob and an empty service name gets both lines in one exception.
        /// </summary>
        private void ValidatePublishProperties(PublishRequestEntity publishEntity)
        {
            logger.LogDebug("Entering");

            StringBuilder errorMessage = new StringBuilder();
            if (publishEntity.Scripts == null || publishEntity.Scripts.Count == 0)
            {
                throw new FinxException("Scripts_Cannot_Be_Emtpy", "Please provide atleast one script to publish");
            }
            // The loop stops at the first null blob, so that message appears at most once however
            // many blobs are missing.
            foreach (var script in publishEntity.Scripts)
            {
                if (script.ScriptBlob == null)
                {
                    errorMessage.AppendLine("Blob cannot be empty");
                    break;
                }
            }
            if (string.IsNullOrEmpty(publishEntity.PublishProperties.ServiceName))
            {
                errorMessage.AppendLine("Service name cannot be empty");
            }

            if (errorMessage.Length > 0)
            {
                logger.LogError(errorMessage.ToString());
                throw new FinxException("Invalid_Publish_Params", errorMessage.ToString());
            }
            logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Reads the BaseUrl configuration row synchronously by waiting on a task, then appends the
        /// fixed API path. With value X the result is X/svr/api/v1/is/; with no row it is just
        /// /svr/api/v1/is/. Any failure while reading is logged and rethrown as
        /// Error_In_Getting_BaseUrl with the original exception inside.
        /// </summary>
        private string BaseUrl()
        {
            logger.LogDebug("Entering");
            string baseUrl = "";
            try
            {
                // get base url from db
                var baseUrlTask = Task.Run(async () =>
                {
                    return await systemConfigurationRepository.GetSingle(x => x.ConfigKey == "BaseUrl");
                });
                if (baseUrlTask.Result != null)
                {
                    baseUrl = baseUrlTask.Result.ConfigValue;
                }


            }
            catch (Exception ex)
            {
                logger.LogError("Error caught in getting base url from db");
                throw new FinxException("Error_In_Getting_BaseUrl", "Error caught in getting base url from db  ", ex);
            }

            logger.LogDebug("Exiting");
            return baseUrl + "/svr/api/v1/is/";
        }

        /// <summary>
        /// Validates the request, finds the current record for the service name, derives properties
        /// with connection details, and runs PublishAction. On success, a new record with the next
        /// version becomes the latest and the previous one is marked not latest, with both changes
        /// going through one SaveChangesAsync call. On failure, every PublishAction error is
        /// returned as PublishFailed with BadRequest.
        /// </summary>
        public async Task<ServiceResponse<PublishResponseEntity>> Publish(PublishRequestEntity publishEntity)
        {
            logger.LogDebug("Entering");
            ValidatePublishProperties(publishEntity);
            ServiceResponse<PublishResponseEntity> serviceResponse = new ServiceResponse<PublishResponseEntity>();

            // Publish changes here
            var newServiceData = new MelriTro.DAL.Entities.IS.IS_ServiceData();

            Guid userID = finxContext.LoggedInUserId.Value;
            Guid tenant = finxContext.TenantId.Value;
            Guid teamspace = finxContext.TeamspaceId.Value;
            Guid serviceId = Guid.NewGuid();
            // Version starts at 0, so a first publish stores version 1; republishing a name whose
            // current version is 3 stores 4.
            short version = 0;

            //if entity Tag exists, Make active flag as false
            MelriTro.DAL.Entities.IS.IS_ServiceData existingServiceData = await serviceDataRepository.GetServiceDetails(publishEntity.PublishProperties.ServiceName, teamspace, tenant);
            // The name lookup supplies the record to retire. Its IsLatest flag is cleared in
            // memory here and passed to Update only after PublishAction succeeds.
            if (existingServiceData != null)
            {
                existingServiceData.IsLatest = false;
                version = existingServiceData.Version;
            }

            // Publish always fetches connection details, whatever PublishOffline says, because it
            // passes false.
            PublishProperties publishProperties = await GetPropertiesForPublishing(publishEntity, false);

            PublishActionData data = new PublishActionData();
            data.PublishProperties = publishProperties;
            data.ScriptInfo = publishEntity.Scripts;

            IAction publishAction = new PublishAction();
            var outputData = publishAction.Action(data) as PublishActionOutputData;
            // Records are built and saved only when PublishAction reports Success.
            if (outputData.Success)
            {
                // The service URL is the base URL followed by
                // t/{tenant}/a/{teamspace}?name={service name}. The name is inserted as given,
                // without URL encoding.
                string serviceUrl = string.Format("{0}t/{1}/a/{2}?{3}{4}", this.BaseUrl(), tenant, teamspace, "name=", publishEntity.PublishProperties.ServiceName);

                //ServiceData
                newServiceData.ServiceScriptsInfo = new MelriTro.DAL.Entities.IS.IS_ServiceScriptsInfo();

                // The script info and the service share the new id, which is also stored as Id
                // below.
                newServiceData.ServiceScriptsInfo.ServiceId = newServiceData.ServiceId = serviceId;
                newServiceData.CreatedDate = DateTime.UtcNow;
                newServiceData.ServiceScriptsInfo.CreatedDate = DateTime.UtcNow;
                newServiceData.ModifiedDate = DateTime.UtcNow;
                newServiceData.ServiceScriptsInfo.ModifiedDate = DateTime.UtcNow;
                newServiceData.CreatedBy = userID;
                newServiceData.ServiceScriptsInfo.CreatedBy = userID;
                newServiceData.ModifiedBy = userID;
                newServiceData.ServiceScriptsInfo.ModifiedBy = userID;
                // Convert.ToInt16 throws OverflowException if the next version would exceed 32767.
                newServiceData.Version = System.Convert.ToInt16(version + 1);
                newServiceData.IsLatest = true;
                newServiceData.ConnectionName = publishEntity.PublishProperties.ConnectionName;
                newServiceData.IsAsync = publishEntity.PublishProperties.IsAsync;
                newServiceData.ProductType = publishEntity.PublishProperties.ProductType.ToString();
                newServiceData.Id = serviceId;
                newServiceData.ServiceDescription = publishEntity.PublishProperties.ServiceDescription;
                newServiceData.ServiceName = publishEntity.PublishProperties.ServiceName;
                newServiceData.EnableCache = publishEntity.PublishProperties.EnableCache;
                newServiceData.SystemPostUser = publishEntity.PublishProperties.SystemPostUser;
                newServiceData.SolutionId = publishEntity.PublishProperties.SolutionId;
                newServiceData.TeamSpaceId = teamspace;
                newServiceData.TenantId = tenant;
                newServiceData.WSDL = outputData.Wsdl;
                newServiceData.ServiceScriptsInfo.ScriptProps = outputData.ScriptProp;
                newServiceData.ServiceScriptsInfo.ScriptBlob = outputData.UpdatedBlob;
                newServiceData.ServiceUrl = serviceUrl;
                // The mapped instance, not newServiceData, is what gets added to the repository.
                var serviceDal = ISMap.mapper.Map<MelriTro.DAL.Entities.IS.IS_ServiceData, MelriTro.DAL.Entities.IS.IS_ServiceData>(newServiceData);
                // The retired record is updated and the new one added before the single save.
                if(existingServiceData != null)
                {
                    serviceDataRepository.Update(existingServiceData);
                }
                serviceDataRepository.Add(serviceDal);
                await serviceDataRepository.SaveChangesAsync();
                var publishResponseEntity = new PublishResponseEntity();
                publishResponseEntity.PublishUrl = serviceUrl;
                publishResponseEntity.ServiceId = serviceId;
                serviceResponse.Result = publishResponseEntity;

            }
            else
            {
                serviceResponse.ResponseStatus = ResponseStatus.BadRequest;
                foreach (var error in outputData.Error)
                {
                    serviceResponse.AddError("PublishFailed", error);
                }
            }
            logger.LogDebug("Exiting");
            return serviceResponse;
        }
        /// <summary>
        /// Copies the request's publish settings into PublishProperties after SetProductType has
        /// recomputed the product type from the scripts, so any product type sent by the caller is
        /// replaced. ErpObjects and GUIDependency get fixed values. When isOffline is false, the
        /// connection's client and server description are taken from the runner connection data.
        /// </summary>
        private async Task<PublishProperties> GetPropertiesForPublishing(PublishRequestEntity publishEntity, bool isOffline = false)
        {
            logger.LogDebug("Entering");
            SetProductType(publishEntity);
            PublishProperties publishProperties = new PublishProperties();
            publishProperties.PublishDetails = new PublishDetails();
            publishProperties.EnableCache = publishEntity.PublishProperties.EnableCache;
            publishProperties.IsOverwrite = publishEntity.PublishProperties.IsOverwrite;
            publishProperties.ProductType = publishEntity.PublishProperties.ProductType;
            publishProperties.ServiceDescription = publishEntity.PublishProperties.ServiceDescription;
            publishProperties.ServiceName = publishEntity.PublishProperties.ServiceName;
            publishProperties.SystemPostUser = publishEntity.PublishProperties.SystemPostUser;
            publishProperties.ConnectionName = publishEntity.PublishProperties.ConnectionName;
            publishProperties.PublishDetails.ErpObjects = "";
            publishProperties.PublishDetails.GUIDependency = 1;
            publishProperties.PublishDetails.PublishOffline = publishEntity.PublishProperties.PublishOffline;
            publishProperties.IsAsync = publishEntity.PublishProperties.IsAsync;
            
            if (!isOffline)
            {
                var sapData = await sapService.GetByConnectionNameSAPRunner(publishEntity.PublishProperties.ConnectionName, finxContext.TeamspaceId.Value);
                // With no connection data, the properties are returned here, before the SSO,
                // logon, client, server, SystemUsageLevelId and ValidationOn assignments below.
                if (sapData == null || sapData.Result == null) return publishProperties;
                publishProperties.PublishDetails.SSOType = 0;
                publishProperties.PublishDetails.EpLogonUsing = "";
                publishProperties.PublishDetails.SAPClient = sapData.Result.Client;
                publishProperties.PublishDetails.SAPServer = sapData.Result.Description;
            }
            publishProperties.PublishDetails.SystemUsageLevelId = 0;
            publishProperties.ValidationOn = publishEntity.PublishProperties.ValidationOn;
            logger.LogDebug("Exiting");
            return publishProperties;
        }
        /// <summary>
        /// Sets the request's product type to Query when any script with ScriptProps has ScriptType
        /// "SapDownload" or "Query", compared case-insensitively, and to Transaction otherwise.
        /// Scripts of types "Transaction" and "query" together give Query. It changes the request
        /// object itself.
        /// </summary>
        private void SetProductType(PublishRequestEntity publishEntity)
        {
            logger.LogDebug("Entering");
            var script = publishEntity.Scripts.Where(x => x.ScriptProps != null && ((x.ScriptProps.ScriptType.Equals("SapDownload", StringComparison.InvariantCultureIgnoreCase)) || (x.ScriptProps.ScriptType.Equals("Query", StringComparison.InvariantCultureIgnoreCase)))).FirstOrDefault();

            if (script != null)
            {
                publishEntity.PublishProperties.ProductType = ProductType.Query;
            }
            else
            {
                publishEntity.PublishProperties.ProductType = ProductType.Transaction;
            }
            logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Same mapping as CheckServiceByName, with the repository matching by id within the
        /// teamspace and tenant from finxContext.
        /// </summary>
        public async Task<ServiceResponse<bool>> CheckServiceByServiceId(Guid serviceId)
        {

            logger.LogDebug("Entering");
            Guid tenantId = finxContext.TenantId.Value;
            Guid teamspaceId = finxContext.TeamspaceId.Value;
            logger.LogInformation("Checking service by name for Service Id {0} , TeamSpace {1} , Tenant {2} ", serviceId, teamspaceId, tenantId);

            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            serviceResponse.Result = false;

            bool serviceFound = await serviceDataRepository.CheckByServiceId(serviceId, teamspaceId, tenantId);
            if (serviceFound)
            {
                logger.LogDebug("Service found");
                serviceResponse.ResponseStatus = ResponseStatus.Success;
                serviceResponse.Result = true;
            }
            else
            {
                logger.LogDebug("Service not found");
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                serviceResponse.Result = false;
                serviceResponse.AddError("SERVICE_NOT_FOUND", "the given service id does not exists");
            }
            logger.LogDebug("Exiting");
            return serviceResponse;
        }
    }
}
