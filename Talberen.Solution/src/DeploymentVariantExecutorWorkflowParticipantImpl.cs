/*
 * Treats one key inside a workflow participant's RoleResolutionArguments attribute as a deployment
 * variant and rewrites that key's value in the workflow XML. The participant scanner creates it
 * with the participant's XPath, its name and the key. GetSignature hashes source, path, name and
 * key into the key DeploymentProfile uses to match entries. SetValue loads the workflow file, by
 * default the temporary copy, and finds the node. Only when the arguments contain "key=" does it
 * swap in the new value and save the file.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;


namespace Talberen.Solution
{

    public class DeploymentVariantExecutorWorkflowParticipantImpl : DeploymentVariantExecutor
    {

        private string path;
        private string name;
        private string key;

        public DeploymentVariantExecutorWorkflowParticipantImpl()
        {
        }

        public DeploymentVariantExecutorWorkflowParticipantImpl(string thePath, string theName, string theKey, string theSummary, string theDetail, string theDefaultValue, string AdditionalSourceInfo) : base(theSummary, theDetail, theDefaultValue, DeploymentVariantSource.Swimlane.ToString())
        {
            
            this.path = thePath;
            this.name = theName;
            this.key = theKey;
        }

        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public string Key
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
            }
        }

        /// <summary>
        /// Replaces the first quote- or comma-delimited "key=..." segment with "key=value". For
        /// example, with key "Group", the text Site=x,"Group=Old" is split at quotes and commas,
        /// "Group=Old" is found and every occurrence is replaced. If no segment matches, resolvePath
        /// stays empty; string.Replace throws on an empty search string.
        /// </summary>
        private string ReplaceValueForKey(string original, string value)
        {
            // With a null original or a null key, the text comes back unchanged.
            if (original != null && key != null)
            {
                string resolvePath = "";
                // Splitting on both quotes and commas isolates each key=value pair whether or not
                // it is quoted. For example, "A=1","B=2" splits into A=1 and B=2 plus empty
                // pieces.
                string[] variableContainer = Regex.Split(original, "[\",]");
                if (variableContainer.Length > 0)
                {
                    for(int i = 0; i < variableContainer.Length; i ++)
                    {
                        string item = variableContainer[i];
                        // Including '=' in the prefix test stops key "Site" from matching a
                        // segment like "SiteUrl=x".
                        if (item.StartsWith(key + "="))
                        {
                            resolvePath = item;
                            break;
                        }
                    }
                }
                original = original.Replace(resolvePath, key + "=" + value);    

            }
            return original;
        }

        /// <summary>
        /// The two-argument form always edits the temporary workflow copy.
        /// </summary>
        internal override void SetValue(SolutionModel theSolutionModel, string theValue)
        {
            SetValue(theSolutionModel, theValue, true);
        }

        internal override void SetValue(SolutionModel theSolutionModel, string theValue, bool isTemp)
        {
            string fullName = string.Empty;
            if (isTemp)
                fullName = theSolutionModel.GetTempWorkflowPath().FullName;
            else
                fullName = theSolutionModel.GetWorkflowPath().FullName;
            XmlDocument myDocument = new XmlDocument();
            myDocument.Load(fullName);
            XmlNode myNode = myDocument.SelectSingleNode(path);
            if ((myNode != null))
            {
                bool hasValue = false;
                // The selected node is expected to carry a RoleResolutionArguments attribute.
                string resolutionArgs = myNode.Attributes["RoleResolutionArguments"].Value;
                // This check runs on the raw attribute text. When "key=" does not occur anywhere
                // in it, the node and the file are left untouched.
                if ((resolutionArgs.IndexOf(key + "=") > -1))
                {
                    hasValue = true;
                    // Literal &quot; sequences become real quotes so the split in
                    // ReplaceValueForKey treats them as delimiters. The quotes stay in the value
                    // that is saved.
                    resolutionArgs = resolutionArgs.Replace("&quot;", "\"");
                    resolutionArgs = ReplaceValueForKey(resolutionArgs, theValue);
                }
                if (hasValue == true)
                {
                    myNode.Attributes["RoleResolutionArguments"].Value = resolutionArgs;
                    string myDocAsString = SolutionUtility.GetString(myDocument, true);
                    File.WriteAllText(fullName, myDocAsString);
                }
            }
        }

        /// <summary>
        /// The part order here differs from the form executor's order. Each executor type keeps its
        /// own fixed order, and stored entries depend on it.
        /// </summary>
        public override string GetSignature()
        {
            return SolutionUtility.GetHexSignature(GetSource().ToString() + path + name + key);
        }
    }
}
