/*
 * Writes values from an XDocument service response into form XML through output mappings.
 * Repeating mappings are passed together to XElementsToRepeatingSectionComposer, then each
 * non-repeating mapping fills the first matching my: node. XPaths of written nodes and loop
 * parents are collected for callers, and UpdatedXPaths gets a //my: path for every mapping.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using MelriTro.SVRemotable;

namespace MelriTro.Workflow.Shared.SapPosting
{
	public class XDocToXmlComposer
	{
		private XDocument obj;
		private XmlDocument xmlDocument;
		private TalberenMappingDataCollection mappingDataCollection;
		private List<string> fieldsToEncrypt;
		private XmlNode xmlElement;
		private XmlNamespaceManager nm;

		private List<string> updatedXPaths = new List<string>();

		public XDocToXmlComposer(XDocument theObject, XmlDocument theXmlDocument, TalberenMappingDataCollection theMappingDataCollection, List<string> currentFieldsToEncrypt)
		{
			obj = theObject;
			xmlDocument = theXmlDocument;
			mappingDataCollection = theMappingDataCollection;
			fieldsToEncrypt = currentFieldsToEncrypt;
		}


		public XmlDocument Document
		{
			get
			{
				return xmlDocument;
			}
		}
		public List<string> UpdatedXPaths
		{
			get
			{
				return updatedXPaths;
			}
		}

		private List<string> lstChangedNodes = new List<string>();

		public List<string> ChangedNodes
		{
			get
			{
				return lstChangedNodes;
			}
		}

		private List<string> lstChangedRepeatingNodesParents = new List<string>();

		public List<string> ChangedLoopNodes
		{
			get
			{
				return lstChangedRepeatingNodesParents;
			}
		}
		public void Compose()
		{

			if (xmlDocument != null && nm == null)
			{
				nm = SVCoreUtility.LoadXmlNamespace(xmlDocument);
			}


			// Collects the web service fields of repeating mappings, in mapping order.
			ArrayList p = new ArrayList();

			foreach (TalberenMappingData mappingData in mappingDataCollection)
			{

				if (mappingData.Repeating == true)
				{
					p.Add(mappingData.WebServiceField);
				}

				updatedXPaths.Add("//my:" + mappingData.FormField);
			}

			// Repeating sections are resized and filled before any single field is written.
			if (p.Count > 0)
			{
				XElementsToRepeatingSectionComposer theXElementsToRepeatingSectionComposer = new XElementsToRepeatingSectionComposer(obj, xmlDocument, mappingDataCollection, p, nm, fieldsToEncrypt);

				theXElementsToRepeatingSectionComposer.Compose();
				lstChangedRepeatingNodesParents.AddRange(theXElementsToRepeatingSectionComposer.ChangedRepeatingNodes);
			}

			foreach (TalberenMappingData m in mappingDataCollection)
			{
				if (m.Repeating == false)
				{
					XmlNode objXmlNode;

					if (xmlDocument != null)
					{
						objXmlNode = xmlDocument.SelectSingleNode("//my:" + m.FormField, nm);
						//AB#7073 Have formfield in mapping with multiple occurences, pick the 1st one.
					}
					else
					{
						objXmlNode = xmlElement.SelectSingleNode(".//my:" + m.FormField, nm);
					}

					if (objXmlNode != null)
					{
						// The value is looked up in the response by the mapped web service field
						// name.
						string theValue = SVCoreUtility.GetElementValue(obj, m.WebServiceField, false);
						
						if (!string.IsNullOrEmpty(theValue) && fieldsToEncrypt != null && fieldsToEncrypt.Contains(m.FormField))
						{
						}
						objXmlNode.InnerText = theValue;
						//create a conversion of node with replaced password.
						if (m.FormField.ToLower().Contains("password"))
						{
							theValue = new string('*', theValue.Length);
						}
						lstChangedNodes.Add(SVCoreUtility.GetXPath(objXmlNode, false));
					}

				}
			}

		}

	}
}
