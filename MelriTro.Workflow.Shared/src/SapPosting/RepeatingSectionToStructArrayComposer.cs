/*
 * Fills a root object's array and nested structure fields from repeating form sections. Compose or
 * ComposeArrayParametrs picks a start node and hands it to ComposeLoops. ComposeLoops sorts the
 * object's public fields into arrays and structures and picks the mapped web service paths that
 * belong to each. It finds the matching form nodes, creates an instance per row through the
 * instance factory, and fills its plain fields with SetLoopElements through ReflectionWrapper. It
 * then recurses into each row. Every XPath uses the "my" prefix, so the namespace manager passed
 * in must define it.
 */
using MelriTro.SVRemotable;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using MelriTro.WF.RunTimeProxy;


namespace MelriTro.Workflow.Shared.SapPosting
{
    /// <summary>
    /// Builds business objects and their arrays and nested structures from repeating form sections,
    /// using the mapping definitions, before a posting.
    /// </summary>
    public class RepeatingSectionToStructArrayComposer
    {
        /// <summary>
        /// Set only by the document constructors; when it is null, Compose and
        /// ComposeArrayParametrs work from xmlElement instead.
        /// </summary>
        private XmlDocument xmlDocument;
        private object rootObject;
        private TalberenMappingDataCollection mappingDataCollection;
        /// <summary>
        /// Web service field paths from the mapping, used to work out which fields belong to each
        /// array or struct by the part before the last dot.
        /// </summary>
        private ArrayList FullScopeFieldNames;
        /// <summary>
        /// Creates every array element and structure instance by type name, so it must not be null
        /// when any array or structure field is filled.
        /// </summary>
        private IInstanceFactory instanceFactory;
        /// <summary>
        /// Resolves the "my" prefix in each XPath built here, from the start node down through
        /// every recursion.
        /// </summary>
        private XmlNamespaceManager CurrentNamespace;
        private FileContent filecontent;
        private XmlNode xmlElement;
        /// <summary>
        /// Form field names whose non-empty values are left out of basic-typed arrays; null means
        /// no field is skipped.
        /// </summary>
        private System.Collections.Generic.List<string> fieldsToDecrypt;

        public RepeatingSectionToStructArrayComposer(XmlDocument theXmlDocument, object theRootObject, TalberenMappingDataCollection theMappingDataCollection, IInstanceFactory theInstanceFactory, ArrayList WebServiceFields, XmlNamespaceManager PassedNamespace, FileContent theFileContent)
        {
            this.xmlDocument = theXmlDocument;
            this.rootObject = theRootObject;
            this.mappingDataCollection = theMappingDataCollection;
            this.FullScopeFieldNames = WebServiceFields;
            this.instanceFactory = theInstanceFactory;
            CurrentNamespace = PassedNamespace;
            filecontent = theFileContent;
        }

        /// <summary>
        /// Element mode: xmlDocument stays null, so composing starts at theXmlElement and its
        /// descendants rather than at the form root.
        /// </summary>
        public RepeatingSectionToStructArrayComposer(XmlNode theXmlElement, object theRootObject, TalberenMappingDataCollection theMappingDataCollection, IInstanceFactory theInstanceFactory, ArrayList WebServiceFields, XmlNamespaceManager PassedNamespace, FileContent theFileContent)
        {
            this.xmlElement = theXmlElement;
            this.rootObject = theRootObject;
            this.mappingDataCollection = theMappingDataCollection;
            this.FullScopeFieldNames = WebServiceFields;
            this.instanceFactory = theInstanceFactory;
            CurrentNamespace = PassedNamespace;
            filecontent = theFileContent;
        }

        /// <summary>
        /// Same as the first constructor, plus the form fields whose array values are left unset.
        /// </summary>
        public RepeatingSectionToStructArrayComposer(XmlDocument theXmlDocument, object theRootObject, TalberenMappingDataCollection theMappingDataCollection, IInstanceFactory theInstanceFactory, ArrayList WebServiceFields, XmlNamespaceManager PassedNamespace, FileContent theFileContent, System.Collections.Generic.List<string> theFieldsToDecrypt)
        {
            this.xmlDocument = theXmlDocument;
            this.rootObject = theRootObject;
            this.mappingDataCollection = theMappingDataCollection;
            this.FullScopeFieldNames = WebServiceFields;
            this.instanceFactory = theInstanceFactory;
            CurrentNamespace = PassedNamespace;
            filecontent = theFileContent;
            this.fieldsToDecrypt = theFieldsToDecrypt;

        }

