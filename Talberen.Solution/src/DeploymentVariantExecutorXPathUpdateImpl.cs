/*
 * Updates the VALUE of a named param element inside a form view layout XSL file. The node is first
 * located by an XPath resolved with the namespaces from SolutionUtility.LoadXmlNamespace. Its
 * descendant param whose NAME equals the stored attribute is then updated and the file rewritten.
 * Writes go to the temporary layout copy unless isTemp is false, and braces are doubled on the way
 * in so the value stays literal text in the stylesheet.
 */
using System;
using System.Xml;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Talberen.Solution
{
    public class DeploymentVariantExecutorXPathUpdateImpl : DeploymentVariantExecutor
    {
        /// <summary>
        /// Layout file name as listed in the manifest; SetValue maps it to a full path through the
        /// solution model.
        /// </summary>
        private string filename;
        private string path;
        private string attribute;

        public DeploymentVariantExecutorXPathUpdateImpl()
        {
        }

        public DeploymentVariantExecutorXPathUpdateImpl(string theFilename, string thePath, string theAttribute, string theSummary, string theDetail, string theDefaultValue,string AdditionalSourceInfo):
            base(theSummary, theDetail, theDefaultValue, DeploymentVariantSource.Form.ToString())
        {
            this.filename = theFilename;
            this.path = thePath;
            this.attribute = theAttribute;
        }



        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }

        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        public string Attribute
        {
            get { return attribute; }
            set { attribute = value; }
        }

        internal override void SetValue(SolutionModel theSolutionModel, string theValue)
        {
            this.SetValue(theSolutionModel, theValue, true);
        }
		internal override void SetValue(SolutionModel theSolutionModel, string theValue,bool isTemp)
		{
			string xslPath=string.Empty;
			if(isTemp)// if request is coming from Deploy setting modal window then we want to save values to temp location instead of orignal solution file
			{
				xslPath = theSolutionModel.GetTempFormViewLayoutXslPath(filename).FullName;
			}
			else//if request is Data only Screen deployment then we want to update and save changes to orginal solution.
			{
				xslPath = theSolutionModel.GetFormViewLayoutXslPath(filename).FullName;
			}
         
			
			
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(xslPath);
            XmlNamespaceManager nm = SolutionUtility.LoadXmlNamespace(xmlDocument);

            XmlNode nodeToUpdate = xmlDocument.SelectSingleNode(path, nm);
            if (nodeToUpdate != null)
            {
                // Searches all descendants, not only direct children, for the param named by
                // attribute.
                XmlNode dataSource = nodeToUpdate.SelectSingleNode("descendant::param[@NAME='" + attribute + "']");
                if (dataSource != null)
                {
                    dataSource.Attributes["VALUE"].Value = HandleBraces(theValue);
                    string xml = SolutionUtility.GetString(xmlDocument, true);
                    File.WriteAllText(xslPath, xml);
                }
            }
       }

       public override string GetSignature()
        {
            return SolutionUtility.GetHexSignature(GetSource().ToString()+ filename + path + attribute);

        }
        /// <summary>
        /// In an XSL attribute value, braces mark expressions, so literal braces are written
        /// doubled: "{x}" becomes "{{x}}". The form control scanner undoes this when it reads the
        /// value.
        /// </summary>
        private string HandleBraces(string strValue)
        {
            return strValue.Replace("{", "{{").Replace("}", "}}");

        }
    }


}
