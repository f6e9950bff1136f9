/*
 * Finds variants in workflow participants whose role resolver is listed in a configured text, one
 * resolver per line. For each matching participant, it splits RoleResolutionArguments into
 * key=value pairs. For every listed key of that resolver, it adds a participant executor carrying
 * the node's XPath, the participant name, the key and the current value as default. A null or
 * empty configuration makes Scan return without reading the workflow.
 */
using System;
using System.Xml;
using System.Collections;

namespace Talberen.Solution
{
    /// <summary>
    /// Scanner for variants in the files
    /// </summary>
    public class DeploymentVariantScannerWorkflowParticipantImpl : IDeploymentVariantScanner
    {
        private string _participantResolverVariants;

        public DeploymentVariantScannerWorkflowParticipantImpl(string theParticipantResolverVariants)
        {
            _participantResolverVariants = theParticipantResolverVariants;
        }

        public void Scan(SolutionModel theSolutionModel, ArrayList theVariantContainer)
        {
            if (string.IsNullOrEmpty(_participantResolverVariants))
            {
                return;
            }
            XmlDocument myWorkflowDocument = new XmlDocument();
            myWorkflowDocument.Load(theSolutionModel.GetWorkflowPath().FullName);

            // Only trailing whitespace is trimmed here; a "\r" from CRLF text is trimmed from each
            // line below.
            foreach (string strItemType in _participantResolverVariants.TrimEnd(null).Split('\n'))
            {
                // Each line has the form "Resolver|...|Key1,Key2": the first field is the
                // resolver, the last holds comma-separated keys, and middle fields are ignored.
                // For example, "Sp|Site,Group" looks for Site and Group in participants whose
                // RoleResolution is Sp.
                string[] strType = strItemType.TrimEnd('\r').Split('|');
                string strTypename = strType[0];
                string[] VariableNames = strType[strType.Length - 1].Split(',');
 
                // The XPath literal is wrapped in double quotes when the resolver name contains an
                // apostrophe, otherwise in single quotes, so the literal is not cut short.
                string quote = strTypename.Contains("'") ? "\"" : "'";
                string predicate = "@RoleResolution=" + quote + strTypename + quote;
                string path = "/HomeNet/Process/Participant[(" + predicate + ")]";
                XmlNodeList myNodeList = myWorkflowDocument.SelectNodes(path);
                foreach (XmlNode myObjectNode in myNodeList)
                {
                    string resolverArgs = myObjectNode.Attributes["RoleResolutionArguments"].Value;
                    // Both &quot; text and real quotes are removed before splitting, so a quoted
                    // "Site=x" reads as key Site with value x.
                    resolverArgs = resolverArgs.Replace("&quot;", "");
                    resolverArgs = resolverArgs.Replace("\"", "");
                    string[] Resolve_Items= resolverArgs.Split(',');
                    foreach (string Resolve_Item in Resolve_Items)
                    {
                        string[] arryResolveItem = Resolve_Item.Split('=');
                        string resolveItem_Key = arryResolveItem[0];
                        foreach (string variableName in VariableNames)
                        {
                            // Keys are compared exactly, so the match is case-sensitive.
                            if (variableName == resolveItem_Key)
                            {
                                // The value is everything after the first '=', so Url=a=b gives
                                // a=b.
                                string resolveItem_Value = Resolve_Item.Substring(Resolve_Item.IndexOf("=") + 1);
                                string xPath = SolutionUtility.GetXPath(myObjectNode, true);
                                string entryName = myObjectNode.Attributes["Name"].Value;
                                // The current value becomes the variant's default.
                                // DeploymentProfile.Load stores that default as the entry value
                                // for a newly seen variant.
                                DeploymentVariant variant = new DeploymentVariantExecutorWorkflowParticipantImpl(xPath, entryName, resolveItem_Key, String.Format(MelriTro.Solution.Properties.Resources.ParticipantSiteSummary, resolveItem_Key, strTypename, entryName), String.Format(MelriTro.Solution.Properties.Resources.ParticipantSiteDetail, strTypename, resolveItem_Value), resolveItem_Value, " " + entryName);
                                theVariantContainer.Add(variant);	  
                            }       
                        }
 
                    }
                } 
            }
        }

    }
}
