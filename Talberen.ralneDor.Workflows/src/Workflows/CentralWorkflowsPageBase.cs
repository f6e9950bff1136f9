using System;
using System.Linq;
using System.Linq.Expressions;

using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WorkflowActions;
using System.Web.Services.Protocols;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Localization.Resources;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Localization;






/// <summary>
/// General usage with ralneDor will be based on the central dashboard.
/// Central Dashboard is the one which allows users to access and run ralneDor processes using Overview page, it also provides a consolidated view of reports generated for IDMs,EDMs and Data Runs.
/// 
/// CentralDashboard ralnedor pages contained in this file
/// 1. CentralWorkflowsPageBase           -  Parent class used by ralnedor dashboard.
/// 
/// This class is used by ralneDor dashboard and inherits LayoutsPageBase and MasterPage is specified in ralnedor.config
/// </summary>
namespace Talberen.ralneDor.Workflows
{
    /// <summary>
    /// class extends from LayoutsPageBase
    /// </summary>
    public class CentralWorkflowsPageBase : LayoutsPageBase
    {
        /// <summary>
        /// Event handler for Page Initialization
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);
            // The master page must be set in PreInit; ASP.NET rejects a MasterPageFile change once
            // the page has moved past this stage.
            string masterPageFileURL = string.Empty;
            // Only the presence of CallApp matters, not its value; any CallApp parameter, even an
            // empty one, selects the task master.
            if (Request.QueryString["CallApp"] == null)
            {
                // The config value is appended to the layouts path as it stands, so it must be a
                // file name relative to _layouts/15; a missing key throws on ToString.
                masterPageFileURL = "~/_layouts/15/" + ConfigurationSettings.AppSettings["CentralDefaultAppMaster"].ToString();
            }
            else
            {
                masterPageFileURL = "~/_layouts/15/" + ConfigurationSettings.AppSettings["CentralDefaultTaskMaster"].ToString();
            }
            Page.MasterPageFile = masterPageFileURL;
        }
    }
}
