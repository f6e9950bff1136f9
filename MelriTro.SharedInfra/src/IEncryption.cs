/*
 * Declares string encryption and decryption with a caller-supplied key, plus an XML pass that
 * applies one EncryptionOperation to a list of field names, using a namespace manager and a key.
 */
using MelriTro.SharedInfra.Enums;
using System.Collections.Generic;
using System.Xml;

namespace MelriTro.SharedInfra
{
    /// <summary>
    /// This interface class is used to apply for encryption and decryption.
    /// </summary>
    public interface IEncryption
    {
        string EncryptString(string pstrInput, string encryptKey);
        string DecryptString(string pstrInputText, string decryptKey);

         XmlDocument InternalProcessData(XmlDocument theInputXml, XmlNamespaceManager theNameSpaceManager,
                                                     List<string> theFields, EncryptionOperation theOperation,
                                                     bool addEncAttribute,string key);
    }
}
