using System;
using System.Collections.Generic;
using System.Reflection;
using MelriTro.Workflow.Shared;
using MelriTro.SVRemotable;
using System.Xml;

namespace MelriTro.Workflow.Shared.SapPosting
{

    /// <summary>
    /// Builds one web-service argument from form XML values that are mapped to the parameter.
    /// </summary>
    public class BasicInputTypesComposer
    {

        /// <summary>
        /// Get Paramter Information
        /// </summary>
        ParameterInfo objParameterInfo = null;
        /// <summary>
        /// Catpure Form Information
        /// </summary>
        XmlNode objFormXml;
        /// <summary>
        /// Capture Any attachments in the form
        /// </summary>
        FileContent objAnyAttachments;
        /// <summary>
        /// Store list of mapped form fields in talberenmappingdatacollection coolection
        /// </summary>
        TalberenMappingDataCollection objMapping;
        /// <summary>
        /// XmlNamesSpaceManager to be used later for accessing f the form data xml
        /// </summary>
        XmlNamespaceManager objNamespace;
        /// <summary>
        /// Flags to idenitify whether the current type is enum or not
        /// </summary>
        bool blnIsEnum = false;
        /// <summary>
        /// Contains fields that need to be decrypted before sending them to the web service
        /// </summary>
        private List<string> fieldsToDecrypt;

        /// <summary>
        /// Used to compose the basic input data types
        /// </summary>
        /// <param name="pobjParam"></param>
        /// <param name="pobjFormXml"></param>
        /// <param name="pobjAnyAttachments"></param>
        /// <param name="pobjMapping"></param>
        public BasicInputTypesComposer(ParameterInfo pobjParam,
                                     XmlNode pobjFormXml,
                                     FileContent pobjAnyAttachments,
                                     TalberenMappingDataCollection pobjMapping,
                                     bool pblnIsEnum,
                                     XmlNamespaceManager pobjNamespace)
        {
            objParameterInfo = pobjParam;
            objFormXml = pobjFormXml;
            objAnyAttachments = pobjAnyAttachments;
            objMapping = pobjMapping;
            objNamespace = pobjNamespace;
            blnIsEnum = pblnIsEnum;
        }
        /// <summary>
        /// Used to compose the basic input data types
        /// </summary>
        /// <param name="pobjParam"></param>
        /// <param name="pobjFormXml"></param>
        /// <param name="pobjAnyAttachments"></param>
        /// <param name="pobjMapping"></param>
        public BasicInputTypesComposer(ParameterInfo pobjParam,
                                     XmlNode pobjFormXml,
                                     FileContent pobjAnyAttachments,
                                     TalberenMappingDataCollection pobjMapping,
                                     bool pblnIsEnum,
                                     XmlNamespaceManager pobjNamespace,
                                     List<string> theFieldsToDecrypt)
        {
            objParameterInfo = pobjParam;
            objFormXml = pobjFormXml;
            objAnyAttachments = pobjAnyAttachments;
            objMapping = pobjMapping;
            objNamespace = pobjNamespace;
            blnIsEnum = pblnIsEnum;
            this.fieldsToDecrypt = theFieldsToDecrypt;
        }
       /// <summary>
        /// Fetch the user input 
        /// </summary>
        /// <param name="pstrMappingField"></param>
        /// <param name="pobjObjectType"></param>
        /// <param name="pblnIsArray"></param>
        /// <returns></returns>
        public object GetUserInput(string pstrMappingField, Type pobjObjectType, bool pblnIsArray)
        {
            object objReturn = null;
            string strRecordValue = string.Empty;
            bool blnPerformAttachmentMapping = false;

