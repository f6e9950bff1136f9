/*
 * Turns the data connections declared in the form manifest into deployment variants. Scan loads
 * the manifest once and calls ProcessDataConnection for each pair of adapter element and
 * attribute, in a fixed order, so variants come out grouped by connection kind. Each adapter node
 * whose attribute has a value yields a variant holding the node's XPath, the attribute label, a
 * display name and the current value.
 */
using System;
using System.Xml;
using System.IO; 
using System.Collections; 
using MelriTro.Solution.Properties;



namespace Talberen.Solution
{
	internal class DeploymentVariantScannerFormDataConnectionImpl: IDeploymentVariantScanner
	{
		/// <summary>
		/// theElement is a path below xsf:query, and theAttribute is a label whose first word is
		/// the real attribute name.
		/// </summary>
		private void ProcessDataConnection(XmlDocument theXmlDocument, 
            XmlNamespaceManager nm, string theElement, string theAttribute, 
            string theSummaryMessage, string theDetailMessage, ArrayList theVariantContainer)
		{
			XmlNodeList nodeAdos = theXmlDocument.SelectNodes("/xsf:xDocumentClass/xsf:dataObjects/xsf:dataObject/xsf:query/" + theElement, nm); 
			foreach (XmlNode nodeAdo in nodeAdos) 
			{ 
				// For the label "sharepointGuid (or ListName)", the lookup uses "sharepointGuid",
				// while the whole label goes to the variant and its messages.
				string key = theAttribute.Split(' ')[0];
                // An adapter that lacks the attribute yields no value here, so it is skipped
                // without stopping the scan.
                XmlAttribute attribute = nodeAdo.Attributes[key];
                string value = attribute == null ? null : attribute.Value;
				if (!String.IsNullOrEmpty(value)) 
				{ 
					string name = nodeAdo.Attributes["name"].Value;
                    // Operations are named after their adapter: operation "Query" under adapter
                    // "GetData" becomes "GetData.Query".
                    if (nodeAdo.Name == "xsf:operation")
                    {
                        name = nodeAdo.ParentNode.Attributes["name"].Value + "." + name;
                    }

					string path = SolutionUtility.GetXPath(nodeAdo, true);				
					
					DeploymentVariant variant = new DeploymentVariantExecutorFormDataConnectionImpl(path, theAttribute, name, 
						string.Format(theSummaryMessage, theAttribute, name), string.Format(theDetailMessage, theAttribute, name), value, " " + name);

					theVariantContainer.Add(variant);
				} 
			}
		}

		public void Scan(SolutionModel theSolutionModel,ArrayList theVariantContainer)
		{
            try
            {
                string filename = theSolutionModel.GetManifestPath().FullName;
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument = SolutionUtility.LoadXmlDocumentFromFile(filename);

                XmlNamespaceManager nm = SolutionUtility.LoadXmlNamespace(xmlDocument);

                this.ProcessDataConnection(xmlDocument, nm, "xsf:adoAdapter", "connectionString", Resources.AdoDataConnectionSummary, Resources.AdoDataConnectionDetail, theVariantContainer);
                this.ProcessDataConnection(xmlDocument, nm, "xsf:webServiceAdapter", "wsdlUrl", Resources.WebServiceDataConnectionSummary, Resources.WebServiceDataConnectionDetail, theVariantContainer);
                // Operations are scanned twice, once per attribute, so one operation can yield
                // both a serviceUrl and a soapAction variant.
                this.ProcessDataConnection(xmlDocument, nm, "xsf:webServiceAdapter/xsf:operation", "serviceUrl", Resources.WebServiceDataConnectionSummary, Resources.WebServiceDataConnectionDetail, theVariantContainer);
                this.ProcessDataConnection(xmlDocument, nm, "xsf:webServiceAdapter/xsf:operation", "soapAction", Resources.WebServiceDataConnectionSummary, Resources.WebServiceDataConnectionDetail, theVariantContainer);
                this.ProcessDataConnection(xmlDocument, nm, "xsf:sharepointListAdapter", "siteUrl", Resources.SharePointDataConnectionSummary, Resources.SharePointDataConnectionDetail, theVariantContainer);
                this.ProcessDataConnection(xmlDocument, nm, "xsf:sharepointListAdapter", "sharepointGuid (or ListName)", Resources.SharePointDataConnectionSummary, Resources.SharePointDataConnectionDetail, theVariantContainer);
                this.ProcessDataConnection(xmlDocument, nm, "xsf:xmlFileAdapter", "fileUrl", Resources.XmlDataConnectionSummary, Resources.XmlDataConnectionDetail, theVariantContainer);
            }
            catch (IOException)
            {
                // Any IOException from the scan is rethrown as a plain Exception whose message
                // tells the user to close the form.
                throw new Exception("Infopath form is already opened. Close it to make changes in solution.\n");
            }
        }
    }
}
