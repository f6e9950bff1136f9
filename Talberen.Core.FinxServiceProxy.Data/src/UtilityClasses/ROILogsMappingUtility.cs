/*
 * Turns run log records, given either as XML strings or as DataTable rows, into TransactionROILogs
 * or QueryROILogs objects that share the ROILogCommon base, and returns the list as JSON. For XML,
 * each document's typed element is deserialized with a cached XmlSerializer, and the children of
 * its Common element are then copied onto the base fields. For a table, the chosen type's public
 * property names are matched to column names. Callers reach the mapper through the lazily created
 * Instance. The only shared members are the static serializers and the lock.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;
using Talberen.Common.Logging;
namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses
{
    /// <summary>
    /// Utility Class for ROI Logs
    /// </summary>
    public class ROILogsMappingUtility
    {
        #region private Fields

        private static object _lockObject = new object();
        private static ROILogsMappingUtility _logsUtility = null;
        /// <summary>
        /// Serializers built with an XmlRootAttribute are not cached by the framework, and each one
        /// generates a new serialization assembly. These two are therefore created once and reused.
        /// Their root names must match the TransactionLog and QueryLog elements passed to them.
        /// </summary>
        private static readonly XmlSerializer _transactionDeserializer = new XmlSerializer(typeof(TransactionROILogs), new XmlRootAttribute("TransactionLog"));
        private static readonly XmlSerializer _queryDeserializer = new XmlSerializer(typeof(QueryROILogs), new XmlRootAttribute("QueryLog"));

        #endregion
        #region public properties

        /// <summary> Gets Instance</summary>
        public static ROILogsMappingUtility Instance
        {
            get
            {
                // The outer test skips the lock once the instance exists. The inner test stops two
                // threads that both saw null from each creating an instance.
                if (_logsUtility == null)
                {
                    lock (_lockObject)
                    {
                        if (_logsUtility == null)
                        {
                            _logsUtility = new ROILogsMappingUtility();
                        }
                    }
                }
                return _logsUtility;
            }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Map Logs Information With Object based on categroy
        /// </summary>
        /// <param name="logCategory">log category to find what type of log data isbeing passed </param>
        /// <param name="fromType">type of log data.</param>
        /// <param name="logXml">Logs as xml string</param>
        /// <param name="logTable">logs in datatable format</param>
        /// <returns>mapped logs serialized as JSON</returns>
        public string MapLogsToObject(string logCategory, string fromType, List<string> logXml, DataTable logTable = null)
        {

            TalberenLogger.Instance.LogInformation("Entering MapLogsToObject method.");

            //Initialize the Objects.
            List<ROILogCommon> objROILogs = new List<ROILogCommon>();
            ROILogCommon objROILog = null;

            //Based on the passing log data type, perform the opereartion.
            if (fromType == "Table")
            {
                // Reached only when fromType is exactly "Table" (case-sensitive). logTable must
                // then be non-null, because MapTableBasedLogs reads its Rows directly.
                objROILogs = MapTableBasedLogs(logTable, logCategory);
            }
            else
            {
                // Any other fromType, including null, takes this path, so logXml must be non-null.
                // Each string must be a complete XML document, or XDocument.Parse throws and the
                // whole call fails.
                foreach (var xmlString in logXml)
                {
                    XDocument logDoc = XDocument.Parse(xmlString);
                    // This path chooses the type by a case-sensitive substring test, while the
                    // table path compares against exactly "QueryLog". "TransactionLog" selects
                    // transactions on both paths, and "QueryLog" selects queries on both.
                    if (logCategory.Contains("Transaction"))
                    {
                        objROILog = MapTransactionXMLLogs(logDoc);
                    }
                    else
                    {
                        objROILog = MapQueryXMLLogs(logDoc);
                    }
                    objROILogs.Add(objROILog);
                }
            }


            TalberenLogger.Instance.LogInformation("Call completed for MapLogsToObject method.");
            // Json.NET writes each element using its runtime type, so the derived type's
            // properties appear alongside the common ones.
            return JsonConvert.SerializeObject(objROILogs);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Map Transaction Logs information from xml
        /// </summary>
        /// <param name="logXml">logs as xml</param>
        /// <returns>object of Transaction logs</returns>
        private TransactionROILogs MapTransactionXMLLogs(XDocument logXml)
        {
            TalberenLogger.Instance.LogInformation("Mapping Transaction logs information started.");

            TransactionROILogs objTransROILogs = new TransactionROILogs();
            //Extract the transaction logs.
            var txnLogs = logXml.Descendants("TransactionLog").FirstOrDefault();
            // Descendants searches the whole document, so both elements may sit at any depth, and
            // only the first of each is used. A document without a TransactionLog element throws
            // at the ToString call below, and nothing here catches it.
            var commonTxnLogs = logXml.Descendants("Common").FirstOrDefault();

            XmlSerializer deserializer = _transactionDeserializer;
            // The element is turned back into text because the serializer reads from a TextReader.
            // Its root name must be TransactionLog to match _transactionDeserializer.
            TextReader reader = new StringReader(txnLogs.ToString());
            objTransROILogs = (TransactionROILogs)deserializer.Deserialize(reader);
            // Common values are applied after deserialization, so for a property set both ways,
            // the Common element's value wins.
            AddCommonXMLLogValues(objTransROILogs, commonTxnLogs);

            TalberenLogger.Instance.LogInformation("Mapping Transaction logs information completed.");
            return objTransROILogs;

        }

        /// <summary>
        /// Map Query Logs information from xml
        /// </summary>
        /// <param name="logXml">logs as xml</param>
        /// <returns>object of Query logs</returns>
        private QueryROILogs MapQueryXMLLogs(XDocument logXml)
        {
            TalberenLogger.Instance.LogInformation("Mapping Query Logs Information Started.");

            QueryROILogs objQueryROILogs = new QueryROILogs();
            //Extract the query logs.
            var queryLog = logXml.Descendants("QueryLog").FirstOrDefault();
            // Same steps as MapTransactionXMLLogs, with QueryLog as the required element to match
            // _queryDeserializer's root.
            var commonQueryLog = logXml.Descendants("Common").FirstOrDefault();

            XmlSerializer deserializer = _queryDeserializer;
            TextReader reader = new StringReader(queryLog.ToString());
            objQueryROILogs = (QueryROILogs)deserializer.Deserialize(reader);
            AddCommonXMLLogValues(objQueryROILogs, commonQueryLog);
            TalberenLogger.Instance.LogInformation("Mapping Query Logs Information Completed.");
            return objQueryROILogs;
        }

        /// <summary>
        /// Map common information of log data as xml
        /// </summary>
        /// <param name="logs">logs as object</param>
        /// <param name="CommonLogDoc">common logs as xml</param>
        private void AddCommonXMLLogValues(ROILogCommon logs, XElement CommonLogDoc)
        {
            TalberenLogger.Instance.LogInformation("Mapping Common Logs Information Started.");

            try
            {
                // LogID, LicenseUser, ConnectURL, CentralURL and CRMLicenseId are optional. A
                // missing LogID gets a fresh random Guid, and a missing optional string keeps its
                // deserialized value.
                if (CommonLogDoc.Elements("LogID").Any())
                {
                    logs.LogId = Guid.Parse(CommonLogDoc.Elements("LogID").FirstOrDefault().Value.ToString());
                }
                else
                {
                    logs.LogId = Guid.NewGuid();
                }


                if (CommonLogDoc.Elements("LicenseUser").Any())
                {
                    logs.LicenseUser = CommonLogDoc.Elements("LicenseUser").FirstOrDefault().Value.ToString();
                }

                if (CommonLogDoc.Elements("ConnectURL").Any())
                {
                    logs.ConnectURL = CommonLogDoc.Elements("ConnectURL").FirstOrDefault().Value.ToString();
                }
                if (CommonLogDoc.Elements("CentralURL").Any())
                {
                    logs.CentralURL = CommonLogDoc.Elements("CentralURL").FirstOrDefault().Value.ToString();
                }

                // From here the elements are required. A missing one makes FirstOrDefault return
                // null and .Value throw, and a non-numeric count or an unparsable date also
                // throws. Fields already assigned keep their values, and later ones are skipped.
                // For example, with ErroredRuns absent, ScriptType and TotalProcessedSuccess are
                // set, but RunFailReason onward are not.
                logs.ScriptType = CommonLogDoc.Elements("ScriptType").FirstOrDefault().Value.ToString();
                logs.TotalProcessedSuccess = Convert.ToInt32(CommonLogDoc.Elements("TotalProcessedSuccess").FirstOrDefault().Value.ToString());
                logs.ErroredRuns = Convert.ToInt32(CommonLogDoc.Elements("ErroredRuns").FirstOrDefault().Value.ToString());
                logs.RunFailReason = CommonLogDoc.Elements("RunFailReason").FirstOrDefault().Value.ToString();
                logs.ScriptName = CommonLogDoc.Elements("ScriptName").FirstOrDefault().Value.ToString();
                // Convert.ToDateTime parses with the current culture, so the same text can give a
                // different date on a host with other regional settings.
                logs.TimeToExecute = Convert.ToDateTime(CommonLogDoc.Elements("TimeToExecute").FirstOrDefault().Value.ToString());
                logs.ErpUserName = CommonLogDoc.Elements("ErpUserName").FirstOrDefault().Value.ToString();
                logs.ErpServer = CommonLogDoc.Elements("ErpServer").FirstOrDefault().Value.ToString();
                logs.ErpClient = CommonLogDoc.Elements("ErpClient").FirstOrDefault().Value.ToString();
                logs.DateTimeofRun = Convert.ToDateTime(CommonLogDoc.Elements("DateTimeofRun").FirstOrDefault().Value.ToString());
                logs.ReasonforRun = CommonLogDoc.Elements("ReasonforRun").FirstOrDefault().Value.ToString();
                logs.DataFileType = CommonLogDoc.Elements("DataFileType").FirstOrDefault().Value.ToString();
                logs.ScriptTitle = CommonLogDoc.Elements("ScriptTitle").FirstOrDefault().Value.ToString();
                logs.DataFile = CommonLogDoc.Elements("DataFile").FirstOrDefault().Value.ToString();
                logs.RunType = CommonLogDoc.Elements("RunType").FirstOrDefault().Value.ToString();
                logs.Credentials = CommonLogDoc.Elements("Credentials").FirstOrDefault().Value.ToString();
                if (CommonLogDoc.Elements("CRMLicenseId").Any())
                {
                    logs.CRMLicenseId = CommonLogDoc.Elements("CRMLicenseId").FirstOrDefault().Value.ToString();
                }

                logs.ProductVersion = CommonLogDoc.Elements("ProductVersion").FirstOrDefault().Value.ToString();
                logs.ClientProduct = CommonLogDoc.Elements("ClientProduct").FirstOrDefault().Value.ToString();
                logs.License = CommonLogDoc.Elements("License").FirstOrDefault().Value.ToString();

                TalberenLogger.Instance.LogInformation("Mapping Common Logs Information Completed.");
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so the caller still adds the partly filled
                // object. A null Common element also lands here before any field is set.
                TalberenLogger.Instance.LogError(ex.StackTrace);
            }
        }

        /// <summary>
        /// Map Table Logs Information With Object based on category
        /// </summary>
        /// <param name="dtlogs">Datatable which contains logs</param>
        /// <param name="logCategory">log category to filter log the datatable contains</param>
        /// <returns>list of mapped log objects</returns>
        private List<ROILogCommon> MapTableBasedLogs(DataTable dtlogs, string logCategory)
        {
            //Initialize the variables.            
            List<ROILogCommon> objROILogs = new List<ROILogCommon>();
            Type source = typeof(TransactionROILogs);

            // The property list is chosen by exact category "QueryLog", and the instance type
            // below follows it. Any other category maps as TransactionROILogs.
            if (logCategory.Equals("QueryLog"))
                source = typeof(QueryROILogs);

            //Get the prpoeties of the source and store them in a list.
            var mapper = source.GetProperties().Select(propertyInfo => new { propertyInfo, type = Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType }).ToList();

            //Iterate thro the Rows and assign the values.
            foreach (DataRow row in dtlogs.Rows.Cast<DataRow>())
            {
                ROILogCommon objROILog = null;
                if (source == typeof(TransactionROILogs))
                    objROILog = new TransactionROILogs();
                else
                    objROILog = new QueryROILogs();

                //Extract the value of one property.
                foreach (var map in mapper)
                {
                    // DataColumnCollection.Contains ignores case, so a column named "erroredruns"
                    // still maps to ErroredRuns. GetProperties includes inherited ROILogCommon
                    // properties. Properties with no matching column keep their constructor
                    // defaults.
                    if (dtlogs.Columns.Contains(map.propertyInfo.Name))
                    {
                        var sourceValue = row[map.propertyInfo.Name];
                        // DBNull or null becomes null, and Guid columns are parsed from text.
                        // Everything else goes through Convert.ChangeType, so a string "3" for an
                        // int property becomes 3. Unlike DataTableToList, a failed parse or
                        // conversion here is not caught and aborts the whole call.
                        var propertyValue = sourceValue == null || DBNull.Value.Equals(sourceValue) ? null : map.type == typeof(Guid) ? Guid.Parse(sourceValue.ToString()) : Convert.ChangeType(sourceValue, map.type);
                        //Assign the Value.
                        map.propertyInfo.SetValue(objROILog, propertyValue, null);
                    }
                }
                objROILogs.Add(objROILog);
            }
            return objROILogs;
        }

        #endregion
    }
}
