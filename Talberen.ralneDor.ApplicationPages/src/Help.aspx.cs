/*
 * Sends the user to a help site chosen from configuration. OnLoad reads the CENTRALHelpURL app
 * setting, appends a two-letter locale code taken from the current thread's UI culture, then
 * appends the version string, and redirects there. Errors are only logged. The finally block
 * redirects either to whatever URL was built or, when it is empty, to the exception page with the
 * localized help-URL-not-found message.
 */
using System;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization;
using Microsoft.SharePoint;
using LocalizationResources = Talberen.ralneDor.Localization.Resources;

namespace Talberen.ralneDor.ApplicationPages
{

    public class Help : CentralLayoutsPageBase
    {
        protected override void OnLoad(EventArgs e)
        {
            Logger.Debug("Page load started.");
            string strHelpUrl = string.Empty;

            try
            {
                string settingHelpUrl = ConfigurationSettings.AppSettings["CENTRALHelpURL"].ToString();
                strHelpUrl = settingHelpUrl;

                int language = System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;
                int currentWebLang = Web.Locale.LCID;
                // Only the listed LCIDs are mapped, so case 1033 and any unlisted culture both
                // give EN.
                string locale = @"EN";
                switch (language)
                {
                    // French - fr-FR
                    case 1036:
                        locale = "FR"; break;
                    case 1033:
                        locale = "EN"; break;
                    // German - de-DE
                    case 1031:
                        locale = "DE"; break;
                    // Spanish - es-ES
                    case 3082:
                        locale = "ES"; break;
                    // Dutch - nl-NL     
                    case 1043:
                        locale = "NL"; break;
                    default:
                        locale = "EN"; break;
                }// switch ends                                

                // The locale comes before the version: for UI culture 1031 the setting is combined
                // with DE and then with the version string.
                strHelpUrl = CommonFunctions.CombineUrl(strHelpUrl, locale);
                string strVersion = SiteUpgradeUtility.GetRalnedorversion();
                strHelpUrl = CommonFunctions.CombineUrl(strHelpUrl, strVersion);

                Logger.Debug("Page load ended.");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
            }
            finally
            {
                // This is empty only when reading the setting failed, for example a missing key
                // making ToString throw, or when the setting is empty. A later exception leaves
                // the partly built URL, which is still used.
                if (string.IsNullOrEmpty(strHelpUrl))
                {
                    string localizedString = SPResources.GetLocalizedString<string>(LocalizationResources.Talberen_Common.ResourceManager.BaseName, () => LocalizationResources.Talberen_Common.Messages_IDM_HelpURLNotFound);
                    // The error page sits under _layouts/Talberen.ralneDor of the current web,
                    // followed by what GetExceptionURL returns for the message.
                    string url = CommonFunctions.CombineUrl(SPContext.Current.Web.Url, "_layouts/Talberen.ralneDor");
                    url = CommonFunctions.CombineUrl(url, CommonFunctions.GetExceptionURL(localizedString));
                    Response.Redirect(url);
                }
                else
                {
                    Response.Redirect(strHelpUrl);
                }                
            }                        
        }
    }
}
