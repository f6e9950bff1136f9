/*
 * Runs a workflow step that copies the current item's file properties into a target list.
 * OnWorkFlowEvent parses and validates the argument string, then reads the list name, title,
 * skip-copy flag, query, operation and onmultiple values. It loads the target list's columns
 * twice: as a name-keyed table and as a JArray of column objects. Title, Status and promoted
 * property values become one-property JObjects, and those whose names match a target column are
 * merged into a single row. Insert exports that row, while update, upsert and delete build a
 * filter from the query and the column table.
 */
#pragma warning disable CS1591, CS1573, CS1572, CS0108, CS1998, CA1416

namespace MelriTro.Plugins.Impl
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.Diagnostics;
    using System.Linq;
    using System.IO.Pipes;
    using System.Net.Http;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json.Linq;
    using MelriTro.SharedInfra;
    using MelriTro.SharedInfra.Models.UG;
    using MelriTro.Workflow;
    #endregion

    /// <summary>
    /// The context properties read in OnWorkFlowEvent, such as hostName, listName, arguments and
    /// FormXml, must be set before that call.
    /// </summary>
    public class UpdateSolutionDataList : PluginHelper.PluginCommon, IWFPluginAction
    {
        private Microsoft.Extensions.Logging.ILogger logger;

        public UpdateSolutionDataList(Microsoft.Extensions.Logging.ILoggerFactory loggerFactory, MelriTro.SharedInfra.FinxContext finxContext) : base(loggerFactory, finxContext)
        {
            logger = new Microsoft.Extensions.Logging.Logger<SetColumn>(loggerFactory);
        }

        /// <summary>
        /// Throws on the first broken rule, so a bad argument stops the step before any list is
        /// touched. The operation is required and must be insert, update, delete or upsert in any
        /// letter case. The list is required. When given, onmultiple must be exactly first, all or
        /// error; this check is case-sensitive. A query is required for every operation except
        /// insert.
        /// </summary>
        private void ValidateArguments(Hashtable theArgumentsHashtable)
        {
            if (theArgumentsHashtable["operation"] == null)
            {
                throw new Exception("The 'operation' argument is required in the Update SharePoint List Plugin.");
            }
            string operation = (string)theArgumentsHashtable["operation"];
            operation = operation.ToLower();
            if (operation != "insert" &&
                operation != "update" &&
                operation != "delete" &&
                operation != "upsert")
            {
                throw new Exception(string.Format("The operation '{0}' is not recognized by the Update SharePoint List Plugin.", operation));
            }

            if (theArgumentsHashtable["list"] == null)
            {
                throw new Exception("The 'list' argument is required in the Update SharePoint List Plugin.");
            }

            if (theArgumentsHashtable["onmultiple"] != null)
            {
                string onMultiple = (string)theArgumentsHashtable["onmultiple"];
                if (onMultiple != "first" && onMultiple != "all" && onMultiple != "error")
                {
                    throw new Exception("The 'onmultiple' argument's valid values are 'first', 'all', and 'error'.");
                }
            }

            // The operation is lowered again, so 'Update' and 'UPDATE' both reach the query check.
            string operationOutput = ((string)theArgumentsHashtable["operation"]).ToLower();
            switch (operationOutput)
            {
                case "update":
                case "delete":
                case "upsert":
                    if (theArgumentsHashtable["query"] == null)
                    {
                        throw new Exception("The 'query' argument is required in the Update SharePoint List Plugin for operations 'update', 'delete', and 'upsert'.");
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Returns true on every path that completes; invalid arguments surface as exceptions from
        /// ValidateArguments.
        /// </summary>
        public  bool OnWorkFlowEvent()
        {
            logger.LogDebug("Entering");

            // The IsEnabled guard skips building these concatenated strings when debug logging is
            // off.
            if (logger.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug))
            {
                logger.LogDebug("Host: " + hostName);
                logger.LogDebug("List Name: " + listName);
                logger.LogDebug("List Guid: " + listId.ToString());
                logger.LogDebug("Item Id: " + itemId.ToString());
                logger.LogDebug("Arguments: " + arguments);
            }

            Hashtable argumentsHashtable = ParseArguments(arguments);
            ValidateArguments(argumentsHashtable);
            string sharePointListName;
            string titleOfNewList = null;
            bool skipCopyColumns = false;
            


            #region Retrieve data from Hashtable

            // List and title pass through ProcessArgumentSubstitutions so their placeholders are
            // expanded, while query and operation are taken as written.
            sharePointListName = ProcessArgumentSubstitutions((string)argumentsHashtable["list"]);

            if (argumentsHashtable["title"] != null)
            {
                titleOfNewList = ProcessArgumentSubstitutions((string)argumentsHashtable["title"]);
            }

            

            if (argumentsHashtable["skipcopycolumns"] != null)
            {
                // Without this argument the flag stays false.
                skipCopyColumns = SVUtility.IsAffirmative((string)argumentsHashtable["skipcopycolumns"]);
            }

            string query = (string)argumentsHashtable["query"];

            string operation = (string)argumentsHashtable["operation"];
            operation = operation.ToLower();
            string onMultiple = (string)argumentsHashtable["onmultiple"];

            // When absent, onmultiple defaults to 'first'. A supplied value is substituted only
            // after ValidateArguments has checked its raw text.
            if (onMultiple != null)
            {
                onMultiple = ProcessArgumentSubstitutions(onMultiple);
            }
            else
            {
                onMultiple = "first";
            }

            if (logger.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug))
            {
                logger.LogDebug("List: {0}", sharePointListName);
                logger.LogDebug("Title: {0}", titleOfNewList);
                logger.LogDebug("Skip copy: {0}", skipCopyColumns);
                logger.LogDebug("Query: {0}", query);
                logger.LogDebug("Operation: {0}", operation);
                logger.LogDebug("On multiple: {0}", onMultiple);
            }

            #endregion

            #region Column Mapping


            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            string newArgumentsString = FormXml;

            logger.LogDebug("Entering OnWorkFlowEvent of SetColumn");
            JArray theJO = new JArray();
            Dictionary<string, string> exportListColumnHashes = new Dictionary<string, string>();
            // The dictionary, wrapped as a Hashtable, is what GenerateFilter receives below, while
            // the JArray drives the column matching.
            exportListColumnHashes = GetExportListColumns(sharePointListName);
            Hashtable exportListColumns = new Hashtable(exportListColumnHashes);
            theJO = GetExportListColumnsJR(sharePointListName);
            #region retrieve WF data 
            PluginHelper.WFParms wfParms = new PluginHelper.WFParms();
            wfParms.parse(arguments, true);
            string[] keysArray = wfParms.getKeys();
            FileProperties fileProperties = GetFileProperties(finxContext, true);
            // Title and Status are added only when they hold a value, each as its own one-property
            // JObject, e.g. [{Title:"Q3"},{Status:"Open"}].
            FileProperty titleProperty = fileProperties["Title"];
            FileProperty statusProperty = fileProperties["Status"];
            JArray docPropertiesJA = new JArray();

            if (titleProperty.Value != null)
            {
                JObject joInner = new JObject();
                joInner.Add(new JProperty("Title", titleProperty.Value.ToString()));
                docPropertiesJA.Add(joInner);
            }
            if (statusProperty.Value != null)
            {
                JObject joInner = new JObject();
                joInner.Add(new JProperty("Status", statusProperty.Value.ToString()));
                docPropertiesJA.Add(joInner);
            }
            // A promoted property with no stored value under its RuntimeId adds nothing to
            // docPropertiesJA.
            foreach (JToken promotedProp in fileProperties.PromotedProperties)
            {
                JObject joInner = new JObject();
                // Each promoted property is matched by its RuntimeId, the key its value is stored
                // under.
                foreach (KeyValuePair<string, JToken> test in fileProperties.PromotedPropertiesValues)
                {
                    if (test.Key == promotedProp["RuntimeId"].ToString())
                    {
                        joInner.Add(new JProperty((promotedProp["name"].ToString()), test.Value.ToString()));
                        docPropertiesJA.Add(joInner);
                    }
                }
            }
            #endregion

            // Example: if docPropertiesJA is [{Title:"Q3"},{Status:"Open"}] and a column object
            // holds Title and Owner, theJOResult becomes {Title:"Q3"}. Owner has no source value,
            // and Status is left out unless some column carries that name.
            JObject theJOResult = new JObject();
            JArray theJAResult = new JArray();
           
            foreach (JObject sharePointListColumnsObject in theJO) // comparing the Workflow instance columns with the target list columns
            {
                foreach (JProperty sharePointListColumnsProperty in sharePointListColumnsObject.Properties())
                {

                    foreach (JObject result in docPropertiesJA)
                    {
                        if (result.ContainsKey(sharePointListColumnsProperty.Name)) //This is looking at a JObject though, not an array.
                        {
                            // A column matched by two entries in docPropertiesJA keeps the value
                            // from the later entry.
                            theJOResult[(sharePointListColumnsProperty.Name).ToString()] = (result[sharePointListColumnsProperty.Name]).ToString();
                        }

                    }
                }
            }
            // theJAResult always holds exactly one row object, which stays empty when no column
            // matched.
            theJAResult.Add(theJOResult);
            string theArgumentsXml;
            theArgumentsXml = FormXml;
            System.Collections.Hashtable argsThatTest = ParseArguments(arguments, false);
            ProcessArgumentSubstitutions(argsThatTest, theArgumentsXml);
            MelriTro.Workflow.WFEvaluator evaluator = new MelriTro.Workflow.WFEvaluator(null, loggerFactory);

            #endregion
            
                string safeQuery = "";
                // When the column JArray is null, nothing is exported or filtered and the method
                // still returns true.
                if (theJO != null)
                {
                System.Collections.ArrayList itemIdsArrayList = new System.Collections.ArrayList();
                switch(operation)
                {
                    case "insert":
                        // Insert needs no query: the merged row goes straight to the list, with an
                        // empty string as the third argument.
                        ExportDataToList(sharePointListName, theJAResult, "");
                        break;

                    // Update, upsert and delete turn the query into a filter against the column
                    // table built from GetExportListColumns.
                    case "update":
                        safeQuery = evaluator.GenerateFilter(query, exportListColumns);
                        break;

                    case "upsert":                    
                        safeQuery = evaluator.GenerateFilter(query, exportListColumns);
                        break;
                    case "delete":
                        safeQuery = evaluator.GenerateFilter(query, exportListColumns);
                        break;
                }
            }
            




                logger.LogDebug("Exiting");
            return true;
        }
    }

}//end of namespace MelriTro.Plugins.Impl


#pragma warning restore CS1591, CS1573, CS1572, CS0108, CS1998
