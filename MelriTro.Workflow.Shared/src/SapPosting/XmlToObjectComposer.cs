using System;
using System.Collections;
using System.Resources;
using System.Xml;
using MelriTro.WF.RunTimeProxy;

namespace MelriTro.Workflow.Shared.SapPosting
{
	/// <summary>
	/// This class can be used to fetch data from xml documents and populate an object.
	/// </summary>
	public class XmlToObjectComposer
	{
        //we can either give a document as in popup, or just give an element as in regular invokes.
		private XmlDocument xmlDocument = null;
		/// <summary>
		/// Target object that reflection fills. Callers read it back through RootObject.
		/// </summary>
		private object rootObject = null;

	    private SVRemotable.TalberenMappingDataCollection mappingDataCollection = null;
		private ArrayList fields = null;
		private FileContent filecontent = null;
        /// <summary>
        /// Creates the nested instances needed while populating rootObject and array rows.
        /// </summary>
        private IInstanceFactory instanceFactory;

        private XmlNode xmlElement = null;
        private XmlNamespaceManager nm = null;
        private System.Collections.Generic.List<string> fieldsToDecrypt;

        /// <summary>
        /// This constructor will be used when the dataset consisting of values is given directly as an xmldocument.
        /// </summary>
        /// <param name="theXmlDocument"></param>
        /// <param name="theRootObject"></param>
        /// <param name="theMappingDataCollection"></param>
        /// <param name="theFields"></param>
        /// <param name="theFileContent"></param>
        /// <param name="theInstanceFactory"></param>
        public XmlToObjectComposer(XmlDocument theXmlDocument, object theRootObject,
                                    SVRemotable.TalberenMappingDataCollection theMappingDataCollection,
                                    ArrayList theFields, FileContent theFileContent, IInstanceFactory theInstanceFactory)
		{
			// The document variant: lookups search from the document root, and nm is loaded lazily
			// if not given.
			xmlDocument = theXmlDocument;
			rootObject = theRootObject;
			mappingDataCollection = theMappingDataCollection;
			fields = theFields;
			filecontent = theFileContent;
            instanceFactory = theInstanceFactory;
		}

        /// <summary>
        /// This constructor will be used when the dataset consisting of values is given directly as an xml document and if we want to decrypt during the process
        /// </summary>
        /// <param name="theXmlDocument"></param>
        /// <param name="theRootObject"></param>
        /// <param name="theMappingDataCollection"></param>
        /// <param name="theFields"></param>
        /// <param name="theFileContent"></param>
        /// <param name="theInstanceFactory"></param>
        /// <param name="theNodesToDecrypt"></param>
        public XmlToObjectComposer(XmlDocument theXmlDocument, object theRootObject,
                                    SVRemotable.TalberenMappingDataCollection theMappingDataCollection,
                                    ArrayList theFields, FileContent theFileContent, IInstanceFactory theInstanceFactory, 
                                    System.Collections.Generic.List<string> theNodesToDecrypt)
        {
            xmlDocument = theXmlDocument;
            rootObject = theRootObject;
            mappingDataCollection = theMappingDataCollection;
            fields = theFields;
            filecontent = theFileContent;
            instanceFactory = theInstanceFactory;
            fieldsToDecrypt = theNodesToDecrypt;
        }

        /// <summary>
        /// This constructor will be used when the dataset consisting of values is given as an xmlelement.
        /// </summary>
        /// <param name="theXmlElement"></param>
        /// <param name="theRootObject"></param>
        /// <param name="theMappingDataCollection"></param>
        /// <param name="theFields"></param>
        /// <param name="theFileContent"></param>
        /// <param name="theInstanceFactory"></param>
        /// <param name="theXmlnm"></param>
        public XmlToObjectComposer(XmlNode theXmlElement, object theRootObject,
                                    SVRemotable.TalberenMappingDataCollection theMappingDataCollection,
                                    ArrayList theFields, FileContent theFileContent, IInstanceFactory theInstanceFactory, XmlNamespaceManager theXmlnm)
        {
            // The element variant: lookups are confined to the subtree under this node, and the
            // caller supplies the namespace manager.
            xmlElement = theXmlElement;
            rootObject = theRootObject;
            mappingDataCollection = theMappingDataCollection;
            fields = theFields;
            filecontent = theFileContent;
            instanceFactory = theInstanceFactory;
            nm = theXmlnm;
        }

        public XmlToObjectComposer(XmlNode theXmlElement, object theRootObject, 
                                    SVRemotable.TalberenMappingDataCollection theMappingDataCollection, 
                                    ArrayList theFields, FileContent theFileContent, IInstanceFactory theInstanceFactory, 
                                    XmlNamespaceManager theXmlnm, System.Collections.Generic.List<string> theNodesToDecrypt)
        {
            xmlElement = theXmlElement;
            rootObject = theRootObject;
            mappingDataCollection = theMappingDataCollection;
            fields = theFields;
            filecontent = theFileContent;
            instanceFactory = theInstanceFactory;
            nm = theXmlnm;
            fieldsToDecrypt = theNodesToDecrypt;

        }

