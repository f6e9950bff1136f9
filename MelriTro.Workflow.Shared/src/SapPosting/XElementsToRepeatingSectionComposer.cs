using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Xml;
using System.Reflection;
using System.Xml.Linq;

namespace MelriTro.Workflow.Shared.SapPosting
{
    /// <summary>
    /// This class fetches data from xmlelements and stores into repeating section in the xml documents.
    /// </summary>
    public class XElementsToRepeatingSectionComposer
    {
        /// <summary>
        /// Source data. Each element that matches the first field's leaf name yields one row, taken
        /// from that element's parent.
        /// </summary>
        private XDocument obj = null;
        private XmlDocument xmlDocument = null;
        private SVRemotable.TalberenMappingDataCollection mappingDataCollection = null;
        private ArrayList fields = null;
        private XmlNode xmlElement = null;
        private XmlNamespaceManager nm = null;
        private List<string> fieldsToEncrypt;
        /// <summary>
        /// This constructor is used when we want to populate repeating section using an element (XmlElement).
        /// </summary>
        /// <param name="theObject"></param>
        /// <param name="theXmlElement"></param>
        /// <param name="theMappingDataCollection"></param>
        /// <param name="theFields"></param>
        /// <param name="theXmlnm"></param>
        /// <param name="theFieldsToEncrypt"></param>
        public XElementsToRepeatingSectionComposer(XDocument theObject, XmlNode theXmlElement,
                                                SVRemotable.TalberenMappingDataCollection theMappingDataCollection,
                                                ArrayList theFields, XmlNamespaceManager theXmlnm, List<string> theFieldsToEncrypt)
        {
            obj = theObject;
            xmlElement = theXmlElement;
            mappingDataCollection = theMappingDataCollection;
            fields = theFields;
            nm = theXmlnm;
            fieldsToEncrypt = theFieldsToEncrypt;
        }

        /// <summary>
        /// This will return the xmldocument containing the mapped data.
        /// </summary>
        public XmlDocument Document
        {
            get
            {
                return xmlDocument;
            }
        }

        /// <summary>
        /// This list is never cleared, so it builds up over repeated calls. Each ComposeLoops run
        /// adds the parent XPath of the first form node it matched.
        /// </summary>
        List<string> lstChangedNodes = new List<string>();
        /// <summary>
        /// This will return the list of xpaths of the repeating nodes which are crated new in this run.
        /// </summary>
        public List<string> ChangedRepeatingNodes
        {
            get
            {
                return lstChangedNodes;
            }
        }

        //used to get resource file
        static ResourceManager rm = new ResourceManager("ZenteVex.ZenteVex", Assembly.GetExecutingAssembly());

        /// <summary>
        /// This method will do the operation of cretaing the document and populating the data.
        /// </summary>
        /// <exception cref="Exception"></exception>
        public void Compose()
        {
            XmlNode objParentNode = null;
            // Loads the namespace manager only when none was given, so that the "my:" prefix in
            // the XPath queries below resolves.
            if (xmlDocument != null && nm == null)
            {
                nm = SVCoreUtility.LoadXmlNamespace(xmlDocument);
            }

            if (xmlDocument != null)
            {
                // With a whole document, the search starts at the my:myFields root. Otherwise it
                // starts at the supplied element.
                objParentNode = xmlDocument.SelectSingleNode("my:myFields", nm);
            }
            else
            {
                XmlNode theParentNode = xmlElement;
                objParentNode = theParentNode;
            }

            // Without source data, the form is left untouched.
            if (obj != null)
            {
                ComposeLoops(objParentNode, obj.Root);
            }

        }

