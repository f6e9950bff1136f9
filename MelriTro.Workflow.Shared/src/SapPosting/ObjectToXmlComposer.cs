/*
 * Writes values from an object's fields into an XML form document, or into a subtree of one,
 * following a collection of mappings that pair a form field with a dotted source-field path.
 * Compose first passes every mapping marked Repeating, as one batch, to a
 * StructArrayToRepeatingSectionComposer. It then fills each remaining form field by finding its
 * node under the my prefix and setting the node's text from ReflectionWrapper.GetStringValue. The
 * lists behind the properties only grow, so calling Compose twice appends duplicate entries.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using MelriTro.SVRemotable;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using MelriTro.WF.RunTimeProxy;

namespace MelriTro.Workflow.Shared.SapPosting
{
    public class ObjectToXmlComposer
    {
        private object obj;

        /// <summary>
        /// Set only by the document constructors. When it is null, Compose works in element mode
        /// and queries relative to xmlElement instead.
        /// </summary>
        private XmlDocument xmlDocument;

        private TalberenMappingDataCollection mappingDataCollection;

        /// <summary>
        /// Gets "//my:" plus the FormField of every mapping, whether repeating or not and whether
        /// or not a node exists. The entry always has the document-wide form, even in element mode.
        /// </summary>
        private System.Collections.Generic.List<string> updatedXPaths = new System.Collections.Generic.List<string>();

        /// <summary>
        /// Gets the XPath, built by SVCoreUtility.GetXPath, of each non-repeating node whose text
        /// was actually set.
        /// </summary>
        private System.Collections.Generic.List<string> lstChangedNodes = new System.Collections.Generic.List<string>();

        /// <summary>
        /// List that will maintain parent nodes of the repeating elements that are
        /// manipulated during the reverse compose operation
        /// </summary>
        private System.Collections.Generic.List<string> lstChangedRepeatingNodesParents = new System.Collections.Generic.List<string>();

        private XmlNode xmlElement;

        /// <summary>
        /// The element constructors supply it, and document mode loads it on the first Compose. It
        /// must define the my prefix, since every query uses that prefix.
        /// </summary>
        private XmlNamespaceManager nm;

        /// <summary>
        /// Null unless an encrypting constructor was used; Compose only passes it on to the
        /// repeating-section composer.
        /// </summary>
        private System.Collections.Generic.List<string> fieldsToEncrypt;

        public ObjectToXmlComposer(object theObject, XmlDocument theXmlDocument, TalberenMappingDataCollection theMappingDataCollection)
        {
            obj = theObject;
            xmlDocument = theXmlDocument;
            mappingDataCollection = theMappingDataCollection;
        }

        public ObjectToXmlComposer(object theObject, XmlDocument theXmlDocument, TalberenMappingDataCollection theMappingDataCollection, System.Collections.Generic.List<string> thefieldsToEncrypt)
        {
            obj = theObject;
            xmlDocument = theXmlDocument;
            mappingDataCollection = theMappingDataCollection;
            this.fieldsToEncrypt = thefieldsToEncrypt;
        }

        public ObjectToXmlComposer(object theObject, XmlNode theXmlElement, TalberenMappingDataCollection theMappingDataCollection, XmlNamespaceManager theXmlnm)
        {
            obj = theObject;
            xmlElement = theXmlElement;
            mappingDataCollection = theMappingDataCollection;
            nm = theXmlnm;
        }

        public ObjectToXmlComposer(object theObject, XmlNode theXmlElement, TalberenMappingDataCollection theMappingDataCollection, XmlNamespaceManager theXmlnm, System.Collections.Generic.List<string> thefieldsToEncrypt)
        {
            obj = theObject;
            xmlElement = theXmlElement;
            mappingDataCollection = theMappingDataCollection;
            nm = theXmlnm;
            this.fieldsToEncrypt = thefieldsToEncrypt;
        }

        /// <summary>
        /// Null when an element constructor was used.
        /// </summary>
        public XmlDocument Document
        {
            get
            {
                return xmlDocument;
            }
        }

        public System.Collections.Generic.List<string> UpdatedXPaths
        {
            get
            {
                return updatedXPaths;
            }
        }

        public System.Collections.Generic.List<string> ChangedNodes
        {
            get
            {
                return lstChangedNodes;
            }
        }

        public System.Collections.Generic.List<string> ChangedLoopNodes
        {
            get
            {
                return lstChangedRepeatingNodesParents;
            }
        }
        /// <summary>
        /// Each mapping is handled by exactly one path: repeating ones by the sub-composer, all
        /// others by the second loop.
        /// </summary>
        public void Compose()
        {
            // An element-mode manager is kept as given. A document-mode manager is loaded once,
            // since later calls find nm already set.
            if (xmlDocument != null && nm == null)
            {
                nm = SVCoreUtility.LoadXmlNamespace(xmlDocument);
            }

            System.Collections.ArrayList loopMappingParameters = new System.Collections.ArrayList();

            foreach (TalberenMappingData wmd in mappingDataCollection)
            {
                if (wmd.Repeating)
                {
                    loopMappingParameters.Add(wmd.WebServiceField);
                }

                //updated path for the field
                updatedXPaths.Add("//my:" + wmd.FormField);
            }

            if (loopMappingParameters.Count > 0)
            {
                StructArrayToRepeatingSectionComposer structArrayToRepeatingSectionComposer;

                // Picks one of four variants: document or element target, each with or without
                // fieldsToEncrypt. Only the element variants take the namespace manager.
                if (xmlDocument != null)
                {
                    if (fieldsToEncrypt != null)
                    {
                        structArrayToRepeatingSectionComposer = new StructArrayToRepeatingSectionComposer(obj, xmlDocument, mappingDataCollection, loopMappingParameters, fieldsToEncrypt);
                      
                    }
                    else
                    {
                        structArrayToRepeatingSectionComposer = new StructArrayToRepeatingSectionComposer(obj, xmlDocument, mappingDataCollection, loopMappingParameters);
                    }
                }
                else
                {
                    if (fieldsToEncrypt != null)
                    {
                        structArrayToRepeatingSectionComposer = new StructArrayToRepeatingSectionComposer(obj, xmlElement, mappingDataCollection, loopMappingParameters, nm, fieldsToEncrypt);
                        
                    }
                    else
                    {
                        structArrayToRepeatingSectionComposer = new StructArrayToRepeatingSectionComposer(obj, xmlElement, mappingDataCollection, loopMappingParameters, nm);
                    }
                }

                structArrayToRepeatingSectionComposer.Compose();
                lstChangedRepeatingNodesParents.AddRange(structArrayToRepeatingSectionComposer.ChangedRepeatingNodes);
            }

            ReflectionWrapper reflectionWrapper = new ReflectionWrapper(obj);

            foreach (TalberenMappingData wmd in mappingDataCollection)
            {
                if (!wmd.Repeating)
                {
                    XmlNode thisNode;
                    // Document mode searches the whole document, while ".//" limits element mode
                    // to descendants of xmlElement. Only the first match is written.
                    if (xmlDocument != null)
                    {
                        thisNode = xmlDocument.SelectSingleNode("//my:" + wmd.FormField, nm);

                    }
                    else
                    {
                        thisNode = xmlElement.SelectSingleNode(".//my:" + wmd.FormField, nm);
                    }
                    // A form field with no node is skipped and left out of ChangedNodes, although
                    // its XPath is already in UpdatedXPaths.
                    if (thisNode != null)
                    {
                        // Null when the source path does not resolve, for example through a null
                        // middle object.
                        string valueToSet = reflectionWrapper.GetStringValue(wmd.WebServiceField);
                        thisNode.InnerText = valueToSet;
                        lstChangedNodes.Add(SVCoreUtility.GetXPath(thisNode, false));

                    }
                }
            }
        }
    }
}
