namespace Talberen.ralneDor.Workflows.WSSiteConfiguration
{
    /// <summary>
    /// SOAP client of the site's /_vti_bin/Talberen.ralneDor/WSSiteConfiguration.asmx (the service
    /// class in Talberen.ralneDor.ApplicationPages). The caller sets Url to the current site.
    /// </summary>
    [System.Web.Services.WebServiceBindingAttribute(Name = "WSSiteConfigurationSoap", Namespace = "http://tempuri.org/")]
    public class WSSiteConfiguration : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetSitePrefrences", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetSitePrefrences(string pstrSiteUrl)
        {
            object[] results = this.Invoke("GetSitePrefrences", new object[] { pstrSiteUrl });
            return ((System.Data.DataSet)(results[0]));
        }
    }
}
