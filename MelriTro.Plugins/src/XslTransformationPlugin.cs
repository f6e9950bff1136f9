/*
 * Transforms XML held in a promoted property of the current workflow file with an XSL stylesheet,
 * and can write the result to disk. OnWorkFlowEvent parses the plugin arguments and reads the
 * stylesheet from the xslsite path. It copies the stylesheet to a temp file and finds the XML in
 * two steps: the xmlcolumn name gives a RuntimeId, and that id gives the value. Each failure is
 * raised as an exception, so a normal return is always true. The arguments and processId come from
 * the base class.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using MelriTro.SharedInfra;
using MelriTro.Workflow.Shared.Models.CommonInfra;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Exceptions;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.Plugins.PluginHelper;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace MelriTro.Plugins
{
    public class XslTransformationPlugin : PluginCommon, IWFPluginAction
    {
        private readonly ILogger logger;
        public XslTransformationPlugin(ILoggerFactory loggerFactory, FinxContext finxContext)
            : base(loggerFactory, finxContext)
        {
            logger = new Logger<XslTransformationPlugin>(loggerFactory);
        }

        /// <summary>
        /// Throws only when both file and xmlcolumn are null or empty, so giving just one of them
        /// passes.
        /// </summary>
        private void ValidateArguments(Hashtable theArgumentsHashtable)
        {
            if ((theArgumentsHashtable["file"] == null || ((string)theArgumentsHashtable["file"]).Length == 0) && (theArgumentsHashtable["xmlcolumn"] == null || ((string)theArgumentsHashtable["xmlcolumn"]).Length == 0))
            {
                string message = "Plugin.XslTransformationPlugin.InvalidParameters";
                throw new Exception(message);
            }
        }

        public bool OnWorkFlowEvent()
        {
            string xslText = null;

            Hashtable theArgumentsHashtable = ParseArguments(arguments, true);
            //validating file name on output file and xml column
            ValidateArguments(theArgumentsHashtable);
            // With only xmlcolumn given, this is null and nothing is written.
            string outputFile = (string)theArgumentsHashtable["file"];

            string xmlColum = (string)theArgumentsHashtable["xmlcolumn"];
            string xslSiteFile = (string)theArgumentsHashtable["xslsite"];
            string omitXmlDeclaration = (string)theArgumentsHashtable["omitxmldeclaration"];

            string runtimeNameInPromot = null;
            bool omitXmlDeclarationBool = false;

            // The flag stays false unless omitxmldeclaration is present and IsAffirmative accepts
            // its value.
            if (theArgumentsHashtable["omitxmldeclaration"] != null)
            {
                omitXmlDeclarationBool = IsAffirmative((string)theArgumentsHashtable["omitxmldeclaration"]);
            }

            // A null or missing xslsite path makes File.Exists return false, so it is reported as
            // an invalid XSL file name.
            if (File.Exists(xslSiteFile))   //Get the XSL
            {
                xslText = File.ReadAllText(xslSiteFile, Encoding.UTF8);
            }
            else
            {
                throw new WorkflowException("Plugin_XslTransformationPlugin_InvalidXSLFileName", "Plugin_XslTransformationPlugin_InvalidXSLFileName");
            }

            if (xslText != null && xslText.Length > 0)
            {
                // Write the XSL into file
                string xslFile = Path.GetTempFileName();
                // The stylesheet is copied to a temp file because TransformToString takes a file
                // path, not text.
                WriteFile(xslFile, xslText);
                string xmlString = null;

                // Get the XML String
                FileProperties thisFileProperties = GetFileProperties(finxContext, true);
                // Finds the RuntimeId of the property whose name equals xmlcolumn; if none
                // matches, the id stays null.
                foreach (JToken prop in thisFileProperties.PromotedProperties)
                {
                    if (prop["name"].ToString() == xmlColum)
                    {
                        runtimeNameInPromot = prop["RuntimeId"].ToString();
                        break;
                    }
                }

                // Uses that id to fetch the XML value. When the id is null, no key matches, so
                // xmlString stays null.
                foreach (KeyValuePair<string, JToken> val in thisFileProperties.PromotedPropertiesValues)
                {
                    if (val.Key.ToString() == runtimeNameInPromot)
                    {
                        xmlString = val.Value.ToString();
                        break;
                    }
                }

                if (xmlString == null)
                {
                    throw new WorkflowException("Plugin_XslTransformationPlugin_InvalidXMLColumnName", "Plugin_XslTransformationPlugin_InvalidXMLColumnName");
                }
                // For list-item XML, the process id is added as an attribute before the first
                // "/>". For example, "<Item a='1' />" with processId 7 becomes "<Item a='1'
                // sv_ProcessId='7'/>".
                if (xmlColum.Trim() == "[$ListItem.Xml]")
                {
                    int sv_index = xmlString.IndexOf("/>");    //get <Item ... /> closed braket position
                    if (sv_index != -1)
                    {
                        xmlString = xmlString.Substring(0, sv_index) + " sv_ProcessId='" + processId.ToString() + "'" + xmlString.Substring(sv_index);     //insert finx processid
                    }
                }

                try     //Transform the content
                {
                    string resultString = XslTransformationHelper.TransformToString(xmlString, xslFile);
                    // A declaration is added only when the output does not already start with one
                    // and omitting it was not requested.
                    if (resultString.IndexOf("<?xml") != 0 && !omitXmlDeclarationBool)
                    {
                        resultString = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>\r\n" + resultString;
                    }

                    File.Delete(xslFile);   //Delete the temp XSL file

                    //Write the text into requested location as file name
                    if (outputFile != null && outputFile.Length > 0)
                    {
                        FileInfo output = new FileInfo(outputFile);
                        // Creates the output folder first, so writing to a new path does not fail.
                        if (!Directory.Exists(output.DirectoryName))
                        {
                            Directory.CreateDirectory(output.DirectoryName);
                        }
                        WriteFile(outputFile, resultString);
                    }
                }
                catch
                {
                    // Any failure during transforming, temp-file deletion or writing is reported
                    // as this one workflow error.
                    throw new WorkflowException("Plugin_XslTransformationPlugin_XSLNotTransformed", "Plugin_XslTransformationPlugin_XSLNotTransformed");
                }
            }
            else
            {
                throw new WorkflowException("Plugin_XslTransformationPlugin_XSLFileEmpty", "Plugin_XslTransformationPlugin_XSLFileEmpty");
            }
            return true;
        }
    }
}
