/*
 * Fills form data with query results for the data connections marked to load on open, and builds
 * filtered SQL for connections queried later on demand. ProcessForSyncDataConnections walks each
 * xd:DataConnection node in the data XML and finds its dataObject entry in the manifest.
 * Reference-data entries are sent in one batch to IDataConnectionReferenceDataService, and each
 * other entry starts its own SQL task through IDataConnectionSqlService. Each returned DataTable
 * is written back into the live node by UpdateDataConnectionNode and ProcessRow.
 * GetDataForAsynDataConnection instead builds a WHERE clause from filter objects using the table
 * from GetAllowedOperations, inserts it into the manifest command text and returns the rows
 * directly.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.WF.Interfaces;
using MelriTro.WF.Models;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared.Exceptions;
using MelriTro.Workflow.Shared.Models.Forms;

namespace MelriTro.WF.Services
{
    public class DataConnectionProcessor : IDataConnectionProcessor
    {
        private readonly FinxContext _finxContext;
        private readonly ILogger<DataConnectionProcessor> _logger;
        private readonly IDataConnectionSqlService _dataConnectionSqlService;
        /// <summary>
        /// Maps each filter operation name to its SQL fragments. It is built once in the
        /// constructor and read by CreateWhereClause, where an operation name missing from it
        /// throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, AsyncDataConnectionFilterOperation> _asyncDataConnectionFilterOperations;
        private readonly IDatabaseConnectionManager _connectionService;
        private readonly IDataConnectionReferenceDataService _dataConnectionReferenceDataService;
        /// <summary>
        /// Manifest dcType value that sends a connection to the reference-data service instead of
        /// SQL. It is compared case-sensitively with Equals.
        /// </summary>
        private readonly string _referenceDataType = "WINREF";

        public DataConnectionProcessor(FinxContext finxContext, ILogger<DataConnectionProcessor> logger,
            IDataConnectionSqlService dataConnectionSqlService, IDatabaseConnectionManager connectionService,
            IDataConnectionReferenceDataService dataConnectionReferenceDataService)
        {
            _logger = logger;
            _finxContext = finxContext;
            _dataConnectionSqlService = dataConnectionSqlService;
            // GetAllowedOperations logs through _logger, so _logger has to be assigned before this
            // call, as it is above.
            _asyncDataConnectionFilterOperations = GetAllowedOperations();
            _connectionService = connectionService;
            _dataConnectionReferenceDataService = dataConnectionReferenceDataService;
        }

        public async Task ProcessForSyncDataConnections(XmlDocument dataXml, XmlDocument manifestXml, XmlNamespaceManager dataNamespaceManager, XmlNamespaceManager manifestNamespaceManager)
        {
            _logger.LogDebug("Entering");
            // The xd prefix must be registered before the SelectNodes call that uses it. The dfs
            // and d prefixes are added afterwards for the XPath used when results are written
            // back, and they travel with the manager passed to the services. The caller's
            // namespace manager is changed in place.
            dataNamespaceManager.AddNamespace("xd", "http://schemas.microsoft.com/office/infopath/2003");
            XmlNodeList dataConnectionNodes = dataXml.SelectNodes("//xd:DataConnection", dataNamespaceManager);
            dataNamespaceManager.AddNamespace("dfs", "http://schemas.microsoft.com/office/infopath/2003/dataFormSolution");
            dataNamespaceManager.AddNamespace("d", "http://schemas.microsoft.com/office/infopath/2009/WSSList/dataFields");
            // Keyed by connection name so that each result can be matched back to its live node.
            // Add throws ArgumentException if two loaded connections share a Name.
            Dictionary<string, XmlNode> initialDataConnectionNodes = new Dictionary<string, XmlNode>();
            List<Task<DataConnectionResult>> dataConnectionTasks = new List<Task<DataConnectionResult>>();         
            List<WFReferenceDataModel> refDataModels = new List<WFReferenceDataModel>();
            foreach (XmlNode dcNode in dataConnectionNodes)
            {
                // A DataConnection node without a Name attribute throws NullReferenceException
                // here.
                string dcName = dcNode.Attributes["Name"].Value;
                // The name is placed inside a quoted XPath literal, so names must not contain an
                // apostrophe.
                XmlNode manifestnode = manifestXml.SelectSingleNode(string.Format("//xsf:dataObject[@name='{0}']", dcName), manifestNamespaceManager);
                // Connections with no manifest entry, or whose initOnLoad is not affirmative
                // according to SVUtility, are skipped and left untouched. A manifest entry without
                // initOnLoad throws.
                if (manifestnode != null && SVUtility.IsAffirmative(manifestnode.Attributes["initOnLoad"].Value))
                {
                    _logger.LogDebug("Received manifest node.");
                    initialDataConnectionNodes.Add(dcName, dcNode);
                    string dataConnectionType = manifestnode.Attributes["dcType"].Value;
                    if (!dataConnectionType.Equals(_referenceDataType))
                    {
                        XmlNode connectionNode = manifestnode.SelectSingleNode("./xsf:query/xsf:adoAdapter", manifestNamespaceManager);
                        string connectionName = connectionNode.Attributes["connectionName"].Value;                       
                        // Connection details are fetched one at a time inside the loop. If one is
                        // missing, the method throws even though SQL tasks for earlier connections
                        // may already be running.
                        var connectionDetails = await _connectionService.GetConnectionDetails(connectionName);
                        if (connectionDetails == null)
                        {
                            _logger.LogError("Connection details not found.");
                            throw new WorkflowException("DataConnection_NotFound", "DataConnection_NotFound");
                        }
                        string tableName = connectionNode.Attributes["tableName"].Value;
                        string commandText = connectionNode.Attributes["commandText"].Value;
                        // The task is collected without being awaited, so the queries can overlap
                        // until Task.WhenAll below. The service receives a deep clone of the node,
                        // not the live node.
                        Task<DataConnectionResult> dataConnectionResultTask = _dataConnectionSqlService.GetSqlDataConnectionMarkup(connectionDetails, commandText, dcName, dcNode.CloneNode(true), dataNamespaceManager);
                        _logger.LogDebug("Called data connection markup.");
                        dataConnectionTasks.Add(dataConnectionResultTask);
                    }
                    else
                    {
                        string solutionName = manifestnode.Attributes["solutionName"].Value;
                        string libraryName = manifestnode.Attributes["libName"].Value;
                        string appName = manifestnode.Attributes["appName"].Value;
                        string orderBy = manifestnode.Attributes["orderBy"].Value;
                        // allColumns holds column names joined by ",###,", and empty pieces are
                        // dropped. For example, "A,###,,###,B" gives [A, B].
                        var allColumns = manifestnode.Attributes["allColumns"].Value.Split(new[] { ",###," }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        refDataModels.Add(new WFReferenceDataModel()
                        {
                            LibraryName = libraryName,
                            Properties = allColumns,
                            SolutionName = solutionName,
                            TeamspaceName = appName,
                            DataConnectionNode = dcNode.CloneNode(true),
                            UniqueName = dcName,                          
                        });
                    }
                }
            }
            // All reference data is fetched in one call, and it is written back before the SQL
            // tasks are awaited.
            if (refDataModels.Count > 0)
            {
                List<DataConnectionResult> resultReferenceData = _dataConnectionReferenceDataService.GetReferenceDataMarkup(refDataModels, dataNamespaceManager);
                foreach (var outputReferenceDataModel in resultReferenceData)
                {
                    // Results are matched by name. A returned name that was not loaded here throws
                    // KeyNotFoundException.
                    XmlNode dcNodeInitial = initialDataConnectionNodes[outputReferenceDataModel.DataConnectionName];
                    // The node is cloned before its children are removed, so the original content
                    // survives in clonedNode. UpdateDataConnectionNode rewrites the clone, and
                    // only the clone's dfs:myFields child is moved back into the emptied live
                    // node, so any other children are dropped.
                    XmlNode clonedNode = dcNodeInitial.CloneNode(true);
                    while (dcNodeInitial.FirstChild != null)
                        dcNodeInitial.RemoveChild(dcNodeInitial.FirstChild);

                    UpdateDataConnectionNode(outputReferenceDataModel.DataConnectionName, clonedNode, dataNamespaceManager, outputReferenceDataModel.DataResult);
                    dcNodeInitial.AppendChild(clonedNode.SelectSingleNode("dfs:myFields", dataNamespaceManager));
                }
            }
            // If any SQL task fails, WhenAll throws and none of the SQL results are written back.
            // Reference data already written above stays in place.
            await Task.WhenAll(dataConnectionTasks);
            _logger.LogDebug("Waited for data connection tasks.");
            foreach (Task<DataConnectionResult> dcTask in dataConnectionTasks)
            {
                // Result does not block here, because WhenAll has already completed every task.
                DataConnectionResult taskResult = dcTask.Result;
                XmlNode dcNodeInitial = initialDataConnectionNodes[taskResult.DataConnectionName];
                XmlNode clonedNode = dcNodeInitial.CloneNode(true);
                while (dcNodeInitial.FirstChild != null)
                    dcNodeInitial.RemoveChild(dcNodeInitial.FirstChild);

                UpdateDataConnectionNode(taskResult.DataConnectionName, clonedNode, dataNamespaceManager, taskResult.DataResult);
                dcNodeInitial.AppendChild(clonedNode.SelectSingleNode("dfs:myFields", dataNamespaceManager));
            }
            _logger.LogDebug("Exiting");
        }

        /// <summary>
        /// An unknown connection name leaves manifestnode null, which throws NullReferenceException
        /// on the next line. When uniqueLabel is set, a subquery on that column is added to the
        /// filters.
        /// </summary>
        public async Task<DataTable> GetDataForAsynDataConnection(XmlDocument manifestXml, XmlNamespaceManager manifestNamespaceManager, string nameOfDataConnection, AsyncDataConnectionOptionFilter[] filters, string uniqueLabel)
        {
            _logger.LogDebug("Entering");
            XmlNode manifestnode = manifestXml.SelectSingleNode(string.Format("//xsf:dataObject[@name='{0}']", nameOfDataConnection), manifestNamespaceManager);
            XmlNode connectionNode = manifestnode.SelectSingleNode("./xsf:query/xsf:adoAdapter", manifestNamespaceManager);
            string connectionName = connectionNode.Attributes["connectionName"].Value;
            string tableName = connectionNode.Attributes["tableName"].Value;
            string commandText = connectionNode.Attributes["commandText"].Value;
            // The SQL driver type is always passed, so identifiers are quoted with square
            // brackets.
            string whereClause = CreateWhereClause(filters, uniqueLabel, tableName, DatabaseDriverType.SQL);
            _logger.LogDebug("Created where clause.");
            commandText = InsertWhereClause(commandText, whereClause);
            var connectionDetails = await _connectionService.GetConnectionDetails(connectionName);
            _logger.LogDebug("Exiting");
            // Only the connection lookup is awaited. The query itself runs synchronously on the
            // current thread.
            return _dataConnectionSqlService.GetAsyncDataConnectionResult(connectionDetails, commandText);
        }

        /// <summary>
        /// Joins the filters in order. For example, {City, op_isEqual, O'Hare} followed by {andor
        /// "or", Qty, op_greaterThan, 5} gives "[City] = 'O''Hare' OR [Qty] &gt; 5". An empty array
        /// with no uniqueLabel gives an empty string, and InsertWhereClause then leaves the command
        /// unchanged.
        /// </summary>
        private string CreateWhereClause(AsyncDataConnectionOptionFilter[] filters, string uniqueLabel, string tableName, DatabaseDriverType databaseDriverType)
        {
            _logger.LogDebug("Entering");
            string asyncWhereClause = "";
            foreach (AsyncDataConnectionOptionFilter filter in filters)
            {
                if (asyncWhereClause.Length > 0)
                {
                    // The conjunction comes from the later filter of each pair. Anything other
                    // than OR, including null, becomes AND, and the first filter's andor is never
                    // read.
                    string conjunction = string.Equals(filter.andor?.Trim(), "OR", StringComparison.OrdinalIgnoreCase) ? "OR" : "AND";
                    asyncWhereClause += " " + conjunction + " ";
                }
                asyncWhereClause += QuoteName(filter.lvalue, databaseDriverType);
                AsyncDataConnectionFilterOperation ops = _asyncDataConnectionFilterOperations[filter.op];
                // op_isEqual writes " = '" in place of its table precode. The quoting check below
                // still reads the table precode, which contains an apostrophe.
                if (filter.op.Equals("op_isEqual"))
                {
                    asyncWhereClause += " = '";
                }
                else
                {
                    asyncWhereClause += ops.precode;
                }
                // Unary operations such as op_isBlank carry their whole comparison in precode, so
                // their rvalue is ignored.
                if (!ops.unary)
                {
                    // A value that follows an opening quote in precode is only escaped. Otherwise
                    // numbers pass through bare and any other text gets its own quotes, so
                    // op_greaterThan with abc gives "[X] > 'abc'".
                    asyncWhereClause += EscapeValue(filter.rvalue, ops.precode.Contains("'"));
                }
                asyncWhereClause += ops.postcode;
            }
            if (!String.IsNullOrEmpty(uniqueLabel))
            {
                if (asyncWhereClause.Length > 0)
                {
                    asyncWhereClause += " AND ";
                }
                // Adds "[label] IN (select distinct [label] from [table])". With no filters, this
                // is the whole clause.
                asyncWhereClause += QuoteName(uniqueLabel, databaseDriverType) + " IN (select distinct " + QuoteName(uniqueLabel, databaseDriverType) + " from " + QuoteName(tableName, databaseDriverType) + ")";
            }
            _logger.LogDebug("Exiting");
            return asyncWhereClause;
        }

        private string EscapeValue(string value, bool isQuoted)
        {
            // A null value stays null, and the caller's string concatenation then adds nothing.
            if (value == null)
            {
                return value;
            }
            string escapedValue = value.Replace("'", "''");
            if (isQuoted)
            {
                return escapedValue;
            }
            decimal number;
            // Numbers are returned as originally written. NumberStyles.Number with the invariant
            // culture accepts "1,234.5" and "-3" but not "1e5".
            if (decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out number))
            {
                return value;
            }
            return "'" + escapedValue + "'";
        }

        /// <summary>
        /// Uses square brackets by default, double quotes for both Oracle types and backticks for
        /// MySQL. Any closing quote inside the name is doubled, so a]b becomes [a]]b]. A null name
        /// gives empty quotes such as [].
        /// </summary>
        private string QuoteName(string name, DatabaseDriverType databaseDriverType)
        {
            _logger.LogDebug("Entering");
            char openQuote = '[';
            char closeQuote = ']';
            if (databaseDriverType == DatabaseDriverType.ORACLE || databaseDriverType == DatabaseDriverType.OracleLegacy)
            {
                closeQuote = openQuote = '\"';
            }
            else if (databaseDriverType == DatabaseDriverType.MYSQL)
            {
                closeQuote = openQuote = '`';
            }
            _logger.LogDebug("Exiting");
            string escapedName = name?.Replace(closeQuote.ToString(), new string(closeQuote, 2));
            return openQuote + escapedName + closeQuote;
        }

        /// <summary>
        /// Each entry holds the unary flag, the precode and the postcode that CreateWhereClause
        /// reads, plus a string or number label. The like operations put % wildcards in precode and
        /// postcode, so op_contains with abc gives " like '%abc%'".
        /// </summary>
        private Dictionary<string, AsyncDataConnectionFilterOperation> GetAllowedOperations()
        {
            _logger.LogDebug("Entering");
            return new Dictionary<string, AsyncDataConnectionFilterOperation>
            {
                { "op_isEqual", new AsyncDataConnectionFilterOperation(false, " == '", "'", "string") },
                { "op_isNotEqual", new AsyncDataConnectionFilterOperation(false, " != '", "'", "string") },
                { "op_isBlank", new AsyncDataConnectionFilterOperation(true, " = ''", "", "string") },
                { "op_isNotBlank", new AsyncDataConnectionFilterOperation(true, " != ''", "", "string") },
                { "op_greaterThan", new AsyncDataConnectionFilterOperation(false, " > ", "", "number") },
                { "op_greaterThanEquals", new AsyncDataConnectionFilterOperation(false, " >= ", "", "number") },
                { "op_lessThan", new AsyncDataConnectionFilterOperation(false, " < ", "", "number") },
                { "op_lessThanEquals", new AsyncDataConnectionFilterOperation(false, " <= ", "", "number") },
                { "op_contains", new AsyncDataConnectionFilterOperation(false, " like '%", "%'", "string") },
                { "op_notContains", new AsyncDataConnectionFilterOperation(false, " not like '%", "%'", "string") },
                { "op_beginsWith", new AsyncDataConnectionFilterOperation(false, " like '", "%'", "string") },
                { "op_notBeginsWith", new AsyncDataConnectionFilterOperation(false, " not like '", "%'", "string") },
                { "op_endsWith", new AsyncDataConnectionFilterOperation(false, " like '%", "'", "string") },
                { "op_notEndsWith", new AsyncDataConnectionFilterOperation(false, " not like '%", "'", "string") }
            };
        }

        /// <summary>
        /// Inserts the clause before the first "order by" found anywhere in the command, ignoring
        /// case, or appends it when there is none. For example, "select * from T order by A"
        /// becomes "select * from T  WHERE x order by A".
        /// </summary>
        private string InsertWhereClause(string theCommand, string whereClause)
        {
            _logger.LogDebug("Entering");
            if (!string.IsNullOrWhiteSpace(whereClause))
            {
                int iOrder = theCommand.IndexOf("order by", StringComparison.InvariantCultureIgnoreCase);
                if (iOrder == -1)
                {
                    theCommand = theCommand + " WHERE " + whereClause;
                }
                else
                {
                    theCommand = theCommand.Insert(iOrder, " WHERE " + whereClause + " ");
                }
            }
            _logger.LogDebug("Exiting");
            return theCommand;
        }

        /// <summary>
        /// Does nothing if dfs:myFields or its dfs:dataFields child is missing. Otherwise one
        /// element per DataTable row is appended under dataFields, with bracket-stripped column
        /// names as attribute names.
        /// </summary>
        private void UpdateDataConnectionNode(string dataConnectionName, XmlNode dataConnectionNode, XmlNamespaceManager currentNamespaceManager,
            DataTable result)
        {
            XmlNode myFieldNode = dataConnectionNode.SelectSingleNode("dfs:myFields", currentNamespaceManager);
            if (myFieldNode != null)
            {
                XmlNode dataFieldNode = myFieldNode.SelectSingleNode("dfs:dataFields", currentNamespaceManager);
                if (dataFieldNode != null)
                {
                    List<string> columnMap = new List<string>();
                    foreach (DataColumn column in result.Columns)
                        columnMap.Add(SVUtility.StripBrackets(column.ColumnName));

                    // Only the first existing child is removed, so any later children stay ahead
                    // of the new rows.
                    XmlNode tableNode = dataFieldNode.FirstChild;
                    if (tableNode != null)
                        tableNode.ParentNode.RemoveChild(tableNode);

                    foreach (DataRow row in result.Rows)
                    {
                        XmlNode rowNode = ProcessRow(row, dataConnectionName, dataConnectionNode.OwnerDocument, columnMap);
                        dataFieldNode.AppendChild(rowNode);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one element named after the connection, with one attribute per column, turning
        /// spaces in both names into underscores. For example, connection "My Data" and column
        /// "First Name" give &lt;d:My_Data First_Name="..."/&gt;. Cells are read by position, so
        /// theColumns must follow the DataTable column order, and DBNull values become empty
        /// strings.
        /// </summary>
        private XmlNode ProcessRow(DataRow theADONETRow, string theName, XmlDocument theXmlDocument, List<string> theColumns)
        {
            _logger.LogDebug("Entering");
            System.Xml.XmlNode rowNode = theXmlDocument.CreateElement("d", theName.Replace(" ", "_"), "http://schemas.microsoft.com/office/infopath/2003/ado/dataFields");

            for (int i = 0; i < theColumns.Count; i++)
            {
                System.Xml.XmlAttribute cell = theXmlDocument.CreateAttribute(theColumns[i].Replace(" ", "_"));
                cell.Value = theADONETRow[i].ToString();

                rowNode.Attributes.Append(cell);
            }
            _logger.LogDebug("Exiting");
            return rowNode;
        }
    }
}
