/*
 * Rewrites one key=value entry inside the PlugInArgs attribute of a workflow activity node, and
 * builds the variant's signature from its source, path, name and key. A scanner creates it with
 * the node's XPath, the activity name and the key it found. SetValue later reloads the workflow
 * file, finds the node by that XPath, replaces the matching entry and saves. It writes to the
 * temporary workflow copy unless SetValue is called with isTemp false; then the solution's own
 * workflow and the matching Parameter element are updated instead.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Talberen.Solution
{
    public class DeploymentVariantExecutorWorkflowPluginImpl : DeploymentVariantExecutor
    {
        private string path;
        private string name;
        /// <summary>
        /// Argument name to replace. It may carry a trailing '=' (such as "site=") or not, and
        /// SetValue accepts both forms.
        /// </summary>
        private string key;

        public DeploymentVariantExecutorWorkflowPluginImpl()
        {
        }

        public DeploymentVariantExecutorWorkflowPluginImpl(string thePath, string theName, string theKey, 
            string theSummary, string theDetail, string theDefaultValue,string AdditionalSourceInfo):
            base(theSummary, theDetail, theDefaultValue, DeploymentVariantSource.Workflow.ToString())
        {
            this.path = thePath;
            this.name = theName;
            this.key = theKey;
        }

        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        /// <summary>
        /// Defaults to the temporary workflow copy and leaves the solution's own workflow file
        /// untouched.
        /// </summary>
        internal override void SetValue(SolutionModel theSolutionModel, string theValue)
        {
            this.SetValue(theSolutionModel, theValue, true);
        }
		internal override void SetValue(SolutionModel theSolutionModel, string theValue,bool isTemp)
		{
			string workflowPath=string.Empty;
			if(isTemp)// if request is coming from Deploy setting modal window then we want to save values to temp location instead of orignal solution file
			{
				workflowPath = theSolutionModel.GetTempWorkflowPath().FullName;
			}
			else//if request is Data only Screen deployment then we want to update and save changes to orginal solution.
			{
				workflowPath = theSolutionModel.GetWorkflowPath().FullName;
			}
			
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(workflowPath);
            XmlNode nodeToUpdate = xmlDocument.SelectSingleNode(path);
            if (nodeToUpdate != null)
            {
                bool isUpdated = false;
                // The activity must carry PlugInArgs, or reading Value throws. Encoded quotes are
                // removed next, so only literal double quotes delimit the segments.
                string plugInArgs = nodeToUpdate.Attributes["PlugInArgs"].Value;
                plugInArgs = plugInArgs.Replace("&quot;", "");
                Regex r = new Regex("\"(.*?)\"", RegexOptions.Singleline);
                MatchCollection mc = r.Matches(plugInArgs);
                plugInArgs = string.Empty;
                foreach (Match m in mc)
                {
                    string val = m.Groups[0].Value;
                    val = val.Replace("\"", "");
                    if (val.Contains("="))
                    {
                        string[] tokens = val.Split('=');
                        if (key == tokens[0]|| key==tokens[0]+"=")
                        {
                            tokens[1] = theValue;
                            isUpdated = true;
                                plugInArgs = plugInArgs + "\"" + tokens[0]+"="+tokens[1] + "\",";
							if(isTemp==false)
							{
								// if isTemp flag is false then its request sent from Data only screen deployemtn thats why we want to save changes in Metedata file too.
								XmlNode metaDataNode = xmlDocument.SelectSingleNode(path+"/Parameter[@Name='"+key+"']");
								if(metaDataNode != null)
									metaDataNode.Attributes["Value"].Value = theValue;
							}
                        }
                        else
                        {
                                plugInArgs = plugInArgs + "\"" + val + "\",";
                        }
                    }
                    else
                    {
                        plugInArgs = plugInArgs + "\"" + val + "\",";
                    }
                }

                // Nothing is written when no entry matched, so the file is left as it was.
                if (isUpdated)
                {
                    // Strips the comma left after the last segment, giving "site=new","list=Docs".
                    while (plugInArgs.EndsWith(","))
                    {
                        plugInArgs=plugInArgs.Substring(0,plugInArgs.Length-1);
                    }
                    nodeToUpdate.Attributes["PlugInArgs"].Value = plugInArgs;
                    string xml = SolutionUtility.GetString(xmlDocument, true);
					File.WriteAllText(workflowPath, xml);
                }
            }
        }

        /// <summary>
        /// The parts are concatenated, so two variants pointing at the same node and key get the
        /// same signature.
        /// </summary>
        public override string GetSignature()
        {
            return  SolutionUtility.GetHexSignature(GetSource().ToString() + path + name + key);
        }
    }
}
