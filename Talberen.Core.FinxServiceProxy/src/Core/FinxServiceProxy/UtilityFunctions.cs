/*
 * Joins two URL segments with one slash and reads an enum value's Description attribute, logging
 * each input and result.
 */
using Talberen.Common.Logging;
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel;
using System.Reflection;

namespace Talberen.Core.FinxServiceProxy
{
    public static class UtilityFunctions
    {
        public static string CombineUrl(String path1, String path2)
        {
            TalberenLogger.Instance.LogInformation("Start Combine url");
            TalberenLogger.Instance.LogDebug("path1 : " + path1);
            TalberenLogger.Instance.LogDebug("path2 : " + path2);
            var returnValue = string.Empty;
            // Only when both parts are empty does this return early; with just one empty, the
            // slash is still added, so "" and "items" give "/items".
            if (string.IsNullOrEmpty(path1) && string.IsNullOrEmpty(path2))
            {
                TalberenLogger.Instance.LogDebug("path1 and path2 are empty");
                return returnValue;
            }

            try
            {
                // Trimming all trailing slashes of path1 and all leading ones of path2 leaves
                // exactly one separator: "api//" and "/items" give "api/items". A null part throws
                // here, and the catch then returns the empty string.
                returnValue = path1.TrimEnd('/') + "/" + path2.TrimStart('/');
            }
            catch (System.Exception ex)
            {
                TalberenLogger.Instance.LogError("Error in combine path", ex);
            }
            TalberenLogger.Instance.LogDebug("returnValue : " + returnValue);
            TalberenLogger.Instance.LogInformation("Complete Combine url");
            return returnValue;


        }
        internal static string Description(this Enum enumValue)
        {
            TalberenLogger.Instance.LogInformation("Start Description");
            TalberenLogger.Instance.LogDebug("enumValue :" + enumValue);
            var enumType = enumValue.GetType();
            // The field named after the value carries the attribute; when it has none, the value's
            // name itself is returned.
            var memInfo = enumType.GetField(enumValue.ToString());
            var descriptionAttributes = memInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
            var value = descriptionAttributes.Length > 0 ? ((DescriptionAttribute)descriptionAttributes[0]).Description : enumValue.ToString();
            TalberenLogger.Instance.LogDebug("returnValue : " + value);
            TalberenLogger.Instance.LogInformation("Complete Description");
            return value;
        }
    }
}
