/*
 * Reads a workflow form's XML and inserts one row into a database table over ODBC, optionally
 * followed by one row per repeating line item in a second table, all in one transaction.
 * OnWorkFlowEvent parses the plugin arguments, fetches the connection string by connection name
 * and loads each table's column schema through GetTableSchema. PrepareInsertCommand then builds a
 * positional-parameter insert whose values come from XPath lookups, converted by ConvertValue to
 * each column's .NET type. One command object and one parameter list are reused for every insert,
 * so the list is cleared and refilled before each statement. For line items, GetImportKeyValue
 * reads a parent key from the document and appends it as an extra column to every line-item row.
 */
using MelriTro.DAL;
using MelriTro.Plugins.PluginHelper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.Extensions.Logging;
using MelriTro.SharedInfra;

namespace MelriTro.Plugins
{
    public class ExportFormDataToODBC : PluginCommon, IWFPluginAction
    {
        /// <summary>
        /// Supplies the format strings for the line-item, import-key, XPath and column errors
        /// thrown below.
        /// </summary>
        static ResourceManager resourceManager = new ResourceManager("ZenteVex.Plugin.ZenteVexPlugin", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Accepts one or more letters, digits, underscores, whitespace, dots, square brackets,
        /// double quotes, backticks, '$', '#', '@' or hyphens, and nothing else.
        /// </summary>
        static readonly Regex tableNamePattern = new Regex(@"^[\w\s\.\[\]""`$#@-]+$");
        ILogger logger;
        /// <summary>
        /// Holds the form XML copied in OnWorkFlowEvent and parsed there into the document that
        /// every XPath is evaluated against.
        /// </summary>
        string formXmlStr = string.Empty;

        public ExportFormDataToODBC(ILoggerFactory loggerFactory, FinxContext finxContext) : base(loggerFactory, finxContext)
        {
            logger = new Logger<Plugins.SetColumn>(loggerFactory);
        }

        /// <summary>
        /// This method exports form data
        /// into database tables over ODBC
        /// </summary>
        /// <returns>bool</returns>
        public bool OnWorkFlowEvent()
        {
            logger.LogDebug("Entering Export Form Data To ODBC Plugin");

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("AppDomain.BaseDirectory: '{0}'", System.AppDomain.CurrentDomain.BaseDirectory);
                logger.LogDebug("Site Url: " + relativeURL);
                logger.LogDebug("Host: " + hostName);
                logger.LogDebug("Web Guid: " + webId);
                logger.LogDebug("List Name: " + listName);
                logger.LogDebug("List Guid: " + listId.ToString());
                logger.LogDebug("Item Id: " + itemId.ToString());
            }

            WFParms wfParm = new WFParms();
            // The WFParms parser gets the arguments with CR and LF removed, while the Hashtable
            // parse below uses the raw arguments; the connection name comes from the Hashtable and
            // every other setting from WFParms.
            var arg1 = arguments.Replace("\r", string.Empty);
            arg1 = arg1.Replace("\n", string.Empty);
            wfParm.parse(arg1, true);
            string argStr = arguments;

            Hashtable paramTable = ParseArguments(argStr, false);

            string nodeConnectionName;
            // The connection name may hold substitutions, which are resolved against the form XML
            // before the lookup.
            nodeConnectionName = ProcessArgumentSubstitutions((string)paramTable["connectionname"], FormXml, false);

            formXmlStr = FormXml;
            string tabName = wfParm.getParm("table");
            string colListStr = wfParm.getParm("column");
            string lineItemTabName = wfParm.getParm("lineitemtable");
            string lineItemXpath = wfParm.getParm("lineitem");
            string lineItemColList = wfParm.getParm("lineitemcolumn");
            string key = wfParm.getParm("lineitemimportkey");
            bool upsertLineItem = false;

            if (argStr == null || tabName == null || colListStr == null || argStr.Length == 0 || tabName.Length == 0 || colListStr.Length == 0)
            {
                logger.LogError("Connection Name or table Name or column List  missing parameters in Export Form Data To ODBC Plugin");
                var faultMsg = string.Format("Database_Plugin_MissingParams");
                throw new Exception(faultMsg);
            }

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Connection Name: {0}", nodeConnectionName);
            }

            // The asynchronous lookup runs on a pool task and is waited on, so this method stays
            // synchronous.
            var retConnVal = Task.Run(async () => await connectionsService.GetConnectionDetails(nodeConnectionName));
            retConnVal.Wait();

            Databases connectionDetail = retConnVal.Result;

            string connString = string.Empty;

            connString = connectionDetail.ConnectionString;

            Hashtable lineItemTableSchema = null;