            //Get The Mapping Data for the current Mapping Field
            foreach (TalberenMappingData objMappingData in objMapping)
            {
                // Array parameters also match mapped fields named with the parameter as a prefix
                // followed by a dot; only the first match is used, because of the break below.
                if (objMappingData.WebServiceField.Equals(pstrMappingField)
                    || ((pblnIsArray && objMappingData.WebServiceField.StartsWith(pstrMappingField + "."))))
                {
                    //Check whether any attachements is mapped to the current web service method
                    if (objAnyAttachments == null)
                    {
                        // A byte[] parameter with no attachment is handled as attachment mapping,
                        // so no form value is read for it.
                        if (!(pobjObjectType.Name.ToLower().Equals("byte[]", StringComparison.CurrentCultureIgnoreCase)))
                        {
                            if (pblnIsArray)
                            {

                                //Create an array of current parameter element type

                                XmlNodeList objForm_AscxElements = objFormXml.SelectNodes(".//my:" + objMappingData.FormField, objNamespace);

                                if (objForm_AscxElements != null)
                                {
                                    int intNoOfForm_AscxElement = objForm_AscxElements.Count;
                                    if (intNoOfForm_AscxElement > 0)
                                    {
                                        //Convert back to basic type
                                        Type objElemType = pobjObjectType.GetElementType();

                                        //Get the actual type from the nullable type
                                        Type objActualElemType = Nullable.GetUnderlyingType(objElemType);

                                        //if it is nullable get the acrual type otherwise the base type
                                        if (objActualElemType != null)
                                        {
                                            objElemType = objActualElemType;
                                        }

                                        //Create an array to send the primitives to the web service
                                        Array arrWebServiceInput = System.Array.CreateInstance(objElemType, objForm_AscxElements.Count);

                                        for (int intLoopCnt = 0; intLoopCnt < intNoOfForm_AscxElement; intLoopCnt++)
                                        {
                                            XmlNode objFormXmlNode = objForm_AscxElements[intLoopCnt];
                                            if (objFormXmlNode != null)
                                            {
                                                string recordValue = objForm_AscxElements[intLoopCnt].InnerText;
                                                arrWebServiceInput.SetValue(SVCoreUtility.ConvertObject(recordValue, objElemType.Name), intLoopCnt);
                                            }
                                            // The array is returned even when some slots are left
                                            // at their default because a node was null.
                                            objReturn = arrWebServiceInput;

                                        }
                                    }
                                }
                            }
                            else
                            {
                                XmlNode objFormXmlField = null;
                                if (objFormXml != null)
                                {
                                    objFormXmlField = objFormXml.SelectSingleNode(".//my:" + objMappingData.FormField, objNamespace);
                                }
                                if (objFormXmlField != null)
                                {
                                    strRecordValue = objFormXmlField.InnerText;
                                }
                            }
                        }
                        else
                        {
                            blnPerformAttachmentMapping = true;
                        }

                    }
                    else
                    {
                        //Mapping an attachment to a web service which requires an array of bytes
                        blnPerformAttachmentMapping = true;
                    }
                    break;
                }
            }

            //If any value has been entered for the field then populate the object
            if (!blnPerformAttachmentMapping && !pblnIsArray)
            {
                if (!blnIsEnum)
                {
                    // An empty value for a by-ref non-string parameter gives the default instance
                    // of its element type in place of converting an empty string.
                    if (objParameterInfo.ParameterType.IsByRef && string.IsNullOrEmpty(strRecordValue) && !objParameterInfo.ParameterType.GetElementType().Equals(typeof(string)))
                    {
                        objReturn = Activator.CreateInstance(objParameterInfo.ParameterType.GetElementType());
                    }
                    else
                    {
                        objReturn = SVCoreUtility.ConvertObject(strRecordValue, pobjObjectType.Name);
                    }
                }
                else
                {
                    //Handling of Enum parameters
                    Array enumArray = System.Enum.GetValues(objParameterInfo.ParameterType);
                    bool bFoundIt = false;
                    //Comparing the Enum to the User Selected string Key
                    for (int intStr = 0; intStr < enumArray.Length; intStr++)
                    {
                        string strEnum = enumArray.GetValue(intStr).ToString();
                        // The match is exact and case sensitive against the enum member name; a
                        // value that matches no member leaves null.
                        if (strEnum.Equals(strRecordValue.ToString()))
                        {
                            bFoundIt = true;
                            //Assigning Selected Enum to Method Call Return Object 
                            objReturn = enumArray.GetValue(intStr);
                            break;
                        }
                    }
                    //if no Enum value matches the User Selected String, retry with the "Item" prefix
                    if (!bFoundIt)
                    {
                        //Conditions for invalid enum value from workflow
                        strRecordValue = "Item" + strRecordValue;
                        for (int intStr = 0; intStr < enumArray.Length; intStr++)
                        {
                            string strEnumNew = enumArray.GetValue(intStr).ToString();
                            if (strEnumNew.Equals(strRecordValue.ToString()))
                            {
                                //Assigning Selected Enum to Method Call Return Object 
                                objReturn = enumArray.GetValue(intStr);
                                bFoundIt = true;
                                break;
                            }
                        }
                    }
                }
            }
            return objReturn;
        }

    }
}
