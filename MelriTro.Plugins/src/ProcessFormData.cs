using Microsoft.Extensions.Logging;
using System;
using System.Data.SqlClient;
using System.Xml;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;

namespace MelriTro.Plugins
{
    /// <summary>
    /// Workflow action that takes the submitted form XML, optionally narrows it by an xpath
    /// argument, and writes the result to a file and/or passes it as a parameter to a query run
    /// through a named connection.
    /// </summary>
    public class ProcessFormData : PluginHelper.PluginCommon, IWFPluginAction
    {
        private ILogger logger;
        public ProcessFormData(ILoggerFactory loggerFactory, FinxContext finxContext) : base(loggerFactory, finxContext)
        {
            this.logger = new Logger<ProcessFormData>(loggerFactory);
        }

        private System.Collections.Generic.Dictionary<string, string> _fileMetaData =
            new System.Collections.Generic.Dictionary<string, string>();

        public bool OnWorkFlowEvent()
        {
            logger.LogDebug("Entering");
            string theValue = "";
            // Substitutions are applied to the raw argument string before it is parsed, so
            // substituted values become part of the key/value text.
            System.Collections.Hashtable argumentsHash = ParseArguments(ProcessArgumentSubstitutions(arguments));

            // The most recently completed form.
            theValue = this.FormXml;

            // Xpath on the consumed form.
            if (argumentsHash["xpath"] != null)
            {
                // Recompile the value of theValue using only 
                // the nodes matching the given Xpath
                XmlDocument theXmlDoc = new XmlDocument();
                theXmlDoc.LoadXml(theValue);
                XmlNamespaceManager nsmgr = LoadXmlNamespace(theXmlDoc);
                XmlNodeList theNodes = theXmlDoc.SelectNodes((string)argumentsHash["xpath"], nsmgr);
                theValue = "";
                // Despite its name, this flag is true once a node has been written; it puts "\r\n"
                // between node texts but not before the first. Example: nodes "a", "b" give
                // "a\r\nb". No matches give an empty string.
                bool first = false;
                foreach (XmlNode theNode in theNodes)
                {
                    if (first)
                    {
                        theValue += "\r\n";
                    }

                    theValue += theNode.InnerText;
                    first = true;
                }
            }

            // Only double, long, datetime and string are accepted (case-insensitive); any other
            // value falls back to "string". An accepted value keeps its original casing.
            string theType = "string";
            if (argumentsHash["type"] != null)
            {
                // Which database type of data should we expect back.
                theType = (string)argumentsHash["type"];
                if (theType == null || (theType.ToLower() != "double"
                                        && theType.ToLower() != "long" && theType.ToLower() != "datetime"
                                        && theType.ToLower() != "string"))
                {
                    theType = "string";
                }
            }

            // Write out a copy of what we have so far to disk.
            if (argumentsHash["file"] != null)
            {
                string theFile = (string)argumentsHash["file"];
                // Write to the disk.
                try
                {
                    // The file is overwritten on each run, not appended to. Any failure is logged
                    // and rethrown, which stops the database step.
                    using (System.IO.StreamWriter w = new System.IO.StreamWriter(theFile))
                    {
                        w.Write(theValue);
                    }
                }
                catch (System.Exception e)
                {
                    logger.LogWarning("An exception was thrown: {0}", e.ToString());
                    throw;
                }
            }

            // Place the value into a database as identified by the 
            // connection name
            if (argumentsHash["connectionname"] != null && argumentsHash["query"] != null)
            {
                var theconnectionname = (string)argumentsHash["connectionname"];


                System.Collections.Generic.List<QueryParameterModel> theParams =
                    new System.Collections.Generic.List<QueryParameterModel>();
                // This is always 1, so exactly one query model is built.
                int queryCount = 1;
                // A whitespace-only connection name is rejected before any query work is done.
                if (theconnectionname.Trim() == "")
                {
                    throw new System.Exception("Connection string is empty.");
                }


                // Build the string based on how many query keys were specified.
                // We only build the list of parameters once.
                string theQueryString = (string)argumentsHash["query"];
                // A parameter is added for each placeholder occurrence in the query, in the order
                // the placeholders appear in the text, so the list matches the positional markers.
                int searchFrom = 0;
                while (true)
                {
                    int processIdAt = theQueryString.IndexOf("@svprocessid", searchFrom, StringComparison.Ordinal);
                    int formValueAt = theQueryString.IndexOf("@svformvalue", searchFrom, StringComparison.Ordinal);
                    if (processIdAt == -1 && formValueAt == -1)
                    {
                        break;
                    }

                    if (processIdAt != -1 && (formValueAt == -1 || processIdAt < formValueAt))
                    {
                        QueryParameterModel processidparam = new QueryParameterModel
                        {
                            ParameterName = "@svprocessid",
                            ParameterType = "string",
                            ParameterValue = this.processId.ToString()
                        };
                        theParams.Add(processidparam);
                        searchFrom = processIdAt + "@svprocessid".Length;
                    }
                    else
                    {
                        QueryParameterModel formvalueparam = new QueryParameterModel
                        {
                            ParameterName = "@svformvalue",
                            ParameterType = theType,
                            ParameterValue = theValue
                        };
                        theParams.Add(formvalueparam);
                        searchFrom = formValueAt + "@svformvalue".Length;
                    }
                }
                // Now replace both strings in the query string
                theQueryString = theQueryString.Replace("@svprocessid", "?");
                theQueryString = theQueryString.Replace("@svformvalue", "?");


                DatabaseQueryModel[] dbqms;
                dbqms = new DatabaseQueryModel[queryCount];
                for (int j = 0; j < queryCount; j++)
                {
                    var dbqm = new DatabaseQueryModel();
                    dbqm.QueryString = theQueryString;
                    dbqm.IsStoredProc = false;
                    dbqm.QueryParameters = theParams.ToArray();
                    dbqm.ExecuteReader = false;
                    dbqm.ReplaceQuotes = false;
                    dbqms[j] = dbqm;
                }

                // If the connection string and the query string exist, then its possible 
                // this form is designed to make a database connection with these values.
                try
                {
                    // The async call is blocked on through Task.Run and Wait. A failure arrives as
                    // an AggregateException, which is logged and rethrown.
                    var aTask = System.Threading.Tasks.Task.Run(async () => await (System.Threading.Tasks.Task<object>)connectionsService.DatabaseConnectionManagerOperation(theconnectionname, dbqms));
                    aTask.Wait();
                }

                catch (Exception e)
                {
                    logger.LogError("Exception thrown: {0}", e.ToString());
                    throw;
                }
            }

            return true;
        }
    }
}
