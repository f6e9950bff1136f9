/*
 * Central Administration page that lists the farm's diagnostic trace log files and shows the
 * entries of one chosen file in a grid. On the first request Page_Load reads the configured log
 * folder, skips any path containing "Diagnostics" and binds the rest to listFiles behind a
 * localized prompt item. FillGrid opens the selected path, splits each line on tabs, keeps rows
 * that pass the category and level filters, and binds them sorted by timestamp, newest first.
 * Errors from either method appear as text in the message label.
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Security.Principal;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

using Talberen.ralneDor.Localization;

namespace Talberen.ralneDor.ApplicationPages
{
    public class ULSLogViewer : CentralLayoutsPageBase
    {
        #region Controls
        protected DropDownList listFiles;
        protected DropDownList listTrace;
        protected DropDownList listCategories;
        protected DropDownList listEvent;
        protected Label message;
        protected DataGrid gridLog;
        #endregion

        #region Protected Methods
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                SPFarm farm;
                SPDiagnosticsService diagnosticService;
                DataTable dt;

                try
                {
                    farm = SPWebService.ContentService.Farm;
                    diagnosticService = new SPDiagnosticsService("log", farm);

                    // LogLocation can hold environment variables, so it is expanded into a usable
                    // folder path first.
                    string strLogPath = Environment.ExpandEnvironmentVariables(diagnosticService.LogLocation);

                    string[] files = null;
                    // The listing runs under the elevated process identity, so the signed-in user
                    // needs no file system rights on the folder. The result comes back through the
                    // captured files variable.
                    SPSecurity.RunWithElevatedPrivileges(delegate()
                    {
                        files = System.IO.Directory.GetFiles(strLogPath, "*.log");
                    });

                    dt = new DataTable("Lines");
                    dt.Columns.Add("Name", typeof(string));
                    dt.Columns.Add("Path", typeof(string));

                    // Walks the array backwards, so the list shows files in reverse of the order
                    // GetFiles returns, e.g. a, b, c binds as c, b, a.
                    for (int i = files.Length - 1; i > -1; i--)
                    {
                        if (files[i].IndexOf("Diagnostics") == -1)
                        {
                            // For "C:\Logs\X.log" the Name column gets "X.log" and the Path column
                            // keeps the full path, which FillGrid later opens as the selected
                            // value.
                            string[] data = new string[] { files[i].Substring(files[i].LastIndexOf("\\") + 1), files[i] };
                            dt.Rows.Add(data);
                        }
                    }

                    listFiles.DataSource = dt;
                    listFiles.DataTextField = "Name";
                    listFiles.DataValueField = "Path";
                    listFiles.DataBind();
                    // The prompt item's text and value are the same localized string, which
                    // FillGrid compares against to detect that no file is chosen.
                    listFiles.Items.Insert(0, SPResources.GetLocalizedString(
                        Resources.Talberen_Reports.ResourceManager.BaseName,
                        () => Resources.Talberen_Reports.ULSLogViewer_IDC_SelectAFile
                    ));
                }
                catch (UnauthorizedAccessException uaex)
                {
                    message.Text = uaex.Message + SPResources.GetLocalizedString(
                        Resources.Talberen_Reports.ResourceManager.BaseName,
                        () => Resources.Talberen_Reports.ULSLogViewer_IDM_NoAccess
                    );
                }
                catch (Exception ex)
                {
                    message.Text = ex.Message;
                }
            }
        }

        protected void FillGrid(object sender, EventArgs e)
        {
            try
            {
                // Picking the prompt item shows a hint and leaves the grid as it was.
                if (listFiles.SelectedValue == SPResources.GetLocalizedString(
                        Resources.Talberen_Reports.ResourceManager.BaseName,
                        () => Resources.Talberen_Reports.ULSLogViewer_IDC_SelectAFile))
                {
                    message.Text = SPResources.GetLocalizedString(
                       Resources.Talberen_Reports.ResourceManager.BaseName,
                       () => Resources.Talberen_Reports.ULSLogViewer_IDM_SelectFileToView
                   );
                    return;
                }
                message.Text = string.Empty;

                DataTable dt = new DataTable("Entries");

                dt.Columns.Add("Timestamp", typeof(string));
                dt.Columns.Add("Process", typeof(string));
                dt.Columns.Add("TID", typeof(string));
                dt.Columns.Add("Area", typeof(string));
                dt.Columns.Add("Category", typeof(string));
                dt.Columns.Add("EventID", typeof(string));
                dt.Columns.Add("Level", typeof(string));
                dt.Columns.Add("Message", typeof(string));
                dt.Columns.Add("Correlation", typeof(string));

                // FileShare.ReadWrite lets the file be opened while the trace service still has it
                // open for writing.
                FileStream fs = new FileStream(listFiles.SelectedValue, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                System.IO.StreamReader sr = new StreamReader(fs);
                // The first line holds column headers and is consumed here so it never becomes a
                // grid row. On an empty file ReadLine returns null and Split throws, which the
                // catch below reports.
                string[] columns = sr.ReadLine().Split('\t');

                while (sr.EndOfStream == false)
                {
                    // Fields map onto the nine columns in order: data[4] is Category and data[6]
                    // is Level. A line with more than nine fields makes Rows.Add throw. A line
                    // with fewer than seven throws on the index.
                    string[] data = sr.ReadLine().Split('\t');

                    // "empty" is the value for no filter. All tests are case-sensitive substring
                    // matches.
                    if ((listCategories.Text) != "empty")
                    {
                        // The event and trace filters are alternatives on the Level field. With
                        // listEvent "Critical" and listTrace "empty", a row passes if Level
                        // contains "Critical" or contains "empty".
                        if (listEvent.Text != "empty" || listTrace.Text != "empty")
                        {
                            if (data[4].IndexOf(listCategories.Text) >= 0 &&
                                (data[6].IndexOf(listEvent.Text) >= 0 || data[6].IndexOf(listTrace.Text) >= 0))
                            {
                                dt.Rows.Add(data);
                            }
                        }
                        else
                        {
                            if (data[4].IndexOf(listCategories.Text) >= 0)
                            {
                                dt.Rows.Add(data);
                            }
                        }
                    }
                    else
                    {
                        if (listEvent.Text != "empty" || listTrace.Text != "empty")
                        {
                            if (data[6].IndexOf(listEvent.Text) >= 0 || data[6].IndexOf(listTrace.Text) >= 0)
                            {
                                dt.Rows.Add(data);
                            }
                        }
                        else
                        {
                            dt.Rows.Add(data);
                        }
                    }
                }

                // Timestamps are strings, so the descending sort is by text order.
                DataView dataView = new DataView(dt, string.Empty, "Timestamp DESC", DataViewRowState.CurrentRows);

                gridLog.DataSource = dataView;
                gridLog.DataBind();

                if (sr != null)
                {
                    // Disposing the reader also closes the underlying FileStream.
                    sr.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing file or a malformed line, ends the load and shows
                // only the exception text.
                message.Text = ex.Message;
            }
        }
        #endregion
    }
}
