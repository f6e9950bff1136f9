/*
 * Signs an XML file in place and later checks it against that signature, using one RSA key pair
 * kept in a named CSP key container. Add loads the file, computes an enveloped signature over the
 * whole document, strips the SignatureValue and appends the remaining Signature element to the
 * root before rewriting the file. Verify takes that element out again, recomputes the signature
 * the same way with the same container key, and compares the two results. Both methods log
 * exceptions and return false instead of throwing.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;

namespace Talberen.Common.SapConnectorApi.AutoLogon
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public class XmlSignature
    {
        #region METHODS(Public)
        /// <summary>
        /// Returns true only when the file exists and was loaded, signed and rewritten without an
        /// exception; a missing file returns false without logging anything.
        /// </summary>
        public static bool Add(string pstrFilename)
        {
            bool bRet = false;

            if (File.Exists(pstrFilename))
            {
                try
                {
                    // Load our XML document
                    XmlDocument docXml = new XmlDocument();
                    // With no resolver, DTDs or entities referenced by the file are not fetched
                    // while it loads.
                    docXml.XmlResolver = null;
                    docXml.Load(pstrFilename);

                    // Setup the cryptography service provider
                    CspParameters spParms = new CspParameters(1);
                    // The named container keeps the key pair between calls, so Verify opens the
                    // same key that signed; a container that does not exist yet gets a new key
                    // pair.
                    spParms.KeyContainerName = "AutologonKeyContainer";
                    spParms.KeyNumber = (int)KeyNumber.Exchange;
                    spParms.Flags = CspProviderFlags.NoFlags;
                    RSACryptoServiceProvider rdKey = null;

                    try
                    {
                        rdKey = new RSACryptoServiceProvider(spParms);
                    }
                    catch (Exception ex)
                    {
                        Logging.TalberenLogger.Instance.LogError("Exception occure while trying to sign xml file - " + pstrFilename, ex);
                        // If opening the container in the user key store throws, the error is
                        // logged and the machine key store is tried; a second failure reaches the
                        // outer catch and the method returns false.
                        spParms.Flags = CspProviderFlags.UseMachineKeyStore;
                        rdKey = new RSACryptoServiceProvider(spParms);
                    }

                    // Create the signed xml object
                    SignedXml sxXml = new SignedXml(docXml);
                    sxXml.SigningKey = rdKey;
                    sxXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;

                    // Create the reference
                    Reference refXml = new Reference(String.Empty);
                    // An empty reference URI covers the whole document, and the enveloped
                    // transform leaves any Signature element out of the digest.
                    refXml.AddTransform(new XmlDsigEnvelopedSignatureTransform(false));
                    sxXml.AddReference(refXml);

                    // Compute the signature
                    sxXml.ComputeSignature();

                    // Get the signature
                    XmlElement eElem = sxXml.GetXml();
                    // Dropping SignatureValue leaves SignedInfo, with its DigestValue, as the
                    // first child of the written element, which is the child Verify compares.
                    eElem.RemoveChild(eElem.GetElementsByTagName("SignatureValue")[0]);

                    // Append the hash
                    docXml.DocumentElement.AppendChild(eElem);

                    // Save to text
                    XmlTextWriter xtwWriter = new XmlTextWriter(pstrFilename, Encoding.Unicode);
                    xtwWriter.Formatting = Formatting.Indented;

                    try
                    {
                        docXml.WriteTo(xtwWriter);
                    }
                    finally
                    {
                        // Flush and Close run even if WriteTo throws, so the file is released
                        // before the outer catch logs the error.
                        xtwWriter.Flush();
                        xtwWriter.Close();
                    }

                    bRet = true;
                }
                catch (Exception exc)
                {
                    Logging.TalberenLogger.Instance.LogError("Error in signing the file: " + exc.Message);
                    Logging.TalberenLogger.Instance.LogError(exc.StackTrace);
                }

                if (bRet)
                {
                    Logging.TalberenLogger.Instance.LogInformation("Successfully Signed the file: " + pstrFilename);
                }
            }
            return bRet;
        }

        public static bool Verify(string pstrFilename)
        {
            bool bRet = false;

            if (File.Exists(pstrFilename))
            {
                try
                {
                    // Load the document
                    XmlDocument docXml = new XmlDocument();
                    docXml.XmlResolver = null;
                    docXml.Load(pstrFilename);

                    // The indexer yields null when no Signature element exists, which the next
                    // check turns into a logged false result.
                    XmlNode xnSignature = docXml.GetElementsByTagName("Signature")[0];

                    if (xnSignature != null)
                    {
                        // Remove it from the document
                        docXml.DocumentElement.RemoveChild(xnSignature);

                        // Setup the cryptography service provider
                        CspParameters spParms = new CspParameters(1);
                        spParms.KeyContainerName = "AutologonKeyContainer";
                        spParms.KeyNumber = (int)KeyNumber.Exchange;
                        spParms.Flags = CspProviderFlags.NoFlags;
                        RSACryptoServiceProvider rdKey = null;

                        try
                        {
                            rdKey = new RSACryptoServiceProvider(spParms);
                        }
                        catch (Exception ex)
                        {
                            Logging.TalberenLogger.Instance.LogError("Exception occure while trying to verify signed xml file - " + pstrFilename, ex);
                            spParms.Flags = CspProviderFlags.UseMachineKeyStore;
                            rdKey = new RSACryptoServiceProvider(spParms);
                        }

                        // Create the signed xml object
                        SignedXml sxXml = new SignedXml(docXml);
                        sxXml.SigningKey = rdKey;
                        sxXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;

                        // Create the reference
                        Reference refXml = new Reference(String.Empty);
                        refXml.AddTransform(new XmlDsigEnvelopedSignatureTransform(false));
                        sxXml.AddReference(refXml);

                        // Compute the signature
                        sxXml.ComputeSignature();

                        // Get the signature
                        XmlElement eElem = sxXml.GetXml();
                        // SignedInfo carries text only in its DigestValue, so this compares the
                        // stored and recomputed digests; any changed element text in the document
                        // gives a different digest and false.
                        if (xnSignature.FirstChild.InnerText.Equals(eElem.FirstChild.InnerText))
                        {
                            Logging.TalberenLogger.Instance.LogInformation("Signatures are verified successfully for the file: " + pstrFilename);
                            bRet = true;
                        }
                        else
                        {
                            Logging.TalberenLogger.Instance.LogInformation("Original signature does not match with new signature for the file: " + pstrFilename);
                        }
                    }
                    else
                    {
                        Logging.TalberenLogger.Instance.LogInformation("Error on Verify Signature. File doesn't contains Signatures : " + pstrFilename);
                    }
                }
                catch (Exception exc)
                {
                    Logging.TalberenLogger.Instance.LogError("Exception during verifing signature: " + exc.Message);
                    Logging.TalberenLogger.Instance.LogError(exc.StackTrace);
                }
            }

            return bRet;
        }
        #endregion
    }
}