        /// <summary>
        /// This method does the actual processing.
        /// </summary>
        /// <param name="objParentNode"></param>
        /// <param name="objParentReturnData"></param>
        public void ComposeLoops(XmlNode objParentNode, XElement objParentReturnData)
        {
            // Returns without changes when there is no return data or no mapped fields.
            if (objParentReturnData != null && (fields != null && fields.Count > 0))
            {
                //field xpath format is designTimeNodeName.designTimeNodeName.designTimeNodeNameLeafNode

                string repeatingParentPath = fields[0].ToString();
                // Keeps only the text after the last dot. For example, "A.B.C" gives "C", and a
                // name with no dot is kept whole.
                repeatingParentPath = repeatingParentPath.Substring(repeatingParentPath.LastIndexOf(".") + 1);
                //get all descendants at design time node name

                List<XElement> lstRepeatingChildren = objParentReturnData.DescendantsAndSelf(repeatingParentPath).Select(n => n.Parent).ToList();

                //data variable has the newly filled in data.
                int DataNodes = 1;
                // DataNodes stays 1 when no matching elements exist. This keeps at least one row
                // in the form.
                if (lstRepeatingChildren != null && lstRepeatingChildren.Count > 0)
                {
                    if (lstRepeatingChildren != null)
                    {
                        DataNodes = lstRepeatingChildren.Count;
                        if (DataNodes == 0)
                            DataNodes = 1;
                    }
                }


                // The first field decides which form node marks a row of the repeating section.
                SVRemotable.TalberenMappingData mappingData = mappingDataCollection.GetDataForWebServiceField(fields[0].ToString());

                //get all nodes which are repeating nodes from xmldocument with my prefix.
                XmlNodeList repeatingSectionNodes = objParentNode.SelectNodes(".//my:" + mappingData.FormField, nm);

                //store the unique parent node xpaths of the repeating nodes
                //this is later used by caller as we cannot use parent nodes in mapping dictionary.

                if (repeatingSectionNodes != null && repeatingSectionNodes.Count > 0)
                {
                    // Only the parent of the first matched node is recorded. Its XPath stands for
                    // the whole section.
                    XmlNode theParentNode = repeatingSectionNodes[0].ParentNode;
                    if (theParentNode != null)
                        lstChangedNodes.Add(SVCoreUtility.GetXPath(theParentNode, false));
                }

                XmlNode myNode = objParentNode.SelectSingleNode(".//my:" + mappingData.FormField, nm);
                //no match for the first field, so find the data columns to replicate from the other mapped nodes
                if (myNode == null)
                {
                    // Falls back to the remaining fields in order. mappingData is left at the last
                    // field tried, and that field drives the add and remove steps below.
                    for (int i = 1; i < fields.Count; i++)
                    {
                        mappingData = mappingDataCollection.GetDataForWebServiceField(fields[i].ToString());

                        repeatingSectionNodes = objParentNode.SelectNodes(".//my:" + mappingData.FormField, nm);
                        myNode = objParentNode.SelectSingleNode(".//my:" + mappingData.FormField, nm);

                        if (myNode != null)
                            break;
                    }
                }

                if (myNode == null)
                {
                    // Throws when none of the mapped fields has a node in the form.
                    throw new Exception(string.Format(rm.GetString("WebService.InvalidMapping"), mappingData.FormField));
                }

                //add nodes if less

                for (int diff = 0; diff < DataNodes - repeatingSectionNodes.Count; diff++)
                {
                    // Deep-clones the row container of the first match and appends the copy as the
                    // last sibling. For example, 3 data rows and 1 form row add 2 copies.
                    XmlNode myParentNode = myNode.ParentNode;
                    XmlNode cloned = myParentNode.CloneNode(true);
                    myParentNode.ParentNode.AppendChild(cloned);

                }

                //delete nodes if larger
                repeatingSectionNodes = objParentNode.SelectNodes(".//my:" + mappingData.FormField, nm);
                // Selects again after cloning, so the count includes the added rows.
                int count = repeatingSectionNodes.Count;
                int diff2 = count - DataNodes;

                if (diff2 > 0)
                {
                    // Removes rows from the end. For example, 5 form rows and 2 data rows remove
                    // rows 5, 4 and 3, in that order.
                    for (int i = count; i > DataNodes; i--)
                    {
                        XmlNode myLayout = repeatingSectionNodes[i - 1];
                        XmlNode myParentNodeLayout = myLayout.ParentNode;
                        myParentNodeLayout.ParentNode.RemoveChild(myParentNodeLayout);

                    }

                }

                //reinit count, add nodes if had to add
                repeatingSectionNodes = objParentNode.SelectNodes(".//my:" + mappingData.FormField, nm);
                // Values are written only when the return data had rows. With none, the single
                // kept row keeps its current values.
                if (lstRepeatingChildren != null && lstRepeatingChildren.Count > 0)
                {
                    for (int i = 0; i < repeatingSectionNodes.Count; i++)
                    {
                        XmlNode myLayout = repeatingSectionNodes[i];
                        // Pairs data row i with form row i in document order. After the resize
                        // above, the two counts match.
                        XElement myRow = lstRepeatingChildren[i];
                        XmlNode myParentNodeLayout = myLayout.ParentNode;

                        foreach (string theField in fields)
                        {
                            //this is the design time node name
                            //element name (leaf node).
                            string nodeName = theField.Substring(theField.LastIndexOf(".") + 1);
                            // Only the leaf part of the field path is looked up in the data row.
                            string nodeValue = SVCoreUtility.GetElementValue(myRow, nodeName, true);

                            SVRemotable.TalberenMappingData mappingData2 = mappingDataCollection.GetDataForWebServiceField(theField);
                            // The search is scoped to this row's container, so each value lands in
                            // its own row.
                            XmlNode myChildNode = myParentNodeLayout.SelectSingleNode(".//my:" + mappingData2.FormField, nm);

                            if (myChildNode != null)
                            {
                                if (!string.IsNullOrEmpty(nodeValue) && fieldsToEncrypt != null && fieldsToEncrypt.Contains(mappingData2.FormField))
                                {
                                }
                                else
                                    myChildNode.InnerText = nodeValue;
                            }
                            else
                            {
                            }
                        }
                    }
                }
            }
            else
            {

            }
        }
    }
}