            OdbcConnection odbcConn = new OdbcConnection(connString);
            // table schema
            Hashtable tableSchema = GetTableSchema(tabName, odbcConn);

            // Line items are processed only when a line-item table is named, and then the
            // line-item XPath and column list must also be given.
            if (!string.IsNullOrEmpty(lineItemTabName))
            {
                if (!(lineItemXpath != null && lineItemColList != null && lineItemXpath.Length != 0) || lineItemColList.Length == 0)
                {
                    logger.LogError("Failure in retrieving Connection String from Databases in Export Form Data To ODBC Plugin");
                    var faultMsg = string.Format("Database_Plugin_ConnectionStringFetchIssue");
                    throw new Exception(faultMsg);
                }

                lineItemTableSchema = GetTableSchema(lineItemTabName, odbcConn);
                upsertLineItem = true;
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(formXmlStr);
            XmlNamespaceManager xns = LoadXmlNamespace(doc);
            ArrayList paramArray = new ArrayList();

            // The document itself is passed as the node, so column XPaths are evaluated in full
            // from the root.
            string sqlStr = PrepareInsertCommand(colListStr, tabName, tableSchema, doc, xns, paramArray);
            OdbcCommand odbcCmd = new OdbcCommand(sqlStr, odbcConn);
            odbcCmd.Parameters.Clear();
            // Parameters are bound by position to the '?' markers, so they must be added in the
            // order PrepareInsertCommand built them.
            foreach (OdbcParameter parm in paramArray)
            {
                odbcCmd.Parameters.Add(parm);
            }

            try
            {
                odbcConn.Open();
                // The same transaction covers the main insert and every line-item insert, so they
                // commit or roll back together.
                odbcCmd.Transaction = odbcConn.BeginTransaction();
                odbcCmd.ExecuteNonQuery();

                if (upsertLineItem)
                {
                    // The key is read from the whole document; for example
                    // "OrderId=/my:Form/my:Id" with Id text "42" yields {"OrderId", "42"}.
                    string[] lineItemKeyValue = GetImportKeyValue(key, doc, xns);
                    XmlNodeList nl = doc.SelectNodes(StripEscape(lineItemXpath), xns);

                    // A line-item table with no matching nodes is an error, and the throw rolls
                    // back the main insert already executed.
                    if (nl.Count <= 0)
                    {
                        string message = string.Format(resourceManager.GetString("Plugin.ExportFormDataToODBC.MissingLineItem"), lineItemXpath);
                        throw new Exception(message);
                    }
                    foreach (XmlNode node in nl)
                    {
                        // Each node is passed as the context, so column XPaths are cut to their
                        // last step; "/my:Form/my:Items/my:Item/my:Qty" becomes "my:Qty", read
                        // from that item.
                        string sqlLineItemStr = PrepareInsertCommand(lineItemColList, lineItemTabName, lineItemTableSchema, node, xns, paramArray, lineItemKeyValue);
                        odbcCmd.CommandText = sqlLineItemStr;
                        odbcCmd.Parameters.Clear();
                        foreach (OdbcParameter parm in paramArray)
                        {
                            odbcCmd.Parameters.Add(parm);
                        }
                        odbcCmd.ExecuteNonQuery();
                    }
                }

                odbcCmd.Transaction.Commit();
                odbcConn.Close();
            }
            catch (Exception)
            {
                // Transaction is null when opening the connection or beginning the transaction
                // failed, so there is nothing to roll back.
                odbcCmd.Transaction?.Rollback();
                odbcConn.Close();
                throw;
            }

            logger.LogDebug("Exiting Export Form Data To ODBC Plugin");

            return true;
        }

        /// <summary>
        /// Splits the key on '=' into exactly a column name and an XPath, evaluates the XPath
        /// against the node and returns the column name with the matched node's text. A name or
        /// XPath containing '=' gives more than two parts and is rejected.
        /// </summary>
        private string[] GetImportKeyValue(string lineItemKey, XmlNode theNode, XmlNamespaceManager theNameSpace)
        {
            char[] x = { '=' };
            string[] ks = lineItemKey.Split(x);

            if (ks.Length != 2)
            {
                string message = string.Format(resourceManager.GetString("Plugin.ExportFormDataToODBC.InvalidLineItemImportKey"), lineItemKey);
                throw new Exception(message);
            }
            ks[0] = ks[0].Trim();
            ks[1] = ks[1].Trim();

            string strippedName = StripEscape(ks[1]);
            XmlNode item = theNode.SelectSingleNode(strippedName, theNameSpace);

            if (item == null)
            {
                string message = string.Format(resourceManager.GetString("Plugin.ExportFormDataToODBC.InvalidXPath"), strippedName);
                throw new Exception(message);
            }
            ks[1] = item.InnerText;
            return ks;
        }

