/*
 * Finds site URLs and other named arguments inside the PlugInArgs of workflow action activities
 * and turns each into a plugin variant. Activities are searched under /HomeNet/Node and
 * /HomeNet/Block/Node by @Type='Action' and plugin name. Without configuration, LegacyScan checks
 * a built-in list of plugin names for the first of three site keys. With configuration, Scan reads
 * for each plugin which argument keys to offer. The stored key has the "site=" style in the legacy
 * path and is bare in the configured one, and the executor's key comparison accepts both.
 */
using System;
using System.Xml;
using System.Collections;

namespace Talberen.Solution
{
    public class DeploymentVariantScannerWorkflowPluginImpl : IDeploymentVariantScanner
    {
        /// <summary>
        /// Newline-separated lines whose first '|' field is a plugin name and whose last field is a
        /// comma list of argument keys. Fields between them are not read.
        /// </summary>
        private string _pluginVariants = null;

        public DeploymentVariantScannerWorkflowPluginImpl(string thePluginVariants)
        {
            this._pluginVariants = thePluginVariants;
        }

        public void LegacyScan(SolutionModel theSolutionModel, ArrayList theVariantContainer)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(theSolutionModel.GetWorkflowPath().FullName);

            // The keys are checked in this order, and the first one found in the arguments is the
            // only one used for the activity.
            string[] sites = new string[] { "site=", "sitecollectionurl=", "centralsiteurl=" };

            string pluginNames = "@PlugInName='Copy Document' or @PlugInName='Copy Attachments' or @PlugInName='Copy Attachment Url'"
                                                            + " or @PlugInName='Copy Form'"
						     + " or @PlugInName='Create SharePoint Site'"
							  + " or @PlugInName='Deferred Copy Document'"
							  + " or @PlugInName='Delete Item'"
							  + " or @PlugInName='Export Repeating Group'"
							  + " or @PlugInName='Form Process Launch'"
						     + " or @PlugInName='Remove Item Permissions'"
						     + " or @PlugInName='Set Column'"
						     + " or @PlugInName='Set Item Permissions'"
						     + " or @PlugInName='Set Item Permissions Inheritance'"
                             + " or @PlugInName='Set SharePoint Column'"
						     + " or @PlugInName='Start Process'"
						     + " or @PlugInName='Update SharePoint List'"
						     + " or @PlugInName='Update SharePoint List Via Web Service'"
						     + " or @PlugInName='Upload Document'"
                             + " or @PlugInName='Talberen Autopost'"
                             + "or @PlugInName='Talberen Autorun'";



            string searchNode = "/HomeNet/Node/Activity[(@Type='Action') and (" + pluginNames + ")] | /HomeNet/Block/Node/Activity[(@Type='Action')  and (" + pluginNames + ")]";
            XmlNodeList nodeLists = xmlDocument.SelectNodes(searchNode);

            foreach (XmlNode nodeList in nodeLists)
            {
                string plugInArgs = nodeList.Attributes["PlugInArgs"].Value;
                int index = -1;
                string key = string.Empty;
                foreach (string site in sites)
                {
                    index = plugInArgs.IndexOf(site);
                    if (index != -1)
                    {
                        key = site;
                        break;
                    }
                }

                if (index == -1)
                    continue;

                int lastIndex = plugInArgs.IndexOf("\"", index);
                if (lastIndex == -1)
                    continue;

                string siteURL = plugInArgs.Substring(index + key.Length, lastIndex - index - key.Length);
                string path = SolutionUtility.GetXPath(nodeList, true);
                string nodeName = nodeList.Attributes["Name"].Value;
                // Drops the '=' for display, so "site=" becomes "site", while the variant itself
                // keeps the key with '='.
                string variableToUpdate = key.Remove(key.IndexOf("="));

                DeploymentVariant variant = new DeploymentVariantExecutorWorkflowPluginImpl(path, nodeName, key,
                    String.Format(MelriTro.Solution.Properties.Resources.PluginSiteSummary, variableToUpdate, nodeName, ""), String.Format(MelriTro.Solution.Properties.Resources.PluginSiteDetail, nodeName), 
                    siteURL,"");
                theVariantContainer.Add(variant);
            }
        }

        public void Scan(SolutionModel theSolutionModel, ArrayList theVariantContainer)
        {
            // An empty configuration falls back to the built-in plugin list of LegacyScan.
            if (string.IsNullOrEmpty(_pluginVariants))
            {
                LegacyScan(theSolutionModel, theVariantContainer);
                return;
            }

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(theSolutionModel.GetWorkflowPath().FullName);

            var pluginVariantArray = _pluginVariants.TrimEnd().Split('\n');
            foreach(var pluginVariant in pluginVariantArray)
            { 
                string[] pluginNameWithVariants = pluginVariant.TrimEnd('\r').Split('|');
                string pluginName = pluginNameWithVariants[0];
                // For the line "Copy Form|x|site,list", the plugin name is "Copy Form" and the
                // keys are site and list. A line without '|' uses the whole line as both the name
                // and the key list.
                string[] sites = pluginNameWithVariants[pluginNameWithVariants.Length-1].Split(',');

                string pluginNames = "@PlugInName='" + pluginName + "'";

                string searchNode = "/HomeNet/Node/Activity[(@Type='Action') and (" + pluginNames + ")] | /HomeNet/Block/Node/Activity[(@Type='Action')  and (" + pluginNames + ")]";
                XmlNodeList nodeLists = xmlDocument.SelectNodes(searchNode);

                foreach (XmlNode nodeList in nodeLists)
                {
                    string plugInArgs = nodeList.Attributes["PlugInArgs"].Value;
                    plugInArgs = plugInArgs.Replace("&quot;", "");
                    plugInArgs = plugInArgs.Replace("\"", "");
                    string[] keyValue = plugInArgs.Split(',');
                    for (int index = 0; index < keyValue.Length;index++)
                    {
                        var nextKeyValue = keyValue[index].Split('=');
                        string key = nextKeyValue[0];

                        foreach (var site in sites)
                        {
                            // Each listed key that matches an entry adds one variant, so one
                            // activity can yield several.
                            if (site == key)
                            {
                                // Takes everything after the first '=', so a value that itself
                                // contains '=' stays whole.
                                string val = keyValue[index].Substring(keyValue[index].IndexOf("=") + 1);
                               
                                string path = SolutionUtility.GetXPath(nodeList, true);
                                string nodeName = nodeList.Attributes["Name"].Value;

                                DeploymentVariant variant = new DeploymentVariantExecutorWorkflowPluginImpl(path, nodeName, key,
                                    String.Format(MelriTro.Solution.Properties.Resources.PluginSiteSummary, key, pluginName, nodeName), String.Format(MelriTro.Solution.Properties.Resources.PluginSiteDetail, pluginName),
                                    val, " " + nodeName);
                                theVariantContainer.Add(variant);
                            }
                        }
                    }
                }
            }
        }
    }
}
