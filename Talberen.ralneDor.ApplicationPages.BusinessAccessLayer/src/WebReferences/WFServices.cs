/*
 * Calls three operations of a SOAP web service. They return a version string, the task list items
 * of a user, or the task list items of one list item. Each method passes the operation name and
 * its arguments in order to SoapHttpClientProtocol.Invoke, then casts the first element of the
 * result array. The SOAP action and namespaces in the attributes must match the service's for a
 * call to succeed.
 */
namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.WFServices
{
    /// <summary>
    /// SOAP client of Talberen Workflow's wfservices.asmx (the calls this layer makes, as in
    /// Talberen.Composer's web reference to the same service). The caller sets Url.
    /// </summary>
    [System.Web.Services.WebServiceBindingAttribute(Name = "WFServicesSoap", Namespace = "http:/homeserver/WFServices/")]
    public class WFServices : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        /// <summary>
        /// Literal use with wrapped parameters puts the request in an element named after the
        /// method, with one child element per parameter.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/GetTalberenWorkflowVersion", RequestNamespace = "http:/homeserver/WFServices/", ResponseNamespace = "http:/homeserver/WFServices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetTalberenWorkflowVersion()
        {
            // The name passed to Invoke must be that of the calling method, which carries the SOAP
            // attribute. The return value is the first element of the result array.
            object[] results = this.Invoke("GetTalberenWorkflowVersion", new object[0]);
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/getTaskListItemsForUser", RequestNamespace = "http:/homeserver/WFServices/", ResponseNamespace = "http:/homeserver/WFServices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet getTaskListItemsForUser(string theUser)
        {
            // With wrapped parameters, the parameter name theUser becomes the request's element
            // name, so renaming the parameter changes the message.
            object[] results = this.Invoke("getTaskListItemsForUser", new object[] { theUser });
            return ((System.Data.DataSet)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http:/homeserver/WFServices/getTaskListItemsForSharePointItem", RequestNamespace = "http:/homeserver/WFServices/", ResponseNamespace = "http:/homeserver/WFServices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet getTaskListItemsForSharePointItem(string theListGuid, string theItemId)
        {
            // Both arguments are sent as strings in this order, named by the parameter names.
            object[] results = this.Invoke("getTaskListItemsForSharePointItem", new object[] { theListGuid, theItemId });
            return ((System.Data.DataSet)(results[0]));
        }
    }
}