		/// <summary>
		/// This will retunr the object populated with the xml data.
		/// </summary>
		public object RootObject
		{
			get
			{
				return rootObject;
			}
		}

        /// <summary>
        /// This method is used when the object will have mix of arrays of structs and struct datatypes as "Out" parameter.
        /// e.g. Consider an object ExportData defined as below.
        /// ExportData[] parameter1; ExportData parameter2; Here ExportData is:-
        /// ExportData = {int par1; string par2; }
        /// In this case two types of return parameters present: type1: array of ExportData[], type2: scalar ExportData object.
        /// Make two calls to this - in COmpose mode, pass typeOfValue as "Values"; in ComposeArrayParameters mode, pass type of 
        /// value as "Values_Array".
        /// The reason to pass this value is each mapping is marked with these types.
        /// </summary>
        /// <param name="theDataType"></param>
        public void Compose(string theDataType)
        {
            // NOTE: typeOfValue: Values or Outputs (Values_Array or Outputs_Array)
            if (xmlDocument != null && nm == null)
            {
                nm = SVCoreUtility.LoadXmlNamespace(xmlDocument);
            }

            ArrayList outs = new ArrayList();
            //repeating nodes.
            foreach (SVRemotable.TalberenMappingData mappingData in mappingDataCollection)
            {
                // Only repeating mappings of the requested data type go to the struct-array
                // composer. Scalars are handled in the loop further down.
                if (mappingData.Repeating && mappingData.DataType.Equals(theDataType))    //mapping is output data type?
                {
                    outs.Add(mappingData.WebServiceField);
                }
            }

            if (outs.Count > 0)
            {
                XmlNamespaceManager theNm;
                if (xmlDocument != null && nm == null)
                {
                    theNm = SVCoreUtility.LoadXmlNamespace(xmlDocument);
                }
                else
                {
                    theNm = nm;
                }

                RepeatingSectionToStructArrayComposer stacomposer ;
                // The decrypt-list overload is used only when a list was supplied.
                if (xmlDocument != null)
                {
                    if (fieldsToDecrypt != null)
                        stacomposer = new RepeatingSectionToStructArrayComposer(xmlDocument, rootObject, mappingDataCollection, instanceFactory, outs, theNm, filecontent, fieldsToDecrypt);
                    else
                        stacomposer = new RepeatingSectionToStructArrayComposer(xmlDocument, rootObject, mappingDataCollection, instanceFactory, outs, theNm, filecontent);
                }
                else
                {
                    if (fieldsToDecrypt != null)
                        stacomposer = new RepeatingSectionToStructArrayComposer(xmlElement, rootObject, mappingDataCollection, instanceFactory, outs, theNm, filecontent, fieldsToDecrypt);
                    else
                        stacomposer = new RepeatingSectionToStructArrayComposer(xmlElement, rootObject, mappingDataCollection, instanceFactory, outs, theNm, filecontent);
                }
                stacomposer.Compose();
            }

            //scalar nodes
            ReflectionWrapper rw = new ReflectionWrapper(rootObject, instanceFactory);            
            foreach (SVRemotable.TalberenMappingData mappingData in mappingDataCollection)
            {
                string dataType = mappingData.DataType;
                // Scalar mappings are written only when no file content was given.
                if (!mappingData.Repeating && dataType.Equals(theDataType))    //mapping is output data type and its a scalar and not of array_of_struct / array of simple type
                {
                    //not file content - store string value using set string value (could be scalar or array of simple type)
                    if (filecontent == null)
                    {
						XmlNode theXmlNode = null;
                        if (xmlDocument != null)
                        {
							// A document is searched from its root with "//". An element is
							// searched with ".//", so matches stay inside its subtree.
							theXmlNode = xmlDocument.SelectSingleNode("//my:" + mappingData.FormField, nm);
                        }
                        else
                        {
							theXmlNode = xmlElement.SelectSingleNode(".//my:" + mappingData.FormField, nm);
                        }

                        if (theXmlNode != null)
                        {
                            string strValue = theXmlNode.InnerText;

                            if (!string.IsNullOrEmpty(strValue) && fieldsToDecrypt != null && fieldsToDecrypt.Contains(mappingData.FormField))
                            {
                            }

                            //read src as '' if we find it as nil
                            System.Xml.XmlAttribute myAttr = null;
                            // Looks up the attribute by its qualified name, and any exception is
                            // swallowed. A missing or unreadable attribute counts as not nil.
                            try
                            {
                                myAttr = theXmlNode.Attributes["xsi:nil"];
                            }
                            catch
                            {
                            }
                            // When xsi:nil is "true" and the text is blank, null is passed instead
                            // of an empty string.
                            if (myAttr != null && myAttr.Value.ToLower().Equals("true") && strValue.Trim().Length == 0)
                                strValue = null;

                            try
                            {
								rw.SetStringValue(mappingData.WebServiceField, strValue);
                            }
                            catch (Exception ex)
                            {
                                // Wraps the failure with the form field name. Only the inner
                                // message is kept; the inner exception object is not attached.
                                throw new Exception("Error in processing Field: " + mappingData.FormField + "\n" + ex.Message);
                            }

							if (strValue != null && mappingData.WebServiceField.ToLower().Contains("password"))
							{
								strValue = new string('*', strValue.Length);
							}
                        }
                        else
                        {
						}
                    }
				}
			}
		}