        /// <summary>
        /// Element mode with a decrypt list, matching the second constructor.
        /// </summary>
        public RepeatingSectionToStructArrayComposer(XmlNode theXmlElement, object theRootObject, TalberenMappingDataCollection theMappingDataCollection, IInstanceFactory theInstanceFactory, ArrayList WebServiceFields, XmlNamespaceManager PassedNamespace, FileContent theFileContent, System.Collections.Generic.List<string> theFieldsToDecrypt)
        {
            this.xmlElement = theXmlElement;
            this.rootObject = theRootObject;
            this.mappingDataCollection = theMappingDataCollection;
            this.FullScopeFieldNames = WebServiceFields;
            this.instanceFactory = theInstanceFactory;
            CurrentNamespace = PassedNamespace;
            filecontent = theFileContent;
            this.fieldsToDecrypt = theFieldsToDecrypt;
        }

        public object RootObject
        {
            get
            {
                return rootObject;
            }
        }

        /// <summary>
        /// Fills array and struct fields of root from the XML under theParent, recursing into each
        /// created element. Arrays are handled before structs.
        /// </summary>
        private void ComposeLoops(XmlNode theParent, object root)
        {
            ArrayList fieldsOfTypeArray = new ArrayList();
            ArrayList fieldsOfTypeStruct = new ArrayList();

            // GetFields with no binding flags returns only public fields, so private fields and
            // properties are never filled.
            FieldInfo[] fields = root.GetType().GetFields();

            foreach (FieldInfo field in fields) //Put all the Array type fields into an Array List
            {
                // The array test comes first, so an array of any element type is placed in the
                // array list and never in the structure list.
                if (field.FieldType.IsArray)
                {
                    fieldsOfTypeArray.Add(field.Name);
                }
                else
                {
                    Type fieldType = field.FieldType;
                    // Unwrapping lets the basic-type check see the underlying name, for example
                    // Int32 rather than Nullable`1, so an int? field is not taken for a structure.
                    if (Nullable.GetUnderlyingType(fieldType) != null)
                    {
                        fieldType = Nullable.GetUnderlyingType(fieldType);
                    }

                    // Fields that are neither basic nor enum are handled as nested structures
                    // below; basic and enum fields are left to SetLoopElements.
                    if (!SVCoreUtility.IsBasicType(fieldType.Name) && !fieldType.IsEnum)
                    {

                        fieldsOfTypeStruct.Add(field.Name);
                    }
                }
            }

            foreach (string fieldOfTypeArray in fieldsOfTypeArray)
            {
                ArrayList specificFullScopeFieldNames = new ArrayList();
                foreach (string fullScopeField in FullScopeFieldNames)
                {
                    string TestFullScopeField = fullScopeField;
                    if (TestFullScopeField.Contains("."))
                    {
                        // "Items.Amount" keeps "Items"; a path with no dot is compared as a whole.
                        // Only a whole path segment equal to the field name matches.
                        TestFullScopeField = fullScopeField.Substring(0, fullScopeField.LastIndexOf("."));
                    }
                    // Example: for the array "Items", "Order.Items.Amount" reduces to
                    // "Order.Items" and matches, while "Order.LineItems.Amount" reduces to
                    // "Order.LineItems" and does not.
                    if (TestFullScopeField == fieldOfTypeArray || TestFullScopeField.EndsWith("." + fieldOfTypeArray))
                    {
                        specificFullScopeFieldNames.Add(fullScopeField);
                    }
                }

                bool handDocumentUpload = true;
                // An array named "documentuploadlist" (any case) is never filled from repeating
                // nodes here.
                if (fieldOfTypeArray.ToLower().Equals("documentuploadlist"))
                {
                    handDocumentUpload = false;
                }
                if (specificFullScopeFieldNames.Count > 0 && handDocumentUpload)
                {
                    // The first mapped field picks the repeating nodes; each node's parent is
                    // taken as one row, so the array length equals the number of matches.
                    TalberenMappingData wmd = mappingDataCollection.GetDataForWebServiceField(specificFullScopeFieldNames[0].ToString());
                    // The ".//" search covers every descendant, so three rows that each hold the
                    // first mapped field give an array of length 3; rows without that field are
                    // not counted.
                    XmlNodeList nodesInLoop = theParent.SelectNodes(".//my:" + wmd.FormField, CurrentNamespace);
                    FieldInfo fieldType = root.GetType().GetField(fieldOfTypeArray);
                    Type elementType = fieldType.FieldType.GetElementType();
                    // The unwrapped type is used only for the basic-type check, for instance
                    // creation and for conversion.
                    Type nullabletype = Nullable.GetUnderlyingType(elementType);
                    if (nullabletype != null)
                    {
                        elementType = nullabletype;
                    }
                    bool isBasicType = SVCoreUtility.IsBasicType(elementType.Name);

                    // The array keeps the declared element type, so an int?[] field gets an int?[]
                    // array even though values are converted as Int32.
                    Array myArray = Array.CreateInstance(fieldType.FieldType.GetElementType(), nodesInLoop.Count);

                    if (!isBasicType)
                    {
                        for (int j = 0; j < nodesInLoop.Count; j++)
                        {
                            // The instance is requested by the simple type name, not the full
                            // name.
                            object loopInstance = instanceFactory.CreateInstance(elementType.Name);
                            myArray.SetValue(loopInstance, j);
                            // Plain fields are filled from the row node first; the recursion then
                            // fills the element's own arrays and structures, with the row as the
                            // new parent.
                            SetLoopElements(loopInstance, nodesInLoop[j].ParentNode, specificFullScopeFieldNames);
                            ComposeLoops(nodesInLoop[j].ParentNode, loopInstance);
                        }
                    }
                    else
                    {
                        for (int j = 0; j < nodesInLoop.Count; j++)
                        {
                            // Values of fields listed for decryption are left unset here, so those
                            // array slots keep their default.
                            if (!string.IsNullOrEmpty(nodesInLoop[j].InnerText) && fieldsToDecrypt != null && fieldsToDecrypt.Contains(wmd.FormField))
                            {
                            }
                            else
                            {

                                // Each node's text is converted using the element type name, so
                                // "12" becomes 12 for an Int32 array.
                                myArray.SetValue(SVCoreUtility.ConvertObject(nodesInLoop[j].InnerText, elementType.Name), j);
                            }
                        }
                    }
                    ReflectionWrapper reflectionWrapper = new ReflectionWrapper(root);
                    // The new array replaces the field; with zero matches the field gets an empty
                    // array, not null.
                    reflectionWrapper.SetObjectValue(fieldOfTypeArray, myArray);
                }
                else if (specificFullScopeFieldNames.Count == 0)
                {
                    FieldInfo fieldType = root.GetType().GetField(fieldOfTypeArray);
                    Type elementType = fieldType.FieldType.GetElementType();

                    // An empty result means nothing mapped relates to this array, and the field is
                    // left unchanged.
                    string firstField = SVCoreUtility.GetFirstField(FullScopeFieldNames, fieldOfTypeArray);

                    if (!string.IsNullOrEmpty(firstField))
                    {
                        TalberenMappingData wmd = mappingDataCollection.GetDataForWebServiceField(firstField);
                        int diff = SVCoreUtility.GetLevelDifference(firstField, fieldOfTypeArray);
                        XmlNodeList xmlNodeList = SVCoreUtility.GetLoopChildNodes(theParent, wmd.FormField, diff, CurrentNamespace);
                        // With no row nodes the field is left as it was, unlike the branch above,
                        // which writes an empty array.
                        if (xmlNodeList != null && xmlNodeList.Count > 0)
                        {
                            Array myArray = Array.CreateInstance(fieldType.FieldType.GetElementType(), xmlNodeList.Count);
                            for (int j = 0; j < myArray.Length; j++)
                            {
                                // These elements get no SetLoopElements call because no field maps
                                // directly onto them; only their nested arrays and structures are
                                // filled.
                                object loopInstance = instanceFactory.CreateInstance(elementType.Name);
                                myArray.SetValue(loopInstance, j);
                                ComposeLoops(xmlNodeList[j], loopInstance);
                            }
                            ReflectionWrapper reflectionWrapper = new ReflectionWrapper(root);
                            reflectionWrapper.SetObjectValue(fieldOfTypeArray, myArray);
                        }
                    }
                }
            }

            foreach (string fieldOfTypeStruct in fieldsOfTypeStruct)
            {
                ArrayList specificFullScopeFieldNames = new ArrayList();
                foreach (string fullScopeField in FullScopeFieldNames)
                {
                    string TestFullScopeField = fullScopeField;

                    if (TestFullScopeField.Contains("."))
                    {
                        TestFullScopeField = fullScopeField.Substring(0, fullScopeField.LastIndexOf("."));
                    }
                    if (TestFullScopeField == fieldOfTypeStruct || TestFullScopeField.EndsWith("." + fieldOfTypeStruct))
                    {
                        specificFullScopeFieldNames.Add(fullScopeField);
                    }
                }

                FieldInfo fieldType = root.GetType().GetField(fieldOfTypeStruct);

                if (fieldType != null)
                {
                    Object loopInstance2 = null;
                    // The instance is made by type name alone; a null result leaves the field
                    // untouched.
                    loopInstance2 = instanceFactory.CreateInstance(fieldType.FieldType.Name);
                    if (loopInstance2 != null)
                    {
                        if (specificFullScopeFieldNames.Count > 0)
                        {
                            TalberenMappingData wmd = mappingDataCollection.GetDataForWebServiceField(specificFullScopeFieldNames[0].ToString());
                            // Only the first matching node is used, so a struct takes the values
                            // of its first occurrence.
                            XmlNode node = theParent.SelectSingleNode(".//my:" + wmd.FormField, CurrentNamespace);
                            if (node != null)
                            {
                                // Plain fields come from the direct children of the parent of the
                                // first match, which is treated as the structure's own node.
                                SetLoopElements(loopInstance2, node.ParentNode, specificFullScopeFieldNames);
                                ComposeLoops(node.ParentNode, loopInstance2);
                            }
                        }
                        else
                        {
                            // With no field mapped directly into the structure, the search stays
                            // at the same parent, so its nested arrays look through the whole
                            // parent.
                            ComposeLoops(theParent, loopInstance2);
                        }
                        // A new instance is always set, replacing any value the field already had,
                        // even when its node was not found.
                        fieldType.SetValue(root, loopInstance2);
                    }
                }
            }
        }

