/*
 * Static extension helpers for strings, enums and DataTables: joining and comparing URLs, mapping
 * status labels, copying rows into objects, and checking sheet names, file names and URL lengths.
 * The methods are independent of each other. None reads state that another writes, and none
 * depends on call order. Most write TalberenLogger debug entries at start and end. Most also run
 * their work inside try/catch and return a fallback value instead of rethrowing. GetFileStatus,
 * ConvertTobool and Description have no catch, so their exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;
using Talberen.Core.FinxServiceProxy.Data.Models;

namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses
{
    /// <summary>
    /// Provides extension methods
    /// </summary>
    public static class ExtensionMethods
    {
        #region public Methods
        /// <summary>
        /// Method to combine url
        /// </summary>
        /// <param name="path1"></param>
        /// <param name="path2"></param>
        /// <returns></returns>
        public static String CombineUrl(this string path1, string path2)
        { 
            TalberenLogger.Instance.LogDebug("Started");

            string strOutput = string.Empty;

            try
            {

                if (string.IsNullOrEmpty(path1) && !string.IsNullOrEmpty(path2))
                {
                    strOutput = path2;
                }
                else if (!string.IsNullOrEmpty(path1) && string.IsNullOrEmpty(path2))
                {
                    strOutput = path1;
                }
                else
                {
                    // Two empty strings reach this branch and yield "/". Two nulls make TrimEnd
                    // throw; the exception is caught and strOutput stays empty.
                    strOutput = path1.TrimEnd(new char[] { '/' }) + "/" + path2.TrimStart(new char[] { '/' });
                }
            }
            catch (Exception ex)
            {
            }

            TalberenLogger.Instance.LogDebug("Completed :: " + strOutput);
            return strOutput;

        }

        /// <summary>
        /// Method to check if url is server path
        /// </summary>
        /// <param name="path1"></param>
        /// <returns></returns>
        public static bool IsServerFile(this string path1)
        {
            TalberenLogger.Instance.LogDebug("Started");

            bool strOutput = false;

            try
            {
                if (path1 != null)
                {
                    if (path1.StartsWith("HTTP://", StringComparison.InvariantCultureIgnoreCase) || path1.StartsWith("HTTPS://", StringComparison.InvariantCultureIgnoreCase))
                    {
                        strOutput = true;
                    }
                }

            }
            catch (Exception ex)
            {
            }
            TalberenLogger.Instance.LogDebug("Completed :: " + strOutput.ToString());

            return strOutput;
        }

        /// <summary>
        /// Method to get the description of enum
        /// </summary>
        /// <param name="enumValue"></param>
        /// <returns></returns>
        public static string Description(this Enum enumValue)
        {
            TalberenLogger.Instance.LogDebug("Started");

            Type type = enumValue.GetType();
            // GetField finds the member only when ToString() returns a single declared member
            // name, so the value must be a defined member of its enum.
            FieldInfo fi = type.GetField(enumValue.ToString());
            var attrs = fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            TalberenLogger.Instance.LogDebug("Completed");
            // Only attributes declared directly on the member are read (inherit is false). A
            // member without a DescriptionAttribute falls back to its name.
            return attrs.Length == 0 ? enumValue.ToString() : ((DescriptionAttribute)attrs[0]).Description;

        }

        /// <summary>
        /// Method to get the relative URL
        /// </summary>
        /// <param name="path1"></param>
        /// <param name="site"></param>
        /// <returns></returns>
        public static string GetRelativeURL(this string path1, string site)
        {
            TalberenLogger.Instance.LogDebug("Started");

            string strOutput = string.Empty;

            try
            {
                // The prefix test ignores case, and only the leading occurrence of site is
                // removed.
                if (!string.IsNullOrEmpty(site) && path1.StartsWith(site, StringComparison.InvariantCultureIgnoreCase))
                {
                    strOutput = path1.Substring(site.Length);
                }
                else
                {
                    strOutput = path1;
                }
            }
            catch (Exception ex)
            {
            }

            TalberenLogger.Instance.LogDebug("Completed :: " + strOutput);
            return strOutput;
        }

        /// <summary>
        /// Method to convert string to bool
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns></returns>
        public static Boolean ConvertTobool(this string strValue)
        {
            Boolean boolOutput = false;
            // TryParse accepts only "true" or "false", ignoring case and surrounding whitespace.
            // Null, "1", "yes" or anything else leaves false.
            Boolean.TryParse(strValue, out boolOutput);
            return boolOutput;
        }

        /// <summary>
        /// Upper-cases the label invariantly and matches whole labels, spacing included. "Approved"
        /// and "production" both give Production, and "Ready To Run" gives ReadyToRun. Any
        /// unmatched label falls to DataRequired. A null label throws from ToUpperInvariant, and
        /// nothing here catches it.
        /// </summary>
        public static TStatus GetFileStatus(this string fileStatus)
        {
            TStatus output = TStatus.DataRequired;
            switch (fileStatus.ToUpperInvariant())
            {
                case "REVIEW":
                case "PENDINGAPPROVAL":
                    output = TStatus.Review;
                    break;

                case "PRODUCTION":
                case "APPROVED":
                    output = TStatus.Production;
                    break;

                case "READY TO RUN":
                    output = TStatus.ReadyToRun;
                    break;

                case "APPROVAL DENIED":
                case "REJECTED":
                    output = TStatus.ApprovalDenied;

                    break;

                case "DATA TEMPLATE":
                    output = TStatus.DataTemplate;

                    break;

                case "COMPLETED":

                    output = TStatus.Completed;
                    break;

                case "ERROR(S) RETURNED FROM SAP WHILE POSTING":
                    output = TStatus.ErrorInPostingData;
                    break;

                case "TALBEREN SERVER ERROR":
                    output = TStatus.TalberenServerError;
                    break;

                case "JOB CANCELLED":
                    output = TStatus.JobCancelled;
                    break;

                case "QUERY TEMPLATE":
                    output = TStatus.QueryTemplate;
                    break;

                default:
                    output = TStatus.DataRequired;
                    break;
            }

            return output;

        }

        /// <summary>
        /// Method to check if given using are same url
        /// </summary>
        /// <param name="path1"></param>
        /// <param name="path2"></param>
        /// <returns></returns>
        public static bool IsSameURL(this string path1, string path2)
        {
            TalberenLogger.Instance.LogDebug("Started");

            try
            {
                path1 = path1.TrimEnd(new char[] { '/' });
                path2 = path2.TrimEnd(new char[] { '/' });

                return path1.Equals(path2, StringComparison.InvariantCultureIgnoreCase);

            }
            catch (Exception ex)
            {
            }
            // Reached only when a null argument made TrimEnd throw, because a completed compare
            // returns from inside the try.
            TalberenLogger.Instance.LogDebug("Completed :: false");
            return false;
        }

        /// <summary>
        /// Method to convert DataTable to list
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="table"></param>
        /// <returns></returns>
        public static List<T> DataTableToList<T>(this DataTable table) where T : class, new()
        {
            TalberenLogger.Instance.LogDebug("Started");
            try
            {
                var list = new List<T>();

                foreach (var row in table.AsEnumerable())
                {
                    var obj = new T();

                    // Each public property of T is filled from the column of the same name. A
                    // missing column, a read-only property or a failed conversion throws inside
                    // the inner try, which leaves that property at its default.
                    foreach (var prop in obj.GetType().GetProperties())
                    {
                        try
                        {
                            var propertyInfo = obj.GetType().GetProperty(prop.Name);
                            if (propertyInfo.PropertyType.Equals(Type.GetType("System.Guid")))
                            {
                                // Guid properties are parsed from the cell's text, because
                                // Convert.ChangeType cannot produce a Guid.
                                propertyInfo.SetValue(obj, new Guid(row[prop.Name].ToString()));
                            }
                            else
                            {
                                // Nullable types are converted to their underlying type. A string
                                // cell "12" becomes 12 for an int? property. A DBNull cell fails
                                // the conversion and leaves the property null.
                                propertyInfo.SetValue(obj, Convert.ChangeType(row[prop.Name], Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType), null);
                            }
                        }
                        catch
                        {
                        }
                    }

                    list.Add(obj);
                }
                TalberenLogger.Instance.LogDebug("Completed");
                return list;
            }
            catch (Exception ex)
            {
                // Failures outside the per-property try, such as a null table, are logged as a
                // warning, and the call returns null instead of a list.
                TalberenLogger.Instance.LogWarning(ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Method to validate the sheet name in excel file
        /// </summary>
        /// <param name="sheetName"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public static bool ValidateSheetNameWithErrorString(this string sheetName, out string errorMessage)
        {
            TalberenLogger.Instance.LogDebug("Started");

            errorMessage = string.Empty;
            bool isValidName = true;
            // Nine characters are rejected: ? * [ ] / \ : ; ' . A valid name must also be 1 to 31
            // characters long.
            string strInvalidChar = "?*[]/\\:;'";
            int invldCharCountInt = strInvalidChar.Length;
            try
            {
                // An empty name gets the same message as one over 31 characters. The character
                // scan is skipped once the length check fails.
                if (sheetName.Length > 31 || sheetName.Length == 0)
                {
                    errorMessage = "Sheet name with more than 31 characters is not allowed.";
                    isValidName = false;
                }
                if (isValidName)
                {
                    for (int charCount = 0; charCount < invldCharCountInt; charCount++)
                    {
                        // The scan stops at the first rejected character, so only one message is
                        // returned. "Q1;Totals" fails here on ';'.
                        if (sheetName.IndexOf(strInvalidChar[charCount]) != -1)
                        {
                            errorMessage = "The sheet name contains invalid characters.";
                            isValidName = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
            TalberenLogger.Instance.LogDebug("Completed :: " + isValidName.ToString());
            return isValidName;
        }

        /// <summary>
        /// Method to validate the sheet name in excel file
        /// </summary>
        /// <param name="pstrSheetName"></param>
        /// <returns></returns>
        public static bool ValidateSheetName(this string pstrSheetName)
        {
            TalberenLogger.Instance.LogDebug("Started");

            try
            {
                // Applies the same length and character rules as ValidateSheetNameWithErrorString
                // but returns only the verdict. "Sales Summary" (13 characters, none rejected)
                // passes.
                if (pstrSheetName.Length > 31 || pstrSheetName.Length == 0)
                {
                    TalberenLogger.Instance.LogDebug("Completed :: false");
                    return false;
                }

                string strInvalidChar = "?*[]/\\:;'";
                int i = strInvalidChar.Length;
                for (int j = 0; j < i; j++)
                {
                    if (pstrSheetName.IndexOf(strInvalidChar[j]) != -1)
                    {
                        TalberenLogger.Instance.LogDebug("Completed :: false");
                        return false;
                    }
                }
                TalberenLogger.Instance.LogDebug("Completed :: true");
                return true;
            }
            catch (Exception ex)
            {
                // A null name throws on Length and ends here, giving false.
                TalberenLogger.Instance.LogWarning(ex.StackTrace);
            }
            TalberenLogger.Instance.LogDebug("Completed :: false");
            return false;
        }

        /// <summary>
        /// Method to validate URL length
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool ValidateURLLength(this string url)
        {
            TalberenLogger.Instance.LogDebug("Started");

            bool blnResult = true;
            try
            {
                if (url.Length > 260 || Path.GetFileName(url).Length > 132)
                {
                    blnResult = false;
                }
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogWarning(ex.StackTrace);
            }

            TalberenLogger.Instance.LogDebug("Completed :: " + blnResult.ToString());
            return blnResult;
        }

        /// <summary>
        /// Method to validate the file name
        /// </summary>
        /// <param name="pstrFileName"></param>
        /// <returns></returns>
        public static bool ValidateFileName(this string pstrFileName)
        {
            TalberenLogger.Instance.LogDebug("Started");

            Boolean isFound = false;
            try
            {

                // The pattern matches a leading or trailing dot, two dots in a row, or any of , *
                // ? | \ tab / : " ' < > # { } % ~ &. A match means the name is invalid.
                var pattern = "(^\\.|\\.$)|(\\.\\.)|([\\,\\*\\?\\|\\\\\\t/:\"'<>#{}%~&])";
                Regex invalidFileName = new Regex(pattern);
                isFound = invalidFileName.Match(pstrFileName).Success;


            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogWarning(ex.StackTrace);
            }
            TalberenLogger.Instance.LogDebug("Completed :: " + (!isFound).ToString());
            // The result is inverted, so "report.v2.xlsx" returns true, while "a..b.xlsx" and
            // "budget#1.xlsx" return false.
            return !isFound;
        }

        /// <summary>
        /// Method to validate the file extension
        /// </summary>
        /// <param name="pstrFileName"></param>
        /// <param name="strExtns"></param>
        /// <returns></returns>
        public static bool ValidateFileExtension(string pstrFileName, out string strExtns)
        {
            TalberenLogger.Instance.LogDebug("Started");
            Boolean blnResult = false;
            strExtns = string.Empty;

            try
            {
                string strTemp = Path.GetExtension(pstrFileName);

            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogWarning(ex.StackTrace);
            }
            TalberenLogger.Instance.LogDebug("Completed :: " + blnResult.ToString());
            return blnResult;

        }

        #endregion

    }
}
