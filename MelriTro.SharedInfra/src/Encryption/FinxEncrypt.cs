/*
 * Applies AES encryption or decryption, through EncryptionHandler_AES, to the parts of an XML
 * document chosen by XPath. The string methods forward directly to that handler, and
 * InternalProcessData calls them on the inner text of every node matched by each XPath in
 * theFields. The document is changed in place, and the same reference is returned. A separate
 * class holds a static key string that this code never reads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security;
using System.Xml;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Encryption;

namespace MelriTro.SharedInfra.Encryption
{
    public class FinxEncrypt : IEncryption
    {
        /// <summary>
        /// The AES handler falls back to the Rijndael and DES paths, so this can also recover
        /// values those paths wrote.
        /// </summary>
        public string DecryptString(string pstrInputText, string decryptKey)
        {
            string functionReturnValue = string.Empty;
            functionReturnValue = EncryptionHandler_AES.DecryptString(pstrInputText, decryptKey);
            return functionReturnValue;
        }

        public string EncryptString(string pstrInput, string encryptKey)
        {
            return EncryptionHandler_AES.EncryptString(pstrInput, encryptKey);
        }

        /// <summary>
        /// When the document or the namespace manager is null, or theFields is null or empty,
        /// theInputXml comes back unchanged; a null document returns null.
        /// </summary>
        public XmlDocument InternalProcessData(XmlDocument theInputXml, XmlNamespaceManager theNameSpaceManager, List<string> theFields, EncryptionOperation theOperation, bool addEncAttribute, string key)
        {
            XmlDocument processedXml = theInputXml;
            if (processedXml != null)
            {
                if (theNameSpaceManager != null)
                {
                    if (theFields != null && theFields.Count > 0)
                    {
                        // XPaths run in list order against the already changed document, so a node
                        // matched twice is transformed twice, for example encrypted and then
                        // encrypted again.
                        foreach (string theFieldXpath in theFields)
                        {
                            XmlNodeList nodes = processedXml.SelectNodes(theFieldXpath, theNameSpaceManager);
                            if (nodes != null)
                            {
                                if (nodes.Count > 0)
                                {
                                    switch (theOperation)
                                    {
                                        // Every operation value other than Encrypt reaches this
                                        // branch through default, so it decrypts.
                                        case EncryptionOperation.Decrypt:
                                        default:
                                            foreach (XmlNode documentNode in nodes)
                                            {
                                                // Setting InnerText replaces all child nodes with a
                                                // single text node, and a handler failure writes the
                                                // exception message into the node.
                                                documentNode.InnerText = this.DecryptString(documentNode.InnerText, key);
                                            }
                                            break;

                                        case EncryptionOperation.Encrypt:
                                            foreach (XmlNode documentNode in nodes)
                                            {
                                                documentNode.InnerText = this.EncryptString(documentNode.InnerText, key);
                                                // The enc="true" attribute is added only when
                                                // missing, and decryption never removes it.
                                                // Attributes is null for non-element nodes, such as
                                                // a selected attribute, so this step needs elements.
                                                if (addEncAttribute)
                                                {
                                                    XmlAttribute xmlAtt = documentNode.Attributes["enc"];
                                                    if (xmlAtt == null)
                                                    {
                                                        xmlAtt = documentNode.OwnerDocument.CreateAttribute("enc");
                                                        xmlAtt.Value = "true";
                                                        documentNode.Attributes.Append(xmlAtt);
                                                    }
                                                }
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return processedXml;
        }
    }
}

namespace MelriTro.SharedInfra.Constant
{
    /// <summary>
    /// The key is a static field that can be reassigned at runtime; the methods above take their
    /// key as a parameter instead.
    /// </summary>
    public class EncryptionContants
    {
        public static string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";
    }
}
