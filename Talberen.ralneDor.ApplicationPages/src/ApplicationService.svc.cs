/*
 * Builds a SoapException whose detail element holds an Error element with ErrorNumber,
 * ErrorMessage and ErrorSource children in a namespace the caller supplies. The two-value
 * FaultCode enum picks between the standard SOAP client and server fault codes. RaiseException
 * returns the exception and does not throw it, so the caller must throw it. ServiceNamespace is a
 * shared constant that callers can pass as the namespace argument.
 */
using System.Web.Services.Protocols;
using System.Xml;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Configuration;
using Talberen.UtilityFunctions;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;

namespace Talberen.ralneDor.ApplicationPages
{
    internal sealed class Helper
    {
        /// <summary>
        /// Client maps to SoapException.ClientFaultCode and Server to SoapException.ServerFaultCode
        /// in RaiseException.
        /// </summary>
        internal enum FaultCode
        {
            /// <summary>
            /// Represents Client fault code.
            /// </summary>
            Client,
            /// <summary>
            /// Represents Server fault code.
            /// </summary>
            Server
        }

        public const string ServiceNamespace = "http://www.vendor.example/servershuttle/";
       
        /// <summary>
        /// uri becomes the exception's actor. errorMessage is used twice: as the fault string and
        /// as the ErrorMessage text inside the detail.
        /// </summary>
        public static System.Web.Services.Protocols.SoapException RaiseException(string uri, string webServiceNamespace, string errorMessage,
                                                                                   string errorNumber, string errorSource, FaultCode code)
        {
            // Stays null if code is a value outside the two enum members, because the switch has
            // no default branch.
            System.Xml.XmlQualifiedName faultCodeLocation = null;
            switch (code)
            {
                case FaultCode.Client:
                    faultCodeLocation = System.Web.Services.Protocols.SoapException.ClientFaultCode;
                    break;
                case FaultCode.Server:
                    faultCodeLocation = System.Web.Services.Protocols.SoapException.ServerFaultCode;
                    break;
            }

            //Create the exception detail node info
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // The detail root takes its name and namespace from SoapException.DetailElementName so
            // that it is written as the SOAP detail element, not as a custom element.
            System.Xml.XmlNode detailNode = doc.CreateNode(System.Xml.XmlNodeType.Element,SoapException.DetailElementName.Name , SoapException.DetailElementName.Namespace);

            //Create the error node and its children
            System.Xml.XmlNode errorNode = doc.CreateNode(System.Xml.XmlNodeType.Element, "Error", webServiceNamespace);
            System.Xml.XmlNode eNumNode = doc.CreateNode(System.Xml.XmlNodeType.Element, "ErrorNumber", webServiceNamespace);
            eNumNode.InnerText = errorNumber;
            System.Xml.XmlNode eMsgNode = doc.CreateNode(System.Xml.XmlNodeType.Element, "ErrorMessage", webServiceNamespace);
            eMsgNode.InnerText = errorMessage;
            System.Xml.XmlNode eSrcNode = doc.CreateNode(System.Xml.XmlNodeType.Element, "ErrorSource", webServiceNamespace);
            eSrcNode.InnerText = errorSource;

            //Create the soapexception
            errorNode.AppendChild(eNumNode);
            errorNode.AppendChild(eMsgNode);
            errorNode.AppendChild(eSrcNode);
            detailNode.AppendChild(errorNode);
            SoapException soapException = new SoapException(errorMessage,
                                                                 faultCodeLocation,
                                                                 uri,
                                                                 detailNode);

            return soapException;
        }
    }
}
