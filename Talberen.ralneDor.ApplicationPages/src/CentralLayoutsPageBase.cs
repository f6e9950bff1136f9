/*
 * Makes every derived page use the master page named by the CentralDefaultAppMaster app setting.
 * The path is set in OnPreInit, after the base runs, because ASP.NET accepts a master page only
 * that early.
 */
using System;
using System.Web;
using Microsoft.SharePoint.WebControls;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.ApplicationPages.Common;
using log = Talberen.ralneDor.Logging;
using BusinessAccessLayer = Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
namespace Talberen.ralneDor.ApplicationPages
{
    public class CentralLayoutsPageBase : LayoutsPageBase
    {
        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);
            string strMasterpageName = string.Empty;

            strMasterpageName = "~/_layouts/" + ConfigurationSettings.AppSettings["CentralDefaultAppMaster"].ToString();
            // This replaces the value above: a setting of App.master gives
            // ~/_layouts/15/App.master.
            strMasterpageName = "~/_layouts/15/" + ConfigurationSettings.AppSettings["CentralDefaultAppMaster"].ToString();
            
            Page.MasterPageFile = strMasterpageName;
        }
    }
}
