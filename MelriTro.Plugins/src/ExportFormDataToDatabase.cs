/*
 * Writes values from a form's XML into a database table over a named connection, optionally adding
 * one row per repeating line item in a second table. OnWorkFlowEvent parses the arguments twice:
 * WFParms supplies the table and column settings and ParseArguments the connection name. It then
 * fetches table schemas through connectionsService and loads the form XML. PrepareInsertCommand
 * turns a "column=xpath" list into an INSERT with positional ? placeholders plus a matching
 * parameter array. The header rows come first and the line-item rows after them, all sent in one
 * DatabaseConnectionManagerOperation call. A missing setting, unknown column, unmatched XPath or
 * absent line item throws an Exception carrying a short key string.
 */
using System;
using System.Collections;
using System.Data.Odbc;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Xml;
using Microsoft.Extensions.Logging;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.Plugins.PluginHelper;
using System.Collections.Generic;
using System.Data;
using MelriTro.SharedInfra.Models;
using System.Threading.Tasks;

namespace MelriTro.Plugins
{
    public class ExportFormDataToDatabase : PluginCommon, IWFPluginAction
    {
        private static ResourceManager resourceManager =
            new ResourceManager("ZenteVex.Plugin.ZenteVexPlugin", Assembly.GetExecutingAssembly());
        private ILogger logger;
        /// <summary>
        /// Holds the form XML copied from FormXml in OnWorkFlowEvent, and is the text parsed into
        /// the XmlDocument later.
        /// </summary>
        private string formXmlStr = string.Empty;

        public ExportFormDataToDatabase(ILoggerFactory loggerFactory, FinxContext finxContext) : base(loggerFactory, finxContext)
        {
            logger = new Logger<SetColumn>(loggerFactory);
        }

        #region IWFPluginAction Members

        public bool OnWorkFlowEvent()
        {
            logger.LogDebug("Entering Export Form Data To ODBC Plugin");

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("AppDomain.BaseDirectory: '{0}'", AppDomain.CurrentDomain.BaseDirectory);
                logger.LogDebug("Site Url: " + relativeURL);
                logger.LogDebug("Host: " + hostName);
                logger.LogDebug("Web Guid: " + webId);
                logger.LogDebug("List Name: " + listName);
                logger.LogDebug("List Guid: " + listId.ToString());
                logger.LogDebug("Item Id: " + itemId.ToString());
            }

            WFParms parms = new WFParms();
            // CR and LF are removed before WFParms parses, so settings spread over several lines
            // read as one string; ParseArguments below still receives the raw text.
            string pStr = arguments.Replace("\r", string.Empty);
            pStr = pStr.Replace("\n", string.Empty);
            parms.parse(pStr, true);

            string theAruments = arguments;
            Hashtable hashTable = ParseArguments(theAruments, false);

            // The connection name is passed through ProcessArgumentSubstitutions with the form XML
            // before it is used for lookups.
            string nodeConnectionName = ProcessArgumentSubstitutions((string)hashTable["connectionname"], FormXml, false);
            formXmlStr = FormXml;


            string tableName = parms.getParm("table");
            // The column setting has the form "Col=xpath,Col=xpath", e.g.
            // "Name=/my:form/my:name,Age=/my:form/my:age", as split in PrepareInsertCommand.
            string columnList = parms.getParm("column");
            string lineItemTable = parms.getParm("lineitemtable");
            string lineItem = parms.getParm("lineitem");
            string lineItemColumn = parms.getParm("lineitemcolumn");
            string lineItemImportKey = parms.getParm("lineitemimportkey");

            //Check whether connection name,table Name and Column List are  empty
            if (string.IsNullOrEmpty(theAruments) ||
                     string.IsNullOrEmpty(tableName) ||
                        string.IsNullOrEmpty(columnList) ||
                            columnList.Length == 0)
            {
                logger.LogError("Connection Name or table Name or column List  missing parameters in Export Form Data To ODBC Plugin");
                string Message = string.Format("Database_Plugin_MissingParams");
                throw new Exception(Message);
            }

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Connection Name: {0}", nodeConnectionName);
            }


