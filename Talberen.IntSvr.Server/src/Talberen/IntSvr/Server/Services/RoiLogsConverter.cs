using System.Collections.Generic;
using Newtonsoft.Json;
using MelriTro.FR.Constant;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.UG;
using Talberen.Core.FinxServiceProxy.Data.UtilityClasses;

namespace Talberen.IntSvr.Server.Services
{
    /// <summary>
    /// Turns the ROI log XML strings a run returns into the ROI models the ROI service stores:
    /// transaction logs for a Transaction product, query logs otherwise.
    /// </summary>
    public static class RoiLogsConverter
    {
        public static object SetRoiLogs(List<string> roiLog, ProductType productType, UserModel user)
        {
            string json = ROILogsMappingUtility.Instance.MapLogsToObject(productType.ToString(), "XML", roiLog);
            if (productType == ProductType.Transaction)
                return WithUser(JsonConvert.DeserializeObject<List<TransactionROILogs>>(json), user);
            return WithUser(JsonConvert.DeserializeObject<List<QueryROILogs>>(json), user);
        }

        // A log that names no licence user is credited to the user who ran the service.
        private static List<T> WithUser<T>(List<T> logs, UserModel user) where T : ROILogCommon
        {
            foreach (var log in logs)
                if (string.IsNullOrEmpty(log.LicenseUser) && user != null)
                    log.LicenseUser = user.UserName;
            return logs;
        }
    }
}