        /// <summary>
        /// Chooses a parser from the column type's short name, such as "Int32" or "DateTime";
        /// parsing follows the current culture, an empty or malformed string throws, and any type
        /// not listed yields null.
        /// </summary>
        private object ConvertValue(string valueStr, string toDataType)
        {

            object convVal = null;
            switch (toDataType)
            {
                case "Int32":
                    convVal = Int32.Parse(valueStr);
                    break;
                case "Int64":
                    convVal = Int64.Parse(valueStr);
                    break;
                case "Int16":
                    convVal = Int16.Parse(valueStr);
                    break;
                case "Double":
                    convVal = Double.Parse(valueStr);
                    break;
                case "DateTime":
                    convVal = DateTime.Parse(valueStr);
                    break;
                case "Single":
                    convVal = float.Parse(valueStr);
                    break;
                case "String":
                    convVal = valueStr;
                    break;
                case "Decimal":
                    convVal = decimal.Parse(valueStr);
                    break;
                case "Boolean":
                    convVal = Boolean.Parse(valueStr);
                    break;
            }
            return convVal;
        }

        /// <summary>
        /// This function returns SQL prepared insert command
        /// </summary>
        /// <param name="columnList">Column list comma delimited</param>
        /// <param name="tabName">Table name</param>
        /// <param name="hashTable">Column schema hash</param>
        /// <param name="theNode">Xml document node to look form</param>
        /// <param name="theNameSpace">Xml namespace</param>
        /// <param name="parms">out parameters for the prepared statement execution</param>
        /// <returns>insert sql statement</returns>
        private string PrepareInsertCommand(string columnList, string tabName, Hashtable hashTable, XmlNode theNode, XmlNamespaceManager theNameSpace, ArrayList parms)
        {
            // Builds a main-table insert, which has no parent key column.
            return PrepareInsertCommand(columnList, tabName, hashTable, theNode, theNameSpace, parms, null);
        }


        /// <summary>
        /// This function returns SQL prepared insert command
        /// </summary>
        /// <param name="columnList">Column list comma delimited</param>
        /// <param name="tabName">Table name</param>
        /// <param name="hashTable">Column schema hash</param>
        /// <param name="theNode">Xml document node to look form</param>
        /// <param name="theNameSpace">Xml namespace</param>
        /// <param name="parms">out parameters for the prepared statement execution</param>
        /// /// <param name="importKey">line item parent foreign key</param>
        /// <returns>insert sql statement</returns>

