/*
 * Finds form controls in the view layout XSL files whose parameters should be changeable at
 * deployment, and adds one XPath-update variant per parameter to the caller's list. The manifest
 * lists each view's mainpane with its layout file, and each such file is loaded and searched for
 * object elements by class id. Without a configuration string, only one fixed class id and its
 * DataSourceName parameter are scanned. With one, each configured line supplies a friendly name, a
 * class id and the property names to look for. Each variant targets its object by class id plus
 * xd:binding.
 */
using System;
using System.Xml;
using System.Collections;
using MelriTro.Solution.Properties;



namespace Talberen.Solution
{
    internal class DeploymentVariantScannerFormControlsImpl : IDeploymentVariantScanner
    {
        /// <summary>
        /// Newline-separated lines of the form name|classId|prop1,prop2. Null or empty selects the
        /// legacy scan.
        /// </summary>
        private string _formControlVariants = null;

        public DeploymentVariantScannerFormControlsImpl(string theFormControlVariants)
        {
            this._formControlVariants = theFormControlVariants;
        }
       
        public void LegacyScan(SolutionModel theSolutionModel, ArrayList theVariantContainer)
        {
            string filename = theSolutionModel.GetManifestPath().FullName;
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument = SolutionUtility.LoadXmlDocumentFromFile(filename);

            XmlNamespaceManager nm = SolutionUtility.LoadXmlNamespace(xmlDocument);
            XmlNodeList nodeViewFile = xmlDocument.SelectNodes("/xsf:xDocumentClass/xsf:views/xsf:view/xsf:mainpane", nm);

            foreach (XmlNode mainpaneNode in nodeViewFile)
            {
                // Every mainpane must carry a transform attribute naming its layout file; a
                // missing one makes Value throw.
                string viewLayoutXslFilename = mainpaneNode.Attributes["transform"].Value;
                string viewLayoutXslPath = (theSolutionModel.GetFormViewLayoutXslPath(viewLayoutXslFilename)).FullName;
                XmlDocument xmlViewLayoutXsl = new XmlDocument();
                xmlViewLayoutXsl = SolutionUtility.LoadXmlDocumentFromFile(viewLayoutXslPath);


                // The class id is fixed here. Only objects that also have a DataSourceName param
                // and an xd:binding become variants.
                XmlNodeList paramNodes = xmlViewLayoutXsl.SelectNodes("//object[@classid='clsid:ed8a9c11-ba06-484b-8f87-902d6d002746']");
                foreach (XmlNode paramNode in paramNodes)
                {
                    XmlNode dataSource = paramNode.SelectSingleNode("param[@NAME='DataSourceName']");
                    if (dataSource != null && paramNode.Attributes["xd:binding"] != null)
                    {
                        XmlAttribute xbinding = paramNode.Attributes["xd:binding"];
                        if (xbinding != null)
                        {
                            string xbindingValue = xbinding.Value;
                            XmlAttribute valueAttribute = dataSource.Attributes["VALUE"];
                            if (valueAttribute != null)
                            {
                                string connectionString = valueAttribute.Value;
                                // The stored XPath pins the control by its binding, and the
                                // current VALUE becomes the default value. Braces are kept as
                                // stored in the file, unlike in Scan.
                                DeploymentVariant variant = new DeploymentVariantExecutorXPathUpdateImpl(viewLayoutXslFilename, "//object[@classid='clsid:ed8a9c11-ba06-484b-8f87-902d6d002746' and @xd:binding='" + xbindingValue + "']", "DataSourceName", String.Format(MelriTro.Solution.Properties.Resources.LookupControlSummary, "Lookup", "DataSourceName", ""), String.Format(MelriTro.Solution.Properties.Resources.LookupControlDetail, "Lookup", "DataSourceName", xbindingValue), connectionString, "");
                                theVariantContainer.Add(variant);
                            }
                        }
                    }
                }
            }

        }
        public void Scan(SolutionModel theSolutionModel, ArrayList theVariantContainer)
        {
            // An empty configuration falls back to the single fixed control type of LegacyScan.
            if (string.IsNullOrEmpty(_formControlVariants))
            {
                LegacyScan(theSolutionModel, theVariantContainer);
                return;
            }

            string filename = theSolutionModel.GetManifestPath().FullName;
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument = SolutionUtility.LoadXmlDocumentFromFile(filename);

            XmlNamespaceManager nm = SolutionUtility.LoadXmlNamespace(xmlDocument);
            XmlNodeList nodeViewFile = xmlDocument.SelectNodes("/xsf:xDocumentClass/xsf:views/xsf:view/xsf:mainpane", nm);

            foreach (XmlNode mainpaneNode in nodeViewFile)
            {
                // The caption of the enclosing view element names the view in the messages, so the
                // parent must have that attribute.
                string viewFormName = mainpaneNode.ParentNode.Attributes["caption"].Value;
                string viewLayoutXslFilename = mainpaneNode.Attributes["transform"].Value;
                string viewLayoutXslPath = (theSolutionModel.GetFormViewLayoutXslPath(viewLayoutXslFilename)).FullName;
                XmlDocument xmlViewLayoutXsl = new XmlDocument();
                xmlViewLayoutXsl = SolutionUtility.LoadXmlDocumentFromFile(viewLayoutXslPath);

                // TrimEnd drops a trailing newline, so the last line does not produce an empty
                // entry. A stray "\r" from CRLF text is trimmed from each line below.
                var formControlsArray = _formControlVariants.TrimEnd().Split('\n');
                foreach (var formControlVariant in formControlsArray)
                {
                    string[] controlVariant = formControlVariant.TrimEnd('\r').Split('|');
                    // Lines without at least a name, a class id and a property list are skipped,
                    // including a blank line, which splits into one empty field.
                    if (controlVariant.Length < 3)
                        continue;
                    string controlFriendlyName = controlVariant[0];
                    string controlClassId = controlVariant[1];
                    string[] controlPropertyNames = controlVariant[2].Split(',');

                    string paramNodeXPath = "//object[@classid='clsid:"+ controlClassId +"']";
                    XmlNodeList paramNodes = xmlViewLayoutXsl.SelectNodes(paramNodeXPath);
                    foreach (XmlNode paramNode in paramNodes)
                    {
                        XmlAttribute xbinding = paramNode.Attributes["xd:binding"];
                        if (xbinding != null)
                        {
                            foreach (var controlPropertyName in controlPropertyNames)
                            {
                                XmlNode propertyNode = paramNode.SelectSingleNode("param[@NAME='" + controlPropertyName + "']");
                                if (propertyNode != null)
                                {
                                    XmlAttribute valueAttribute = propertyNode.Attributes["VALUE"];
                                    // Empty values are not offered as variants, so a control whose
                                    // parameter is blank yields nothing.
                                    if (valueAttribute != null && !string.IsNullOrEmpty(valueAttribute.Value))
                                    {
                                        // Narrows the class-id XPath with the binding so the
                                        // executor updates only this control. The node list being
                                        // iterated was selected before this, so reassigning the
                                        // variable does not change the loop.
                                        paramNodeXPath = "//object[@classid='clsid:" + controlClassId + "' and @xd:binding='" + xbinding.Value + "']";
                                        string connectionString = valueAttribute.Value;
                                        // Reverses HandleBraces in the executor: a stored "{{x}}"
                                        // is shown as "{x}" and is doubled again when written
                                        // back.
                                        connectionString = connectionString.Replace("{{", "{");
                                        connectionString = connectionString.Replace("}}", "}");
                                        // For binding "my:Field1" on a view captioned Main, the
                                        // summary target reads "Main Field1". With no colon,
                                        // IndexOf returns -1, so the whole binding is kept.
                                        DeploymentVariant variant = new DeploymentVariantExecutorXPathUpdateImpl(viewLayoutXslFilename, paramNodeXPath, controlPropertyName, String.Format(MelriTro.Solution.Properties.Resources.LookupControlSummary, controlFriendlyName, controlPropertyName, viewFormName + " " + xbinding.Value.Substring(xbinding.Value.IndexOf(":") + 1)), String.Format(MelriTro.Solution.Properties.Resources.LookupControlDetail, controlFriendlyName, controlPropertyName, xbinding.Value), connectionString, " " + viewFormName);
                                        theVariantContainer.Add(variant);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
