/*
 * Builds an XML list of the SOAP-style operations a service exposes, as Operation elements under
 * an OperationsInfo root, each with a name, a soapAction and input and output type names.
 * GenerateOperations picks the operations from the product type and from optional settings XML
 * that holds the SSO type, the EP logon mode and an async flag. GenerateSapCredsMethod decides
 * whether the SAP-credential variants appear. Without settings XML, the defaults (NonSSO, async
 * on) give every operation for the product.
 */
using System;
using System.Xml.Linq;

namespace Talberen.Core.Server.SapOperations
{
    public enum ProductType
    {
        Transaction,
        Query
    }

    public enum Ssotype
    {
        NonSSO,
        WindowsSSO,
        EpLogon,
        SiteMinder,
        X509
    }

    public enum EplogonUsing
    {
        None,
        Credentials,
        SpNego
    }

    public class OperationGenerator
    {
        /// <summary>
        /// When PropsXml is given, its root must have SSOType, EpLogonUsing and IsAsync children;
        /// if one is missing, reading .Value throws a NullReferenceException. Example: with no
        /// PropsXml, Transaction yields seven operations and Query yields five.
        /// </summary>
        public XDocument GenerateOperations(ProductType product, XDocument PropsXml = null)
        {
            XDocument list = new XDocument(new object[]
            {
                new XElement("OperationsInfo")
            });
            Ssotype ssotype = Ssotype.NonSSO;
            EplogonUsing eplogonUsing = EplogonUsing.None;
            if (PropsXml != null)
            {
                // If the text does not parse, TryParse sets its out argument to the enum's zero
                // member, so bad text falls back to NonSSO and None, the same as having no
                // settings.
                Enum.TryParse(PropsXml.Root.Element("SSOType").Value, out ssotype);
                Enum.TryParse(PropsXml.Root.Element("EpLogonUsing").Value, out eplogonUsing);
            }
            // IsAsync text must be "true" or "false" in any letter case; any other text makes
            // Convert.ToBoolean throw a FormatException.
            bool isAsync = PropsXml != null ? Convert.ToBoolean(PropsXml.Root.Element("IsAsync").Value) : true;
            // Run is always listed, and elements are appended in code order, so the output order
            // is fixed: plain, bulk, credential, then async operations.
            list.Root.Add(new XElement("Operation", new object[]
            {
                new XAttribute("name", "Run"),
                new XAttribute("soapAction", "Process"),
                new XElement("InputType", "Run"),
                new XElement("OutputType", "RunResponse")
            }));
            // Bulk operations are added only for Transaction; Query gets the single-call forms
            // alone.
            if (product.Equals(ProductType.Transaction))
            {
                list.Root.Add(new XElement("Operation", new object[]
                {
                    new XAttribute("name", "BulkRun"),
                    new XAttribute("soapAction", "Process"),
                    new XElement("InputType", "BulkRun"),
                    new XElement("OutputType", "BulkRunResponse")
                }));
            }
            if (GenerateSapCredsMethod(ssotype, eplogonUsing))
            {
                list.Root.Add(new XElement("Operation", new object[]
                {
                    new XAttribute("name", "RunWithSAPCreds"),
                    new XAttribute("soapAction", "Process"),
                    new XElement("InputType", "RunWithSAPCreds"),
                    new XElement("OutputType", "RunWithSAPCredsResponse")
                }));
                if (product.Equals(ProductType.Transaction))
                {
                    list.Root.Add(new XElement("Operation", new object[]
                    {
                        new XAttribute("name", "BulkRunWithSAPCreds"),
                        new XAttribute("soapAction", "Process"),
                        new XElement("InputType", "BulkRunWithSAPCreds"),
                        new XElement("OutputType", "BulkRunWithSAPCredsResponse")
                    }));
                }
                // The async credential variant needs both the credential check and isAsync.
                if (isAsync)
                {
                    list.Root.Add(new XElement("Operation", new object[]
                    {
                        new XAttribute("name", "RunWithSAPCredsAsync"),
                        new XAttribute("soapAction", "ProcessAsync"),
                        new XElement("InputType", "RunWithSAPCredsAsync"),
                        new XElement("OutputType", "RunWithSAPCredsAsyncResponse")
                    }));
                }
            }
            // RunAsync and GetRequestStatus are added together or not at all; for example, Query
            // with WindowsSSO and isAsync false yields only Run.
            if (isAsync)
            {
                list.Root.Add(new XElement("Operation", new object[]
                {
                    new XAttribute("name", "RunAsync"),
                    new XAttribute("soapAction", "ProcessAsync"),
                    new XElement("InputType", "RunAsync"),
                    new XElement("OutputType", "RunAsyncResponse")
                }));
                list.Root.Add(new XElement("Operation", new object[]
                {
                    new XAttribute("name", "GetRequestStatus"),
                    new XAttribute("soapAction", "GetRequestStatus"),
                    new XElement("InputType", "GetRequestStatus"),
                    new XElement("OutputType", "GetRequestStatusResponse")
                }));
            }
            return list;
        }

        /// <summary>
        /// Returns true for NonSSO and SiteMinder, and for EpLogon only when eplogon is
        /// Credentials. Trace for EpLogon with SpNego: the inner test is true because eplogon is
        /// not Credentials; negated, that gives false, and SiteMinder does not match, so the result
        /// is false. WindowsSSO and X509 also give false.
        /// </summary>
        private bool GenerateSapCredsMethod(Ssotype SSOType, EplogonUsing eplogon)
        {
            if (!(SSOType != Ssotype.NonSSO && (SSOType != Ssotype.EpLogon || eplogon != EplogonUsing.Credentials)) || SSOType == Ssotype.SiteMinder)
            {
                return true;
            }
            return false;
        }
    }
}
