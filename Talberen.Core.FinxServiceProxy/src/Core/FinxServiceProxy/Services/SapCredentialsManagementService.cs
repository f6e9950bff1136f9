/*
 * Creates, lists, updates and deletes central SAP credential records on the Finx service. Each
 * write serialises its input with Json.NET and sends it as string content in a POST whose URL
 * comes from BaseService settings. Put and Delete throw when the response status is unsuccessful,
 * and Post throws when no id comes back. Get reads the records out of an OData envelope.
 */
namespace Talberen.Core.FinxServiceProxy.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Talberen.Core.FinxServiceProxy.Data.Interfaces;
    using Talberen.Core.FinxServiceProxy.Data.Models;

    public class SapCredentialsManagementService : BaseService
    {
        public async Task Post(ICentralSapCredential sapCredentials)
        {
            string jsonString = JsonConvert.SerializeObject(sapCredentials);
            string routeurl = SapCredentialsPosturl;
            var options = new Dictionary<OptionKeys, string>();
            options.Add(OptionKeys.Content, jsonString);
            options.Add(OptionKeys.Contenttype, Contenttype.String.ToString());
            string content = this.RequestAs<string>(RequestType.POST, UtilityFunctions.CombineUrl(BaseService.FinxBaseUrl, routeurl), options);
            // The service replies with the new id as a JSON string. Its quotes become spaces and
            // are then trimmed, so a reply of "42" with its quotes ends as 42. The same id is
            // stored in both id properties of the passed object, which the caller sees after
            // awaiting.
            if (!string.IsNullOrEmpty(content))
            {
                content = content.Replace('"', ' ').Trim();
                sapCredentials.UserCredsId = content;
                sapCredentials.SapCredentialID = content;
            }
            else
            {
                throw new Exception(content);
            }
        }

        public IEnumerable<ICentralSapCredential> Get(string storrefid)
        {
            List<SapCredsConfiguration> credentials = null;
            string routeUrl = SapCredentialsGetURL;
            // The CredsType filter is added only when storrefid is non-empty; the value of
            // storrefid itself does not enter the URL.
            string fullUrl = UtilityFunctions.CombineUrl(BaseService.FinxBaseUrl, routeUrl) + (string.IsNullOrEmpty(storrefid) ? "" : "?$filter=CredsType eq 'SapServerCreds'");
            credentials = this.RequestAs<OdataEntity<List<SapCredsConfiguration>>>(RequestType.GET, fullUrl, null).value;
            return credentials;
        }

        public async Task Put(string[] id, ICentralSapCredential obj)
        {
            string jsonString = JsonConvert.SerializeObject(obj);
            // Only id[0] fills the update URL template, and the update is sent as a POST, not a
            // PUT.
            string routeurl = string.Format(SapCredentialsUpdateURL, id[0]);
            var options = new Dictionary<OptionKeys, string>();
            options.Add(OptionKeys.Content, jsonString);
            options.Add(OptionKeys.Contenttype, Contenttype.String.ToString());
            HttpResponseMessage httpResponse = Request(RequestType.POST, UtilityFunctions.CombineUrl(BaseService.FinxBaseUrl, routeurl), options, true);
            if (!httpResponse.IsSuccessStatusCode)
            {
                string content = await httpResponse.Content.ReadAsStringAsync();
                throw new Exception(content);
            }
        }

        public void Delete(List<ICentralSapCredential> sapUserCredList)
        {
            // The body is a JSON array that holds only the SapCredentialID values, in list order.
            string jsonString = JsonConvert.SerializeObject(sapUserCredList.Select(x => x.SapCredentialID).ToList());
            var options = new Dictionary<OptionKeys, string>();
            options.Add(OptionKeys.Contenttype, Contenttype.String.ToString());
            options.Add(OptionKeys.Content, jsonString);
            string url = BaseService.FinxBaseUrl + SapCredentialsDeleteURL;
            // The response is disposed once its status has been checked.
            using (HttpResponseMessage response = Request(RequestType.POST, url, options, true))
            {
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Unable to delete Sap credentials");
                }
            }
        }
    }
}