        /// <summary>
        /// Copies mapped field values from the direct children of CurrentNode into LoopInstance.
        /// </summary>
        private void SetLoopElements(object LoopInstance, XmlNode CurrentNode, ArrayList FieldsInLoop)
        {
            foreach (string fieldAlreadyHandled in FieldsInLoop)
            {
                TalberenMappingData wmd = mappingDataCollection.GetDataForWebServiceField(fieldAlreadyHandled);
                // No leading ".//", so only direct children of the row node are matched.
                XmlNode loopFieldNode = CurrentNode.SelectSingleNode("my:" + wmd.FormField, CurrentNamespace);
                ReflectionWrapper reflectionWrapper = new ReflectionWrapper(LoopInstance);
                if (loopFieldNode != null)
                {
                    string formFieldValue = loopFieldNode.InnerText;
                    try
                    {
                        bool handleFileContent = false;
                        if (!handleFileContent)
                        {
                            XmlAttribute xmlAttNil = null;
                            try
                            {
                                // Any exception while reading the attribute is swallowed, leaving
                                // xmlAttNil null, so the node is treated as not nil.
                                xmlAttNil = loopFieldNode.Attributes["xsi:nil"];
                            }
                            catch { }

                            // An empty node marked xsi:nil="true" gives null, which SetObjectValue
                            // ignores, so the field keeps its value.
                            if (xmlAttNil != null && xmlAttNil.Value.ToLower().Equals("true") && formFieldValue.Trim().Length == 0)
                            {
                                formFieldValue = null;
                            }
                            // SetObjectValue converts the text to the field type, and a blank text
                            // for a field with a matching Specified flag clears that flag instead
                            // of being converted.
                            reflectionWrapper.SetStringValue(wmd.WebServiceField, formFieldValue);
                        }
                    }
                    catch (Exception e)
                    {
                        // Rethrown with the form field name so a failed conversion can be traced
                        // to its field; the inner exception is not kept.
                        throw new Exception("Error in processing Field: " + wmd.FormField + "\n" + e.Message);
                    }
                }
                else //Field not present in the XML Document
                {
                    // A missing child node may still feed a basic-typed array from deeper
                    // descendants.
                    Type t = reflectionWrapper.GetObjectType(wmd.WebServiceField);
                    if (t != null)
                    {
                        // Only arrays of basic types are filled here; arrays of structures are
                        // left to ComposeLoops.
                        if (t.IsArray && SVCoreUtility.IsBasicType(t.GetElementType().Name))
                        {
                            // Unlike the direct-child lookup above, this search uses ".//", so
                            // values at any depth under the row are collected.
                            XmlNodeList loopFieldNodes = CurrentNode.SelectNodes(".//my:" + wmd.FormField, CurrentNamespace);

                            if (loopFieldNodes != null)
                            {
                                Array myArray = Array.CreateInstance(t.GetElementType(), loopFieldNodes.Count);
                                for (int p = 0; p < loopFieldNodes.Count; p++)
                                {
                                    if (!string.IsNullOrEmpty(loopFieldNodes[p].InnerText) && fieldsToDecrypt != null && fieldsToDecrypt.Contains(wmd.FormField))
                                    {
                                    }
                                    else
                                    {
                                        // Values are converted to the array's element type.
                                        myArray.SetValue(SVCoreUtility.ConvertObject(loopFieldNodes[p].InnerText, t.GetElementType().Name), p);
                                    }
                                }
                                // The array replaces the field; zero matching nodes give an empty
                                // array.
                                reflectionWrapper.SetObjectValue(wmd.WebServiceField, myArray);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Starts from the form root "my:myFields" in document mode, otherwise from the given
        /// element.
        /// </summary>
        public void Compose()
        {
            XmlNode lastChildSelected;
            if (xmlDocument != null)
            {
                // The relative path is evaluated from the document node, so it matches only when
                // my:myFields is the document element.
                lastChildSelected = xmlDocument.SelectSingleNode("my:myFields", CurrentNamespace);
            }
            else
            {
                XmlNode lastChildSelected1 = xmlElement;
                lastChildSelected = lastChildSelected1;

            }

            // Only arrays and structures are filled; the root object's own plain fields are left
            // to ComposeArrayParametrs.
            ComposeLoops(lastChildSelected, rootObject);
        }


        /// <summary>
        /// Also fills the root object's own mapped fields, those whose path ends in the root type
        /// name, before composing its arrays and structs.
        /// </summary>
        public void ComposeArrayParametrs()
        {
            XmlNode lastChildSelected;

            if (xmlDocument != null)
            {
                lastChildSelected = xmlDocument.SelectSingleNode("my:myFields", CurrentNamespace);
            }
            else
            {
                XmlNode lastChildSelected1 = xmlElement;
                lastChildSelected = lastChildSelected1;

            }

            ArrayList specificFullScopeFieldNames = new ArrayList();

            foreach (string fullScopeField in FullScopeFieldNames)
            {
                string TestFullScopeField = fullScopeField;
                if (TestFullScopeField.Contains("."))
                {
                    TestFullScopeField = fullScopeField.Substring(0, fullScopeField.LastIndexOf("."));
                }

                // Example: for a root of type Order, "Order.Total" reduces to "Order" and is kept,
                // while "Order.Items.Amount" reduces to "Order.Items" and is not.
                if (TestFullScopeField.EndsWith(rootObject.GetType().Name))
                {
                    specificFullScopeFieldNames.Add(fullScopeField);
                }
            }

            // The root's own fields are read only from direct children of the start node, before
            // any array or structure is built.
            SetLoopElements(rootObject, lastChildSelected, specificFullScopeFieldNames);

            // The recursion runs after the root's plain fields are set, so nested structures
            // created here replace any structure value set by the call above.
            ComposeLoops(lastChildSelected, rootObject);
        }
    }
}
