using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ERPConnect;
using Talberen.Common.SapConnectorApi;
using Talberen.Core.ClientData;
using Talberen.Core.ClientData.DataSource;
using Talberen.Core.ClientData.Enums;
using Talberen.Core.ClientData.Resources;
using Talberen.Core.Datasource.Spreadsheet;
using Talberen.Core.ServerInfrastructure.Entities;
using Talberen.Core.ServerInfrastructure.Helpers;
using Talberen.UtilityFunctions.EncryptionDecryption;

namespace Talberen.Core.ServerInfrastructure.Processors
{
    /// <summary>
    /// One field of a script: an input written to SAP (or a query criterion), an output read back, or both.
    /// </summary>
    public class ScriptField
    {
        public string Name { get; set; }
        public string Table { get; set; }
        public bool Required { get; set; }
        public bool Input { get; set; }
        public bool Output { get; set; }
        /// <summary>
        /// Spreadsheet column of the field in an autorun data file, such as "A".
        /// </summary>
        public string Column { get; set; }
    }

    /// <summary>
    /// What the Transaction and Query processors share: the script is an XML document listing its
    /// fields; publishing and validation need only the script, runs go to SAP through 003's
    /// SapConnector.
    /// </summary>
    public abstract class ScriptProcessor : ServerProcessor
    {
        private SapConnector connection;
        private volatile bool stopRequested;

        public override event EventHandler<XDocument> AutoPostProgress;

        protected XDocument ScriptDoc { get; private set; }

        protected List<ScriptField> Fields { get; private set; } = new List<ScriptField>();

        /// <summary>
        /// The product key, as the composition exports it.
        /// </summary>
        protected abstract string Product { get; }

        /// <summary>
        /// Error code for a script that is not of this product.
        /// </summary>
        protected abstract int WrongScriptCode { get; }

        /// <summary>
        /// Error code for a run input that lacks a required field.
        /// </summary>
        protected abstract int MissingInputCode { get; }

        /// <summary>
        /// Reads the fields of the script; null when the script is not of this product.
        /// </summary>
        protected abstract List<ScriptField> ReadFields(XElement script);

        /// <summary>
        /// Runs one input record in SAP and returns the result elements, in the namespace ns.
        /// </summary>
        protected abstract IEnumerable<XElement> RunRecord(R3Connection sap, XElement input, XNamespace ns);

        /// <summary>
        /// Runs the data file of an autorun from startRow and writes the results into it.
        /// </summary>
        protected abstract void RunSheet(R3Connection sap, Excel sheet, int startRow);

