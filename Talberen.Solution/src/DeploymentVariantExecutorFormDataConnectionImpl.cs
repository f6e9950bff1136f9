/*
 * Ties a deployment variant to one attribute of one node in a form's manifest XML and rewrites
 * that attribute when a value is applied. GetSignature hashes source, name, path and attribute
 * into the key that DeploymentProfile uses for its entries. SetValue loads the manifest, by
 * default the temporary copy. It selects the node through the namespace manager built by
 * SolutionUtility, sets the attribute and writes the whole document back to the same file.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;

namespace Talberen.Solution
{
    public class DeploymentVariantExecutorFormDataConnectionImpl : DeploymentVariantExecutor
    {
        private string path;
        private string attribute;
        private string name;

        public DeploymentVariantExecutorFormDataConnectionImpl()
        {
        }

        public DeploymentVariantExecutorFormDataConnectionImpl(string thePath, string theAttribute,string theName,string theSummary, string theDetail, string theDefaultValue,string AdditionalSourceInfo) : base(theSummary, theDetail, theDefaultValue, DeploymentVariantSource.Data.ToString())
        {
            
            this.path = thePath;
            this.attribute = theAttribute;
            this.name = theName;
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

        public string Attribute
        {
            get
            {
                return attribute;
            }
            set
            {
                attribute = value;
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

        /// <summary>
        /// The two-argument form always targets the temporary manifest, never the main one.
        /// </summary>
        internal override void SetValue(SolutionModel theSolutionModel, string theValue)
        {
            SetValue(theSolutionModel, theValue, true);
        }

        internal override void SetValue(SolutionModel theSolutionModel, string theValue, bool isTemp)
        {
            string fullName = string.Empty;
            if (isTemp)
                fullName = theSolutionModel.GetTempFormManifestPath().FullName;
            else
                fullName = theSolutionModel.GetManifestPath().FullName;

            XmlDocument myDocument = new XmlDocument();
            myDocument.Load(fullName);
            XmlNamespaceManager myNamespaceManager = SolutionUtility.LoadXmlNamespace(myDocument);
            XmlNode myNode = myDocument.SelectSingleNode(path, myNamespaceManager);
            // If the path matches no node, nothing is changed and the file is not rewritten.
            if ((myNode != null))
            {
                // Only the first space-separated token names the attribute, so "Url Other" writes
                // to "Url". The node must already carry that attribute.
                string[] attributeTokens = attribute.Split(' ');
                myNode.Attributes[attributeTokens[0]].Value = theValue;
                string myDocAsString = SolutionUtility.GetString(myDocument, false);
                File.WriteAllText(fullName, myDocAsString);
            }
        }

        /// <summary>
        /// The order of the concatenated parts forms the signature. Changing it changes every
        /// signature, and stored profile entries keyed by the old value would no longer match.
        /// </summary>
        public override string GetSignature()
        {
            return SolutionUtility.GetHexSignature(GetSource().ToString() + name + path + attribute);
        }

        
    }
}