        /// <summary>
        /// This method is used when the type of value to be returned is array of simple scalars.
        /// This will return a typed array of the datatype of the value.
        /// </summary>
        /// <param name="theDataType"></param>
        /// <returns></returns>
        public object ComposeArrayParameters(string theDataType)
		{
			XmlNodeList nl = null;
			Array arrayObj = null;
			ArrayList outs = new ArrayList();

			//repeating nodes.
			foreach (SVRemotable.TalberenMappingData mappingData in mappingDataCollection)
			{
				if (mappingData.Repeating && mappingData.DataType.Equals(theDataType))    //mapping is output data type?
				{
					outs.Add(mappingData.WebServiceField);
				}
			}

			// At least one repeating mapping of theDataType must exist, or indexing outs[0]
			// throws. That mapping's form field marks each array entry.
			string parentNodeForMyFields = mappingDataCollection.GetDataForWebServiceField(outs[0].ToString()).FormField;

			XmlNamespaceManager theNm = null;
			if (xmlDocument != null && nm == null)
			{
				theNm = SVCoreUtility.LoadXmlNamespace(xmlDocument);
			}
			else
			{
				theNm = nm;
			}

			if (xmlDocument != null)
			{
				nl = xmlDocument.SelectNodes(".//my:" + parentNodeForMyFields, theNm);
			}
			else
			{
				nl = xmlElement.SelectNodes(".//my:" + parentNodeForMyFields, theNm);
			}

			if (nl!=null && nl.Count > 0)
			{
				// The array element type is the root object's runtime type, with one slot per
				// matched node.
				arrayObj = Array.CreateInstance(rootObject.GetType(), nl.Count);
			}

			// With no matches, the loop does not run and the method returns null.
			for (int i = 0; i < nl.Count; i++)
			{
                // A fresh instance is created for each row by type name, so rows do not share
                // state.
                object rootObjectInstance = instanceFactory.CreateInstance(rootObject.GetType().Name);

                // Each row's parent node limits where that row's values are read from.
                RepeatingSectionToStructArrayComposer r2sa = new RepeatingSectionToStructArrayComposer(nl[i].ParentNode, rootObjectInstance, mappingDataCollection, instanceFactory, outs, 
               theNm, filecontent);
				r2sa.ComposeArrayParametrs();

				arrayObj.SetValue(rootObjectInstance, i);
			}
		    return arrayObj;


		}

        /// <summary>
        /// This method is used to fetch an individual scalar parameter from the xml document.
        /// </summary>
        /// <param name="theDataType"></param>
        /// <returns></returns>
        public string FetchString(string theDataType)
		{
			// Returns an empty string when no mapping of the type has a node in the form.
			string ret = "";

            if (xmlDocument != null && nm == null)
            {
                nm = SVCoreUtility.LoadXmlNamespace(xmlDocument);
            }

            foreach (SVRemotable.TalberenMappingData mappingData in mappingDataCollection)
			{
				string dataType = mappingData.DataType;

				if (dataType.Equals(theDataType))
				{
					XmlNode n = null;
                    if (xmlDocument != null)
                    {
                        n = xmlDocument.SelectSingleNode("//my:" + mappingData.FormField, nm);
                    }
                    else
                    {
                        n = xmlElement.SelectSingleNode(".//my:" + mappingData.FormField, nm);
                    }

					if (n != null)
					{
						ret = n.InnerText;
						// The first mapping in collection order whose node exists wins. Later
						// matches are ignored.
						break;
					}
				}

			} //foreach

			return ret;
		}

        
        /// <summary>
        /// This method is used to fetch a scalar boolean from the xml document. It handles booleans if represented as 'X'.. 
        /// </summary>
        /// <param name="theDataType"></param>
        /// <returns></returns>
        public bool FetchBool(string theDataType)
		{
            return SVCoreUtility.IsAffirmative(FetchString(theDataType));
		}
	}
}
