/*
 * Gathers workflow and task data for a SharePoint item or user into ADO.NET tables. Each public
 * method first builds an empty container with fixed string columns. If the site has a
 * "WorkflowadminsiteURL" configuration, Workflow fills that container using the configuration's
 * Value. The same container is then passed to SPCommonFunctions in every case, so both sources
 * write into one result.
 */
namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    using Microsoft.SharePoint;
    using System;
    using System.Data;
    using Talberen.ralneDor.ApplicationPages.Common;
    using Talberen.ralneDor.Logging;

    public class WorkflowManager
    {
        /// <summary>
        /// Returns a DataSet holding a "WorkFlow" table and a "Tasks" table. Any exception is
        /// logged and swallowed, so the caller gets the DataSet with whatever rows were added
        /// before the failure.
        /// </summary>
        public System.Data.DataSet GetItemWorkflowAndTask(string pstrSiteURL, string pstrFileURL, string pstrUserName)
        {
            Logger.Debug("Entering...");
            DataSet ds = this.CreateDataSetStructureForWorkflowAndTask();
            try
            {
                // A missing item or content type throws here, before either source is queried, and
                // the catch below handles it.
                SPListItem item = SPCommonFunctions.GetSPListItem(pstrSiteURL, pstrFileURL);
                SiteLevelConfiguration configuration = new SiteLevelConfiguration(pstrSiteURL, "WorkflowadminsiteURL");
                string name = item.ContentType.Name;
                // The configuration is looked up per call, so no state is kept between calls. When
                // it is absent, only SPCommonFunctions fills the result.
                if (configuration.Exists)
                {
                    Logger.Debug("Workfliw config exists get data from workflow service");
                    Workflow workflow = new Workflow();
                    workflow.GetItemWorkflowAndTask(pstrSiteURL, pstrFileURL, pstrUserName, configuration.Value, ds);
                }
                // This runs whether or not the configuration exists.
                SPCommonFunctions.GetItemWorkflowAndTask(pstrSiteURL, pstrFileURL, pstrUserName, ds);
                Logger.Debug("Exiting...");
            }
            catch (Exception exception)
            {
                // On this path "Exiting..." is not logged, and the DataSet is still returned.
                Logger.Error("Error occured: ", exception);
            }
            return ds;
        }

        /// <summary>
        /// There is no try/catch here, unlike the other two public methods, so any failure reaches
        /// the caller and no table is returned.
        /// </summary>
        public System.Data.DataTable GetFileTasks(string pstrSiteURL, string pstrFileURL, string pstrCurrentUserName, string pstrCurrentUserLogginName, string pstrCultureInfo)
        {
            Logger.Debug("Entering...");
            DataTable dataTable = this.CreateDataTableStructureForFileTask();
            SPListItem item = SPCommonFunctions.GetSPListItem(pstrSiteURL, pstrFileURL);
            SiteLevelConfiguration configuration = new SiteLevelConfiguration(pstrSiteURL, "WorkflowadminsiteURL");
            string name = item.ContentType.Name;
            if (configuration.Exists)
            {
                Logger.Debug("Workfliw config exists get data from workflow service");
                Workflow workflow = new Workflow();
                workflow.GetFileTasks(pstrSiteURL, pstrFileURL, pstrCurrentUserName, pstrCurrentUserLogginName, pstrCultureInfo, dataTable);
            }
            SPCommonFunctions.GetFileTasks(pstrSiteURL, pstrFileURL, pstrCurrentUserName, pstrCurrentUserLogginName, pstrCultureInfo, dataTable);
            Logger.Debug("Exiting...");
            return dataTable;         
        }

        /// <summary>
        /// dataTable starts as null and becomes the empty task table on the first step inside the
        /// try block.
        /// </summary>
        public DataTable GetTaskListForCurrentUser(string pstrSiteURL, string pstrCurrentUser)
        {
            DataTable dataTable = null;
            try
            {
                Logger.Debug("Entering...");
                dataTable = this.CreateDataTableStructureForTaskList();
                SiteLevelConfiguration configuration = new SiteLevelConfiguration(pstrSiteURL, "WorkflowadminsiteURL");
                if (configuration.Exists)
                {
                    Logger.Debug("Workfliw config exists get data from workflow service");
                    Workflow workflow = new Workflow();
                    workflow.GetCurrentUserTasks(pstrSiteURL, pstrCurrentUser, dataTable);
                }
                SPCommonFunctions.GetCurrentUserTasks(pstrSiteURL, pstrCurrentUser, dataTable);
            }
            catch (Exception exception)
            {
                // Only the exception message is used as the log text. Execution then continues, so
                // "Exiting..." is logged and the partly filled table is returned.
                Logger.Error(exception.Message, exception);
            }
            Logger.Debug("Exiting...");
            return dataTable;
        }

        /// <summary>
        /// Both tables need to exist with these names and columns before either source fills them.
        /// Every column holds strings.
        /// </summary>
        private System.Data.DataSet CreateDataSetStructureForWorkflowAndTask()
        {
            System.Data.DataTable dataTable = null;            
            DataSet ds = new DataSet();
            DataTable tasksTable = null;
            dataTable = new DataTable("WorkFlow");
            dataTable.Columns.Add("WorkFlowStart", typeof(string));
            dataTable.Columns.Add("WorkFlowHistory", typeof(string));
            tasksTable = new DataTable("Tasks");
            tasksTable.Columns.Add("Title", typeof(string));
            tasksTable.Columns.Add("EditURL", typeof(string));
            ds.Tables.Add(dataTable);
            ds.Tables.Add(tasksTable);
            return ds;
        }

        private System.Data.DataTable CreateDataTableStructureForFileTask()
        {
            // The collection initializer calls Columns.Add(name, type) for each pair, which gives
            // four string columns in this order.
            return new DataTable("Tasks") { 
                Columns = { 
                    { "Title", typeof(string) }, 
                    { "ID", typeof(string) }, 
                    { "UniqueID", typeof(string) }, 
                    { "EditURL", typeof(string) } 
                } 
            };
        }

        private System.Data.DataTable CreateDataTableStructureForTaskList()
        {
            // The fillers need to use these exact column names, including the "ows_" prefix and
            // the space in "ows_Created Date".
            return new DataTable("Tasks") { 
                Columns = { 
                    { "ows_Created Date", typeof(string) }, 
                    { "ows_Id", typeof(string) }, 
                    { "ows_PercentComplete", typeof(string) }, 
                    { "ows_Priority", typeof(string) }, 
                    { "ows_Status", typeof(string) }, 
                    { "ows_UniqueId", typeof(string) }, 
                    { "ows_WorkflowLink", typeof(string) }, 
                    { "ows_Title", typeof(string) } 
                } 
            };
        }
    }
}
