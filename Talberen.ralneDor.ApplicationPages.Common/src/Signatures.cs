using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages.Common
{
    /// <summary>
    /// Checks the enveloped signature of a licence activation file against the product's key,
    /// read from the existing key container "AthenaKeyContainer". Where that container is not
    /// installed no key is made: the file is refused.
    /// </summary>
    public static class Signatures
    {
        public static bool VerifySignXML(Stream pobjXml)
        {
            try
            {
                pobjXml.Position = 0;
                XmlDocument xmlDocument = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
                xmlDocument.Load(pobjXml);
                XmlNodeList signatures = xmlDocument.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
                if (signatures.Count != 1)
                    return false;
                CspParameters cspParams = new CspParameters(1) { KeyContainerName = "AthenaKeyContainer", KeyNumber = 2, Flags = CspProviderFlags.UseExistingKey | CspProviderFlags.UseMachineKeyStore };
                using (RSACryptoServiceProvider key = new RSACryptoServiceProvider(cspParams))
                {
                    SignedXml signedXml = new SignedXml(xmlDocument);
                    signedXml.LoadXml((XmlElement)signatures[0]);
                    return signedXml.CheckSignature(key);
                }
            }
            catch (Exception ex) when (ex is CryptographicException || ex is XmlException)
            {
                Logger.Error("Licence file signature not verified.", ex);
                return false;
            }
        }
    }
}