        private string PrepareInsertCommand(string columnList, string tabName, Hashtable hashTable, XmlNode theNode, XmlNamespaceManager theNameSpace, ArrayList parms, string[] importKey)
        {

            // The caller reuses one list across calls, so leftovers from the previous statement
            // are removed first.
            parms.Clear();
            char[] charT = { ',' };
            // Expects pairs "Column=XPath" separated by commas, so neither side of a pair may
            // contain a comma or '='.
            string[] cols = columnList.Split(charT);

            var StrinBuilderColumns = new StringBuilder("(");
            var StrinBuilderParam = new StringBuilder("(");

            for (int i = 0; i < cols.Length; i++)
            {

                string nameColumn = cols[i];
                char[] charTe = { '=' };
                string[] nameColumnSplit = nameColumn.Split(charTe);

                if (nameColumnSplit.Length != 2)
                {
                    string message = string.Format(resourceManager.GetString("Plugin.ExportFormDataToODBC.InvalidColumnParameter"), columnList);
                    throw new Exception(message);
                }
                nameColumnSplit[0] = nameColumnSplit[0].Trim();
                nameColumnSplit[1] = nameColumnSplit[1].Trim();


                // The schema table uses the default case-sensitive comparer, so column names must
                // match the database's spelling exactly.
                if (!hashTable.Contains(nameColumnSplit[0]))
                {
                    string message = string.Format(resourceManager.GetString("Plugin.ExportFormDataToODBC.ColumnDoesNotExist"), nameColumnSplit[0], tabName);
                    throw new Exception(message);
                }
                string strippedName = StripEscape(nameColumnSplit[1]);
                // Only the document root gets the full XPath; any other node gets the last path
                // step, resolved relative to it.
                if (!(theNode is XmlDocument))
                {
                    strippedName = GetRelativeXpath(strippedName);
                }
                XmlNode item = theNode.SelectSingleNode(strippedName, theNameSpace);
                if (item == null)
                {
                    string message = string.Format(resourceManager.GetString("Plugin.ExportFormDataToODBC.InvalidXPath"), strippedName);
                    throw new Exception(message);
                }
                DataColumn dataProp = (DataColumn)hashTable[nameColumnSplit[0]];
                // The parameter's type is the column's schema type, and the text is converted to
                // that type; the name is informational since binding is positional.
                OdbcParameter parm = new OdbcParameter("@" + nameColumnSplit[0], dataProp.DataType);
                parm.Value = ConvertValue(item.InnerText, dataProp.DataType.Name);
                parms.Add(parm);

                // Commas go before every entry but the first; columns A and B give "(A,B)" and
                // "(?,?)".
                if (i > 0)
                {
                    StrinBuilderColumns = StrinBuilderColumns.Append("," + nameColumnSplit[0]);
                    StrinBuilderParam = StrinBuilderParam.Append(",?");
                }
                else
                {
                    StrinBuilderColumns = StrinBuilderColumns.Append(nameColumnSplit[0]);
                    StrinBuilderParam = StrinBuilderParam.Append("?");
                }
            }


            // The parent key column is appended after the form columns, so its parameter is added
            // last to keep the positions aligned.
            if (importKey != null)
            {

                StrinBuilderColumns = StrinBuilderColumns.Append("," + importKey[0]);
                StrinBuilderParam = StrinBuilderParam.Append(",?");
                DataColumn dataProp = (DataColumn)hashTable[importKey[0]];
                OdbcParameter parmImportKey = new OdbcParameter("@" + importKey[0], dataProp.DataType);
                parmImportKey.Value = ConvertValue(importKey[1], dataProp.DataType.Name);
                parms.Add(parmImportKey);
            }

            StrinBuilderColumns = StrinBuilderColumns.Append(")");
            StrinBuilderParam = StrinBuilderParam.Append(")");


            // For example, table Orders with columns A and B yields "insert into Orders(A,B)
            // values (?,?)".
            var StrinBuilder = new StringBuilder
             (
             "insert into " +
             "" + tabName + "" + StrinBuilderColumns
             + " values " + "" + StrinBuilderParam
              );

            return StrinBuilder.ToString();
        }

        /// <summary>
        /// This method populates a hash table for the table columns and data types
        /// </summary>
        /// <param name="tableName">Name of the table</param>
        /// <param name="conn">Database connection</param>
        /// <returns>Column details pupulated hash table</returns>
        private Hashtable GetTableSchema(string tableName, OdbcConnection conn)
        {
            // Validation comes first because the name is concatenated into the query text.
            ValidateTableName(tableName);
            OdbcDataAdapter adptr = new OdbcDataAdapter("select * from " + tableName, conn);
            DataSet schemaSet = new DataSet();
            // SchemaType.Source reads column metadata without fetching rows, into a DataTable
            // named after the table.
            adptr.FillSchema(schemaSet, SchemaType.Source, tableName);
            DataTable tabSchema = schemaSet.Tables[tableName];
            Hashtable schemaInfo = new Hashtable();
            // Maps each column name to its DataColumn, whose DataType later fixes the parameter
            // type and the conversion.
            foreach (DataColumn column in tabSchema.Columns)
            {
                schemaInfo.Add(column.ColumnName, column);
            }
            return schemaInfo;

        }

        /// <summary>
        /// Rejects table names holding characters that could alter the SQL statement
        /// </summary>
        /// <param name="tableName">Name of the table</param>
        private void ValidateTableName(string tableName)
        {
            // A null or empty name passes without a check.
            if (string.IsNullOrEmpty(tableName))
            {
                return;
            }
            if (!tableNamePattern.IsMatch(tableName))
            {
                throw new Exception(string.Format("Invalid table name: {0}", tableName));
            }
        }

        /// <summary>
        /// Strips XPATH escape sequences [ and ]
        /// </summary>
        /// <param name="inputStr">Raw input string</param>
        /// <returns>stripped string</returns>
        private string StripEscape(string inputStr)
        {
            // Removes every '[' and ']', including any bracketed predicate.
            string outStr = inputStr.Replace("[", string.Empty);
            outStr = outStr.Replace("]", string.Empty);
            return outStr;
        }

        /// <summary>
        /// This method strips the path to
        /// leave the relative path
        /// </summary>
        /// <param name="inputName">absolute input path</param>
        /// <returns>relative path</returns>
        private string GetRelativeXpath(string inputName)
        {
            // For example "a/b/c" becomes "c"; a path without '/' is returned unchanged, and a
            // trailing '/' yields an empty string.
            int indexPos = inputName.LastIndexOf(@"/");
            if (indexPos == -1)
            {
                return inputName;
            }
            return inputName.Substring(indexPos + 1);
        }
    }
}
