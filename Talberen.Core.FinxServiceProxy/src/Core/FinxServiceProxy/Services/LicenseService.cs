/*
 * Handles license check-in and check-out against the service, and reads the server's
 * authentication type. Request bodies are JSON strings built by hand from caller dictionaries.
 * Each key the format reads must be present, or the dictionary indexer throws
 * KeyNotFoundException. Check-out reads the raw response as a list of validation results and hands
 * them to FinxLicenseHelper, which supplies the checked-out license info. Any exception on that
 * path clears the stored credentials through ResetCreds before it propagates.
 */
using Talberen.Core.FinxServiceProxy.Data;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using Talberen.Core.FinxServiceProxy.Data.Enums;
using Talberen.Core.FinxServiceProxy.LicenseHelper;
using System.Linq;
using Talberen.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Talberen.Core.FinxServiceProxy.Services
{
    public class FirstModel
    {
        public AuthType AuthType { get; set; }

    }
    public class LicenseService:BaseService
    {
        /// <summary>
        /// Passes the base URL and team space id on to BaseService. The parameterless overload
        /// calls the parameterless base constructor instead.
        /// </summary>
        public LicenseService(string BaseUrl,string TeamSpaceId)
            :base(BaseUrl,TeamSpaceId)
        {

        }

        public LicenseService():base()
        {

        }

        public bool CheckIn(Dictionary<string, string> licenseDict)
        {
            TalberenLogger.Instance.LogInformation("License Check in started");
            Dictionary<string, object> teamspaceDict = new Dictionary<string, object>();

            String teamSpaceUrl = FinxBaseUrl + LiscenceCheckinUrl;
            // The values are inserted verbatim. ProductFamily and MachineSignature land inside
            // quotes, while LicenseIds lands unquoted, so it must already be a JSON value such as
            // a bracketed array.
            string licstring = string.Format("\"ProductFamily\":\"{0}\",\"MachineSignature\":\"{1}\",\"LicenseIds\":{2}",
                licenseDict["ProductFamily"],
                licenseDict["MachineSignature"],
                licenseDict["LicenseIds"]);
            // The braces are added separately because literal braces inside a string.Format
            // pattern would have to be doubled. The result is a single JSON object.
            licstring = "{" + licstring + "}";
            TalberenLogger.Instance.LogDebug("Content set for checkin license : " + licstring);
            Dictionary<OptionKeys, String> opt = new Dictionary<OptionKeys, string>();
            opt.Add(OptionKeys.Content, licstring);
            opt.Add(OptionKeys.Contenttype, Contenttype.String.ToString());
            bool result = RequestAs<bool>(RequestType.POST, teamSpaceUrl, opt);
            TalberenLogger.Instance.LogInformation("Result is from Getresultobject: "+ result.ToString());
            return result;
        }
        public AuthType HeadCall()
        {
            AuthType type1 = AuthType.NoAuth;
            string baseurl = FinxBaseUrl;
            // Sends a GET to the base URL itself and parses the response as an AuthType. NoAuth is
            // only the starting value and is replaced by whatever RequestAs returns.
            type1 = RequestAs<AuthType>(RequestType.GET, baseurl);
            return type1;
        }


        /// <summary>
        /// Returns the same object as Checkout, typed as Object.
        /// </summary>
        public Object Post(string Url,string teamspaceId, Dictionary<string, string> BodyDict)
        {
            return (Checkout(Url,teamspaceId,BodyDict));


        }

        public CheckedOutLicenseInfo Checkout(string Url,string teamspaceId, Dictionary<string, string> BodyDict)
        {
            TalberenLogger.Instance.LogInformation("CheckoutLicense Started");
            Dictionary<string, object> teamspaceDict = new Dictionary<string, object>();

            // Uses the Url argument instead of FinxBaseUrl, so check-out can target a server other
            // than the configured one.
            String teamSpaceUrl = Url + LiscenceCheckoutUrl;
            TalberenLogger.Instance.LogInformation("CheckoutLicense url : " + teamSpaceUrl);
            String bodystring = string.Format("\"ProductFamily\":\"{0}\",\"MachineSignature\":\"{1}\",\"IPAddress\":\"{2}\",\"ClientVersion\":\"{3}\"",
                BodyDict["ProductFamily"],
                BodyDict["MachineSignature"],
                BodyDict["IPAddress"],
                BodyDict["ClientVersion"]
                );
            bodystring = "{" + bodystring + "}";
            TalberenLogger.Instance.LogDebug("MachineSignature : " + BodyDict["MachineSignature"]);
            TalberenLogger.Instance.LogDebug("Checkout content : " + bodystring);
            try
            {
                Dictionary<OptionKeys, String> opt = new Dictionary<OptionKeys, string>();
                opt.Add(OptionKeys.Content, bodystring);
                opt.Add(OptionKeys.Contenttype, Contenttype.String.ToString());
                // Request is used instead of RequestAs so that the raw HttpResponseMessage is
                // available for the status check below.
                HttpResponseMessage httpresult = Request(RequestType.POST, teamSpaceUrl, opt, true);
                if (httpresult.IsSuccessStatusCode)
                {
                    TalberenLogger.Instance.LogInformation("Response code for license checkin is 200");
                    FinxLicenseHelper helper = new FinxLicenseHelper();
                    List<LicenseValidationResultDAOV2> objects = GetResultobject<List<LicenseValidationResultDAOV2>>(httpresult);
                    // Only the first result's ResponseCode is checked. NO_VALID_LICENSE_FOUND
                    // clears both credentials and raises an exception carrying the message shown
                    // to the user.
                    if (objects != null && objects.FirstOrDefault().ResponseCode.Equals("NO_VALID_LICENSE_FOUND"))
                    {
                        ResetCreds(true, true);
                        TalberenLogger.Instance.LogError("Your credentials could not be validated for the product. If a valid license is assigned to you, please make sure that the license is not blocked and that you are not violating Talberen's concurrency policy.");
                        throw new System.Exception("Your credentials could not be validated for the product. If a valid license is assigned to you, please make sure that the license is not blocked and that you are not violating Talberen's concurrency policy.");
                    }

                    // ProcessServiceResult fills CheckOutLicenseInfo on the helper. If it is still
                    // null after processing, check-out counts as failed.
                    helper.ProcessServiceResult(objects);
                    if (helper.CheckOutLicenseInfo != null)
                        return helper.CheckOutLicenseInfo;
                    TalberenLogger.Instance.LogError("Error in license checkout. ");
                    throw new System.Exception("Error in License checkout");

                }
                
            }
            catch (System.Exception ex)
            {
                // Every exception from the try block arrives here, including the two thrown above,
                // so credentials are reset before the exception is rethrown.
                TalberenLogger.Instance.LogError("Error in checkout :",ex);
                ResetCreds(true, true);
                throw (ex);
            }
            // Reached only when the response status is not a success code. The caller then gets
            // null instead of an exception.
            TalberenLogger.Instance.LogDebug("Return null in license checkout.");
            return null;


        }
    }
}
