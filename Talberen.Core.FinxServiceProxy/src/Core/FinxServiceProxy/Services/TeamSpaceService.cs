/*
 * Reads and updates teamspace settings through the request helpers inherited from BaseService,
 * whose constructor receives baseUrl and an empty string. Get fetches the user's teamspaces and
 * filters them by client mode. As a side effect, it records the server's default teamspace in
 * DefaultTeamspaceId. SetDefaultApp switches the shared TeamSpaceId to the target teamspace for a
 * single POST and restores the previous value afterwards. PingModel only holds an AuthMode string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using Talberen.Core.FinxServiceProxy;
using Talberen.Core.FinxServiceProxy.Models;

/// <summary>
/// Teamspace Services
/// </summary>
namespace Talberen.Core.FinxServiceProxy.Services
{
    /// <summary>
    /// Service provides Teamspace related methods
    /// </summary>
    public class TeamSpaceService : BaseService
    {
        public TeamSpaceService(string baseUrl) : base(baseUrl, string.Empty)
        {}
        /// <summary>
        /// Returns all available teamspaces for the user
        /// </summary>
        public IEnumerable<TeamSpaceDetails> Get(String id,String clientMode)
        {
            TalberenLogger.Instance.LogInformation("Start Get Teamspace");

            List<TeamSpaceDetails> result = new List<TeamSpaceDetails>();
            try
            {
                

                // "MyTeamspaces" is appended directly to the route with no separator added here.
                string routeurl = AllteamspaceUgurl + "MyTeamspaces";

                TalberenLogger.Instance.LogInformation("url for Teamspace : " + routeurl);

                UsersTeamspace response = RequestAs<UsersTeamspace>(RequestType.GET, routeurl, null);
                // A null list from the server becomes an empty list, so the filtering below always
                // has something to enumerate.
                result = response.TeamspaceIdList ?? new List<TeamSpaceDetails>();

                if (result != null && result.Count > 0)
                {
                    TalberenLogger.Instance.LogDebug("Teamspace found :" + result.Count);

                }
                // Mode "Addin", matched case-insensitively, keeps every type at or above Private;
                // any other mode keeps only teamspaces whose type equals Private.
                if (clientMode.Equals("Addin", StringComparison.InvariantCultureIgnoreCase))
                {
                    result = result.Where(x => x.Type >= (int)TeamspaceType.Private).ToList();
                }
                else
                {
                    result = result.Where(x => x.Type == (int)TeamspaceType.Private).ToList();
                }
             


                // The default is updated only when the server's TeamspaceId appears in the
                // unfiltered list with a type other than TeamApp; otherwise DefaultTeamspaceId
                // keeps its earlier value.
                if (response.TeamspaceIdList != null && response.TeamspaceIdList.Where(x => x.TeamspaceId.Equals(response.TeamspaceId) && x.Type != (int)TeamspaceType.TeamApp).Any())
                    DefaultTeamspaceId = response.TeamspaceId;
            }
            catch (System.Exception ex)
            {
                TalberenLogger.Instance.LogError("Error in getting teamspace : ", ex);

                throw;
            }
            TalberenLogger.Instance.LogInformation("Complete Get Teamspace");

            return result;
        }

        /// <summary>
        /// Sets the default teamspace
        /// </summary>
        public bool SetDefaultApp(string TeamspaceID)
        {
            string routeurl = SetDefaultAppUrl;
            var currentteamspaceid = TeamSpaceId;
            // TeamSpaceId is switched to the target only for this request. The finally block
            // restores it even when the request fails, so later calls see the previous value.
            TeamSpaceId = TeamspaceID;
            try
            {
                Dictionary<OptionKeys, string> options = new Dictionary<OptionKeys, string>();
                // The body is the id wrapped in double quotes, forming a JSON string literal: abc
                // is sent as "abc".
                options.Add(OptionKeys.Content, "\"" + TeamspaceID + "\"");
                options.Add(OptionKeys.Contenttype, Contenttype.String.ToString());

                RequestAs<String>(RequestType.POST, routeurl, options);


                return true;
            }
            catch (System.Exception ex)
            {
                TalberenLogger.Instance.LogError("Error in setting default app" , ex);
                // The original exception is logged but not attached, so callers see only this
                // generic message.
                throw new System.Exception("Error while updating default App");
            }
            finally
            {
                TeamSpaceId = currentteamspaceid;
            }
        }

    }
    public class PingModel
    {
        public string AuthMode { get; set; }
    }
}
