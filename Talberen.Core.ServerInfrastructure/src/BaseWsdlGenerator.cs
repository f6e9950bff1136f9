/*
 * Builds XML Schema fragments as XElement trees in the XMLSchema namespace, for use in a WSDL
 * types section. The credential-related methods read SSOType and, for EpLogon, EpLogonUsing from
 * WsdlProps. The Windows-credential pair builds output only for WindowsSSO or EpLogon with SPNego,
 * and the SAP-credential methods only for NonSSO, EpLogon with Credentials, or SiteMinder;
 * otherwise they return null. WsdlProps must be set before any of these methods is called. Type
 * references such as "s:string" and "tns:Input" are plain attribute strings, so the document that
 * receives these fragments must declare the "s" and "tns" prefixes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;
using Talberen.Common.SapConnectorApi;
using Talberen.Core.ClientData;

namespace Talberen.Core.ServerInfrastructure
{
    /// <summary>
    /// Holds no state besides WsdlProps and the schema namespace, and each generator method builds
    /// new XElement objects on every call, so repeated calls never share nodes.
    /// </summary>
    public class BaseWsdlGenerator
    {
        /// <summary>
        /// Wsdl Properties
        /// </summary>
        public XDocument WsdlProps { get; set; }

        /// <summary>
        /// XNamespace reference
        /// </summary>
        public readonly XNamespace xmlnamespace = "http://www.w3.org/2001/XMLSchema";


        /// <summary>
        /// Get Windows Creds Structure.
        /// </summary>
        /// <returns></returns>
        protected XElement GetWindowsCredsStructure()
        {
            TalberenLogger.Instance.LogDebug("GetWindowsCredsStructure called.");

            // Null is the result when the SSO check fails; LINQ to XML skips null content, so a
            // caller can pass the result straight into an XElement constructor without checking
            // it.
            XElement xelementWindowsCredsStructure = null;

            // Uses the same check as GetWindowsCredsElement, so both methods produce output
            // together or both return null.
            if (IsWindowsSSO())
            {
                TalberenLogger.Instance.LogDebug("Wsdl props have SSO cert and SSO Integrated logon.");
                // The type is named "WindowsCreds" because the element built by
                // GetWindowsCredsElement refers to it as "tns:WindowsCreds". Both of its fields
                // have minOccurs 1, so a request must supply a user name and a password.
                xelementWindowsCredsStructure = new XElement(xmlnamespace + "complexType",
                                       new XAttribute("name", "WindowsCreds"),
                                           new XElement(xmlnamespace + "sequence",
                                                new XElement(xmlnamespace + "element",
                                                                new XAttribute("minOccurs", "1"),
                                                                new XAttribute("maxOccurs", "1"),
                                                                new XAttribute("name", "WindowsUserName"),
                                                                new XAttribute("type", "s:string")),
                                                new XElement(xmlnamespace + "element",
                                                                new XAttribute("minOccurs", "1"),
                                                                new XAttribute("maxOccurs", "1"),
                                                                new XAttribute("name", "WindowsPassword"),
                                                                new XAttribute("type", "s:string"))));

            }

            // When the check fails, the interpolated null prints as an empty string, so this logs
            // the label with nothing after it.
            TalberenLogger.Instance.LogDebug($"Windows Creds Structure: {xelementWindowsCredsStructure}");

            return xelementWindowsCredsStructure;

        }

        /// <summary>
        /// Validate Is Windows SSO and SSOIntegratedLogon
        /// </summary>
        /// <returns></returns>
        private Boolean IsWindowsSSO()
        {
            // Example: SSOType WindowsSSO gives true without reading EpLogonUsing; SSOType EpLogon
            // with EpLogonUsing SPNego gives true; EpLogon with Credentials gives false. A null
            // WsdlProps or a document without a root throws NullReferenceException here.
            return WsdlProps.Root.GetValueOfElement<Ssotype>("SSOType") == Ssotype.WindowsSSO
                                          || (WsdlProps.Root.GetValueOfElement<Ssotype>("SSOType") == Ssotype.EpLogon
                                          && WsdlProps.Root.GetValueOfElement<EPLogonUsing>("EpLogonUsing") == EPLogonUsing.SPNego);


        }

        /// <summary>
        /// Get Windows Creds Element.
        /// </summary>
        /// <returns></returns>
        protected XElement GetWindowsCredsElement()
        {
            TalberenLogger.Instance.LogDebug("GetWindowsCredsElement called.");

            XElement xelementWindowsCreds = null;

            // When this is false, the method returns the null set above and logs nothing further.
            if (IsWindowsSSO())
            {
                TalberenLogger.Instance.LogDebug("Wsdl props have SSO cert and SSO Integrated logon.");

                // This element only declares a reference to the WindowsCreds type, so the schema
                // also needs the complexType from GetWindowsCredsStructure, or the
                // "tns:WindowsCreds" reference stays unresolved.
                xelementWindowsCreds = new XElement(xmlnamespace + "element",
                                           new XAttribute("minOccurs", "1"),
                                           new XAttribute("maxOccurs", "1"),
                                           new XAttribute("name", "WindowsCredentials"),
                                           new XAttribute("type", "tns:WindowsCreds"));

                TalberenLogger.Instance.LogDebug($"Windows Creds XElements: {xelementWindowsCreds}");


            }

            return xelementWindowsCreds;

        }

        /// <summary>
        /// Runs no SSO check and always returns a one-item list holding the LanguageDetails complex
        /// type. RunWithSAPCreds refers to this type as "tns:LanguageDetails" when generatelanguage
        /// is true, so callers that request the language element also need this type.
        /// </summary>
        protected List<XElement> GenerateSapLanguageElement()
        {
            var elements = new List<XElement>();

            var xeSAPLanguage = new XElement(xmlnamespace + "complexType",
                                    new XAttribute("name", "LanguageDetails"),
                                            new XElement(xmlnamespace + "sequence",
                                                new XElement(xmlnamespace + "element",
                                                        new XAttribute("minOccurs", "1"),
                                                        new XAttribute("maxOccurs", "1"),
                                                        new XAttribute("name", "SAPLanguage"),
                                                        new XAttribute("type", "s:string"))));
            elements.Add(xeSAPLanguage);

            return elements;
        }
        /// <summary>
        /// Get BulkRunWithSapCredsTypes
        /// </summary>
        /// <param name="validationXelement"></param>
        /// <param name="Async"></param>
        /// <returns></returns>
        protected List<XElement> GetBulkRunWithSapCredsTypes(XElement validationXelement, bool Async, bool generatelanguage = true)
        {
            // When the SSO check passes, returns exactly two elements: the BulkRunWithSAPCreds
            // request and its response. The request refers to "tns:SAPCreds", which is defined by
            // GetRunWithSapCredsTypes and not here. Its parameters do not change the output.
            TalberenLogger.Instance.LogDebug("GetBulkRunWithSapCredsTypes called.");

            // Stays null when ValidateNonSSOType is false, so callers must handle a null list
            // rather than an empty one.
            List<XElement> elements = null;

            if (ValidateNonSSOType())
            {
                TalberenLogger.Instance.LogDebug("SSoIntegratedLogon not set.");

                elements = new List<XElement>();

                #region "BulkRunWithSAPCreds"
                // The request sequence is RunParameter (BulkInput) followed by SAPCredentials, and
                // both are required because minOccurs is 1.
                elements.Add(new XElement(xmlnamespace + "element",
                        new XAttribute("name", "BulkRunWithSAPCreds"),
                             new XElement(xmlnamespace + "complexType",
                                 new XElement(xmlnamespace + "sequence",
                                     new XElement(xmlnamespace + "element",
                                          new XAttribute("minOccurs", "1"),
                                          new XAttribute("maxOccurs", "1"),
                                          new XAttribute("name", "RunParameter"),
                                          new XAttribute("type", "tns:BulkInput")),
                                      new XElement(xmlnamespace + "element",
                                          new XAttribute("minOccurs", "1"),
                                          new XAttribute("maxOccurs", "1"),
                                          new XAttribute("name", "SAPCredentials"),
                                          new XAttribute("type", "tns:SAPCreds"))))));

                #endregion

                #region "BulkRunWithSAPCredsResponse"

                // The response carries a single required RunResult of type BulkOutput.
                elements.Add(new XElement(xmlnamespace + "element",
                       new XAttribute("name", "BulkRunWithSAPCredsResponse"),
                            new XElement(xmlnamespace + "complexType",
                                new XElement(xmlnamespace + "sequence",
                                    new XElement(xmlnamespace + "element",
                                         new XAttribute("minOccurs", "1"),
                                         new XAttribute("maxOccurs", "1"),
                                         new XAttribute("name", "RunResult"),
                                         new XAttribute("type", "tns:BulkOutput"))))));

                #endregion

                TalberenLogger.Instance.LogDebug("List of Creds XElements.");

                // Logs each built element separately, so the debug log shows the full XML of the
                // request and of the response.
                foreach (var element in elements)
                {
                    TalberenLogger.Instance.LogDebug($"Element: {element}");
                }

            }

            return elements;

        }


        /// <summary>
        /// Get RunWithSapCredsTypes
        /// </summary>
        /// <returns></returns>
        protected List<XElement> GetRunWithSapCredsTypes(XElement validationXelement, bool Async, bool generatelanguage = true)
        {
            // When the SSO check passes, returns the RunWithSAPCreds request, the SAPCreds complex
            // type and the response, plus two async elements when Async is true. Returns null
            // otherwise.
            TalberenLogger.Instance.LogDebug("GetRunWithSapCredsTypes called.");

            List<XElement> elements = null;

            if (ValidateNonSSOType())
            {
                TalberenLogger.Instance.LogDebug("SSoIntegratedLogon not set.");

                elements = new List<XElement>();

                #region "RunWithSAPCreds"
                // The sequence order is RunParameter, SAPCredentials, then the optional
                // LanguageData and validationXelement. LINQ to XML drops null content, so with
                // generatelanguage false and a null validationXelement the sequence holds only the
                // two required elements.
                elements.Add(new XElement(xmlnamespace + "element",
                        new XAttribute("name", "RunWithSAPCreds"),
                             new XElement(xmlnamespace + "complexType",
                                 new XElement(xmlnamespace + "sequence",
                                     new XElement(xmlnamespace + "element",
                                          new XAttribute("minOccurs", "1"),
                                          new XAttribute("maxOccurs", "1"),
                                          new XAttribute("name", "RunParameter"),
                                          new XAttribute("type", "tns:Input")),
                                      new XElement(xmlnamespace + "element",
                                          new XAttribute("minOccurs", "1"),
                                          new XAttribute("maxOccurs", "1"),
                                          new XAttribute("name", "SAPCredentials"),
                                          new XAttribute("type", "tns:SAPCreds")),
                                      (generatelanguage==false)?null:new XElement(xmlnamespace + "element",
                                          new XAttribute("minOccurs", "1"),
                                          new XAttribute("maxOccurs", "1"),
                                          new XAttribute("name", "LanguageData"),
                                          new XAttribute("type", "tns:LanguageDetails")),
                                      validationXelement))));


                // SAPCreds is defined only here, and the bulk variant also refers to it, so a
                // schema that uses the bulk types must include this list as well.
                elements.Add(new XElement(xmlnamespace + "complexType",
                                       new XAttribute("name", "SAPCreds"),
                                           new XElement(xmlnamespace + "sequence",
                                                new XElement(xmlnamespace + "element",
                                                                new XAttribute("minOccurs", "1"),
                                                                new XAttribute("maxOccurs", "1"),
                                                                new XAttribute("name", "SAPUser"),
                                                                new XAttribute("type", "s:string")),
                                                new XElement(xmlnamespace + "element",
                                                                new XAttribute("minOccurs", "1"),
                                                                new XAttribute("maxOccurs", "1"),
                                                                new XAttribute("name", "SAPPassword"),
                                                                new XAttribute("type", "s:string")))));

                #endregion

                #region "RunWithSAPCredsResponse"

                // The response wraps one required RunResult of type Output, the same type that
                // appears in GetRequestStatusResponse.
                elements.Add(new XElement(xmlnamespace + "element",
                       new XAttribute("name", "RunWithSAPCredsResponse"),
                            new XElement(xmlnamespace + "complexType",
                                new XElement(xmlnamespace + "sequence",
                                    new XElement(xmlnamespace + "element",
                                         new XAttribute("minOccurs", "1"),
                                         new XAttribute("maxOccurs", "1"),
                                         new XAttribute("name", "RunResult"),
                                         new XAttribute("type", "tns:Output"))))));

                #endregion

                // Logging happens before the async block, so the two async elements added below
                // never appear in this log.
                TalberenLogger.Instance.LogDebug("List of Creds XElements.");

                foreach (var element in elements)
                {
                    TalberenLogger.Instance.LogDebug($"Element: {element}");
                }



                // With Async true the list grows from three items to five, in the order request,
                // SAPCreds, response, async request, async response.
                if (Async)
                {
                    #region "RunWithSAPCredsAsync"

                    // Depends on elements[0] being RunWithSAPCreds. Its complexType already has a
                    // parent, so Add copies it, and the async request gets the same sequence,
                    // including LanguageData and validationXelement. Reordering the additions
                    // above would copy the wrong element.
                    elements.Add(new XElement(xmlnamespace + "element",
                        new XAttribute("name", "RunWithSAPCredsAsync"),
                              elements[0].Element(xmlnamespace + "complexType")));

                    // SessionId has minOccurs 0 here, while RunAsyncResponse from
                    // GenerateRunAsyncTypes makes it required.
                    elements.Add(new XElement(xmlnamespace + "element",
                               new XAttribute("name", "RunWithSAPCredsAsyncResponse"),
                                    new XElement(xmlnamespace + "complexType",
                                        new XElement(xmlnamespace + "sequence",
                                            new XElement(xmlnamespace + "element",
                                                 new XAttribute("minOccurs", "0"),
                                                 new XAttribute("maxOccurs", "1"),
                                                 new XAttribute("name", "SessionId"),
                                                 new XAttribute("type", "s:string"))))));

                    #endregion
                }

            }

            // Returns null rather than an empty list when the SSO check fails.
            return elements;

        }

        /// <summary>
        /// Validate Non SSO Type.
        /// </summary>
        /// <returns></returns>
        private Boolean ValidateNonSSOType()
        {
            // Example: SSOType SiteMinder gives true; EpLogon with Credentials gives true; EpLogon
            // with SPNego gives false and satisfies IsWindowsSSO instead. Any SSOType not tested
            // by either method satisfies neither check, so both families of methods return null
            // for it.
            return (WsdlProps.Root.GetValueOfElement<Ssotype>("SSOType") == Ssotype.NonSSO 
                || (WsdlProps.Root.GetValueOfElement<Ssotype>("SSOType") == Ssotype.EpLogon 
                && WsdlProps.Root.GetValueOfElement<EPLogonUsing>("EpLogonUsing") == EPLogonUsing.Credentials) 
                || WsdlProps.Root.GetValueOfElement<Ssotype>("SSOType") == Ssotype.SiteMinder);


        }

        /// <summary>
        /// Generate RunAsync Types.
        /// </summary>
        /// <param name="xeRunType"></param>
        /// <returns></returns>
        protected List<XElement> GenerateRunAsyncTypes(XElement xeRunType)
        {
            // Runs no SSO check and always returns five items: RunAsync, RunAsyncResponse,
            // GetRequestStatus, GetRequestStatusResponse and the RequestStatus simple type.
            var elements = new List<XElement>();

            #region "RunAsync"
            // xeRunType is expected to hold a complexType child in the schema namespace. If it has
            // none, Element returns null and RunAsync is emitted with no content. When the child
            // has a parent, Add copies it, so xeRunType keeps its own child.
            elements.Add(new XElement(xmlnamespace + "element",
                                            new XAttribute("name", "RunAsync"),
                                                                        xeRunType.Element(xmlnamespace + "complexType")));

            #endregion

            #region "RunAsyncResponse"
            // The SessionId returned here is the key a client later sends in GetRequestStatus.
            elements.Add(new XElement(xmlnamespace + "element",
                              new XAttribute("name", "RunAsyncResponse"),
                                    new XElement(xmlnamespace + "complexType",
                                        new XElement(xmlnamespace + "sequence",
                                            new XElement(xmlnamespace + "element",
                                                 new XAttribute("minOccurs", "1"),
                                                 new XAttribute("maxOccurs", "1"),
                                                 new XAttribute("name", "SessionId"),
                                                 new XAttribute("type", "s:string"))))));

            #endregion

            #region "GetStatus"
            // Takes one required SessionId string and nothing else.
            elements.Add(new XElement(xmlnamespace + "element",
                              new XAttribute("name", "GetRequestStatus"),
                                    new XElement(xmlnamespace + "complexType",
                                        new XElement(xmlnamespace + "sequence",
                                              new XElement(xmlnamespace + "element",
                                                     new XAttribute("minOccurs", "1"),
                                                     new XAttribute("maxOccurs", "1"),
                                                     new XAttribute("name", "SessionId"),
                                                     new XAttribute("type", "s:string"))))));

            #endregion

            #region "GetStatusResponse"

            // Only GetRequestStatusResult is required. ErrorMessage and RunResult have minOccurs
            // 0, so a pending request can return just the status.
            elements.Add(new XElement(xmlnamespace + "element",
                                new XAttribute("name", "GetRequestStatusResponse"),
                                        new XElement(xmlnamespace + "complexType",
                                            new XElement(xmlnamespace + "sequence",
                                                new XElement(xmlnamespace + "element",
                                                       new XAttribute("minOccurs", "1"),
                                                       new XAttribute("maxOccurs", "1"),
                                                       new XAttribute("name", "GetRequestStatusResult"),
                                                       new XAttribute("type", "tns:RequestStatus")),
                                                new XElement(xmlnamespace + "element",
                                                      new XAttribute("minOccurs", "0"),
                                                      new XAttribute("maxOccurs", "1"),
                                                      new XAttribute("name", "ErrorMessage"),
                                                      new XAttribute("type", "s:string")),
                                                  new XElement(xmlnamespace + "element",
                                                      new XAttribute("minOccurs", "0"),
                                                      new XAttribute("maxOccurs", "1"),
                                                      new XAttribute("name", "RunResult"),
                                                      new XAttribute("type", "tns:Output"))))));

            // Restricts the status string to the three listed values; GetRequestStatusResult
            // refers to this type as "tns:RequestStatus".
            elements.Add(new XElement(xmlnamespace + "simpleType",
                                  new XAttribute("name", "RequestStatus"),
                                    new XElement(xmlnamespace + "restriction",
                                  new XAttribute("base", "s:string"),
                                  new XElement(xmlnamespace + "enumeration", new XAttribute("value", "RequestPending")),
                                  new XElement(xmlnamespace + "enumeration", new XAttribute("value", "RequestCompleted")),
                                  new XElement(xmlnamespace + "enumeration", new XAttribute("value", "RequestCompletedWithError")))));

            #endregion

            // The list order matches the order of the Add calls above, and this method never
            // returns null.
            return elements;
        }

    }
}
