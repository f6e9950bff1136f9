/*
 * Turns a list of custom column properties into a dictionary keyed by each property's RuntimeId.
 * Each non-null value is rewritten into the text form its declared data type expects. Invalid
 * values, repeated keys and missing required values each add a localized line to an error text
 * instead of an entry. The error text is logged at the end. When validation is requested, any
 * error aborts the call with an exception; otherwise the entries that passed are returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;
using Talberen.Core.ClientData.Resources;
using Talberen.Core.FinxServiceProxy.Data.Models;

namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses
{
    /// <summary>
    /// Used to populate the custom columns properties which is required for multiple document upload
    /// </summary>
    public class CustomColumnPropertiesConverter
    {
        /// <summary>
        /// A null list makes the foreach throw, and an empty list returns an empty dictionary. The
        /// dictionary uses the default ordinal comparer, so RuntimeIds that differ only in case
        /// become separate keys.
        /// </summary>
        public static Dictionary<string, string> PopulateExtendedProperties( List<CustomColumnProperties> customProperties,bool validateData)
        {
            TalberenLogger.Instance.LogDebug("Started");
            Dictionary<string, string> extendedProp = new Dictionary<string, string>();
            string errorMsg = string.Empty;
            foreach(CustomColumnProperties property in customProperties)
            {
                if(property.Value != null)
                {
                    string value = property.Value.ToString();
                    bool isValuevalid = true;
                    switch(property.DataType)
                    {
                        case ColumnDataType.String:
                            // A MaxLength of zero or less means no limit; otherwise the text is
                            // cut, e.g. MaxLength 5 turns "abcdefgh" into "abcde".
                            if (property.MaxLength > 0)
                            {
                                if (value.Length > property.MaxLength)
                                {
                                    value = value.Substring(0, property.MaxLength);
                                }
                            }
                            break;
                        case ColumnDataType.Integer:
                            // The value is only checked, not rewritten. Integer parsing allows
                            // surrounding spaces, so " 42 " passes and is stored with its spaces.
                            if (!int.TryParse(value.ToString(), out int res))
                                isValuevalid = false;
                            break;
                        case ColumnDataType.Decimal:
                            // Parsing uses the current culture but the stored text uses the
                            // invariant one, so under a comma-decimal culture "1,5" is stored as
                            // "1.5".
                            if (!decimal.TryParse(value, out decimal decRes))
                                isValuevalid = false;
                            else
                                value = Convert.ToString(decRes, CultureInfo.InvariantCulture);
                            break;
                        case ColumnDataType.Date:
                            // A value with a time is converted to UTC before formatting, so the date
                            // written can differ from the local date by one day. A date-only value
                            // keeps its date.
                            if (!DateTime.TryParse(value, out DateTime dateRes))
                                isValuevalid = false;
                            else if (dateRes.Kind == DateTimeKind.Unspecified && dateRes.TimeOfDay == TimeSpan.Zero)
                                value = dateRes.ToString("yyyy-MM-dd");
                            else
                                value = dateRes.ToUniversalTime().ToString("yyyy-MM-dd");
                            break;
                        case ColumnDataType.Boolean:
                            // "true"/"false" in any case are stored as "1"/"0". A literal "1" or
                            // "0", spaces allowed, passes with its text unchanged. Anything else,
                            // such as "yes", is invalid.
                            if (!Boolean.TryParse(value.ToLower(), out bool boolRes))
                            {
                                if (value.Trim() != "1" && value.Trim() != "0")
                                    isValuevalid = false;
                            }
                            else
                            {
                                value = Convert.ToInt32(boolRes).ToString();
                            }
                            break;
                    }
                    // An entry is added only when its value is valid and its RuntimeId is new. The
                    // first entry for a key therefore wins, and a later duplicate falls into the
                    // else branch and is reported with the invalid-data-type message.
                    if (isValuevalid && !extendedProp.ContainsKey(property.RuntimeId))
                    {
                        extendedProp.Add(property.RuntimeId, value);
                    }
                    else
                    {

                        TalberenLogger.Instance.LogWarning($"Invalid Data Type :: {property.Name} type {property.DataType} value {property.Value}");

                        errorMsg += string.Format(
                            CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_InvalidDataType"),
                            property.Name, property.DataType) + Environment.NewLine;
                    }
                }
                else if (property.Required)
                {
                    // A null value is skipped silently unless the property is Required; in that
                    // case a not-found message naming it is added.
                    errorMsg += string.Format(
                        CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_NameRangeNotFound"), property.Name) + Environment.NewLine;
                }
            }
            // Only '\n' is trimmed, so where Environment.NewLine is "\r\n" the last message keeps
            // a trailing '\r'.
            errorMsg = errorMsg.TrimEnd('\n');
            TalberenLogger.Instance.LogDebug("Error Messages :: " + errorMsg);
            // With validateData false, errors are only logged and the valid entries are still
            // returned. With it true, any error throws, prefixed by the IDC_SaveDocumentToCentral
            // resource text, and no dictionary is returned.
            if (!string.IsNullOrEmpty(errorMsg)&& validateData)
            {
                errorMsg = CoreResourceLocator.Current.GetValue
                    (ResourceManagerName.CoreResourceManager, "IDC_SaveDocumentToCentral") + Environment.NewLine + errorMsg;
                throw new Exception(errorMsg);
            }

            TalberenLogger.Instance.LogDebug("Completed");

            return extendedProp;
        }
    }
}
