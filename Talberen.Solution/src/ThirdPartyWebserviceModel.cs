/*
 * Manages third-party web service entries together with the WSDL files stored for them in one
 * directory. Adding validates the name through the collection, writes the WSDL under a new
 * GUID-based file name, and only then adds the entry. Updating overwrites that same file before
 * changing the entry's fields. Every stored WSDL has its XML declaration stripped after writing,
 * and IsWSDLChanged relies on this when it compares new text with the stored file. Failures from
 * validation, file I/O or XML parsing surface as a plain Exception carrying only the original
 * message.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Xml.Serialization;


namespace Talberen.Solution
{
    public class ThirdPartyWebserviceModel
    {
        #region "Properties"

        /// <summary>
        /// Holds the entries. Every lookup and validation call here delegates to it.
        /// </summary>
        private ThirdPartyWebserviceCollection lstWebservices = null;

        /// <summary>
        /// Passes straight through to the collection's list, so setting it replaces that list.
        /// </summary>
        public List<ThirdPartyWebservice> Webservices
        {
            get
            {
                return lstWebservices.Webservices;
            }
            set
            {
                lstWebservices.Webservices = value;
            }
        }

        /// <summary>
        /// Not serialized, so after construction through the parameterless constructor it stays
        /// empty until set. Path.Combine with an empty directory yields the bare file name, which
        /// resolves against the process's current directory.
        /// </summary>
        private string strWSDLFilesDirectory = string.Empty;

        /// <summary>
        /// WSDL files directory - Required for manipulating WSDL files
        /// </summary>
        [XmlIgnore]
        public string WSDLFilesDirectory
        {
            get
            {
                return strWSDLFilesDirectory;
            }
            set
            {
                strWSDLFilesDirectory = value;
            }
        }
        #endregion

        #region "Methods"

        public ThirdPartyWebserviceModel()
        {
            lstWebservices = new ThirdPartyWebserviceCollection();
        }

        public ThirdPartyWebserviceModel(string pstrWSDLFilesDirectory)
        {
            strWSDLFilesDirectory = pstrWSDLFilesDirectory;
            lstWebservices = new ThirdPartyWebserviceCollection();
        }

        /// <summary>
        /// The argument is matched against PseudoName, which equals Name, not against FileName. The
        /// stored file is deleted first and the entry is removed afterwards. If the file is
        /// missing, the entry stays and the exception names the full path.
        /// </summary>
        public bool Delete(string pstrFileName)
        {
            IThirdPartyWebservice objWebservice = GetWebserviceByPseudoName(pstrFileName);
            string strWSDLFile = Path.Combine(strWSDLFilesDirectory, objWebservice.FileName);
            if (File.Exists(strWSDLFile))
            {
                File.Delete(strWSDLFile);
                return lstWebservices.RemoveWebserviceByPseudoName(pstrFileName);
            }
            else
            {
                throw new Exception("The file- '" + strWSDLFile + "' was not found.");
            }
        }


        /// <summary>
        /// Method to create a new Webservice
        /// </summary>
        /// <returns>True if succeeds, Throws Exception if fails</returns>
        public IThirdPartyWebservice AddWebService(string strName, string strURL, bool isFile)
        {
            string theMessage = null;
            IThirdPartyWebservice newWebService = null;
            try
            {
                bool blnIsNameAllowed = IsWebserviceWithValidName(strName, out theMessage);

                if (blnIsNameAllowed)
                {
                    // Each add gets its own new GUID plus ".wsdl", so the user's name never
                    // becomes part of a file path.
                    string strFileName = Guid.NewGuid().ToString() + ".wsdl";
                    // strURL is used as a source path for File.Copy. SaveWSDL either returns true
                    // or throws, so on success the entry is added under that file name.
                    if (SaveWSDL(strURL, strFileName))
                    {
                        newWebService = lstWebservices.AddWebservice(strName, strFileName, strURL, isFile);
                    }
                }
                else
                {
                    throw new Exception(theMessage);
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the validation exception thrown above, is rethrown as a
                // new Exception holding only the message text.
                throw new Exception(ex.Message.ToString());
            }
            return newWebService;
        }

        /// <summary>
        /// Method to create new collection of services
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="strURL"></param>
        /// <param name="isFile"></param>
        /// <param name="strWSDL"></param>
        /// <param name="strUserName"></param>
        /// <param name="strPassword"></param>
        /// <param name="strDomain"></param>
        /// <param name="isSpecifiedAccount"></param>
        /// <returns></returns>
        public IThirdPartyWebservice AddWebService(string strName, string strURL, bool isFile, string strWSDL, string strUserName, string strPassword, string strDomain, bool isSpecifiedAccount)
        {
            string theMessage = null;
            IThirdPartyWebservice newWebService = null;
            try
            {
                // Unlike the first overload, the WSDL arrives as text in strWSDL and is written by
                // SaveWSDLStream, while strURL is only recorded on the entry together with the
                // credentials.
                bool blnIsNameAllowed = IsWebserviceWithValidName(strName, out theMessage);

                if (blnIsNameAllowed)
                {
                    string strFileName = Guid.NewGuid().ToString() + ".wsdl";
                    if (SaveWSDLStream(strWSDL, strFileName))
                    {
                        newWebService = lstWebservices.AddWebservice(strName, strFileName, strURL, isFile, strUserName, strPassword, strDomain, isSpecifiedAccount);
                    }
                }
                else
                {
                    throw new Exception(theMessage);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message.ToString());
            }
            return newWebService;
        }

        /// <summary>
        /// Method to update existing WebService.
        /// </summary>
        /// <param name="objWebservice"></param>
        /// <param name="strName"></param>
        /// <param name="strURL"></param>
        /// <returns></returns>
        public bool UpdateWebService(IThirdPartyWebservice objWebservice, string strName, string strURL)
        {
            string theMessage = null;
            bool blnUpdated = false;

            try
            {
                // IsNameAllowed rejects only when more than one entry already has the name, so
                // keeping the entry's current name passes.
                blnUpdated = IsNameAllowed(strName, out theMessage);

                if (blnUpdated)
                {
                    // The WSDL is overwritten in place under the existing FileName before the name
                    // and URL change. The source is parsed first, so a file that is not
                    // well-formed leaves the stored copy as it was.
                    XmlDocument objNewWSDLDoc = new XmlDocument();
                    // A null XmlResolver stops the document from fetching external DTDs or
                    // entities while loading.
                    objNewWSDLDoc.XmlResolver = null;
                    // Load treats strURL as a path or URI. The parsed document is not used
                    // afterwards; only the parse succeeding matters.
                    objNewWSDLDoc.Load(strURL);
                    // The existing FileName is reused, so the write replaces the stored WSDL in
                    // place and the entry's FileName never changes.
                    if (SaveWSDL(strURL, objWebservice.FileName))
                    {
                        objWebservice.Name = strName;
                        objWebservice.URL = strURL;
                        blnUpdated = true;
                    }
                }
                else
                {
                    blnUpdated = false;
                    // The catch below rewraps this exception, so a rejected name reaches the
                    // caller as an exception rather than as false.
                    throw new Exception(theMessage);
                }
            }
            catch (Exception ex)
            {
                blnUpdated = false;
                throw new Exception(ex.Message.ToString());
            }
            return blnUpdated;
        }

        /// <summary>
        /// Method to update existing stream collection of webservice
        /// </summary>
        /// <param name="objWebservice"></param>
        /// <param name="strName"></param>
        /// <param name="strURL"></param>
        /// <param name="strWSDL"></param>
        /// <param name="strUserName"></param>
        /// <param name="strPassword"></param>
        /// <param name="strDomain"></param>
        /// <param name="isSpecifiedAccount"></param>
        /// <returns></returns>
        public bool UpdateWebServiceFileStream(IThirdPartyWebservice objWebservice, string strName, string strURL, string strWSDL, string strUserName, string strPassword, string strDomain, bool isSpecifiedAccount)
        {
            string theMessage = null;
            bool blnUpdated = false;

            try
            {
                // Uses the same duplicate rule as UpdateWebService: a single existing match, such
                // as the entry itself, is allowed.
                blnUpdated = IsNameAllowed(strName, out theMessage);

                if (blnUpdated)
                {
                    // The credentials are assigned only after the file write succeeds. They are
                    // XmlIgnore, so they do not survive serialization.
                    // The text is parsed before the stored file is touched, so text that is not
                    // well-formed leaves the existing file as it was.
                    XmlDocument objNewWSDLDoc = new XmlDocument();
                    objNewWSDLDoc.XmlResolver = null;
                    // LoadXml parses strWSDL as text, whereas UpdateWebService loads from a path.
                    objNewWSDLDoc.LoadXml(strWSDL);
                    if (SaveWSDLStream(strWSDL, objWebservice.FileName))
                    {
                        objWebservice.Name = strName;
                        objWebservice.URL = strURL;
                        objWebservice.UserName = strUserName;
                        objWebservice.Password = strPassword;
                        objWebservice.Domain = strDomain;
                        objWebservice.IsSpecifiedAccount = isSpecifiedAccount;
                        blnUpdated = true;
                    }
                }
                else
                {
                    blnUpdated = false;
                    throw new Exception(theMessage);
                }
            }
            catch (Exception ex)
            {
                blnUpdated = false;
                throw new Exception(ex.Message.ToString());
            }
            return blnUpdated;
        }

        public IThirdPartyWebservice GetWebserviceByPseudoName(string pstrWebserviceName)
        {
            return lstWebservices.GetWebserviceByPseudoName(pstrWebserviceName);
        }

        public IThirdPartyWebservice GetWebserviceByFileName(string pstrWebserviceFileName)
        {
            return lstWebservices.GetWebserviceByFileName(pstrWebserviceFileName);
        }

        /// <summary>
        /// Indicates True if the WebserviceName is allowed - Validity check
        /// </summary>
        /// <param name="pstrWebserviceName"></param>
        /// <returns></returns>
        public bool IsWebserviceWithValidName(string pstrWebserviceName, out string theMessage)
        {
            return lstWebservices.IsWebserviceWithValidName(pstrWebserviceName, out theMessage);
        }

        /// <summary>
        /// Indicates True if the Name for WebService is allowed - Duplicity check.
        /// </summary>
        /// <param name="pstrWebserviceName"></param>
        /// <returns></returns>
        public bool IsNameAllowed(string pstrWebserviceName, out string theMessage)
        {
            return lstWebservices.IsNameAllowed(pstrWebserviceName, out theMessage);
        }

        /// <summary>
        /// Returns true when no entry owns theFileName, so an unknown file counts as changed.
        /// </summary>
        public bool IsWSDLChanged(string theWSDL, string theFileName)
        {
            IThirdPartyWebservice objWebservice = GetWebserviceByFileName(theFileName);
            bool blnDirty = true;
            if (objWebservice != null)
            {
                XmlDocument wsdlXMLDoc = new XmlDocument();
                wsdlXMLDoc.XmlResolver = null;
                wsdlXMLDoc.LoadXml(theWSDL);
                // Stored files have their declaration stripped when saved, so the incoming text
                // loses its declaration too. Otherwise text that starts with a declaration could
                // never equal the stored file.
                if (wsdlXMLDoc.FirstChild.NodeType == XmlNodeType.XmlDeclaration)
                {
                    wsdlXMLDoc.RemoveChild(wsdlXMLDoc.FirstChild);
                }

                // Reads the stored copy from WSDLFilesDirectory. A missing file throws from
                // File.ReadAllText.
                string existingStreamFileContent = File.ReadAllText(Path.Combine(this.WSDLFilesDirectory, objWebservice.FileName));
                XmlDocument existingStreamFileXMLDoc = new XmlDocument();
                existingStreamFileXMLDoc.XmlResolver = null;
                existingStreamFileXMLDoc.LoadXml(existingStreamFileContent);
                existingStreamFileXMLDoc.PreserveWhitespace = true;

                // The comparison is an exact string match of OuterXml, so a different attribute
                // order or namespace prefix counts as a change.
                if (existingStreamFileXMLDoc.OuterXml.Equals(wsdlXMLDoc.OuterXml))
                {
                    blnDirty = false;
                }
            }
            return blnDirty;
        }

        /// <summary>
        /// Copies WSDL from the source path to the expected WSDL files directory.
        /// </summary>
        /// <param name="filePath">Source path</param>
        /// <param name="strWSDLFileName">Expected File name when copied</param>
        /// <returns>True if successful, throws Exception if fails</returns>
        private bool SaveWSDL(string filePath, string strWSDLFileName)
        {
            bool blnSaveSuccess = false;
            try
            {
                // Overwrite is true, so an existing file of that name is replaced, as the update
                // path needs.
                string strExpectedFilePath = Path.Combine(this.WSDLFilesDirectory, strWSDLFileName);
                // File.Copy reads filePath, so it has to be a file-system path rather than an HTTP
                // address.
                File.Copy(filePath, strExpectedFilePath, true);
                // Runs after the copy, so a source that is not well-formed XML throws here with
                // the copied file already written.
                RemoveXmlDeclaration(strExpectedFilePath);
                blnSaveSuccess = true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message.ToString());
            }
            return blnSaveSuccess;
        }

        private bool SaveWSDLStream(string strWSDL, string strWSDLFileName)
        {
            bool blnSaveSuccess = false;
            FileStream objFileStream = null;
            StreamWriter objStreamWriter = null;
            try
            {
                string strExpectedFilePath = Path.Combine(this.WSDLFilesDirectory, strWSDLFileName);
                // File.Create creates or truncates the target and is closed at once, so the
                // StreamWriter below writes into an empty file using its default UTF-8 encoding.
                objFileStream = File.Create(strExpectedFilePath);
                objFileStream.Close();
                objStreamWriter = new StreamWriter(@strExpectedFilePath);
                objStreamWriter.Write(strWSDL);
                objStreamWriter.Close();
                RemoveXmlDeclaration(strExpectedFilePath);
                blnSaveSuccess = true; ;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message.ToString());
            }
            finally
            {
                // These calls matter when an exception skipped the Close calls in the try block.
                // Closing a stream that is already closed has no further effect.
                if (objFileStream != null)
                {
                    objFileStream.Close();
                }
                if (objStreamWriter != null)
                {
                    objStreamWriter.Close();
                }
            }
            return blnSaveSuccess;
        }

        /// <summary>
        /// removes XML declaration if it exists
        /// </summary>
        /// <param name="pstrFilePath"></param>
        private void RemoveXmlDeclaration(string pstrFilePath)
        {
            // Rewrites the file only when its first node is a declaration; otherwise the file is
            // left as written. Text that is not well-formed throws XmlException from Load.
            XmlDocument objXmlDocument = new XmlDocument();
            objXmlDocument.XmlResolver = null;
            objXmlDocument.Load(pstrFilePath);
            if (objXmlDocument.FirstChild.NodeType == (XmlNodeType.XmlDeclaration))
            {
                objXmlDocument.RemoveChild(objXmlDocument.FirstChild);
                // Writes the document back over the same path without the declaration.
                objXmlDocument.Save(pstrFilePath);
            }
        }

        #endregion
    }
}
