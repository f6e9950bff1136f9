/*
 * Handles server-side requests from the UI to run a script as an auto run, a forms execute, or a
 * publish, leaving the core work to abstract methods in subclasses. Autorun and Execute decrypt
 * the execution-information XML into executionInfoXML, copy server parameters into it, choose the
 * active license, read the SSO type and validate the document before calling AutopostCore or
 * ExecuteCore. Publish skips decryption and licensing and instead assembles WSDL, operations and
 * result-schema output. ServerMode, SSoType, EplpgonUsing and ActiveLicense are set by earlier
 * steps and read by later ones, so call order matters. Autorun and Execute report every failure as
 * ServerProcessorException with a numeric code.
 */
namespace Talberen.Core.ServerInfrastructure
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Principal;
    using System.Text;
    using System.Xml.Linq;
    using Microsoft.Extensions.Logging;
    using Talberen.Common.Logging;
    using Talberen.Common.SapConnectorApi;
    using Talberen.Core.ClientData;
    using Talberen.Core.ClientData.Enums;
    using Talberen.Core.ClientData.Resources;

    using Talberen.Core.ClientUtility;
    using Talberen.Core.Server.SapOperations;
    using Talberen.Core.ServerInfrastructure.Builder;
    using Talberen.Core.ServerInfrastructure.Entities;
    using Talberen.Core.ServerInfrastructure.Helpers;
    using Talberen.Core.ServerInfrastructure.Interfaces;
    using Talberen.UtilityFunctions.EncryptionDecryption;
    using ProductType = Talberen.Core.Server.SapOperations.ProductType;

    /// <summary>
    /// core class for handling requesta from UI
    /// </summary>
    public abstract class ServerProcessor : IServerProcessor, IDisposable
    {
        /// <summary>
        /// Password used to decrypt the execution information (033's DataPreparator encrypts it with the same)
        /// </summary>
        protected const string ExecutionInfoPassword = "EXEC_INFO_ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// SSO type read from the execution information
        /// </summary>
        public Ssotype SSoType;

        /// <summary>
        /// flag to check SSO is present or absent
        /// </summary>
        private bool isSSO = false;

        /// <summary>
        /// Execution Information
        /// </summary>
        protected XDocument executionInfoXML = null;

        /// <summary>
        /// File Name like Password.xls
        /// </summary>
        private string scriptFileName = string.Empty;

        /// <summary>
        /// Array Index
        /// </summary>
        private int arrayIndex = 0;

        /// <summary>
        /// first row from which script has to be run on server
        /// </summary>
        private int startRow = 0;

        /// <summary>
        /// Initializes a new instance of the ServerProcessor class.
        /// </summary>
        protected ServerProcessor()
        {
        }

        /// <summary>
        /// Raised with the progress of an auto post run
        /// </summary>
        public abstract event EventHandler<XDocument> AutoPostProgress;

        /// <summary>
        /// Gets or sets the Active License
        /// </summary>
        protected string ActiveLicense { get; set; }

        /// <summary>
        /// Gets or sets the Capability String
        /// </summary>
        protected string CapabilityString { get; set; }

        /// <summary>
        /// Gets or sets the Start Row 
        /// </summary>
        protected int StartRow
        {
            get
            {
                // StartRow is backed by the startRow field, which ValidateExecutionXml writes
                // directly through int.TryParse during an auto run, so reading StartRow after
                // validation gives the parsed RunLaterSettings value.
                return startRow;
            }

            set
            {
                startRow = value;
            }
        }

        /// <summary>
        /// Gets or sets EngineType for execution
        /// </summary>
        public EngineType Mode { get; set; }

        /// <summary>
        /// Gets or sets Array Index
        /// </summary>
        public int ArrayIndex
        {
            get
            {
                return arrayIndex;
            }

            set
            {
                arrayIndex = value;
            }
        }

        /// <summary>
        /// Gets or sets Script File name on the server
        /// </summary>
        public string ScriptFileName
        {
            get
            {
                return scriptFileName;
            }

            set
            {
                scriptFileName = value;
            }
        }

        /// <summary>
        /// Set to AutoPost, Execute or Publish at the start of the matching public method.
        /// ValidateExecutionXml reads it to decide whether SiteIdentifier is required (only for
        /// None and Execute) and whether the RunLaterSettings StartRow is checked (only for
        /// AutoPost), so it must be assigned before validation runs.
        /// </summary>
        protected ServerMode ServerMode { get; set; }

        /// <summary>
        /// Assigned only by FillSapServerType and only when SSoType is EpLogon; for other SSO types
        /// it keeps whatever value it already had. It is passed to SsoLogon and decides, together
        /// with EpLogon, which credential rules apply in ValidateSoapMessageForExecutionAndLov and
        /// ValidateSapServerWithNonSSO.
        /// </summary>
        public EPLogonUsing EplpgonUsing { get; set; }// Changes for Session Center EP Logon

        /// <summary>
        /// Gets or sets Execution information XML, which has information like
        /// userid, password, SNC options, SSO option etc.
        /// </summary>
        public XDocument ExecutionInfoXML
        {
            get
            {
                return executionInfoXML;
            }

            // Assigning here replaces the whole document that FillSapServerType,
            // MergeServerParamsXml, ValidateExecutionXml and ModifyExecutionXml read and change in
            // place; Autorun and Execute also replace it through the field after decrypting their
            // input.
            set
            {
                executionInfoXML = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsSSO is true or not
        /// </summary>
        protected bool IsSSO
        {
            get
            {
                return isSSO;
            }

            set
            {
                isSSO = value;
            }
        }

        /// <summary>
        /// Gets or sets the path of where the asssemblies are loaded from
        /// </summary>
        public string AssemblyPath { get; set; }

        /// <summary>
        /// Stops the running auto run
        /// </summary>
        public abstract void StopAutoRun();

        /// <summary>
        /// Releases the resources of the processor
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Initiates the autopost operations for the script and fetches the processed data in to result data class.
        /// </summary>
        /// <param name="autoPostData">reference to class ClientServer.Entities.AutoRunData.</param>
        /// <returns>returns class ClientServer.Entities.AutoPostResult.</returns>
        public virtual AutoRunResult Autorun(AutoRunData autoPostData)
        {
            // Every exception other than ServerProcessorException is logged and rewrapped with
            // code 2045 in the catch blocks below, so a caller of Autorun only ever sees
            // ServerProcessorException.
            try
            {
                TalberenLogger.Instance.LogDebug("AutoPost called.");

                // Stays null when the input, its ExecutionInfoXML or its ScriptInfo is null; in
                // that case nothing is decrypted or run and null is returned without an exception.
                AutoRunResult autoPostResult = null;

                if (autoPostData != null && autoPostData.ExecutionInfoXML != null && autoPostData.ScriptInfo != null)
                {
                    TalberenLogger.Instance.LogDebug("Initializing Result data file array");

                    // Result Initialized as per number of TDs from input in uloader case. For recorder its 1
                    if (this.Mode.Equals(EngineType.Uploader))
                    {
                        // Uploader mode gets one result slot per entry of DataSource, so three
                        // data sources give an AutoRunResult created with 3. DataSource is read
                        // here without a null check of its own, so a null array raises an
                        // exception that the general catch turns into code 2045.
                        autoPostResult = new AutoRunResult(autoPostData.DataSource.Length);
                    }
                    else
                    {
                        // Every mode other than Uploader gets a result created with 1.
                        autoPostResult = new AutoRunResult(1);
                    }

                    // Must be set before ValidateExecutionXml so that the AutoPost-only StartRow
                    // check runs and the SiteIdentifier requirement, which applies to None and
                    // Execute, is skipped.
                    this.ServerMode = ServerMode.AutoPost;

                    TalberenLogger.Instance.LogDebug("Server Mode: " + this.ServerMode);

                    // The encrypted text is decrypted with the fixed ExecutionInfoPassword; any
                    // exception from decryption or from parsing the decrypted text below is caught
                    // by the general handler and reported as code 2045.
                    string decryptedString =
                        EncryptionHandler_AES_nist.DecryptString(
                            autoPostData.ExecutionInfoXML,
                            ExecutionInfoPassword);

                    // Parsing replaces any document left on this instance by an earlier call.
                    this.executionInfoXML = XDocument.Parse(decryptedString);
                    // Runs before FillSapServerType and ValidateExecutionXml because it copies
                    // nodes such as WFMTrace and SiteIdentifier that validation later requires,
                    // and it rewrites ServerCredentials/UserName for some SSO types by reading
                    // SSOType straight from the XML.
                    this.MergeServerParamsXml(autoPostData.ServerParams);
                    // Throws 2053 when ServerParams has no usable license, before any SSO or
                    // script work starts.
                    this.SetActiveLicense(autoPostData.ServerParams);
                    // Sets SSoType and, for EpLogon, EplpgonUsing; ValidateExecutionXml depends on
                    // both, so this call has to come first.
                    this.FillSapServerType();
                    this.ValidateExecutionXml();
                    // The result is passed by ref, so the subclass may replace the preallocated
                    // AutoRunResult; the license steps below act on whatever instance comes back.
                    this.AutopostCore(autoPostData, ref autoPostResult);
                    this.AddLicenseValues(autoPostResult);
                    // SetLicenseData replaces LicenseData on the result with the active license
                    // followed by the other licenses listed in ServerParams.
                    this.SetLicenseData(autoPostData, autoPostResult);
                }

                return autoPostResult;
            }
            catch (ServerProcessorException)
            {
                // Already carries its own error code, so it passes through unchanged instead of
                // being rewrapped as 2045.
                throw;
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogWarning(ex, string.Empty);

                // Uses the message of the deepest inner exception; for example, an exception
                // wrapping a FormatException yields the FormatException's message. An empty or
                // null message falls back to the localized text for 2045, and the original
                // exception is kept as the inner exception either way.
                string exception = this.GetInnerMostException(ex);

                if (String.IsNullOrEmpty(exception))
                {
                    throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2045)), ex, 2045);
                }
                else
                {
                    throw new ServerProcessorException(exception, ex, 2045);
                }
            }
        }

        /// <summary>
        /// Executes the imput file to update file on server,
        /// fetches the processed data in to result data class.
        /// </summary>
        /// <param name="formsRunningdata">reference to class ClientServer.Entities.FormsData</param>
        /// <returns>returns class ClientServer.Entities.FormsExecutionResult</returns>
        public virtual FormsExecutionResult Execute(FormsData formsRunningdata)
        {
            TalberenLogger.Instance.LogDebug("Execute called.");

            FormsExecutionResult exeresult = new FormsExecutionResult();
            // Stays IntPtr.Zero unless SsoLogon hands back a logon token; it is only used to
            // impersonate a Windows identity around the script run.
            IntPtr token = IntPtr.Zero;

            try
            {
                // When any of these four inputs is null the method returns the empty
                // FormsExecutionResult created above without decrypting or running anything.
                if (formsRunningdata != null && formsRunningdata.ExecutionInfoXML != null &&
                    formsRunningdata.Scriptinfo != null && formsRunningdata.SoapInputMessage != null)
                {
                    // Checked before decryption, so props without a non-empty ScriptName fail
                    // quickly with 2049.
                    this.CheckForScriptNameInScriptProps(formsRunningdata.Scriptinfo.ScriptProps);
                    
                    TalberenLogger.Instance.LogDebug("Initializing Result data file array");
                    
                    // Execute mode makes ValidateExecutionXml require SiteIdentifier and skips the
                    // StartRow check used by auto runs.
                    this.ServerMode = ServerMode.Execute;

                    // Same decryption and parse path as Autorun; here any failure is reported as
                    // code 2046 by the catch below.
                    string decryptedString = EncryptionHandler_AES_nist.DecryptString(formsRunningdata.ExecutionInfoXML, ExecutionInfoPassword);
                    this.executionInfoXML = XDocument.Parse(decryptedString);

                    this.MergeServerParamsXml(formsRunningdata.ServerParams);
                    this.SetActiveLicense(formsRunningdata.ServerParams);
                    // SSoType and EplpgonUsing must be known before the SOAP message is checked,
                    // since the credential rules in the next call depend on them.
                    this.FillSapServerType();

                    // Rejects a SOAP message that carries Windows or SAP credentials the
                    // configured logon type does not accept, before ModifyExecutionXml copies
                    // those credentials into the execution XML.
                    this.ValidateSoapMessageForExecutionAndLov(formsRunningdata.SoapInputMessage);
                    // Copies Windows credentials, SAP credentials and the logon language from the
                    // SOAP message into executionInfoXML, so the validation and logon steps that
                    // follow see the merged values.
                    this.ModifyExecutionXml(formsRunningdata.SoapInputMessage);
                    // Replaces the result created at the start of the method, so the returned
                    // object only holds data from this run.
                    exeresult = new FormsExecutionResult();

                    // Could be done on UI, but its okay to do it again at server side
                    ScriptInfo objScriptInfo = formsRunningdata.Scriptinfo;

                    // Check if script is null
                    if (objScriptInfo == null)
                    {
                        TalberenLogger.Instance.LogWarning("Script stream empty in forms data.");
                        throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2005)), 2005);
                    }

                    // Check if input data is empty
                    if (formsRunningdata.SoapInputMessage == null)
                    {
                        TalberenLogger.Instance.LogWarning("No source data to execute.");
                        throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2003)), 2003);
                    }

                    // When the subclass cannot open the script, nothing runs and the result goes
                    // back without license data.
                    if (this.OpenScriptFromServer(objScriptInfo))
                    {
                        // Validation runs only after ModifyExecutionXml, so credentials supplied
                        // in the SOAP message can satisfy the ServerCredentials, UserName and
                        // WindowCreds requirements checked here.
                        this.ValidateExecutionXml();

                        this.CheckDocAttachmentInOlderScript();    // For BDC Docs
                        // Run settings come from the subclass and are tagged as a server execute
                        // of the scripting run type before PreRunValidations inspects them
                        // together with the SOAP input.
                        XElement runSettings = this.CreateRunSettings();

                        runSettings.Add(new XElement("ServerExecute", true));

                        // Add Run Type tag with Scripting
                        runSettings.Add(new XElement("RunExecutionType", RunExecutionType.Scripting.GetDescription()));
                        this.PreRunValidations(formsRunningdata.SoapInputMessage, runSettings);

                        // The subclass's GUI scripting flag is passed to SsoLogon along with the
                        // execution XML, SSoType and EplpgonUsing.
                        bool isGuiScripting = this.IsProcessorInGuiScriptingMode();
                        // When SsoLogon returns true a non-zero token is required and the run
                        // happens under that Windows identity; a zero token fails with 2006. When
                        // it returns false the run uses the current identity.
                        if (SAPConnectionHelper.SsoLogon(out token, ExecutionInfoXML, isGuiScripting, this.SSoType, this.EplpgonUsing))
                        {
                            if (token != IntPtr.Zero)
                            {
                                // The impersonation context is disposed at the end of the using
                                // block, so only CanExecuteScript and ExecuteCore run as the
                                // impersonated user; license handling afterwards runs under the
                                // original identity.
                                using (WindowsIdentity.Impersonate(token))
                                {
                                    // The capability check against ServerParams happens right
                                    // before the run, inside the same identity as ExecuteCore.
                                    this.CanExecuteScript(formsRunningdata.ServerParams);
                                    this.ExecuteCore(formsRunningdata, exeresult, runSettings);
                                }
                            }
                            else
                            {
                                TalberenLogger.Instance.LogWarning("No token received from SSOLogon.");
                                throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2006)), 2006);
                            }
                        }
                        else
                        {
                            // Same capability check and run as the impersonated branch, but
                            // without changing identity.
                            this.CanExecuteScript(formsRunningdata.ServerParams);
                            this.ExecuteCore(formsRunningdata, exeresult, runSettings);
                        }

                        // License values are added and LicenseData is set only after a run, so an
                        // early failure leaves the result without them.
                        this.AddLicenseValues(exeresult);
                        this.SetLicenseData(formsRunningdata, exeresult);
                    }
                }

                return exeresult;
            }
            catch (ServerProcessorException)
            {
                // Already carries its own error code, so it passes through unchanged instead of
                // being rewrapped as 2046.
                throw;
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogWarning(ex, string.Empty);

                // An empty innermost message falls back to the localized text for 2046; otherwise
                // that message becomes the text of the new exception.
                string exceptionmsg = this.GetInnerMostException(ex);
                
                if (string.IsNullOrEmpty(exceptionmsg))
                {
                    throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2046)), ex, 2046);
                }
                else
                {
                    throw new ServerProcessorException(exceptionmsg, ex, 2046);
                }
            }
        }

        /// <summary>
        /// Sets the executiionInfoXml object with a sapserverinformation node (Ssotype etc) and the ss details node
        /// </summary>
        protected void FillSapServerType()
        {
            // Checks the execution XML shape in order, each failure with its own code: null
            // document 2009, null or wrongly named root 2010, no LogonInformation 2011, no
            // SapServerInformation 2037, no SSOType 2080. Only after all of these pass are SSoType
            // and EplpgonUsing read.
            if (this.ExecutionInfoXML == null)
            {
                TalberenLogger.Instance.LogWarning("Execution Info xml is null.");
                throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2009)), 2009);
            }
            else
            {
                if (this.ExecutionInfoXML.Root == null)
                {
                    TalberenLogger.Instance.LogWarning("Execution Info xml has Root null");
                    throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2010)), 2010);
                }
                else
                {
                    // The root must be named ExecutionData; only the local name is compared, so a
                    // namespace on the root element is accepted.
                    if (!this.ExecutionInfoXML.Root.Name.LocalName.Equals("ExecutionData"))
                    {
                        TalberenLogger.Instance.LogWarning("Execution Info xml has Root null");
                        throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2010)), 2010);
                    }
                }

                if (this.ExecutionInfoXML.Root.Element("LogonInformation") == null)
                {
                    TalberenLogger.Instance.LogDebug("Execution Info xml has no logon information tag.");
                    throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2011)), 2011);
                }
                else
                {
                    if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation") == null)
                    {
                        TalberenLogger.Instance.LogDebug("SAPServer information does not exist under logon information tag.");
                        throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2037)), 2037);
                    }
                    else
                    {
                        if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SSOType") == null)
                        {
                            TalberenLogger.Instance.LogDebug("SAPServer information does not exist under logon information tag.");
                            throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2080)), 2080);
                        }
                    }
                }
            }

            // Getting SSoType from execution info xml
            if (this.ExecutionInfoXML.Root.Element("LogonInformation") != null)
            {
                // The checks above have already thrown if either element is absent; SSOType is
                // parsed into the Ssotype enum through GetValueOfElement.
                if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation") != null)
                {
                    this.SSoType = this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").GetValueOfElement<Ssotype>("SSOType");
                    if (this.SSoType == Ssotype.EpLogon)
                    {
                        // EpLogonUsing is read from SSODetails only for EpLogon, so this logon
                        // type needs SSODetails under SapServerInformation at this point.
                        this.EplpgonUsing = this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SSODetails").GetValueOfElement<EPLogonUsing>("EpLogonUsing");
                    }
                }
            }
        }

        /// <summary>
        /// Applies two rules that reject credentials the configured logon type does not accept.
        /// Rule one covers Windows credentials on Run, RunAsync and QueryData; rule two covers SAP
        /// credentials on the RunWithSAPCreds variants and QueryData. Empty credential values pass
        /// in most cases, so a client may send the elements blank. Needs SSoType and EplpgonUsing
        /// set by FillSapServerType.
        /// </summary>
        protected void ValidateSoapMessageForExecutionAndLov(XDocument soapMessage)
        {
            // Elements in the message are qualified with the root's namespace, so every lookup
            // below combines nameSpace with the local name.
            XNamespace nameSpace = soapMessage.Root.Name.Namespace;

            // Rule one applies when SSoType is SiteMinder, X509, SAPSSO, Cybersafe or NonSSO,
            // EpLogon using Credentials, or WindowsSSO with SNCWithUserPassword set to true; for
            // WindowsSSO the flag is read from SSODetails.
            if (this.SSoType == Ssotype.SiteMinder || this.SSoType == Ssotype.X509 || this.SSoType == Ssotype.SAPSSO || this.SSoType == Ssotype.Cybersafe || (this.SSoType == Ssotype.EpLogon && this.EplpgonUsing == EPLogonUsing.Credentials) || this.SSoType == Ssotype.NonSSO || (this.SSoType == Ssotype.WindowsSSO && this.executionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SSODetails").GetValueOfElement<bool>("SNCWithUserPassword")))
            {
                if (soapMessage.Root.Name.LocalName.Equals("Run") || soapMessage.Root.Name.LocalName.Equals("RunAsync") || soapMessage.Root.Name.LocalName.Equals("QueryData"))
                {
                    if (soapMessage.Root.Element(nameSpace + "WindowsCredentials") != null)
                    {
                        // If SAP Cred is not present
                        string windowsUser = soapMessage.Root.Element(nameSpace + "WindowsCredentials").GetValueOfElement<string>(nameSpace + "WindowsUserName");
                        string windowsPassword = soapMessage.Root.Element(nameSpace + "WindowsCredentials").GetValueOfElement<string>(nameSpace + "WindowsPassword");

                        // A WindowsCredentials element is allowed here only when both its user
                        // name and password are empty; for example, a user name with an empty
                        // password still fails with 2079.
                        if (!string.IsNullOrEmpty(windowsUser) || !string.IsNullOrEmpty(windowsPassword))
                        {
                            throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2079)), 2079);
                        }
                    }
                }
            }
            
            // Rule two checks the SAP-credential operations and QueryData; a message without a
            // SAPCredentials element passes whatever the logon type.
            if ((soapMessage.Root.Name.LocalName.Equals("RunWithSAPCreds") ||
                soapMessage.Root.Name.LocalName.Equals("BulkRunWithSAPCreds") || soapMessage.Root.Name.LocalName.Equals("RunWithSAPCredsAsync")) || soapMessage.Root.Name.LocalName.Equals("QueryData"))
            {
                XElement sapCredentialsNode = soapMessage.Root.Element(nameSpace + "SAPCredentials");

                if (sapCredentialsNode != null)
                {
                    // Applies when SSoType is X509, SAPSSO, Cybersafe, EpLogon using SPNego, or
                    // WindowsSSO with SNCWithUserPassword false.
                    if (this.SSoType == Ssotype.X509 || this.SSoType == Ssotype.SAPSSO || this.SSoType == Ssotype.Cybersafe || (this.SSoType == Ssotype.EpLogon && this.EplpgonUsing == EPLogonUsing.SPNego) || (this.SSoType == Ssotype.WindowsSSO && !this.executionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SSODetails").GetValueOfElement<bool>("SNCWithUserPassword")))
                    {
                        if (soapMessage.Root.Name.LocalName.Equals("QueryData"))
                        {
                            // This reads SAPUser, the same element ModifyExecutionXml reads the
                            // user from.
                            string sapUser = soapMessage.Root.Element(nameSpace + "SAPCredentials").GetValueOfElement<string>(nameSpace + "SAPUser");
                            string sapPassword = soapMessage.Root.Element(nameSpace + "SAPCredentials").GetValueOfElement<string>(nameSpace + "SAPPassword");

                            // For QueryData only non-empty values are rejected with 2082, so a
                            // QueryData with blank SAPUser and SAPPassword still passes.
                            if (!string.IsNullOrEmpty(sapUser) || !string.IsNullOrEmpty(sapPassword))
                            {
                                throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2082)), 2082);
                            }
                        }
                        else
                        {
                            // For the RunWithSAPCreds variants the mere presence of SAPCredentials
                            // fails with 2078, even when its values are empty.
                            throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2078)), 2078);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Initiates the publish operations for the script and fetches
        /// the wsdl contents, binding contents and operation-script map in to result data class.
        /// </summary>
        /// <param name="formsPublishData">reference to class ClientServer.Entities.FormsPublishData.</param>
        /// <returns>returns class ClientServer.Entities.FormsResult.</returns>
        public virtual FormsResult Publish(PublishData formsPublishData)
        {
            // Unlike Autorun and Execute, Publish neither decrypts execution information nor
            // checks licenses nor wraps exceptions, so any failure in the steps below reaches the
            // caller as it was thrown.
            TalberenLogger.Instance.LogDebug("Publish called.");
            FormsResult wsdlResult = null;

            // Returns null when the data or its Scriptinfo is null.
            if (formsPublishData != null && formsPublishData.Scriptinfo != null)
            {
                // Props without a non-empty ScriptName fail with 2049 before anything else is
                // done.
                this.CheckForScriptNameInScriptProps(formsPublishData.Scriptinfo.ScriptProps);

                wsdlResult = new FormsResult();

                this.ServerMode = ServerMode.Publish;

                // The return value is not checked in this mode; publishing continues after the
                // call whatever it returns.
                this.OpenScriptFromServer(formsPublishData.Scriptinfo);

                // If prop xml is not provided for identifying source name, source data, destination type then
                // default values will be set based on the script type
                if (formsPublishData.PropsXml == null)
                {
                    // A document with an empty PublishDetails root is substituted so the Root
                    // lookups below have a document to read.
                    formsPublishData.PropsXml = new XDocument(new XElement("PublishDetails"));
                }

                TalberenLogger.Instance.LogDebug("Forms Publish Data's Props Xml: " + formsPublishData.PropsXml);
                TalberenLogger.Instance.LogDebug("Product Type: " + formsPublishData.PropsXml.Root.Element("ProductType"));
                
                // The subclass validates the script properties before any WSDL is generated.
                this.ValidateScriptProperties(formsPublishData);

                // Generate WSDL
                XDocument wsdlContentsDoc = this.GenerateWsdlforScript(formsPublishData);
                // WSDL generation runs after OpenScriptFromServer, so the subclass works on the
                // script it has just loaded.
                wsdlResult.WsdlContents = wsdlContentsDoc;

                XDocument propsInfo = formsPublishData.Scriptinfo.ScriptProps;
                // Functional script type and field list are taken from the processor's loaded
                // script and are appended to the result schema further down.
                string functionalScriptType = this.GetFunctionalScriptType();
                string scriptFields = this.GetScriptFields();

                ScriptInfo scriptInfo = new ScriptInfo();
                // The blob returned is the processor's current script text encoded as UTF-8, not
                // the blob that came in, while the props document is passed through as it was
                // received.
                scriptInfo.ScriptBlob = Encoding.UTF8.GetBytes(this.GetProcessorScript());
                scriptInfo.ScriptProps = propsInfo;
                wsdlResult.Scriptinfo = scriptInfo;
                var opsGen = new OperationGenerator();

                ProductType productType;
                string productTypeStr = formsPublishData.PropsXml.Root.Element("ProductType").Value.ToString();
                // The TryParse result is not used: an unrecognized ProductType string leaves
                // productType at default(ProductType), and that value is what GenerateOperations
                // receives.
                Enum.TryParse<ProductType>(productTypeStr, out productType);
                // The PublishDetails child of the props root is wrapped in a new document for the
                // generator.
                wsdlResult.OperationsInfo = opsGen.GenerateOperations(productType, new XDocument(formsPublishData.PropsXml.Root.Element("PublishDetails")));

                // Generate Result.xml
                wsdlResult.ResponseResult = this.GeneratePublishInfo();

                // Add Functional Script Type as a node inside Result.xml schema
                if (wsdlResult.ResponseResult.Root != null)
                {
                    // FunctionalScriptType and ScriptFields are appended after whatever schema
                    // GeneratePublishInfo produced.
                    wsdlResult.ResponseResult.Root.Add(new XElement("FunctionalScriptType", functionalScriptType));
                    wsdlResult.ResponseResult.Root.Add(new XElement("ScriptFields", scriptFields));
                }
                else
                {
                    wsdlResult.ResponseResult.Add(new XElement("FunctionalScriptType", functionalScriptType));
                    wsdlResult.ResponseResult.Add(new XElement("ScriptFields", scriptFields));
                }
            }

            return wsdlResult;
        }

        /// <summary>
        /// Executes the imput file to get the list of values for drop down
        /// </summary>
        /// <param name="queryParams">query parameters</param>
        /// <returns>returns the list of values</returns>
        public abstract XDocument QueryListofValues(QueryLOVParams queryParams);

        /// <summary>
        /// Method to check if script has authorization to be run by the user. Applicable for WFM
        /// </summary>
        /// <param name="scriptInfo">reads script Info</param>
        /// <param name="sapConnection">reads sap connection</param>
        /// <param name="runsettings">reads run settings</param>
        protected virtual void CheckWfmRunAuthorization(XDocument scriptInfo, object sapConnection, XElement runsettings)
        {
        }

        /// <summary>
        /// Modify run setting as per the script document
        /// </summary>
        /// <param name="runSettings">Run setting xml</param>
        protected virtual void ModifyRunSettingsAsPerScriptDoc(XElement runSettings)
        {
        }

        /// <summary>
        /// check document attachemts for older scripts
        /// </summary>
        protected abstract void CheckDocAttachmentInOlderScript();

        /// <summary>
        /// Merge all the server param settings into execution info xml
        /// </summary>
        /// <param name="serverParams">contains all serevr param settings</param>
        protected virtual void MergeServerParamsXml(XDocument serverParams)
        {
            // Each optional top-level node of serverParams is copied with new XElement, so the
            // execution XML gets its own copy and serverParams stays unchanged. Add always
            // appends, so calling this twice on the same document leaves two copies of each node,
            // and later lookups with Element find the first.
            if (serverParams.Root.Element("Validate") != null)
            {
                this.ExecutionInfoXML.Root.Add(new XElement(serverParams.Root.Element("Validate")));
            }

            if (serverParams.Root.Element("WFMTrace") != null)
            {
                this.ExecutionInfoXML.Root.Add(new XElement(serverParams.Root.Element("WFMTrace")));
            }

            if (serverParams.Root.Element("PolicyData") != null)
            {
                this.ExecutionInfoXML.Root.Add(new XElement(serverParams.Root.Element("PolicyData")));
            }

            // Here the site identifier node of server params is being created for SF
            if (serverParams.Root.Element("SiteIdentifier") != null)
            {
                this.ExecutionInfoXML.Root.Add(new XElement(serverParams.Root.Element("SiteIdentifier")));
            }

            // Here the preferences node of server params is being created for SF
            if (serverParams.Root.Element("Preferences") != null)
            {
                this.ExecutionInfoXML.Root.Add(new XElement(serverParams.Root.Element("Preferences")));
            }

            // SNCLibPath goes under SapServerInformation and is dropped without notice when
            // LogonInformation or SapServerInformation is absent.
            if (serverParams.Root.Element("SNCLibPath") != null)
            {
                if (this.ExecutionInfoXML.Root.Element("LogonInformation") != null)
                {
                    if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation") != null)
                    {
                        this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Add(new XElement(serverParams.Root.Element("SNCLibPath")));
                    }
                }
            }

            // The blocks below rewrite ServerCredentials/UserName for three SSO types. Because
            // Autorun and Execute call this before FillSapServerType, the type is read straight
            // from the XML rather than from SSoType. Each value goes through Utility.GetUserName
            // before it is stored.
            if (serverParams.Root.Element("UserName") != null)
            {
                if (this.ExecutionInfoXML.Root.Element("LogonInformation") != null)
                {
                    // Changes 6.2 - Adding run as user credentials in Execution Info xml 
                    if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation") != null)
                    {
                        if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SSOType") != null)
                        {
                            // For X509 the UserName parameter is used as given, and only an
                            // existing ServerCredentials/UserName element is updated; no element
                            // is created.
                            if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").GetValueOfElement<Ssotype>("SSOType") == Ssotype.X509)
                            {
                                if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("ServerCredentials") != null)
                                {
                                    if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("ServerCredentials").Element("UserName") != null)
                                    {
                                        // Change is done for X509 domain user
                                        this.ExecutionInfoXML.Root.Element("LogonInformation").Element("ServerCredentials")
                                                                   .Element("UserName").Value
                                                                   = Utility.GetUserName(serverParams.Root.Element("UserName").Value);
                                    }
                                }
                            }
                        }
                    }

                    if (this.ExecutionInfoXML.Root.Element("LogonInformation") != null && serverParams.Root.Element("UserName") != null)
                    {
                        if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation") != null)
                        {
                            if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SSOType") != null)
                            {
                                // For SAPSSO the rewrite also requires SystemUserName_SapSso under
                                // SSODetails and an existing ServerCredentials/UserName element.
                                if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").GetValueOfElement<Ssotype>("SSOType") == Ssotype.SAPSSO)
                                {
                                    if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SSODetails") != null)
                                    {
                                        if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SSODetails").Element("SystemUserName_SapSso") != null)
                                        {
                                            if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("ServerCredentials").Element("UserName") != null)
                                            {
                                                // SystemRunner wins when present and non-empty; an
                                                // empty or absent SystemRunner falls back to
                                                // UserName. For example, SystemRunner "svc" and
                                                // UserName "u1" give "svc", while an empty
                                                // SystemRunner gives "u1".
                                                string mergrdUserName = string.Empty;
                                                if (serverParams.Root.Element("SystemRunner") != null)
                                                {
                                                    mergrdUserName = string.IsNullOrEmpty(serverParams.Root.Element("SystemRunner").Value)
                                                        ? serverParams.Root.Element("UserName").Value
                                                        : serverParams.Root.Element("SystemRunner").Value;
                                                }
                                                else
                                                {
                                                    mergrdUserName = serverParams.Root.Element("UserName").Value;
                                                }

                                                // Change is done for SAPSSO domain user   
                                                this.ExecutionInfoXML.Root.Element("LogonInformation").Element("ServerCredentials")
                                                    .Element("UserName").Value = Utility.GetUserName(mergrdUserName);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (this.ExecutionInfoXML.Root.Element("LogonInformation") != null && serverParams.Root.Element("UserName") != null)
                    {
                        if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation") != null)
                        {
                            if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SSOType") != null)
                            {
                                // For Cybersafe the same rule as SAPSSO applies, but keyed on
                                // SystemUserName_CyberSafe under SSODetails.
                                if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").GetValueOfElement<Ssotype>("SSOType") == Ssotype.Cybersafe)
                                {
                                    if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SSODetails") != null)
                                    {
                                        if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SSODetails").Element("SystemUserName_CyberSafe") != null)
                                        {
                                            if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("ServerCredentials").Element("UserName") != null)
                                            {
                                                // Same selection as the SAPSSO branch: a non-empty
                                                // SystemRunner is preferred, otherwise UserName.
                                                string mergrdUserName = string.Empty;
                                                if (serverParams.Root.Element("SystemRunner") != null)
                                                {
                                                    mergrdUserName = string.IsNullOrEmpty(serverParams.Root.Element("SystemRunner").Value)
                                                        ? serverParams.Root.Element("UserName").Value
                                                        : serverParams.Root.Element("SystemRunner").Value;
                                                }
                                                else
                                                {
                                                    mergrdUserName = serverParams.Root.Element("UserName").Value;
                                                }

                                                // Change is done for Cybersafed domain user
                                                this.ExecutionInfoXML.Root.Element("LogonInformation").Element("ServerCredentials").Element("UserName").Value = Utility.GetUserName(mergrdUserName);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks for script name in script props xml
        /// </summary>
        /// <param name="objScriptInfo">script object</param>
        protected void CheckForScriptNameInScriptProps(XDocument objScriptInfo)
        {
            // Check if script name property is empty
            if (objScriptInfo.Root.Element("ScriptName") == null ||
                string.IsNullOrEmpty(objScriptInfo.Root.GetValueOfElement<string>("ScriptName")))
            {
                // A missing ScriptName element and an empty value both end here with code 2049.
                TalberenLogger.Instance.LogWarning("Query file properties does not have script name.");
                throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2049)), 2049);
            }
        }

        /// <summary>
        /// Start the core action for AutoPost
        /// </summary>
        /// <param name="autoPostData">contains require datas for autopost</param>
        /// <param name="autoPostResult">contains the result of autopost</param>
        protected abstract void AutopostCore(AutoRunData autoPostData, ref AutoRunResult autoPostResult);

        /// <summary>
        /// Start the core action for execute
        /// </summary>
        /// <param name="formsData">contains all the data for execution</param>
        /// <param name="res">contains result of forms executions</param>
        /// <param name="runSettingsXelement">contains run settings</param>
        protected abstract void ExecuteCore(FormsData formsData, FormsExecutionResult res, XElement runSettingsXelement);

        /// <summary>
        /// Its result is passed to SAPConnectionHelper.SsoLogon in Execute together with the
        /// execution XML and the SSO settings.
        /// </summary>
        protected abstract bool IsProcessorInGuiScriptingMode();

        /// <summary>
        /// Opens the script from the server
        /// </summary>
        /// <param name="scriptInfo">contains information about the script</param>
        /// <returns>Open the script</returns>
        protected abstract bool OpenScriptFromServer(ScriptInfo scriptInfo);

        /// <summary>
        /// Gets the script document from the server
        /// </summary>
        /// <param name="scriptInfo">contains the script information</param>
        /// <returns>gets the script document</returns>
        protected abstract XDocument GetScriptDocFromServer(ScriptInfo scriptInfo);

        /// <summary>
        /// Run informaition on Input file record
        /// </summary>
        /// <param name="data">input file data</param>
        /// <param name="runSettings">parameters to write to input file</param>
        protected abstract void PreRunValidations(object data, XElement runSettings);

        /// <summary>
        /// Creates parameters to write to input file
        /// </summary>
        /// <returns>parameters to write to input file</returns>
        protected abstract XElement CreateRunSettings();

        /// <summary>
        /// Checks if script can be used with the given capabilty code
        /// </summary>
        /// <param name="serverParams">xml which has licence data</param>
        protected abstract void CanExecuteScript(XDocument serverParams);

        /// <summary>
        /// Checks for all the script properties, like BDC input file, script name, property file, input file etc..
        /// </summary>
        /// <param name="formsPublishData">reference to class ClientData.Entities.PublishData</param>
        protected abstract void ValidateScriptProperties(PublishData formsPublishData);

        /// <summary>
        /// Add license values
        /// </summary>
        /// <param name="autoPostResult">result data</param>
        protected abstract void AddLicenseValues(ResultData autoPostResult);

        /// <summary>
        /// Method to generate WSDL Contents
        /// </summary>
        /// <param name="formsPublishData">reference to class ClientData.Entities.PublishData</param>
        /// <returns>XDocument WSDL</returns>
        protected abstract XDocument GenerateWsdlforScript(PublishData formsPublishData);

        /// <summary>
        /// GeneratePublishInfo
        /// </summary>
        /// <returns>returns XDocument ClientData.resultData</returns>
        protected abstract XDocument GeneratePublishInfo();

        /// <summary>
        /// Gets Processor Script
        /// </summary>
        /// <returns>returns string</returns>
        protected abstract string GetProcessorScript();

        /// <summary>
        /// Gets Functional Script Type
        /// </summary>
        /// <returns>returns string ClientServer.Entities.FunctionalScriptType</returns>
        protected abstract string GetFunctionalScriptType();

        /// <summary>
        /// Gets the list of Script Fields
        /// </summary>
        /// <returns>returns string without quotes seperated by pipes</returns>
        protected abstract string GetScriptFields();

        /// <summary>
        /// Builds reference data with ReferenceDataScriptBuilder, choosing the build from
        /// CreationMode and OutputMode in the script props. The Query mode loads the script
        /// document through GetScriptDocFromServer; any other CreationMode, including an absent
        /// one, builds a byte blob from jsonString with no script document. The built value goes
        /// through Convert.ChangeType, so T is expected to be string for the Fields output and
        /// byte[] otherwise.
        /// </summary>
        public T GetRFQBlob<T>(XDocument scriptProps, byte[] scriptBlob, string jsonString)
        {
            string creationMode = scriptProps.Root.GetValueOfElement<string>(XmlTags.CreationMode.ToString());
            string outputMode = scriptProps.Root.GetValueOfElement<string>(XmlTags.OutputMode.ToString());

            ReferenceDataScriptBuilder objReferenceDataScriptBuilder = new ReferenceDataScriptBuilder();

            // The comparison is exact and case-sensitive, so a value such as "query" falls through
            // to the manual jsonString branch.
            if (creationMode == "Query")
            {
                ScriptInfo scriptInfo = new ScriptInfo();
                scriptInfo.ScriptBlob = scriptBlob;
                scriptInfo.ScriptProps = scriptProps;
                XDocument scriptDoc = this.GetScriptDocFromServer(scriptInfo);

                // OutputMode "Fields" builds a string of fields; every other OutputMode, including
                // an absent one, builds a byte blob from the script document.
                if (outputMode == "Fields")
                {
                    return (T)Convert.ChangeType(objReferenceDataScriptBuilder.Build<string>(ReferenceDataCreationMode.Query, ReferenceDataBuildMode.Fields, scriptDoc, scriptProps, string.Empty), typeof(T));
                }
                else
                {
                    return (T)Convert.ChangeType(objReferenceDataScriptBuilder.Build<byte[]>(ReferenceDataCreationMode.Query, ReferenceDataBuildMode.Blob, scriptDoc, scriptProps, string.Empty), typeof(T));
                }
            }
            else
            {
                return (T)Convert.ChangeType(objReferenceDataScriptBuilder.Build<byte[]>(ReferenceDataCreationMode.Manual, ReferenceDataBuildMode.Blob, null, scriptProps, jsonString), typeof(T));
            }
        }

        /// <summary>
        /// Checks if license is valid
        /// </summary>
        /// <param name="license">license</param>
        protected void SetActiveLicense(XDocument license)
        {
            // Picks the first license name from GetLicenses, in that preference order, that has at
            // least one unblocked, unexpired License entry under LicenseData/ArrayOfLicense, then
            // stores the name in ActiveLicense and that entry's CapabilityString. For example, a
            // valid Professional entry and a blocked Enterprise Studio entry give ActiveLicense
            // "Professional", because the blocked entry is filtered out before names are compared.
            XElement elementLicenseData = license.Root.Element("LicenseData");

            // A LicenseData element that is absent or has no child elements fails at once with
            // 2053.
            if (elementLicenseData == null || elementLicenseData.Elements().Count() == 0)
            {
                throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2053)), 2053);
            }

            if (elementLicenseData.Element("ArrayOfLicense") != null && elementLicenseData.Element("ArrayOfLicense").Elements().Count() > 0)
            {
                var arrayList = elementLicenseData.Element("ArrayOfLicense").Elements("License");
                if (arrayList.Count() > 0)
                {
                    // ExpiryDate must use the universal sortable "u" pattern, yyyy-MM-dd
                    // HH:mm:ssZ; another format makes ParseExact throw, which Autorun and Execute
                    // report as 2045 and 2046. An entry expiring exactly now still counts as valid
                    // because the comparison is >=.
                    var filteredList = arrayList.Where(x => !(x.GetValueOfElement<bool>("IsBlocked")) && DateTime.ParseExact(x.GetValueOfElement<string>("ExpiryDate"), "u", null) >= DateTime.Now);
                    if (filteredList.Count() > 0)
                    {
                        string[] licensetype = this.GetLicenses();  // Getting product type equal to script type
                        var vaildLicenses = filteredList;
                        // Tries each preferred name in order against the valid entries; the first
                        // name with any match ends the method.
                        for (int i = 0; i < licensetype.Length; i++)
                        {
                            // Names match case-insensitively with the invariant culture, so an
                            // entry named "professional" counts as Professional.
                            vaildLicenses = filteredList.Where(x => (x.GetValueOfElement<string>("LicenseName").Equals(licensetype[i], StringComparison.InvariantCultureIgnoreCase)));
                            if (vaildLicenses.Count() > 0)
                            {
                                this.ActiveLicense = licensetype[i];
                                // When several valid entries share the winning name, the first one
                                // in document order supplies the CapabilityString.
                                this.CapabilityString = vaildLicenses.FirstOrDefault().GetValueOfElement<string>("CapabilityString");
                                TalberenLogger.Instance.LogInformation(string.Format("ActiveLicense is set to = {0}.", this.ActiveLicense));
                                TalberenLogger.Instance.LogInformation(string.Format("Capability string is set to = {0}.", this.CapabilityString));
                                return;
                            }
                        }
                    }
                }
            }

            // Reached when no preferred name matched. Only an instance whose ActiveLicense is
            // still empty throws 2053 here; a value set by an earlier call on the same instance is
            // kept.
            if (string.IsNullOrEmpty(this.ActiveLicense))
            {
                throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2053)), 2053);
            }
        }

        /// <summary>
        /// Gets the list of licenses
        /// </summary>
        /// <returns>returns the list of licenses</returns>
        protected virtual string[] GetLicenses()
        {
            // The array order is the preference order SetActiveLicense walks through; a subclass
            // can override this method to change the names or their precedence.
            string[] licenseTypes = { "Enterprise Studio", "Professional", "Standard" };
            return licenseTypes;
        }

        /// <summary>
        /// Checks all the required parameters on the executeion xml
        /// </summary>
        protected virtual void ValidateExecutionXml()
        {
            // Checks the execution XML after server parameters and credentials have been merged:
            // SapServerInformation fields, then the SSO details, then WindowCreds for Windows SSO,
            // then WFMTrace, then mode-specific SiteIdentifier and StartRow. Depends on SSoType,
            // EplpgonUsing and ServerMode being set already, and the first failing check ends it
            // with a ServerProcessorException.
            TalberenLogger.Instance.LogDebug("ValidateExecutionXml Called.");
            if (this.ExecutionInfoXML.Root.Element("LogonInformation") != null)
            {
                if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation") != null)
                {
                    // A connection through an application server needs SystemNo; when
                    // ApplicationServerHost is empty this check is skipped and the later rule asks
                    // for MessageServerHost instead.
                    if (!string.IsNullOrEmpty(this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").GetValueOfElement<string>("ApplicationServerHost")) &&
                        string.IsNullOrEmpty(this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").GetValueOfElement<string>("SystemNo")))
                    {
                        TalberenLogger.Instance.LogDebug("System number is not provided under SAP server information.");
                        throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2013)), 2013);
                    }

                    // Client and SystemName are required in every connection style.
                    if (string.IsNullOrEmpty(this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").GetValueOfElement<string>("Client")))
                    {
                        TalberenLogger.Instance.LogDebug("Client is not specified under SAP Server Information.");
                        throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2014)), 2014);
                    }

                    if (string.IsNullOrEmpty(this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").GetValueOfElement<string>("SystemName")))
                    {
                        TalberenLogger.Instance.LogDebug("System name is not specified under SAP Server Information.");
                        throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2015)), 2015);
                    }

                    // At least one of ApplicationServerHost and MessageServerHost must be set;
                    // with both empty the run fails with 2016.
                    if (string.IsNullOrEmpty(this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").GetValueOfElement<string>("ApplicationServerHost")) &&
                        string.IsNullOrEmpty(this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").GetValueOfElement<string>("MessageServerHost")))
                    {
                        TalberenLogger.Instance.LogDebug("Neither Application server nor Message server host is defined under SAP Server Information.");
                        throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2016)), 2016);
                    }

                    // SSO details are validated only once SapServerInformation is known to be
                    // present.
                    this.ValidateSsoDetails();
                }
                else
                {
                    TalberenLogger.Instance.LogDebug("SAP server info tag not provided");
                    throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2012)), 2017);
                }

                // if SSo is windows based then SSO details node must be present with option to use user name password or not. and windows credential node should be there.
                // if SSo is windows based and user name and password is true then windows credentials should not be there.
                if (this.SSoType == Ssotype.WindowsSSO && !(this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SSODetails").GetValueOfElement<bool>("SNCWithUserPassword")) && this.ExecutionInfoXML.Root.Element("LogonInformation").Element("WindowCreds") == null)
                {
                    // Windows SSO without SNCWithUserPassword needs a WindowCreds element, which
                    // ModifyExecutionXml adds when the SOAP message carries WindowsCredentials.
                    TalberenLogger.Instance.LogWarning("Windows credentials not provided in case of SSO.");
                    throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2017)), 2017);
                }
            }
            else
            {
                TalberenLogger.Instance.LogWarning("Log On info tag not provided");
                throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2011)), 2017);
            }

            // WFMTrace tag missing
            if (string.IsNullOrEmpty(this.ExecutionInfoXML.Root.GetValueOfElement<string>("WFMTrace")))
            {
                TalberenLogger.Instance.LogWarning("WFMTrace flag is not set under server properties.");
                throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2022)), 2022);
            }

            // SiteIdentifier is required only for None and Execute; AutoPost and Publish skip the
            // check.
            if (this.ServerMode == ServerMode.None || this.ServerMode == ServerMode.Execute)
            {
                if (string.IsNullOrEmpty(this.ExecutionInfoXML.Root.GetValueOfElement<string>("SiteIdentifier")))
                {
                    TalberenLogger.Instance.LogWarning("Site identifier value is not set under server properties.");
                    throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2056)), 2056);
                }
            }

            // In Autopost case the start row of the run later settings is validated
            if (this.ServerMode == ServerMode.AutoPost)
            {
                // The StartRow check runs only when RunInfoXML/RunLaterSettings contains a
                // StartRow element; otherwise startRow keeps the value it already had.
                if (this.ExecutionInfoXML.Root.Element("RunInfoXML") != null
                    && this.ExecutionInfoXML.Root.Element("RunInfoXML").Element("RunLaterSettings") != null)
                {
                    if (this.ExecutionInfoXML.Root.Element("RunInfoXML").Element("RunLaterSettings").HasElements &&
                        this.ExecutionInfoXML.Root.Element("RunInfoXML").Element("RunLaterSettings").Elements("StartRow").Any())
                    {
                        // TryParse writes straight into the startRow field, so StartRow holds the
                        // parsed number afterwards. For example, "5" sets StartRow to 5, while
                        // "abc" leaves it at 0 and throws with code 2059.
                        if (!int.TryParse(this.ExecutionInfoXML.Root.Element("RunInfoXML").Element("RunLaterSettings").GetValueOfElement<string>("StartRow"), out this.startRow))
                        {
                            TalberenLogger.Instance.LogWarning("Start Row has non numeric value.");
                            throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2058)), 2059);
                        }

                        // A number that parses but is negative, such as -1, fails with code 2060;
                        // 0 and larger values are accepted.
                        if (this.ExecutionInfoXML.Root.Element("RunInfoXML").Element("RunLaterSettings").GetValueOfElement<int>("StartRow") < 0)
                        {
                            TalberenLogger.Instance.LogWarning("Invalid value of Start Row .");
                            throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2058)), 2060);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// validate elements related to sso - siteminder, epsingle logon other details also
        /// </summary>
        private void ValidateSsoDetails()
        {
            // The logon types for which ValidateSapServerWithNonSSO returns true need a
            // ServerCredentials element with a non-empty UserName; because the first check throws
            // when the element is absent, the second check can read it directly.
            if (this.ValidateSapServerWithNonSSO() && this.ExecutionInfoXML.Root.Element("LogonInformation").Element("ServerCredentials") == null)
            {
                TalberenLogger.Instance.LogWarning("Server credentials are not provided under Logon Information.");
                throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2018)), 2018);
            }

            if (this.ValidateSapServerWithNonSSO() && string.IsNullOrEmpty(this.ExecutionInfoXML.Root.Element("LogonInformation").Element("ServerCredentials").GetValueOfElement<string>("UserName")))
            {
                TalberenLogger.Instance.LogWarning("Username missing in the Server Credentials tag.");
                throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2019)), 2019);
            }

            // SSODetails is required for every SSO type, including NonSSO.
            if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SSODetails") == null)
            {
                TalberenLogger.Instance.LogWarning("SSo details are empty");
                throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2072)), 2072);
            }

            // Changes 6.2 - Changing the username in excution info xml to have prefered name of the windows user 
            if (this.SSoType == Ssotype.WindowsSSO && !(this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SSODetails").GetValueOfElement<bool>("SNCWithUserPassword")))
            {
                // Changes 6.1 - Run as user
                if (string.IsNullOrEmpty(this.ExecutionInfoXML.Root.Element("LogonInformation").Element("ServerCredentials").GetValueOfElement<string>("UserName")))
                {
                    // For Windows SSO without SNCWithUserPassword, an empty
                    // ServerCredentials/UserName is filled from WindowCreds/UserName through
                    // Utility.GetUserName, which relies on ModifyExecutionXml having added
                    // WindowCreds earlier in Execute.
                    this.ExecutionInfoXML.Root.Element("LogonInformation").Element("ServerCredentials")
                        .SetElementValue("UserName", ClientUtility.Utility.GetUserName(this.ExecutionInfoXML.Root.Element("LogonInformation").Element("WindowCreds").GetValueOfElement<string>("UserName")));
                }
            }

            // Each SSO type below has its own required SSODetails fields, each with its own error
            // code: EpLogon needs EpUrl (2073) and SiteMinder needs SMURL (2074).
            if (this.SSoType == Ssotype.EpLogon)
            {
                // Checking for EpUrl
                if (string.IsNullOrEmpty(this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SSODetails").GetValueOfElement<string>("EpUrl")))
                {
                    TalberenLogger.Instance.LogWarning("EpUrl is not set under server properties.");
                    throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2073)), 2073);
                }
            }

            if (this.SSoType == Ssotype.SiteMinder)
            {
                // Checking for SMUrl
                if (string.IsNullOrEmpty(this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SSODetails").GetValueOfElement<string>("SMURL")))
                {
                    TalberenLogger.Instance.LogWarning("SMUrl is not set under server properties.");
                    throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2074)), 2074);
                }
            }

            // X509 needs SNCMyName_X509 (2075), SNCPartnerName_X509 (2076) and SNC_QOP_X509
            // (2077), checked in that order.
            if (this.SSoType == Ssotype.X509)
            {
                // Checking for sso info for X509
                if (string.IsNullOrEmpty(this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SSODetails").GetValueOfElement<string>("SNCMyName_X509")))
                {
                    TalberenLogger.Instance.LogWarning("SNC_MyNameX509 is not set under server properties.");
                    throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2075)), 2075);
                }

                if (string.IsNullOrEmpty(this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SSODetails").GetValueOfElement<string>("SNCPartnerName_X509")))
                {
                    TalberenLogger.Instance.LogWarning("SNCPartnerName_X509 is not set under server properties.");
                    throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2076)), 2076);
                }

                if (string.IsNullOrEmpty(this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SSODetails").GetValueOfElement<string>("SNC_QOP_X509")))
                {
                    TalberenLogger.Instance.LogWarning("SNC_QOP_X509 is not set under server properties.");
                    throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2077)), 2077);
                }
            }

            // SAPSSO needs SncPartnerName_SapSso (2087), SncQop_SapSso (2088) and SncMyName_SapSso
            // (2091), checked in that order.
            if (this.SSoType == Ssotype.SAPSSO)
            {
                // Checking for sso info for SAPSSO
                if (string.IsNullOrEmpty(this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SSODetails").GetValueOfElement<string>("SncPartnerName_SapSso")))
                {
                    TalberenLogger.Instance.LogWarning("SncPartnerName_SapSso is not set under server properties.");
                    throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2087)), 2087);
                }

                if (string.IsNullOrEmpty(this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SSODetails").GetValueOfElement<string>("SncQop_SapSso")))
                {
                    TalberenLogger.Instance.LogWarning("SncQop_SapSso flag is not set under server properties.");
                    throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2088)), 2088);
                }

                if (string.IsNullOrEmpty(this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SSODetails").GetValueOfElement<string>("SncMyName_SapSso")))
                {
                    TalberenLogger.Instance.LogWarning("SNC_MyNameSapSso is not set under server properties.");
                    throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2091)), 2091);
                }
            }

            // Cybersafe needs SncMyName_CyberSafe (2092), SncPartnerName_CyberSafe (2089) and
            // SncQop_CyberSafe (2090), checked in that order.
            if (this.SSoType == Ssotype.Cybersafe)
            {
                // Checking for sso info for Cybersafe
                if (string.IsNullOrEmpty(this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SSODetails").GetValueOfElement<string>("SncMyName_CyberSafe")))
                {
                    TalberenLogger.Instance.LogWarning("SNC_MyNameCyberSafe is not set under server properties.");
                    throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2092)), 2092);
                }

                if (string.IsNullOrEmpty(this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SSODetails").GetValueOfElement<string>("SncPartnerName_CyberSafe")))
                {
                    TalberenLogger.Instance.LogWarning("SncPartnerName_SapSso is not set under server properties.");
                    throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2089)), 2089);
                }

                if (string.IsNullOrEmpty(this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SSODetails").GetValueOfElement<string>("SncQop_CyberSafe")))
                {
                    TalberenLogger.Instance.LogWarning("SncQop_SapSso flag is not set under server properties.");
                    throw new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(2090)), 2090);
                }
            }
        }

        /// <summary>
        /// Checks if the sso type needs server credentials
        /// </summary>
        /// <returns>returns if the sso type needs server credentials</returns>
        private bool ValidateSapServerWithNonSSO()
        {
            // True for NonSSO, SiteMinder, EpLogon using Credentials, and WindowsSSO with
            // SNCWithUserPassword true; these are the types for which ValidateSsoDetails requires
            // a ServerCredentials UserName. Short-circuit evaluation means SSODetails is read only
            // when SSoType is WindowsSSO.
            return this.SSoType == Ssotype.NonSSO || (this.SSoType == Ssotype.EpLogon && this.EplpgonUsing == EPLogonUsing.Credentials) || this.SSoType == Ssotype.SiteMinder || (this.SSoType == Ssotype.WindowsSSO && this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SSODetails").GetValueOfElement<bool>("SNCWithUserPassword"));
        }

        /// <summary>
        /// Modify the execution xml with the credentials and language of the soap message
        /// </summary>
        /// <param name="soapMessage">soap mesage with server credentials received from logonInfromation node</param>
        protected virtual void ModifyExecutionXml(XDocument soapMessage)
        {
            // Changes executionInfoXML in place from the SOAP request: Windows credentials, then
            // SAP credentials, then the logon language. Execute calls it after
            // ValidateSoapMessageForExecutionAndLov has rejected credentials the logon type does
            // not allow, and before ValidateExecutionXml checks the merged result.
            TalberenLogger.Instance.LogInformation("ModifyExecutionXml called.");
            TalberenLogger.Instance.LogInformation("Soap message: " + soapMessage.Root.Name.LocalName);
            XNamespace nameSpace = soapMessage.Root.Name.Namespace;

            if (soapMessage.Root.Element(nameSpace + "WindowsCredentials") != null)
            {
                // If SAP Cred is not present
                string windowsUser = soapMessage.Root.Element(nameSpace + "WindowsCredentials").GetValueOfElement<string>(nameSpace + "WindowsUserName");
                string windowsPassword = soapMessage.Root.Element(nameSpace + "WindowsCredentials").GetValueOfElement<string>(nameSpace + "WindowsPassword");

                // An absent WindowCreds node is always created, even with empty values. An
                // existing node is overwritten only when the message supplies a non-empty user or
                // password, so two empty fields never erase stored Windows credentials.
                if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("WindowCreds") == null)
                {
                    this.ExecutionInfoXML.Root.Element("LogonInformation").Add(new XElement("WindowCreds", new XElement("UserName", windowsUser), new XElement("Password", windowsPassword)));
                }
                else if (!(string.IsNullOrEmpty(windowsUser)) || !(string.IsNullOrEmpty(windowsPassword)))
                {
                    this.ExecutionInfoXML.Root.Element("LogonInformation").Element("WindowCreds").SetElementValue("UserName", windowsUser);
                    this.ExecutionInfoXML.Root.Element("LogonInformation").Element("WindowCreds").SetElementValue("Password", windowsPassword);
                }

                TalberenLogger.Instance.LogDebug("Props xml after adding windows Credentials.");
            }

            if (soapMessage.Root.Name.LocalName.Equals("RunWithSAPCreds") ||
                soapMessage.Root.Name.LocalName.Equals("RunWithSAPCredsAsync") ||
                soapMessage.Root.Name.LocalName.Equals("BulkRunWithSAPCreds") || soapMessage.Root.Name.LocalName.Equals("QueryData"))
            {
                XElement sapCredentialsNode = soapMessage.Root.Element(nameSpace + "SAPCredentials");

                if (sapCredentialsNode != null)
                {
                    // QueryData follows the same rule as Windows credentials: an existing
                    // ServerCredentials node is overwritten only when SAPUser or SAPPassword is
                    // non-empty, and an absent node is created with whatever the message holds.
                    if (soapMessage.Root.Name.LocalName.Equals("QueryData"))
                    {
                        string sapUser = sapCredentialsNode.GetValueOfElement<string>(nameSpace + "SAPUser");
                        string sapPassword = sapCredentialsNode.GetValueOfElement<string>(nameSpace + "SAPPassword");

                        if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("ServerCredentials") != null)
                        {
                            if (!(string.IsNullOrEmpty(sapUser)) || !(string.IsNullOrEmpty(sapPassword)))
                            {
                                this.ExecutionInfoXML.Root.Element("LogonInformation").Element("ServerCredentials").SetElementValue("UserName", sapUser);
                                this.ExecutionInfoXML.Root.Element("LogonInformation").Element("ServerCredentials").SetElementValue("Password", sapPassword);
                            }
                        }
                        else
                        {
                            this.ExecutionInfoXML.Root.Element("LogonInformation").Add(new XElement("ServerCredentials", new XElement("UserName", sapUser), new XElement("Password", sapPassword)));
                        }
                    }
                    else
                    {
                        // For the RunWithSAPCreds variants the values are written without an
                        // emptiness check, so empty SAPUser and SAPPassword replace the stored
                        // credentials; both elements must be present because their Value is read
                        // directly.
                        if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("ServerCredentials") != null)
                        {
                            this.ExecutionInfoXML.Root.Element("LogonInformation").Element("ServerCredentials")
                                .SetElementValue("UserName", sapCredentialsNode.Element(nameSpace + "SAPUser").Value.ToString());
                            this.ExecutionInfoXML.Root.Element("LogonInformation").Element("ServerCredentials")
                                .SetElementValue("Password", sapCredentialsNode.Element(nameSpace + "SAPPassword").Value.ToString());
                        }
                        else
                        {
                            this.ExecutionInfoXML.Root.Element("LogonInformation").Add(new XElement("ServerCredentials", new XElement("UserName", sapCredentialsNode.Element(nameSpace + "SAPUser").Value.ToString()), new XElement("Password", sapCredentialsNode.Element(nameSpace + "SAPPassword").Value.ToString())));
                        }
                    }

                    TalberenLogger.Instance.LogDebug("Props xml after adding SAP Credentials.");
                }
            }

            // changed for the cloud server context
            if (this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SAPLogonLanguage") == null)
            {
                // SAPLogonLanguage is added from LanguageData/SAPLanguage only when the message
                // gives a non-empty value, so an empty language leaves the element absent.
                string sapLanguage = soapMessage.Root.Element(nameSpace + "LanguageData").GetValueOfElement<string>(nameSpace + "SAPLanguage");
                if (sapLanguage != null && !string.IsNullOrEmpty(sapLanguage))
                {
                    this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Add(new XElement("SAPLogonLanguage", sapLanguage));
                }
            }
            else
            {
                // An existing SAPLogonLanguage is overwritten only by a non-empty language from
                // the message; an empty one keeps the stored value.
                string sapLanguage = soapMessage.Root.Element(nameSpace + "LanguageData").GetValueOfElement<string>(nameSpace + "SAPLanguage");
                if (sapLanguage != null && !string.IsNullOrEmpty(sapLanguage))
                {
                    this.ExecutionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").SetElementValue("SAPLogonLanguage", sapLanguage);
                }
            }
        }

        /// <summary>
        /// Maps a numeric run stage to a localized status text by casting it to RunStages and
        /// looking up a resource key. Any stage not handled by the switch, including a number that
        /// is not a defined RunStages value, returns an empty string; for example, the value of
        /// RunStages.Writing gives the IDC_WritingData text.
        /// </summary>
        protected string GetStatusMessage(int runStatusCode)
        {
            TalberenLogger.Instance.LogDebug("GetStatusMessage Called.");
            RunStages runStage = (RunStages)runStatusCode;
            TalberenLogger.Instance.LogDebug("RunStage: " + runStage);
            string status = string.Empty;

            switch (runStage)
            {
                case RunStages.Reading:
                    status = CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDC_ReadingData");
                    break;

                case RunStages.Writing:
                    status = CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDC_WritingData");
                    break;

                case RunStages.RunStopping:
                    status = CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDC_RunStopping");
                    break;

                case RunStages.RunAborted:
                    status = CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDC_RunAborted");
                    break;

                case RunStages.RunCompleted:
                    status = CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDC_RunCompleted");
                    break;
                    
                case RunStages.WritingLog:
                    status = CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDC_WritingLog");
                    break;
            }

            TalberenLogger.Instance.LogDebug("RunMessage: " + runStage);

            return status;
        }

        /// <summary>
        /// Sets license data on result
        /// </summary>
        /// <param name="inputdata">input data</param>
        /// <param name="exeresult">execution result</param>
        private void SetLicenseData(InputData inputdata, ResultData exeresult)
        {
            // LicenseData on the result starts with the active license, code "0". Other licenses
            // from ServerParams are appended: "Reviewer" with code "3", a blocked license with
            // "1", an unblocked one whose ExpiryDate is now or later with "2"; an unblocked
            // expired one is left out. Blocked entries short-circuit the condition, so their
            // ExpiryDate is never parsed.
            exeresult.LicenseData = new XDocument(new XElement("LicenseData", new XElement("License", new XElement("LicenseName", this.ActiveLicense), new XElement("LicenseCode", "0"))));
            if (inputdata.ServerParams.Root.Element("LicenseData") != null)
            {
                // An absent ArrayOfLicense is treated as an empty list, so the result then carries
                // only the active license.
                var licensedata = inputdata.ServerParams.Root.Element("LicenseData").Element("ArrayOfLicense") == null ? new List<XElement>() : inputdata.ServerParams.Root.Element("LicenseData").Element("ArrayOfLicense").Elements("License");
                foreach (var license in licensedata)
                {
                    // The active license is skipped because it is already the first entry; this
                    // name comparison is exact and case-sensitive.
                    if (!license.GetValueOfElement<string>("LicenseName").Equals(this.ActiveLicense))
                    {
                        if (license.GetValueOfElement<string>("LicenseName").Equals("Reviewer"))
                        {
                            exeresult.LicenseData.Root.Add(new XElement("License", new XElement("LicenseName", license.GetValueOfElement<string>("LicenseName")), new XElement("LicenseCode", "3")));
                        }
                        else
                        {
                            if (license.GetValueOfElement<bool>("IsBlocked") || DateTime.ParseExact(license.GetValueOfElement<string>("ExpiryDate"), "u", null) >= DateTime.Now)
                            {
                                exeresult.LicenseData.Root.Add(new XElement("License", new XElement("LicenseName", license.GetValueOfElement<string>("LicenseName")), new XElement("LicenseCode", license.GetValueOfElement<bool>("IsBlocked") ? "1" : "2")));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the exact reason for the exception
        /// </summary>
        /// <param name="ex">Exception</param>
        /// <returns>Returns the exact reason exception</returns>
        protected string GetInnerMostException(Exception ex)
        {
            // Walks down the InnerException chain and returns the message of the deepest
            // exception. For example, an InvalidOperationException wrapping an IOException
            // wrapping a FormatException returns the FormatException's message; an exception with
            // no inner exception returns its own message.
            if (ex.InnerException == null)
            {
                return ex.Message;
            }
            else
            {
                // Recurses once per level, so the depth of the call stack equals the length of the
                // exception chain.
                return this.GetInnerMostException(ex.InnerException);
            }
        }
    }
}