        protected ServerProcessorException Error(int code)
        {
            return new ServerProcessorException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, FormatMessageHelper.ErrorCodeKey(code)), code);
        }

        protected bool MissingRequired(XElement input, XNamespace ns)
        {
            return Fields.Any(f => f.Input && f.Required && string.IsNullOrEmpty(input.GetValueOfElement<string>(ns + f.Name)));
        }

        protected void ReportProgress(int success, int errored)
        {
            AutoPostProgress?.Invoke(this, new XDocument(new XElement("RunProgressResult", new XElement("SuccessRecords", success), new XElement("ErroredRecords", errored))));
        }

        protected bool StopRequested
        {
            get { return stopRequested; }
        }

        public override void StopAutoRun()
        {
            stopRequested = true;
        }

        public override void Dispose()
        {
            if (connection != null)
            {
                connection.CloseConnection();
                connection = null;
            }
        }

        protected R3Connection Connect()
        {
            connection = (SapConnector)SAPConnectionHelper.CreateSAPConnection(ExecutionInfoXML, SSoType, EplpgonUsing, LaunchGui.No, Mode);
            return connection.SapConnectionObj;
        }

        protected override XDocument GetScriptDocFromServer(ScriptInfo scriptInfo)
        {
            try
            {
                using (var stream = new MemoryStream(scriptInfo.ScriptBlob))
                {
                    return XDocument.Load(stream);
                }
            }
            catch (XmlException)
            {
                throw Error(WrongScriptCode);
            }
        }

        protected override bool OpenScriptFromServer(ScriptInfo scriptInfo)
        {
            ScriptFileName = scriptInfo.ScriptProps.Root.GetValueOfElement<string>("ScriptName");
            ScriptDoc = GetScriptDocFromServer(scriptInfo);
            Fields = ReadFields(ScriptDoc.Root);
            if (Fields == null)
            {
                throw Error(WrongScriptCode);
            }

            return true;
        }

        /// <summary>
        /// Every field becomes an element of the service, so its name must be a valid XML name.
        /// </summary>
        protected override void ValidateScriptProperties(PublishData formsPublishData)
        {
            if (Fields.Count == 0 || Fields.Any(f => string.IsNullOrEmpty(f.Name) || XmlConvert.EncodeLocalName(f.Name) != f.Name))
            {
                throw Error(ErrorCodes.FieldMappingInvalid);
            }
        }

        protected override XDocument GenerateWsdlforScript(PublishData formsPublishData)
        {
            XElement details = formsPublishData.PropsXml.Root.Element("PublishDetails") ?? formsPublishData.PropsXml.Root;
            return new ScriptWsdlGenerator { WsdlProps = new XDocument(details) }.Generate(Fields, Product == ServerKeys.Transaction, details.GetValueOfElement<bool>("IsAsync"));
        }

        protected override XDocument GeneratePublishInfo()
        {
            return new XDocument(new XElement("Result", new XElement("ScriptName", ScriptFileName), new XElement("ProductType", Product)));
        }

        protected override string GetProcessorScript()
        {
            return ScriptDoc.ToString();
        }

        protected override string GetFunctionalScriptType()
        {
            return (string)ScriptDoc.Root.Attribute("Type") ?? Product;
        }

        protected override string GetScriptFields()
        {
            return string.Join("|", Fields.Select(f => f.Name));
        }

        /// <summary>
        /// Scripts here carry no BDC document attachments, so older scripts need no conversion.
        /// </summary>
        protected override void CheckDocAttachmentInOlderScript()
        {
        }

        /// <summary>
        /// Runs go through RFC, never through SAP GUI scripting.
        /// </summary>
        protected override bool IsProcessorInGuiScriptingMode()
        {
            return false;
        }

        protected override XElement CreateRunSettings()
        {
            // Row 1 of a data file holds the headers.
            return new XElement("RunSettings", new XElement("ScriptName", ScriptFileName), new XElement("StartRow", Math.Max(StartRow, 2)));
        }

        /// <summary>
        /// The request's RunParameter holds one input, or for the Bulk operations one Input element
        /// per record; each must carry the script's required fields.
        /// </summary>
        protected override void PreRunValidations(object data, XElement runSettings)
        {
            XElement request = ((XDocument)data).Root;
            XNamespace ns = request.Name.Namespace;
            if (request.Element(ns + "RunParameter") == null || Inputs(request).Any(i => MissingRequired(i, ns)))
            {
                throw Error(MissingInputCode);
            }
        }

        private static IEnumerable<XElement> Inputs(XElement request)
        {
            XElement parameter = request.Element(request.Name.Namespace + "RunParameter");
            return request.Name.LocalName.StartsWith("Bulk") ? parameter.Elements() : new[] { parameter };
        }

        /// <summary>
        /// The active licence must grant a capability to run scripts on the server.
        /// </summary>
        protected override void CanExecuteScript(XDocument serverParams)
        {
            if (string.IsNullOrEmpty(CapabilityString))
            {
                throw Error(ErrorCodes.InvalidLicense);
            }
        }

        protected override void AddLicenseValues(ResultData autoPostResult)
        {
            autoPostResult.LicenseValues = new List<string> { ActiveLicense, CapabilityString, Product };
        }

        protected override void ExecuteCore(FormsData formsData, FormsExecutionResult res, XElement runSettingsXelement)
        {
            XElement request = formsData.SoapInputMessage.Root;
            XNamespace ns = request.Name.Namespace;
            bool bulk = request.Name.LocalName.StartsWith("Bulk");
            R3Connection sap = Connect();
            var results = Inputs(request).Select(input => new XElement(ns + (bulk ? "Output" : "RunResult"), RunRecord(sap, input, ns),
                new XElement(ns + "Message", StatusMessage(RunStages.RunCompleted)))).ToList();
            res.SoapMessage = new XDocument(new XElement(ns + (request.Name.LocalName + "Response"), bulk ? new XElement(ns + "RunResult", results) : (object)results));
        }

        protected override void AutopostCore(AutoRunData autoPostData, ref AutoRunResult autoPostResult)
        {
            OpenScriptFromServer(autoPostData.ScriptInfo[0]);
            CanExecuteScript(autoPostData.ServerParams);
            int startRow = CreateRunSettings().GetValueOfElement<int>("StartRow");
            R3Connection sap = Connect();
            for (int i = 0; i < autoPostResult.DataSource.Length; i++)
            {
                DataSource source = autoPostData.DataSource[i];
                Excel sheet = ExcelFactory.CreateExcelInstance(new DataSourceConfig { CultureInfoName = "en-US", SavePhysicalFileInMemory = true }, DataSourceType.SpreadSheet, source.DatasourceStream);
                sheet.DataSourceName = source.DataProps.Root.GetValueOfElement<string>("DataFileName");
                sheet.RowSourceName = source.DataProps.Root.GetValueOfElement<string>("SheetName");
                sheet.Open();
                RunSheet(sap, sheet, startRow);
                sheet.Save();
                autoPostResult.DataSource[i] = new DataSource { DataProps = source.DataProps, DatasourceStream = sheet.DataSourceStream };
                sheet.Close();
            }
        }

        /// <summary>
        /// Lists the values of one SAP table field for a drop down: QueryInfo names TableName and
        /// FieldName, RecordCount limits the rows.
        /// </summary>
        public override XDocument QueryListofValues(QueryLOVParams queryParams)
        {
            try
            {
                ServerMode = ServerMode.QueryLov;
                ExecutionInfoXML = XDocument.Parse(EncryptionHandler_AES_nist.DecryptString(queryParams.ExecInfoXML, ExecutionInfoPassword));
                MergeServerParamsXml(queryParams.ServerParams);
                SetActiveLicense(queryParams.ServerParams);
                FillSapServerType();
                ValidateSoapMessageForExecutionAndLov(queryParams.QueryData);
                ModifyExecutionXml(queryParams.QueryData);
                ValidateExecutionXml();
                var table = new ERPConnect.Utils.ReadTable(Connect())
                {
                    TableName = queryParams.QueryInfo.Root.GetValueOfElement<string>("TableName"),
                    RowCount = queryParams.RecordCount
                };
                string field = queryParams.QueryInfo.Root.GetValueOfElement<string>("FieldName");
                table.AddField(field);
                table.Run();
                return new XDocument(new XElement("ListOfValues", table.Result.Rows.Cast<System.Data.DataRow>().Select(r => new XElement("Value", r[field]))));
            }
            catch (ServerProcessorException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ServerProcessorException(GetInnerMostException(ex), ex, ErrorCodes.ErrorInQueryLOV);
            }
        }

        protected string StatusMessage(RunStages stage)
        {
            return GetStatusMessage((int)stage);
        }
    }
}
