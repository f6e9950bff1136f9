namespace Talberen.Core.ClientData.Signature
{
    /// <summary>
    /// This class is used for verifing and signining the file with RSA Algorithum and CspParameters
    /// </summary>
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Security.Cryptography.Xml;
    using System.Text;
    using System.Xml;
    using Microsoft.Extensions.Logging;
    using Talberen.Common.Logging;

    /// <summary>
    /// Sign and verify must use the same container name, key number and provider type, otherwise
    /// verification runs against a different key and always fails.
    /// </summary>
    public sealed class ValidateSignature
    {
        /// <summary>
        /// Prevents a default instance of the <see cref="ValidateSignature"/> class from being created.
        /// This class is used for verifing and signining the file with RSA Algorithum and CspParameters.
        /// </summary>
        private ValidateSignature()
        {
        }

        /// <summary>
        /// Siging the xml file the RSA Algorithum and the CspParameters.
        /// </summary>
        /// <param name="pstrQueryFilePath">Query File Path.</param>
        /// <returns>True if XML is signed or false.</returns>
        public static bool SigningXML(string pstrQueryFilePath)
        {
            // A missing file is logged and reported as false; nothing is created.
            if (!File.Exists(pstrQueryFilePath))
            {
                TalberenLogger.Instance.LogDebug("File does not exists :" + pstrQueryFilePath);
                return false;
            }

            RSACryptoServiceProvider key = null;
            try
            {
                XmlDocument xmlDocument = new XmlDocument();

                // Load an XML file into the XmlDocument object.
                xmlDocument.Load(pstrQueryFilePath);

                // Create a new CspParameters object to specify
                // a key container.
                CspParameters cspParams = new CspParameters(1);
                cspParams.KeyContainerName = "AthenaKeyContainer";
                cspParams.KeyNumber = 2;

                // Use the user-level container.
                cspParams.Flags = CspProviderFlags.NoFlags;

                try
                {
                    // The user-level key container is tried first. If the machine-level retry
                    // below also throws, the outer catch returns false.
                    key = new RSACryptoServiceProvider(cspParams);
                }
                catch (Exception ex)
                {
                    TalberenLogger
                        .Instance
                        .LogError("Exception occurred while trying to sign in xml file :" + pstrQueryFilePath, ex);

                    // If failed because of UAC-permissions, retry with the machine-level container
                    // More information : http://go.microsoft.com/fwlink/?LinkID=24099
                    cspParams.Flags = CspProviderFlags.UseMachineKeyStore;
                    key = new RSACryptoServiceProvider(cspParams);
                }

                // Create a new SignedXml object.
                SignedXml signedXml = new SignedXml(xmlDocument);

                // Add the key to the SignedXml document.
                signedXml.SigningKey = key;
                // Both methods must use the same canonicalization and reference settings, because
                // verification recomputes the signature and compares the text.
                signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigCanonicalizationUrl;

                // Create a reference to be signed.
                Reference reference = new Reference();
                // An empty Uri references the whole document, and the enveloped transform leaves
                // the Signature element itself out of the digest.
                reference.Uri = String.Empty;

                // Add an enveloped transformation to the reference.
                XmlDsigEnvelopedSignatureTransform env =
                    new XmlDsigEnvelopedSignatureTransform();
                reference.AddTransform(env);

                // Add the reference to the SignedXml object.
                signedXml.AddReference(reference);

                // Compute the signature.
                signedXml.ComputeSignature();

                // Get the XML representation of the signature and save
                // it to an XmlElement object.
                XmlElement xmlDigitalSignature = signedXml.GetXml();
                // The stored Signature element carries no SignatureValue, so the file keeps
                // SignedInfo and the key info only.
                xmlDigitalSignature.RemoveChild(
                    xmlDigitalSignature.GetElementsByTagName("SignatureValue")[0]);

                // Append the element to the XML document.
                xmlDocument.DocumentElement.AppendChild(xmlDigitalSignature);

                // Overwrites the source file in place, encoded as UTF-16 and indented. If writing
                // fails after this opens, the original content is already gone.
                using (var xmltr = new XmlTextWriter(pstrQueryFilePath, Encoding.Unicode))
                {
                    xmltr.Formatting = Formatting.Indented;
                    try
                    {
                        xmlDocument.WriteTo(xmltr);
                    }
                    finally
                    {
                        xmltr.Flush();
                    }
                }
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogError("Error in signing the file: " + ex.Message);
                TalberenLogger.Instance.LogError(ex.StackTrace);
                return false;
            }
            finally
            {
                // The key is released on success and on failure. The success log below runs only
                // when no exception was caught.
                if (key != null)
                {
                    key.Dispose();
                }
            }

            TalberenLogger.Instance.LogInformation("Successfully Signed the file: " + pstrQueryFilePath);
            return true;
        }

        /// <summary>
        /// The VerifyingSignXML for Verifing with RSA Algorithum and CspParametrs.
        /// </summary>
        /// <param name="pstrQueryFilePath">Query file is nothing but TestCase File.</param>
        /// <returns>True if file is successfully verified the signature.</returns>
        public static bool VerifySignXML(string pstrQueryFilePath)
        {
            RSACryptoServiceProvider key = null;

            if (!File.Exists(pstrQueryFilePath))
            {
                TalberenLogger.Instance.LogInformation("File does not exist." + "");
                return false;
            }

            try
            {
                XmlDocument xmlDocument = new XmlDocument();

                // Load an XML file into the XmlDocument object.
                xmlDocument.Load(pstrQueryFilePath);

                // Returns null when the document has no Signature element, which leads to the
                // false result at the end.
                XmlNode node = xmlDocument.GetElementsByTagName("Signature")[0];

                if (node != null)
                {
                    // Throws if Signature is not a direct child of the root element, and the catch
                    // turns that into false.
                    xmlDocument.DocumentElement.RemoveChild(node);

                    // Create a new CspParameters object to specify
                    // a key container.
                    CspParameters cspParams = new CspParameters(1);
                    cspParams.KeyContainerName = "AthenaKeyContainer";
                    cspParams.KeyNumber = 2;

                    // Use the user-level container.
                    cspParams.Flags = CspProviderFlags.NoFlags;
                    try
                    {
                        key = new RSACryptoServiceProvider(cspParams);
                    }
                    catch (Exception ex)
                    {
                        TalberenLogger
                            .Instance
                            .LogError("Exception occure while trying to verify signed xml file - " + pstrQueryFilePath, ex);

                        cspParams.Flags = CspProviderFlags.UseMachineKeyStore;
                        key = new RSACryptoServiceProvider(cspParams);
                    }

                    // Create a new SignedXml object.
                    SignedXml signedXml = new SignedXml(xmlDocument);

                    //// Add the key to the SignedXml document.
                    signedXml.SigningKey = key;
                    signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigCanonicalizationUrl;

                    //// Create a reference to be signed.
                    Reference reference = new Reference();
                    reference.Uri = String.Empty;

                    // Add an enveloped transformation to the reference.
                    XmlDsigEnvelopedSignatureTransform env =
                        new XmlDsigEnvelopedSignatureTransform();
                    reference.AddTransform(env);

                    //// Add the reference to the SignedXml object.
                    signedXml.AddReference(reference);

                    ////  Compute the signature.
                    signedXml.ComputeSignature();

                    //// Get the XML representation of the signature and save
                    //// it to an XmlElement object.
                    XmlElement xmlDigitalSignature = signedXml.GetXml();

                    // Compares the inner text of the first child, which is SignedInfo, of the
                    // stored and recomputed signatures. A match means the digest of the document
                    // without its signature is unchanged.
                    if (node.FirstChild.InnerText.Equals(xmlDigitalSignature.FirstChild.InnerText))
                    {
                        TalberenLogger.Instance.LogInformation("Signatures are verified successfully for the file: " + pstrQueryFilePath);
                        return true;
                    }

                    TalberenLogger.Instance.LogInformation("Signature verification failed for the file: " + pstrQueryFilePath);
                    return false;
                }

                TalberenLogger.Instance.LogInformation("Error on Verify Signature. File doesn't contains Signatures : " + pstrQueryFilePath);
                return false;
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogError("Exception during verifing signature: " + ex.Message);
                TalberenLogger.Instance.LogError(ex.StackTrace);
                return false;
            }
            finally
            {
                if (key != null)
                {
                    key.Dispose();
                }
            }
        }
    }
}
