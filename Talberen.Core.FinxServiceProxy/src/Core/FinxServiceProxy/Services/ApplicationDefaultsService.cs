/*
 * Reads and writes application default settings through a remote service, using the inherited
 * RequestAs helper and a route built from a URL template, TeamSpaceId and FinxBaseUrl. Put wraps
 * one user-defaults record in a one-element array, stores its UserDefaults as a JSON string in
 * KeyValue and posts the array as the body. Get returns the fetched records as they are, while
 * GetUserCentralDefaults fetches from the same route and decodes each KeyValue back into
 * UserDefaults.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Talberen.Common.Logging;
using Talberen.Core.FinxServiceProxy.Data.Models;

namespace Talberen.Core.FinxServiceProxy.Services
{
    public class ApplicationDefaultsService: BaseService
    {
        public void Put(string[] id, FinxUserCentralDefaults userCentralDefaults)
        {
            TalberenLogger.Instance.LogInformation("Start post App defaults");
            FinxUserCentralDefaults[] userDefaultArray = new FinxUserCentralDefaults[] { userCentralDefaults };

            // Element 0 is the caller's own object, so the caller's KeyValue is overwritten as
            // well.
            userDefaultArray[0].KeyValue = JsonConvert.SerializeObject(userCentralDefaults.UserDefaults);
            var content = JsonConvert.SerializeObject(userDefaultArray);
            string routUrl = ApplicationDefaultsPutUrl;
            // Only placeholder {0} is supplied, so a template using a higher index would throw
            // FormatException.
            routUrl = string.Format(routUrl, TeamSpaceId);
            TalberenLogger.Instance.LogDebug("routeurl : " + routUrl);            
            Dictionary<OptionKeys, string> dictionary = new Dictionary<OptionKeys, string>();
            dictionary.Add(OptionKeys.Content, content);            
            // The request is sent as POST, and the returned string is discarded.
            RequestAs<string>(RequestType.POST, UtilityFunctions.CombineUrl(FinxBaseUrl, routUrl), dictionary);
            TalberenLogger.Instance.LogInformation("Complete post App defaults");
        }

        /// <summary>
        /// This method to get Application defaults
        /// </summary>
        /// <param name="category"></param>
        /// <param name="resourceType"></param>
        public IEnumerable<FinxApplicationDefaults> Get(string category, string resourceType)
        {
            TalberenLogger.Instance.LogInformation("Start Get App defaults");
                
            List<FinxApplicationDefaults> applicationDefaults = null;
            string routUrl = ApplicationDefaultsGetUrl;
            // The template gets {0} TeamSpaceId, {1} resourceType and {2} category, the reverse of
            // the parameter order.
            routUrl = string.Format(routUrl, TeamSpaceId, resourceType, category);
            string routeUrl = UtilityFunctions.CombineUrl(FinxBaseUrl, routUrl);
            TalberenLogger.Instance.LogDebug("routeurl : " + routUrl);            
            applicationDefaults = RequestAs<List<FinxApplicationDefaults>>(RequestType.GET, routeUrl, null);            
            TalberenLogger.Instance.LogInformation("Complete Get App defaults");

            return applicationDefaults;
        }

        public IEnumerable<FinxUserCentralDefaults> GetUserCentralDefaults(string category, string resourceType)
        {
            TalberenLogger.Instance.LogInformation("Start Get App defaults");

            List<FinxUserCentralDefaults> centralDefaults = null;
            string routUrl = ApplicationDefaultsGetUrl;
            routUrl = string.Format(routUrl, TeamSpaceId, resourceType, category);
            string routeUrl = UtilityFunctions.CombineUrl(FinxBaseUrl, routUrl);
            TalberenLogger.Instance.LogDebug("routeurl : " + routUrl);
            centralDefaults = RequestAs<List<FinxUserCentralDefaults>>(RequestType.GET, routeUrl, null);
            // Each KeyValue must hold JSON matching Data.UserCentralDefaults, or DeserializeObject
            // throws and no list is returned.
            centralDefaults.ForEach(x => x.UserDefaults = JsonConvert.DeserializeObject<Data.UserCentralDefaults>(x.KeyValue));
            TalberenLogger.Instance.LogInformation("Complete Get App defaults");

            return centralDefaults;
        }
    }
}
