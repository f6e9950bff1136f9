using System;
using System.Data;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace Talberen.ralneDor.Localization
{
    /// <summary>
    /// Every overload passes the class name through SpliClassName and then uses the (className,
    /// fieldName, langID) lookup. A missing translation always gives back the key.
    /// </summary>
    public static class SPResources
    {
        /// <summary>
        /// This function returns the localized text which is present in .resx file for given class
        /// </summary>
        /// <typeparam name="T"> T refers to the property type</typeparam>
        /// <param name="className">Pass the className which you want to get the localized text </param>
        /// <param name="expression">Pass the property of the class whose name is the resource key</param>
        /// <returns>Function returns localized text</returns>
        public static string GetLocalizedString<T>(string className, Expression<Func<T>> expression)
        {
            //Feacting the CurrentUICulture from Thiread's CurrentUICulture || Applicaton do local to Server Local 
            int intLangID = System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;
            className = className.SpliClassName();
            var fieldName = GetPropertyName(expression);
            // The LCID is a positive int, so casting it to uint keeps its value.
            return SPResources.GetLocalizedString(className, fieldName, (uint)intLangID);
        }

        public static string GetLocalizedString(string className, string fieldName)
        {
            //Feacting the CurrentUICulture from Thiread's CurrentUICulture || Applicaton do local to Server Local 
            int intLangID = System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;
            className = className.SpliClassName();
            return SPResources.GetLocalizedString(className, fieldName, (uint)intLangID);
        }

        /// <summary>
        /// This function returns the localized text which is present in .resx file for given class
        /// </summary>
        /// <typeparam name="T"> T refers to the property type</typeparam>
        /// <param name="web"> SPWeb object </param>
        /// <param name="className">Pass the className which you want to get the localized text </param>
        /// <param name="expression">Pass the property of the class whose name is the resource key</param>
        /// <returns>Function returns localized text</returns>
        public static string GetLocalizedString<T>(SPWeb web, string className, Expression<Func<T>> expression)
        {
            //Getting the CurrentUICulture from SPWeb
            int intLangID = web.Locale.LCID;
            className = className.SpliClassName();
            var fieldName = GetPropertyName(expression);
            return SPResources.GetLocalizedString(className, fieldName, (uint)intLangID);
        }

        /// <summary>
        /// This function returns the localized text which is present in .resx file for given class
        /// </summary>
        /// <typeparam name="T"> T refers to the property type</typeparam>
        /// <param name="className">Pass the className which you want to get the localized text </param>
        /// <param name="expression">Pass the property of the class whose name is the resource key</param>
        /// <param name="uintLangID">Ulocale language ID</param>
        /// <returns>Function returns localized text</returns>
        public static string GetLocalizedString<T>(string className, Expression<Func<T>> expression, uint uintLangID)
        {
            className = className.SpliClassName();
            var fieldName = GetPropertyName(expression);
            return SPResources.GetLocalizedString(className, fieldName, uintLangID);
        }


        /// <summary>
        /// This function returns the localized text which is present in .resx file for given class
        /// </summary>
        /// <param name="web"> SPWeb object </param>
        /// <param name="className">Pass the className which you want to get the localized text </param>
        /// <param name="fieldName">Pass the fieldName of the class</param>
        /// <returns>Function returns localized text</returns>
        public static string GetLocalizedString(SPWeb web, string className, string fieldName)
        {
            //Getting the CurrentUICulture from SPWeb
            int intLangID = web.Locale.LCID;
            className = className.SpliClassName();
            return SPResources.GetLocalizedString(className, fieldName, (uint)intLangID);
        }



        /// <summary>
        /// This function returns the localized text which is present in .resx file for given class
        /// </summary>
        /// <typeparam name="T"> T refers to the property type</typeparam>
        /// <param name="siteUrl"> URL of the site whose locale is used </param>
        /// <param name="className">Pass the className which you want to get the localized text </param>
        /// <param name="expression">Pass the property of the class whose name is the resource key</param>
        /// <returns>Function returns localized text</returns>
        public static string GetLocalizedString<T>(string siteUrl, string className, Expression<Func<T>> expression)
        {
            // The site and web are opened only to read the locale, and both are disposed when the
            // lookup returns.
            using (SPSite site = new SPSite(siteUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    //Getting the CurrentUICulture from SPWeb
                    int intLangID = web.Locale.LCID;
                    className = className.SpliClassName();
                    var fieldName = GetPropertyName(expression);
                    return SPResources.GetLocalizedString(className, fieldName, (uint)intLangID);
                }
            }
        }





        /// <summary>
        /// This function returns the localized DataTable depending on Current UI culture
        /// </summary>
        /// <param name="pdtblTable"> Pass the preocessed datatable</param>
        /// <returns>This function returns the localized DataTable depending on Current UI culture</returns>
        public static DataTable GetLocalizedTable(DataTable pdtblTable)
        {
            // The current thread's UI culture picks the language, so the result depends on the
            // request thread.
            int intLangID = System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;
            return LocalizeTable(pdtblTable, (uint)intLangID);
        }



        /// <summary>
        /// This function returns the localized DataTable for the given language
        /// </summary>
        /// <param name="pdtblTable"> Pass the preocessed datatable</param>
        /// <param name="puintLCID"> spWeb.Locale.LCID</param>
        /// <returns>This function returns the localized DataTable for the given language</returns>
        public static DataTable GetLocalizedTable(DataTable pdtblTable, uint puintLCID)
        {
            return LocalizeTable(pdtblTable, puintLCID);
        }

        /// <summary>
        /// This function replaces the IDS token with the localized text and returns localized text
        /// </summary>
        /// <param name="pstrData">Pass data to be localized</param>
        /// <param name="pstrClassName">Pass class name</param>
        /// <param name="puintLCID">Ulocale language ID</param>
        /// <returns></returns>
        public static string ReplaceIdsWithLocalizedString(string pstrData, string pstrClassName, uint puintLCID)
        {
            // Rplace the className with name which you find in Properties of your dll
            //  if its out of resx               
            pstrClassName = pstrClassName.SpliClassName();

            // A token starts with an underscore, has "_IDS_" inside and ends with two underscores,
            // e.g. "_Common_IDS_Save__". Word characters include underscores, so two tokens with
            // no space between them can be matched as one.
            Regex rgx = new Regex(@"_\w*_IDS_\w*__");
            int intCountIds = 0;
            var matchIds = rgx.Matches(pstrData);
            intCountIds = matchIds.Count;

            // The pattern has no capture groups, so Groups holds only group 0, the whole token,
            // and the inner loop runs once per match.
            for (int k = 0; k < intCountIds; k++)
            {
                Match match = matchIds[k];
                {
                    int captureCounterIds = match.Groups.Count;
                    for (int j = 0; j < captureCounterIds; j++)
                    {
                        Group g = match.Groups[j];
                        if (g.Success)
                        {
                            string lstrMessage = match.Groups[j].Value;
                            string lstrLocalizedMessage = SPResources.GetLocalizedString(pstrClassName, lstrMessage, puintLCID);
                            // Replacing the whole string with the translation gives back the
                            // translation itself.
                            string lstrRepLocalizedMessage = lstrMessage.Replace(lstrMessage, lstrLocalizedMessage);
                            // Replace changes every copy of the token in the text, so a repeated
                            // token is translated on its first match. On later matches the token
                            // is no longer in the text, and the call changes nothing.
                            pstrData = pstrData.Replace(lstrMessage, lstrRepLocalizedMessage);
                        }
                    }
                }
            }
            return pstrData;
        }

        #region Private Function
        /// <summary>
        /// This function returns the localized text which is present in .resx file for given class
        /// </summary>
        /// <param name="className">Pass the calss name which you want to get the localized text </param>
        /// <param name="fieldName">Pass the field name of the class</param>
        /// <param name="langID">Ulocale language ID</param>
        /// <returns>Function returns localized text</returns>
        public static string GetLocalizedString(string className, string fieldName, uint langID)
        {
            //Spliting the class and removing the Project.Resources
            className = className.SpliClassName();
            // The key is built as "$Resources:{class},{field}", and the class name is passed again
            // as the resource file to look in.
            string localizedText = SPUtility.GetLocalizedString(string.Format("$Resources:{0},{1}", className, fieldName), className, langID);

            //Returning the resource key if the localized text is not present in the resource file
            if (localizedText.StartsWith("$Resources", StringComparison.InvariantCultureIgnoreCase))
            {
                localizedText = fieldName;
            }

            return localizedText;
        }

        /// <summary>
        /// This function used get property name to get from localization file
        /// </summary>
        /// <typeparam name="T">Datatype for property</typeparam>
        /// <param name="expression">Linq expression to get proeprty name</param>
        /// <returns>Property name</returns>
        public static string GetPropertyName<T>(Expression<Func<T>> expression)
        {
            // The cast throws when the lambda body is not a plain member access, e.g. () =>
            // Foo.Bar works but () => Foo.Bar + "x" does not. Only the member name is used, never
            // its value.
            MemberExpression body = (MemberExpression)expression.Body;
            return body.Member.Name;
        }

        /// <summary>
        /// This function get the class name and spilt this
        /// </summary>
        /// <param name="pstrClassNAme">Pass class name</param>
        /// <returns>Return spilt class name</returns>
        private static string SpliClassName(this string pstrClassNAme)
        {
            string lstrClassName = pstrClassNAme;

            if (lstrClassName.Contains("Resources."))
            {
                // Skips past the last "Resources." and its 10 characters. Example:
                // "Proj.Resources.Talberen_Common" becomes "Talberen_Common"; a name without
                // "Resources." is returned unchanged.
                lstrClassName = lstrClassName.Substring(lstrClassName.LastIndexOf("Resources.") + 10);
            }
            return lstrClassName;
        }

        /// <summary>
        /// This function used for replace IDS in Datatable and returns Localized DataTable.
        /// </summary>
        /// <param name="pdtblTable">Pass Datatable for localization</param>
        /// <param name="puintLCID">Pass LCID</param>
        /// <returns></returns>
        private static DataTable LocalizeTable(DataTable pdtblTable, uint puintLCID)
        {
            int intColumnCount = pdtblTable.Columns.Count;
            int intRowsCount = pdtblTable.Rows.Count;
            // Rplace the className with name which you find in Properties of your dll
            //  if its out of resx
            string lstrClassName = Resources.Talberen_Common.ResourceManager.BaseName.SpliClassName();

            // The same two patterns are used for every cell; the table is changed in place and
            // also returned.
            Regex rgx = new Regex(@"_\w*_IDS_\w*__");
            Regex rgxIDD = new Regex(@"IDD\w*");
            int intCountIds = 0;
            MatchCollection matchIds = null;
            for (int i = 0; i < intRowsCount; i++)
            {
                for (int j = 0; j < intColumnCount; j++)
                {
                    // DBNull turns into an empty string here, so no match is found and the cell is
                    // left as it is.
                    string lstrValue = pdtblTable.Rows[i][j].ToString();
                    matchIds = rgx.Matches(lstrValue);
                    intCountIds = matchIds.Count;
                    for (int k = 0; k < intCountIds; k++)
                    {
                        Match match = matchIds[k];
                        {
                            int captureCounterIds = match.Groups.Count;
                            for (int captureCount = 0; captureCount < captureCounterIds; captureCount++)
                            {
                                Group g = match.Groups[captureCount];
                                if (g.Success)
                                {
                                    string lstrMessage = match.Groups[captureCount].Value;
                                    string lstrLocalizedMessage = GetLocalizedString(lstrClassName, lstrMessage, puintLCID);
                                    string lstrRepLocalizedMessage = lstrMessage.Replace(lstrMessage, lstrLocalizedMessage);
                                    lstrValue = lstrValue.Replace(lstrMessage, lstrRepLocalizedMessage);
                                    // The cell is written back after each replacement, so a cell
                                    // that holds no token keeps its original value and type.
                                    pdtblTable.Rows[i][j] = lstrValue;
                                }
                            }
                        }
                    }
                    // The IDD pass scans the text after the IDS pass, so it also sees any
                    // translated text that contains "IDD". An "IDD" token runs to the first
                    // character that is not a word character.
                    matchIds = rgxIDD.Matches(lstrValue);
                    intCountIds = matchIds.Count;
                    for (int k = 0; k < intCountIds; k++)
                    {
                        Match match = matchIds[k];
                        {
                            int captureCounterIds = match.Groups.Count;
                            for (int captureCount = 0; captureCount < captureCounterIds; captureCount++)
                            {
                                Group g = match.Groups[captureCount];
                                if (g.Success)
                                {
                                    string lstrMessage = match.Groups[captureCount].Value;
                                    string lstrLocalizedMessage = GetLocalizedString(lstrClassName, lstrMessage, puintLCID);
                                    string lstrRepLocalizedMessage = lstrMessage.Replace(lstrMessage, lstrLocalizedMessage);
                                    lstrValue = lstrValue.Replace(lstrMessage, lstrRepLocalizedMessage);
                                    pdtblTable.Rows[i][j] = lstrValue;
                                }
                            }
                        }
                    }
                }
            }

            return pdtblTable;
        }
        #endregion Private Function

        #region Struct SharepointResourceID
        /// <summary>
        /// The name of the SharePoint resource file that holds the shared IDs listed below.
        /// </summary>
        public struct SharepointResourceFile
        {
            public const string Core = "Core";
        }

        /// <summary>
        /// Resource keys inside that file. The values are used as keys exactly as written,
        /// including the lowercase "webpartgalleryList".
        /// </summary>
        public struct SharepointResourceID
        {
            public const string Tasks_MyTasks = "Tasks_MyTasks";
            public const string All_Documents = "All_Documents";
            public const string Created_By = "Created_By";
            public const string Tasks_Completed = "Tasks_Completed";
            public const string Folder = "Folder";
            public const string Task = "Task";
            public const string WebpartgalleryList = "webpartgalleryList";
        }

        #endregion
    }
}
