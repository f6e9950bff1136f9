/*
 * Copies a value selected from a workflow's form XML into one file property and saves it.
 * OnWorkFlowEvent(string) reads the xpath, column and multinodebehavior arguments, evaluates the
 * XPath and joins the matched node texts with commas when the property is string-typed and joining
 * is selected; otherwise only the first match is used. The text is converted according to the
 * property's type name, assigned to the property loaded through GetFileProperties and written back
 * with filePropertiesService.Update. Failures in finding the property or saving it are logged with
 * their stack trace and rethrown as generic message keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;

using Microsoft.Extensions.Logging;

using MelriTro.Plugins.PluginHelper;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models.UG;

namespace MelriTro.Plugins
{
    /// <summary>
    /// This plugin class sets a file property from values selected in the form XML
    /// </summary>
    public class ExportProcessStatePlugin : PluginCommon, IWFPluginAction
    {
        ILogger logger;
        private Dictionary<string, string> _fileMetaData = new Dictionary<string, string>();

        public ExportProcessStatePlugin(ILoggerFactory loggerFactory, FinxContext finxContext) : base(loggerFactory, finxContext)
        {
            logger = new Logger<Plugins.ExportProcessStatePlugin>(loggerFactory);
        }

        /// <summary>
        /// The parameterless entry point does no work and returns false; the XML overload below
        /// does the export.
        /// </summary>
        public bool OnWorkFlowEvent()
        {
			return false;
        }

        public override bool OnWorkFlowEvent(string theXml)
        {
            logger.LogDebug("Entering Export Form Data To ODBC Plugin");

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("XML: {0}", theXml);
            }

            string errorMessage;

            Hashtable parmTable = ParseArguments(arguments);
            XmlDocument doc = new XmlDocument();

            doc.LoadXml(theXml);

            string xpath = (string)parmTable["xpath"];
            string columnName = (string)parmTable["column"];
            string multiNodeBehavior = (string)parmTable["multinodebehavior"];

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("XPath: {0}", xpath);
                logger.LogDebug("Column: {0}", columnName);
                logger.LogDebug("Multi-node behavior: {0}", multiNodeBehavior);
            }

            // A missing multinodebehavior argument defaults to joining, and the comparison ignores
            // case.
            bool commaSeparatedValues = (multiNodeBehavior == null || multiNodeBehavior.ToLower() == "commaseparated");

            // The XPath is evaluated without a namespace manager, so it cannot use namespace
            // prefixes.
            XmlNodeList nodeList = doc.SelectNodes(xpath);
            object valueObj = null;

            logger.LogInformation("About to open the site.");

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Site: {0}", (hostName + relativeURL));
            }

            FileProperties fields = GetFileProperties(finxContext, true);

            string val = string.Empty;

            logger.LogInformation("About to get the list.");

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("List Name: {0}", listName);
            }

            logger.LogInformation("Got the fields.");

            columnName = columnName.Trim();

            // Strips one leading '[' and one trailing ']', so "[Status]" becomes "Status".
            if (columnName.StartsWith("["))
            {
                columnName = columnName.Substring(1);
            }

            if (columnName.EndsWith("]"))
            {
                columnName = columnName.Substring(0, columnName.Length - 1);
            }

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Field Name: {0}", columnName);
            }

            FileProperty fld = null;

            try
            {
                // Any failure of the property lookup is logged and replaced by a generic message
                // key.
                fld = fields[columnName];
            }
            catch (Exception ex)
            {
                logger.LogError("Exception thrown in setting up the field: {0} - Stack Trace is : {1}", ex.Message, ex.StackTrace);
                errorMessage = string.Format("Plugin_GetFieldError");
                throw new System.Exception(errorMessage);
            }

            logger.LogInformation("Got the Field.");
            logger.LogInformation("About to get the Field data type.");
            var fieldType = fld.Type.ToString();

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Field type: {0}", fieldType);
            }

            logger.LogInformation("Got the Field data type.");

            // Only a "System.String" or "Note" type keeps joining; any other type uses just the
            // first matched node.
            if (fieldType.ToLower() != "system.string" && fieldType != "Note")
            {
                commaSeparatedValues = false;
            }

            bool firstNode = false;
            // For example, nodes "a", "b" and "c" give "a,b,c". With no matching nodes the value
            // stays empty.
            foreach (XmlNode node in nodeList)
            {
                if (firstNode)
                {
                    val += ",";
                }

                // Attributes contribute their Value and elements their InnerText, which includes
                // the text of all descendants.
                if (node.NodeType == XmlNodeType.Attribute)
                {
                    val = val + node.Value;
                }
                else
                {
                    val = val + node.InnerText;
                }

                if (!commaSeparatedValues)
                {
                    break;
                }

                firstNode = true;
            }

            valueObj = val;
            // No matching node clears a property that may be empty; the empty string is no
            // number or date.
            if (val.Length == 0 && Nullable.GetUnderlyingType(fld.Type) != null)
            {
                valueObj = null;
            }
            else if (fieldType == "Numeric")
            {
                valueObj = Convert.ToDouble(val);
            }
            else if (fieldType == "Date" || fieldType == "DateTime")
            {
                valueObj = Convert.ToDateTime(val);
            }
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Queried value: {0}", (valueObj == null ? "NULL" : valueObj));
            }

            logger.LogInformation("About to update the column.");
            fields[columnName].Value = valueObj;

            var updatedFieldValues = string.Empty;
            // Builds "name=value" text such as "Status=Done", or "Status=NULL" when the value was
            // cleared.
            updatedFieldValues = updatedFieldValues + columnName + "=" + (valueObj == null ? "NULL" : valueObj.ToString());

            try
            {
                 
                // The asynchronous update is blocked on; a false result is thrown, then caught
                // below and rethrown under the same message key.
                var filePropertiesServiceResult = Task.Run(async () => { return await filePropertiesService.Update(fields, finxContext); });
                bool result = filePropertiesServiceResult.Result;
                if (!result)
                {
                    throw new System.Exception("Plugin_UpdateFields_FieldError");
                }
                updatedFieldValues = updatedFieldValues.Length.Equals(0) ? "nothing" : updatedFieldValues.Substring(1);

                logger.LogInformation("Updated the column.");
            }
            catch (Exception ex)
            {
                logger.LogError("Exception thrown in updating the fields: {0} - Stack Trace is : {1}", ex.Message, ex.StackTrace);
                errorMessage = string.Format("Plugin_UpdateFields_FieldError");
                throw new System.Exception(errorMessage);
            }

            logger.LogDebug("Exiting Export Form Data To ODBC Plugin");

            return true;
        }
    }
}
