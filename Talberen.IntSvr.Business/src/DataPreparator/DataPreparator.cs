/*
 * Builds the inputs for an SAP-backed run: an XML server-parameters document with policy, action
 * and license data, and an encrypted execution-info string holding logon details.
 * PrepareServerParams calls the action, policy, license and execution-info builders in that order
 * and stores each result on the one shared instance from Instance. Each builder throws
 * FinxException on missing input, so the first missing piece stops the rest. GetValidationParams
 * and the properties return what the last PrepareServerParams call stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.IS;
using Newtonsoft.Json;
using System.Configuration;
using System.Globalization;
using Talberen.IntSvr.Business.Common;
using ErrorCodes = Talberen.IntSvr.Business.Common.ErrorCodes;
using EncryptionDecryption = Talberen.UtilityFunctions.EncryptionDecryption;

namespace Talberen.IntSvr.Business.DataPreparator
{
    public class DataPreparator
    {
        #region Public Properties
        /// <summary>
        /// These properties are overwritten on each PrepareServerParams call, and because Instance
        /// hands out one object, every caller sees the latest call's values.
        /// </summary>
        public XElement Policy { get; set; }
        public XElement Action { get; set; }
        public XElement License { get; set; }
        public String ExecutionInfo { get; set; }
        public XDocument ServerParams { get; set; }
        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops a thread that waited on the lock from creating a second one.
        /// </summary>
        public static DataPreparator Instance
        {
            get
            {
                if (_dataPreparator == null)
                {
                    // if instance is null lock the object and create new instance
                    lock (_lockObject)
                    {
                        if (_dataPreparator == null)
                        {
                            _dataPreparator = new DataPreparator();
                        }
                    }
                }
                return _dataPreparator;
            }
        }
        /// <summary>
        /// Policy and Action must already be set by PrepareServerParams, since copying a null
        /// XElement throws ArgumentNullException.
        /// </summary>
        public XDocument GetValidationParams()
        {
            var validationParams = new XDocument(new XElement("ServerParams", new XElement(this.Policy), new XElement(this.Action)));
            return (validationParams);
        }
        /// <summary>
        /// A missing SAP configuration is reported as SAP_NotFound before the policy list is
        /// checked. If a later builder throws, properties set by earlier ones keep their new values
        /// while ServerParams keeps the previous document.
        /// </summary>
        public void PrepareServerParams(List<GetPolicyModel> policiesObject, XElement systemUsage, string username, SAPServerConfigurationGet sapServerDetails, SapCredsGet sapCreds, List<MyInfoLicenseModel> infoLicenseModels, string runInfoXml, string authData, Guid teamspaceId, SapCredsGet windowsCreds, bool validate = false)
        {
            this.Action = PrepareActionData(systemUsage, username, sapServerDetails);
            this.Policy = PreparePolicyData(policiesObject);
            this.License = PrepareLicenseData(infoLicenseModels);
            // ExecutionInfo is kept apart and is not placed in ServerParams.
            this.ExecutionInfo = PrepareExecutionInfo(sapServerDetails, sapCreds, runInfoXml, authData);
            // Action is copied here under ExecuteDetails and again at the ServerParams root, so
            // the document holds the action data twice.
            XElement policyData = new XElement("PolicyData", new XElement("ExecuteDetails", new XElement(this.Policy), new XElement(this.Action)));
            // Only Validate follows the caller. EnableAQT, WFMTrace, SNCLibPath and SystemRunner
            // are fixed values.
            var serverParams = new XDocument(new XElement("ServerParams",
                new XElement("Validate", validate),
                new XElement("EnableAQT", false),
                new XElement("WFMTrace", true),
                new XElement("SNCLibPath", ""),
                new XElement(policyData),
                new XElement(this.Action),
                new XElement(License),
                new XElement("SiteIdentifier", teamspaceId),
                new XElement("UserName", username),
                new XElement("SystemRunner", "")));
            this.ServerParams = serverParams;
        }
        #endregion

        #region Private Properties

        private static object _lockObject = new object();
        private static DataPreparator _dataPreparator = null;




        #endregion
        #region Public methods



        #endregion
        #region Overrides


        #endregion

        #region helpers
        /// <summary>
        /// Builds the logon information from the SAP server details and credentials.
        /// </summary>
        /// <param name="sapDetails">SAP server configuration</param>
        /// <param name="sapCreds">SAP credentials</param>
        /// <returns>Logon info with updated data</returns>
        public LogonInformation GetLogonInformation(SAPServerConfigurationGet sapDetails, SapCredsGet sapCreds)
        {
            LogonInformation logonInformation = new LogonInformation();
            logonInformation.SapServerInformation.SystemNo = sapDetails.LogonOptions.InstanceNo;
            logonInformation.SapServerInformation.ApplicationServerHost = sapDetails.LogonOptions.ApplicationServerHost;
            logonInformation.SapServerInformation.Client = sapDetails.Client;
            logonInformation.SapServerInformation.MsgLogonGroup = sapDetails.LogonOptions.LogonGroup;
            logonInformation.SapServerInformation.MessageServerHost = sapDetails.LogonOptions.MessageServerHost;
            logonInformation.SapServerInformation.MessageServerPort = sapDetails.LogonOptions.MessageServerPort;
            // SSOType holds the numeric value of the auth type enum, not its name.
            logonInformation.SapServerInformation.SSOType = Convert.ToInt32(sapDetails.AuthType);
            logonInformation.SapServerInformation.SystemName = sapDetails.SystemId;
            // Only SNC and Enterprise Portal auth add SSO details.
            if (sapDetails.AuthType == EnumSapAuthType.ActivateSNC)
            {
                logonInformation.SapServerInformation.SSODetails.SNCQOP = sapDetails.AuthOptions.SNCQOP.ToString();
                logonInformation.SapServerInformation.SSODetails.SNCPartnerName = sapDetails.AuthOptions.SNCName;
                logonInformation.SapServerInformation.SSODetails.SNCWithUserPassword = sapDetails.AuthOptions.SNC_logon_with_user_password.ToString();
                logonInformation.SapServerInformation.SSODetails.SNCMyName = sapDetails.AuthOptions.User;
                logonInformation.SapServerInformation.SNCLibPath = ConfigurationManager.AppSettings["SNCLibPath"];
            }
            else if (sapDetails.AuthType == EnumSapAuthType.SAPEnterprisePortal)
            {
                // EP_Logon_Using must have a value, because .Value is read. Its enum value is
                // written as a number string, so a member with value 1 gives "1".
                logonInformation.SapServerInformation.SSODetails.EpLogonUsing = ((byte)sapDetails.AuthOptions.EP_Logon_Using.Value).ToString();
                logonInformation.SapServerInformation.SSODetails.EpUrl = sapDetails.AuthOptions.EPURL;
            }
            // Without credentials the result holds server details only, with no language, user or
            // password.
            if (sapCreds != null)
            {

                logonInformation.SapServerInformation.SAPLogonLanguage = sapCreds.ConnectionDetail.Language;


                logonInformation.ServerCredentials.UserName = sapCreds.ConnectionDetail.SAPUserName;
                // A null stored password leaves Password unset instead of being decrypted.
                if (sapCreds.ConnectionDetail.SAPPassWord != null)
                {
                    logonInformation.ServerCredentials.Password = EncryptionDecryption.EncryptionHandler_AES_nist.DecryptString(sapCreds.ConnectionDetail.SAPPassWord, EncryptionContants.EncryptionKey);
                }

                // Window credentials are set only for SNC or for Enterprise Portal logon with user
                // credentials. They come from the same sapCreds detail.
                if (sapDetails.AuthType == EnumSapAuthType.ActivateSNC || (sapDetails.AuthType == EnumSapAuthType.SAPEnterprisePortal && sapDetails.AuthOptions.EP_Logon_Using == EnumEPLogonUsing.UserCredentials))
                {
                    var filecreds = sapCreds;


                    logonInformation.WindowCreds.Domain = filecreds.ConnectionDetail.Domain;
                    logonInformation.WindowCreds.UserName = filecreds.ConnectionDetail.Domain + "\\"+ filecreds.ConnectionDetail.UserName;
                    if (filecreds.ConnectionDetail.PassWord != null)
                    {
                        logonInformation.WindowCreds.Password = EncryptionDecryption.EncryptionHandler_AES_nist.DecryptString(filecreds.ConnectionDetail.PassWord, EncryptionContants.EncryptionKey);
                    }

                }
               
            }
            

            return logonInformation;
        }

        /// <summary>
        /// The result is the encrypted string form of the ExecutionData document, not XML.
        /// </summary>
        public string GetExecInfo(LogonInformation logonInformation, string runInfoXml, string authData)
        {
            XDocument execInfo = new XDocument();
            XElement executionData = new XElement("ExecutionData");
            using (MemoryStream ms = new MemoryStream())
            {
                using (TextWriter textWriter = new StreamWriter(ms))
                {
                    // Mapping the empty prefix to the empty namespace stops XmlSerializer from
                    // adding its default xsi and xsd declarations.
                    var namespaces = new XmlSerializerNamespaces();
                    namespaces.Add("", "");
                    XmlSerializer serializer = new XmlSerializer(typeof(LogonInformation));
                    serializer.Serialize(textWriter, logonInformation, namespaces);
                    // StreamWriter writes UTF-8 by default, so the stream bytes are decoded as
                    // UTF-8 and parsed back into an element.
                    executionData.Add(XElement.Parse(Encoding.UTF8.GetString(ms.ToArray())));
                }
            }

            executionData.Add(new XElement("TransactionPerRun", "0"));
            executionData.Add(new XElement("QueryTimeOut", "1200"));
            executionData.Add(new XElement("WFMTrace", false));
            executionData.Add(new XElement("EnableAQT", false));
            // authData is stored as text, so any markup in it is escaped, not parsed.
            executionData.Add(new XElement("AuthorizationFieldData", authData));
            // A non-empty runInfoXml must be well-formed, or XElement.Parse throws.
            if (!string.IsNullOrEmpty(runInfoXml))
            {
                executionData.Add(new XElement(XElement.Parse(runInfoXml)));
            }

            execInfo.Add(executionData);

            return EncryptionDecryption.EncryptionHandler_AES_nist.EncryptString(execInfo.ToString(), "EXEC_INFO_ENCRYPTION_KEY_PLACEHOLDER");
        }
        /// <summary>
        /// Unlike PrepareActionData, this also rejects an empty connection name, not just a null
        /// one.
        /// </summary>
        private string PrepareExecutionInfo(SAPServerConfigurationGet connDetails, SapCredsGet sapCreds, string runInfoXml, string authData)
        {
            if (connDetails == null || string.IsNullOrEmpty(connDetails.ConnectionName)) { throw new FinxException(ErrorCodes.SAP_NotFound, "No sap details found for the connection"); }
            if (sapCreds == null)
            {
                throw new FinxException(ErrorCodes.SAP_ConnectionDetails_DoesNotExist, "SAP Credential doesn't exists under Account ");
            }
            LogonInformation logonInformation = new LogonInformation();
            logonInformation = GetLogonInformation(connDetails, sapCreds);
            return GetExecInfo(logonInformation, runInfoXml, authData);
        }
        /// <summary>
        /// Prepares the roles element for input data.
        /// </summary>
        /// <param name="rolesObject">Roles dataset that contains roles object.</param>
        /// <returns>Roles element for input data.</returns>
        private XElement PrepareRolesData(RolesList rolesObject)
        {
            // A null list, a null IRole collection or an empty one all throw before serialization.
            if (rolesObject == null || rolesObject.IRole == null || rolesObject.IRole.Count == 0)
            {
                throw new FinxException(ErrorCodes.NO_Roles_Exists, "No roles found for the user");
            }

            string roleObject = JsonConvert.SerializeObject(rolesObject);

            // if there is no objects in userroles, serialize to empty an emoty list

            if (string.IsNullOrWhiteSpace(roleObject))
            {
                roleObject = "{\"IRole\": []}";
            }

            XDocument rolesData;
            // The IRole array becomes repeated IRole elements under an IRoleList root.
            rolesData = JsonConvert.DeserializeXNode(roleObject, "IRoleList");
            return rolesData.Root;
        }

        /// <summary>
        /// Prepares the policies element for input data.
        /// </summary>
        /// <param name="policiesObject">Policies dataset that contains policies object.</param>
        /// <returns>Policies element for input data.</returns>
        private XElement PreparePolicyData(List<GetPolicyModel> policiesObject)
        {
            if (policiesObject == null || policiesObject.Count == 0)
            {
                throw new FinxException(ErrorCodes.Policy_With_Id_Not_Present, "No policy found for the user ");
            }

            string policyObject = JsonConvert.SerializeObject(policiesObject);

            // if there is no objects in policies, serialize to empty an emoty list

            if (string.IsNullOrWhiteSpace(policyObject))
            {
                policyObject = "[]";
            }

            // Wrapping the array as a Policy property makes DeserializeXNode write one Policy
            // element per list entry under the Policies root. Two policies give a Policies root
            // with two Policy children.
            policyObject = "{\"Policy\":" + policyObject + "}";

            XDocument policyData = JsonConvert.DeserializeXNode(policyObject, "Policies");

            if (policyData != null && policyData.Root.Descendants().Any())
            {
                // Array properties also become repeated elements, so each policy's schedules
                // appear as several PolicySchedules children, which are renamed here.
                IEnumerable<XElement> elements = policyData.Elements().Where(x => x.Name.LocalName == "Policies");

                var policySchedules = elements.Elements().Elements("PolicySchedules");
                foreach (XElement schedule in policySchedules)
                {
                    schedule.Name = "IPolicyScheduleProxy";
                }

                elements = policyData.Root.Elements("Policy");
                // The repeated PolicyRule children are gathered into one wrapper. Copies go into a
                // temporary NewPolicyRule, the originals are removed, and only then is the wrapper
                // renamed PolicyRule, because renaming first would make the removal delete it too.
                // Schedules are grouped the same way under IPolicySchedules. Both wrappers are
                // added even when a policy has no rules or schedules.
                foreach (XElement element in elements)
                {
                    element.Add(new XElement("NewPolicyRule"));
                    element.Element("NewPolicyRule").Add(element.Elements("PolicyRule"));
                    element.Elements("PolicyRule").Remove();
                    element.Element("NewPolicyRule").Name = "PolicyRule";

                    element.Add(new XElement("IPolicySchedules"));
                    element.Element("IPolicySchedules").Add(element.Elements("IPolicyScheduleProxy"));
                    element.Elements("IPolicyScheduleProxy").Remove();

                }
                // Every TimeFrom and TimeTo is parsed with the current culture, shifted to UTC and
                // rewritten in the sortable universal format. For example, 10:00 at offset +02:00
                // becomes 08:00:00Z. An unparsable value throws FormatException.
                var xtimeElements = policyData.Descendants().Where(x => x.Name.LocalName == "TimeFrom" || x.Name.LocalName == "TimeTo"); ;
                foreach (var xtime in xtimeElements)
                {
                    xtime.Value = DateTime.Parse(xtime.Value, null, DateTimeStyles.AdjustToUniversal).ToString("u");
                }
            }
            else
            {
                // With no descendants, an empty Policies element is returned.
                policyData = XDocument.Parse("<Policies/>");
            }

            return policyData.Root;
        }

        /// <summary>
        /// Builds ActionData from four parts: script details holding an empty ErpObjects and the
        /// system usage element, the current UTC time, the SAP system's stage, id and client, and
        /// the user name.
        /// </summary>
        private XElement PrepareActionData(XElement systemUsage, string username, SAPServerConfigurationGet sapServerDetails)
        {
            // Preparing ErpObjects value
            XElement erpObj = new XElement("ScriptDetails", new XElement("ErpObjects"), systemUsage);

            // Preparing TimeOfDay value
            XElement timeOfDay = new XElement("ServerDetails", new XElement("TimeOfDay", DateTimeOffset.UtcNow.DateTime.ToString("u")));
            // Only a null connection name fails here. An empty name passes and is rejected later
            // in PrepareExecutionInfo.
            if (sapServerDetails == null || sapServerDetails.ConnectionName == null)
            {
                throw new FinxException(ErrorCodes.SAP_NotFound, "No sap details found for the connection");
            }
            // Every server type other than NonProduction is reported as Production.
            string sapStage = "Production";
            if (sapServerDetails.ServerTypeId == EnumServerType.NonProduction)
            {
                sapStage = "Non Production";
            }

            // Preparing ErpDetails value
            XElement erpData = new XElement("ErpDetails", new XElement("ServerType", sapStage),
                new XElement("SystemId", sapServerDetails.SystemId),
                new XElement("Client", sapServerDetails.Client));

            // Preparing CurrentUserDetails value
            XElement currentUserData = new XElement("CurrentUserDetails", new XElement("UserName", username));

            // Preparing ActionData value
            return new XElement("ActionData", new XElement(erpObj), new XElement(timeOfDay), new XElement(erpData), new XElement(currentUserData));
        }
        /// <summary>
        /// Each license model becomes one License element under ArrayOfLicense, with its dates in
        /// the sortable universal format.
        /// </summary>
        private XElement PrepareLicenseData(List<MyInfoLicenseModel> infoLicenseModels)
        {
            if(infoLicenseModels == null || infoLicenseModels.Count == 0)
            {
                throw new FinxException(ErrorCodes.Policy_With_Id_Not_Present, "No License found for the user ");
            }
            XElement licenseData = new XElement("LicenseData", new XElement("ArrayOfLicense"));
            foreach (var infoLicense in infoLicenseModels)
            {
                licenseData.Element("ArrayOfLicense").Add(new XElement("License",
                    new XElement("LicenseName", infoLicense.ProductName),
                    new XElement("LicenseType", infoLicense.LicenseType),
                    new XElement("CapabilityString", infoLicense.Module),
                    new XElement("BaseVersion", infoLicense.BaseVersion),
                    new XElement("LatestVersion", infoLicense.LatestVersion),
                    new XElement("IsBlocked", infoLicense.IsBlocked),
                    new XElement("ExpiryDate", infoLicense.ExpiryDate.ToString("u")),
                    new XElement("MaintenanceExpDate", infoLicense.MaintenanceExpDate.ToString("u"))));
            }
            return licenseData;
        }
        #endregion

    }
    /// <summary>
    /// Has no members, and its constructor does nothing.
    /// </summary>
    public class FormRunData
    {
        #region constructor

        public FormRunData()
        {

        }

        #endregion
    }
}
