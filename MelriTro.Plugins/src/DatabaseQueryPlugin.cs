/*
 * Runs one or more SQL statements against a named connection as a workflow step, without reading
 * results back. OnWorkFlowEvent applies form-data substitutions to the connection name, query and
 * parameter values. It checks that parameter names, types and values come together with matching
 * counts, then splits the query with SplitStatements. It sends one DatabaseQueryModel per
 * statement to connectionsService in a single blocking call, and logs and rethrows any failure.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MelriTro.FR.Constant;
using MelriTro.Plugins.PluginHelper;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;

namespace MelriTro.Plugins
{
    public class DatabaseQueryPlugin : PluginCommon, IWFPluginAction
    {
        private ILogger logger;

        public DatabaseQueryPlugin(ILoggerFactory loggerFactory, FinxContext finxContext) 
            : base(loggerFactory, finxContext)
        {
            logger = new Logger<SetColumn>(loggerFactory);
        }

        public bool OnWorkFlowEvent()
        {
            logger.LogDebug("Entering Database Plugin");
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

            var arguments = this.arguments;

            Hashtable H = new Hashtable();
            H["values"] = true;
            Hashtable arg = ParseArguments(arguments, true, H);

            string connectionName = ProcessArgumentSubstitutions(
                (string)arg["connectionname"], FormXml, false);

            // SQL escaping during query substitution is on by default. It is turned off only when
            // escapesql is present and IsAffirmative rejects it.
            bool escapeSql = true;
            string escapeSqlRaw = (string)arg["escapesql"];
            if (escapeSqlRaw != null)
            {
                escapeSql = IsAffirmative(escapeSqlRaw);
            }
            string query = ProcessArgumentSubstitutions(
                (string)arg["query"], FormXml, false, escapeSql);

            string sqlParameters = (string)arg["parameters"];
            string sqlParameterTypes = (string)arg["parametertypes"];
            string sqlParameterValues = (string)arg["values"];
            bool isStoredProcedure = IsAffirmative((string)arg["isstoredprocedure"]);

            // Empty strings count as missing, so a blank connection name or query after
            // substitution stops the step before anything is sent.
            if (connectionName == null || query == null || connectionName.Length == 0
                || query.Length == 0)
            {
                logger.LogError("Connection Name or Query String missing parameters in Database Query Plugin");
                var message = string.Format("Database_Plugin_MissingParams");
                throw new Exception(message);
            }
            else if ((sqlParameters != null || sqlParameterTypes != null || sqlParameterValues != null)
                && (sqlParameters == null || sqlParameterTypes == null || sqlParameterValues == null))
            {
                logger.LogError("Parameter String, Type or Values missing parameters in Database Query Plugin");
                var message = string.Format("Database_Plugin_MissingParams");
                throw new Exception(message);
            }

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Connection Name: {0}", connectionName);
                logger.LogDebug("Query: {0}", query);
                logger.LogDebug("Parameters: {0}", sqlParameters);
                logger.LogDebug("Parameter Types: {0}", sqlParameterTypes);
                logger.LogDebug("Values: {0}", sqlParameterValues);
            }

            //Parse SQL query statements
            string[] queries = SplitStatements(query);

            QueryParameterModel[] parameters = null;
            if (sqlParameters != null)
            {
                // The three lists are comma-separated and matched by position. Names "@a,@b" with
                // types "int,string" and values "1" fail the count check, because 2, 2 and 1
                // differ.
                string[] parameterStrings = sqlParameters.Split(new char[] { ',' });
                string[] parameterTypes = sqlParameterTypes.Split(new char[] { ',' });
                string[] parameterValues = sqlParameterValues.Split(new char[] { ',' });

                if (parameterStrings.Length != parameterTypes.Length || parameterTypes.Length != parameterValues.Length)
                {
                    logger.LogError("Parameter String, Type or Values count mismatch in Database Query Plugin");
                    var message = string.Format("Database_Plugin_MissingParams");
                    throw new Exception(message);
                }

                // Values are substituted after splitting, so a substituted value that contains a
                // comma stays one value instead of shifting later positions.
                for (int i = 0; i < parameterValues.Length; i++)
                {
                    parameterValues[i] = ProcessArgumentSubstitutions(parameterValues[i], FormXml);
                }

                parameters = new QueryParameterModel[parameterStrings.Length];
                for (int i = 0; i < parameterStrings.Length; i++)
                {
                    var queryParam = new QueryParameterModel();
                    queryParam.ParameterName = parameterStrings[i];
                    queryParam.ParameterType = parameterTypes[i];
                    queryParam.ParameterValue = parameterValues[i];
                    parameters[i] = queryParam;
                }
            }

            // Every statement gets the same parameter array and the same stored-procedure flag, so
            // each parameter is sent with each statement.
            DatabaseQueryModel[] databaseQueryModel = new DatabaseQueryModel[queries.Length];
            for (int i = 0; i < queries.Length; i++)
            {
                databaseQueryModel[i] = new DatabaseQueryModel();
                databaseQueryModel[i].IsStoredProc = isStoredProcedure;
                databaseQueryModel[i].ReplaceQuotes = true;
                databaseQueryModel[i].QueryString = queries[i];
                databaseQueryModel[i].QueryParameters = parameters;
                databaseQueryModel[i].ExecuteReader = false;
            }

            try
            {
                // The operation's result is not inspected, so success only means the call did not
                // throw. Wait surfaces a failure as an AggregateException, which is logged and
                // rethrown with throw, keeping its stack.
                var task = Task.Run(async () => await this.connectionsService.
                    DatabaseConnectionManagerOperation(connectionName,databaseQueryModel));
                task.Wait();
                var result = task.Result;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Exception occured in Database Query Plugin");
                throw;
            }

            logger.LogDebug("Exiting Database Query Plugin");
            return true;
        }

        /// <summary>
        /// Splits on semicolons outside single-quoted text by toggling a flag at each quote; a
        /// doubled quote inside a literal toggles twice and leaves the state unchanged. Double
        /// quotes and comments are not tracked, and pieces are not trimmed. "UPDATE t SET a='x;y';
        /// DELETE FROM u" yields "UPDATE t SET a='x;y'" and " DELETE FROM u".
        /// </summary>
        private static string[] SplitStatements(string sql)
        {
            var parts = new List<string>();
            bool inQuote = false;
            int start = 0;
            for (int i = 0; i < sql.Length; i++)
            {
                if (sql[i] == '\'')
                {
                    inQuote = !inQuote;
                }
                else if (sql[i] == ';' && !inQuote)
                {
                    parts.Add(sql.Substring(start, i - start));
                    start = i + 1;
                }
            }
            // The text after the last separator is always added. So "A;" yields "A" plus an empty
            // string, and input with no semicolon yields a single element.
            parts.Add(sql.Substring(start));
            return parts.ToArray();
        }

    }
}