            var task = Task.Run(async () => await connectionsService.GetConnectionDetails(nodeConnectionName));
            task.Wait();
            // The lookup result is dereferenced right away, so a null from GetConnectionDetails
            // throws NullReferenceException.
            Databases databaseTable = task.Result;

            string connectionStr = string.Empty;

            connectionStr = databaseTable.ConnectionString;

            {
                // get header table schema

                Hashtable theTable = null;

                {
                    var task1=Task.Run(async () => await connectionsService.GetTableSchema(tableName, nodeConnectionName));
                    task1.Wait();
                    // The schema comes back as a Hashtable from column name to DataColumn, which
                    // PrepareInsertCommand checks names against and casts values from.
                    theTable = task1.Result;
                }

                Hashtable lineItemHashtable = null;
                bool hasLineItem = false;

                // get LineItem table schema if exists

                if (!string.IsNullOrEmpty(lineItemTable))
                {
                    // Check whether the lineitem and lineitem column have values
                    if (
                            string.IsNullOrEmpty(lineItem) ||
                                string.IsNullOrEmpty(lineItemColumn) ||
                                    lineItem.Length == 0 ||
                                        lineItemColumn.Length == 0
                        )
                    {

                        logger.LogError("Failure in retrieving Connection String from Databases in Export Form Data To ODBC Plugin");
                        string Message = string.Format("Database_Plugin_ConnectionStringFetchIssue");
                        throw new Exception(Message);
                    }

                    var task1 = Task.Run(async () => await connectionsService.GetTableSchema(lineItemTable, nodeConnectionName));
                    task1.Wait();
                    lineItemHashtable = task1.Result;

                    hasLineItem = true;

                }

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(formXmlStr);
                // The namespace manager supplies the prefixes that the XPaths in the settings use.
                XmlNamespaceManager nsmgr = LoadXmlNamespace(doc);

                QueryParameterModel[] theQueryParameters = null;

                // The whole document is the context here, so header column XPaths are evaluated as
                // written; the parameter array is returned through the ref argument.
                string insertCommand = PrepareInsertCommand(columnList, tableName, theTable, doc, nsmgr, ref theQueryParameters);

                // Each ';'-separated piece becomes its own query entry, and every piece shares the
                // same parameter array.
                string[] queries = insertCommand.Split(new char[] { ';' });
                int count = queries.Length;

                {
                    List <DatabaseQueryModel> databaseQueryModel = new List<DatabaseQueryModel>();

                    for (int i=0;i<queries.Length;i++)
                    {
                        DatabaseQueryModel one = new DatabaseQueryModel();
                            
                        one.IsStoredProc = false;
                        one.ReplaceQuotes = true;
                        one.QueryString = queries[i];
                        one.QueryParameters = theQueryParameters;
                        one.ExecuteReader = false;
                        databaseQueryModel.Add(one);
                    }

                    if (hasLineItem)
                    {
                        // The import key is resolved once against the whole document, so every
                        // line-item row gets the same key value, e.g. "OrderId=/my:form/my:id"
                        // with id 42 gives ["OrderId","42"].
                        string[] importKey = GetImportKeyValue(lineItemImportKey, doc, nsmgr);
                        // StripEscape deletes every [ and ] character from the line-item path
                        // before it is selected.
                        XmlNodeList xList = doc.SelectNodes(StripEscape(lineItem), nsmgr);

                        // Zero matching line items throws, so once a line-item table is named at
                        // least one row must exist.
                        if (xList.Count <= 0)
                        {
                            logger.LogError("Line Item is missing");
                            string Message = string.Format("Plugin_MissingLineItems");
                            throw new Exception(Message);
                        }
                        foreach (XmlNode xNode in xList)
                        {
                            // Each line-item node is the XPath context, so column paths are cut to
                            // their last step. PrepareInsertCommand allocates a fresh array on
                            // each call, so every row's query entries keep their own parameters
                            // and the header entries keep theirs.
                            string theStmt = PrepareInsertCommand(lineItemColumn, lineItemTable, lineItemHashtable, xNode, nsmgr, ref theQueryParameters, importKey);
                            string[] queriesLineItem = theStmt.Split(new char[] { ';' });

                            int countLineItem = queriesLineItem.Length;

                            for (int i = 0; i < queriesLineItem.Length; i++)
                            {
                                DatabaseQueryModel one = new DatabaseQueryModel();

                                one.IsStoredProc = false;
                                one.ReplaceQuotes = true;
                                one.QueryString = queriesLineItem[i];
                                one.QueryParameters = theQueryParameters;
                                one.ExecuteReader = false;
                                databaseQueryModel.Add(one);

                            }

                        }

                    }

                    // All header and line-item statements go in one call, and the result is
                    // awaited as Task<object>; any failure surfaces from the wait as an
                    // AggregateException.
                    var task1 = Task.Run(async () => await (Task<object>)connectionsService.DatabaseConnectionManagerOperation(nodeConnectionName , databaseQueryModel.ToArray()));
                    task1.Wait();
                    object theResult = task1.Result;
                }
            }
            logger.LogDebug("Exiting Export Form Data To ODBC Plugin");
            return true;
        }

        /// <summary>
        /// Splits a "column=xpath" setting on '=' and requires exactly one, so an XPath containing
        /// '=' is rejected. It returns the trimmed column name and the inner text of the first node
        /// the bracket-stripped XPath selects, throwing when nothing matches.
        /// </summary>
        private string[] GetImportKeyValue(string lineItemKey, XmlDocument xmlDoc, XmlNamespaceManager nsmgr)
        {
            string[] keys = lineItemKey.Split(new char[] { '=' });

            if (keys.Length != 2)
            {
                logger.LogError("LineItemImportKey is invalid");
                string Message = string.Format("Plugin_InvalidLineItemImportKey");
                throw new Exception(Message);
            }

            keys[0] = keys[0].Trim();
            keys[1] = keys[1].Trim();

            string strippedName = StripEscape(keys[1]);
            XmlNode xNode = xmlDoc.SelectSingleNode(strippedName, nsmgr);

            if (xNode == null)
            {
                logger.LogError("XPath is invalid");
                string Message = string.Format("Plugin_InvalidXPath");
                throw new Exception(Message);
            }

            keys[1] = xNode.InnerText;

            return keys;
        }

        /// <summary>
        /// Parses a string into the type named by a short .NET type name using the current culture.
        /// The match is exact and case-sensitive, so any other name, such as "System.Int32", yields
        /// null; malformed input throws from Parse.
        /// </summary>
        private object ConvertValue(string valueStr, string toDataType)
        {
            object valueObj = null;

            switch (toDataType)
            {
                case "Int32":
                    valueObj = Int32.Parse(valueStr); break;
                case "Int64":
                    valueObj = Int64.Parse(valueStr); break;
                case "Int16":
                    valueObj = Int16.Parse(valueStr); break;
                case "Double":
                    valueObj = Double.Parse(valueStr); break;
                case "DateTime":
                    valueObj = DateTime.Parse(valueStr); break;
                case "float":
                    valueObj = float.Parse(valueStr); break;
                case "String":
                    valueObj = valueStr; break;
                case "Decimal":
                    valueObj = Decimal.Parse(valueStr); break;
                case "Boolean":
                    valueObj = Boolean.Parse(valueStr); break;
            }

            return valueObj;
        }

        private string PrepareInsertCommand(string columnList, string tableName, Hashtable hashTable, XmlNode theNode,
            XmlNamespaceManager theNameSpace, ref QueryParameterModel[] queryParameters)
        {
            // Header form of the builder: no import key, so the parameter array holds only the
            // mapped columns.
            return PrepareInsertCommand(columnList, tableName, hashTable, theNode, theNameSpace, ref queryParameters, null);
        }

        private string PrepareInsertCommand(string columnList, string tableName, Hashtable hashTable, XmlNode theNode,
            XmlNamespaceManager theNameSpace, ref QueryParameterModel[] queryParameters, string[] importKey)
        {
            string[] mappings = columnList.Split(new char[] { ',' });
            // Sizes the array one larger when an import key with a column name is given; the key's
            // parameter takes the final slot, index mappings.Length.
            int queryParamIndex = importKey != null && importKey[0] != null ? mappings.Length + 1 : mappings.Length;

            queryParameters = new QueryParameterModel[queryParamIndex];

            StringBuilder columns = new StringBuilder("(");

            StringBuilder parms = new StringBuilder("(");

            for (int i = 0; i < mappings.Length; i++)
            {
                string oneMapping = mappings[i];
                string[] keys = oneMapping.Split(new char[] { '=' });

                if (keys.Length != 2)
                {
                    logger.LogError("ColumnParameter is invalid");
                    string Message = string.Format("Plugin_InvalidColumnParameter");
                    throw new Exception(Message);
                }

                keys[0] = keys[0].Trim();
                keys[1] = keys[1].Trim();

                // make sure the column exits for the table

                if (!hashTable.Contains(keys[0]))
                {
                    logger.LogError("Column doesnot exist");
                    string Message = string.Format("Plugin_ColumnDoesnotExist");
                    throw new Exception(Message);
                }

                string strippedName = StripEscape(keys[1]);

                // Against a document the path is used as given; against a line-item node only its
                // last step is kept, e.g. "/my:form/my:items/my:item/my:qty" becomes "my:qty".
                if (!(theNode is XmlDocument))
                {
                    strippedName = GetRelativeXpath(strippedName);
                }

                // Only the first matching node is used; later matches for the same path are
                // ignored.
                XmlNode xNode = theNode.SelectSingleNode(strippedName, theNameSpace);

                if (xNode == null)
                {
                    logger.LogError("XPath is invalid");
                    string Message = string.Format("Plugin_InvalidXPath");
                    throw new Exception(Message);
                }

                DataColumn column = (DataColumn)hashTable[keys[0]];

                queryParameters[i] = new QueryParameterModel
                {
                    ParameterName = ("@" + keys[0]).ToString(),
                    ParameterType = column.DataType.ToString(),
                    ParameterValue= xNode.InnerText
                };

             

                // Commas go before every entry after the first, keeping column names and
                // placeholders in the same order as the parameter array.
                if (i > 0)
                {
                    columns = columns.Append("," + keys[0]);
                    parms = parms.Append(",?");
                }

                else
                {
                    columns = columns.Append(keys[0]);
                    parms = parms.Append("?");
                }

            }

            if (importKey != null)
            {
                // The import-key column is appended last, and its type is read from the same
                // schema to type the parameter.
                columns = columns.Append("," + importKey[0]);
                parms = parms.Append(",?");
                DataColumn column = (DataColumn)hashTable[importKey[0]];

                queryParameters[mappings.Length] = new QueryParameterModel
                {

                    ParameterName = ("@" + importKey[0]).ToString(),
                    ParameterType = column.DataType.ToString(),
                    ParameterValue = importKey[1]
                };           
            }

            columns = columns.Append(")");
            parms = parms.Append(")");


            // Table and column names enter the SQL text as given; only the values are bound,
            // positionally, through the ? placeholders.
            StringBuilder theQuery = new StringBuilder("insert into " + tableName + columns + " values "  + parms);
            return theQuery.ToString();
        }

        /// <summary>
        /// Deletes every square bracket anywhere in the string, e.g. "[my:form]/[my:name]" becomes
        /// "my:form/my:name".
        /// </summary>
        private string StripEscape(string inputStr)
        {
            string removeSqBrackets = inputStr.Replace("[", string.Empty);
            removeSqBrackets = removeSqBrackets.Replace("]", string.Empty);

            return removeSqBrackets;
        }

        /// <summary>
        /// Returns the text after the last '/', e.g. "a/b/c" gives "c", and "a/" gives an empty
        /// string; input without '/' is returned unchanged.
        /// </summary>
        private string GetRelativeXpath(string inputName)
        {
            int index = inputName.LastIndexOf("/");

            if (index==-1)
            {
                return inputName;
            }

            return inputName.Substring(index+1);
        }

        #endregion IWFPluginAction Members
    }
}
