/*
 * Shows items tied to one file, chosen by the query string. With fileURL, it lists the current
 * user's workflow tasks for the file, plus those of an optional associated file. With
 * SupportingFileURL, it lists the file's supporting documents. Each item URL is resolved from
 * unique and list GUIDs when FileUniqueID is present, and otherwise taken from the raw URL
 * parameter. A task list with exactly one row redirects straight to that task's edit URL;
 * otherwise it is bound to the task grid. Supporting documents come from a semicolon-separated
 * item field, get an icon per extension on row binding, and are rebound on paging from the URL
 * kept in lblFileURL.
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages
{
    public class TalberenItems : CentralLayoutsPageBase
    {
        protected Label lblMessage;
        protected Microsoft.SharePoint.WebControls.SPGridView spGridViewTasks;
        protected System.Web.UI.WebControls.Label lblNoSupportingDocs;
        protected System.Web.UI.WebControls.GridView dgvSupportingDocs;
        /// <summary>
        /// Holds the supporting file URL HTML-encoded. Because OnLoad skips postbacks, paging reads
        /// the URL back from here through view state.
        /// </summary>
        protected System.Web.UI.WebControls.Label lblFileURL;
        protected System.Web.UI.WebControls.Label label1;
        protected System.Web.UI.WebControls.Label lblItemType;

        /// <summary>
        /// Applies the CultureInfo query value only when the CentralSPVersion app setting starts
        /// with "14". The page Culture, UICulture and both thread cultures are set from it. The
        /// thread's CurrentCulture uses CreateSpecificCulture, so a neutral name such as "fr"
        /// becomes a specific culture for formatting. An unknown culture name throws. The base call
        /// always runs afterwards.
        /// </summary>
        protected override void InitializeCulture()
        {
            if (Request.QueryString["CultureInfo"] != null)
            {
                if (ConfigurationSettings.AppSettings["CentralSPVersion"].ToString().StartsWith("14"))
                {
                    string cultInfo = Request.QueryString["CultureInfo"];
                    if (!string.IsNullOrEmpty(cultInfo))
                    {
                        UICulture = cultInfo;
                        Culture = cultInfo;
                        System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(cultInfo);
                        System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(cultInfo);
                    }
                }
            }
            base.InitializeCulture();
        }

        protected override void OnLoad(EventArgs e)
        {
            // Only the first request builds the page. Grid paging rebinds through
            // DgvSupportingDocs_PageIndexChanging instead.
            if (!IsPostBack)
            {
                string strItemURL = string.Empty;
                string strUniqueID;
                string strListID;

                // fileURL takes precedence. SupportingFileURL is consulted only when fileURL is
                // absent.
                if (Request.QueryString["fileURL"] != null)
                {
                    if (Request.QueryString["FileUniqueID"] != null)
                    {
                        // The ID values are read from the raw URL and then URL-decoded. They must
                        // be GUID strings, because new Guid throws otherwise and nothing in OnLoad
                        // catches it.
                        strUniqueID = CommonFunctions.GetQueryString(Request.RawUrl, "FileUniqueID=");
                        strUniqueID = HttpUtility.UrlDecode(strUniqueID);
                        strListID = CommonFunctions.GetQueryString(Request.RawUrl, "ListID=");
                        strListID = HttpUtility.UrlDecode(strListID);
                        // The item's URL is looked up by unique ID within the given list and
                        // joined onto the current web's URL.
                        strItemURL = CommonFunctions.CombineUrl(Web.Url, SPCommonFunctions.GetItemURLFromUniqueID(Web.Url, new Guid(strUniqueID), new Guid(strListID)).Url);
                    }
                    // Falls back to the fileURL parameter when no unique ID was given or the
                    // lookup produced an empty URL.
                    if (string.IsNullOrEmpty(strItemURL))
                    {
                        strItemURL = CommonFunctions.GetQueryString(Request.RawUrl, "fileURL=");
                        strItemURL = HttpUtility.UrlDecode(strItemURL);
                    }
                    Logger.Debug("strItemURL : " + strItemURL);
                    lblItemType.Text = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.TalberenItems_IDC_CentralTask);
                    DataTable dtblTask = GetFileTask(strItemURL);

                    // Only a non-empty AssociatedfileURL adds a second set of tasks.
                    if (!string.IsNullOrEmpty(Request.QueryString["AssociatedfileURL"]))
                    {
                        // Cleared so the fallback check below applies to the associated file and
                        // does not reuse the first file's URL.
                        strItemURL = string.Empty;
                        // The presence of FileUniqueID, not AssociatedFileUniqueID, decides
                        // whether the associated item is resolved from AssociatedFileUniqueID and
                        // AssociatedListID.
                        if (Request.QueryString["FileUniqueID"] != null)
                        {
                            strUniqueID = CommonFunctions.GetQueryString(Request.RawUrl, "AssociatedFileUniqueID=");
                            strUniqueID = HttpUtility.UrlDecode(strUniqueID);
                            strListID = CommonFunctions.GetQueryString(Request.RawUrl, "AssociatedListID=");
                            strListID = HttpUtility.UrlDecode(strListID);
                            strItemURL = CommonFunctions.CombineUrl(Web.Url, SPCommonFunctions.GetItemURLFromUniqueID(Web.Url, new Guid(strUniqueID), new Guid(strListID)).Url);
                        }
                        if (string.IsNullOrEmpty(strItemURL))
                        {
                            strItemURL = CommonFunctions.GetQueryString(Request.RawUrl, "AssociatedfileURL=");
                            strItemURL = HttpUtility.UrlDecode(strItemURL);
                        }
                        Logger.Debug("strItemURL : " + strItemURL);
                        lblItemType.Text = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.TalberenItems_IDC_CentralTask);
                        DataTable dtblTaskAssociated = GetFileTask(strItemURL);
                        // The associated file's rows are merged into the first table, with
                        // preserveChanges true keeping dtblTask's values. If the table defines a
                        // primary key, rows that share a key are combined rather than duplicated.
                        dtblTask.Merge(dtblTaskAssociated, true);
                    }
                    // Exactly one task redirects to its edit form. Zero or several go to BindGrid,
                    // which shows a message when there are none.
                    if (!RedirectIfSingleTask(dtblTask))
                    {
                        BindGrid(dtblTask);
                    }
                }
                else if (Request.QueryString["SupportingFileURL"] != null)
                {
                    strItemURL = string.Empty;
                    if (Request.QueryString["FileUniqueID"] != null)
                    {
                        strUniqueID = CommonFunctions.GetQueryString(Request.RawUrl, "FileUniqueID=");
                        strUniqueID = HttpUtility.UrlDecode(strUniqueID);
                        strListID = CommonFunctions.GetQueryString(Request.RawUrl, "ListID=");
                        strListID = HttpUtility.UrlDecode(strListID);
                        strItemURL = CommonFunctions.CombineUrl(Web.Url, SPCommonFunctions.GetItemURLFromUniqueID(Web.Url, new Guid(strUniqueID), new Guid(strListID)).Url);
                    }

                    if (string.IsNullOrEmpty(strItemURL))
                    {
                        strItemURL = CommonFunctions.GetQueryString(Request.RawUrl, "SupportingFileURL=");
                        strItemURL = HttpUtility.UrlDecode(strItemURL);
                    }

                    Logger.Debug("strItemURL : " + strItemURL);
                    // HTML-encoded before display; DgvSupportingDocs_PageIndexChanging decodes it
                    // again to rebind.
                    lblFileURL.Text = HttpUtility.HtmlEncode(strItemURL);
                    BindSupportingDocsGrid(strItemURL);
                    lblItemType.Text = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.TalberenItems_IDC_SupportingFiles);
                }
                else
                {
                    // None of the recognized parameters is present, so only a message is shown.
                    lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.TalberenItems_IDM_EmptyItemURL);
                    lblMessage.Visible = true;
                }
            }
        }

        /// <summary>
        /// Reads the SupportingDocumentsList field of the item at pstrFileUrl and binds one row per
        /// entry, with DocLinks holding the link and DocName holding its last path segment. For
        /// example, "/Docs/a.docx;/Docs/Sub/;" yields ("/Docs/a.docx", "a.docx") and ("/Docs/Sub",
        /// "Sub"). A null field shows the no-documents label instead. Any error, such as a URL that
        /// is not an item in this web, is only logged and leaves the grid empty.
        /// </summary>
        protected void BindSupportingDocsGrid(string pstrFileUrl)
        {
            SPWeb site = Web;
            {
                try
                {
                    Logger.Debug("Entering...");
                    SPListItem spListItem = site.GetListItem(pstrFileUrl);
                    if (spListItem["SupportingDocumentsList"] != null)
                    {
                        Logger.Debug("SupportingDocumentsList property not null");
                        string SupportingDocs = spListItem["SupportingDocumentsList"].ToString();
                        // The trailing separator is dropped so Split does not produce an empty
                        // final entry.
                        if (SupportingDocs.EndsWith(";"))
                        {
                            SupportingDocs = SupportingDocs.Substring(0, (SupportingDocs.Length - 1));
                        }

                        string[] strSupportDocs = SupportingDocs.Split(';');
                        DataTable dtblSupportingDocs = new DataTable();
                        dtblSupportingDocs.Columns.Add("DocLinks");
                        dtblSupportingDocs.Columns.Add("DocName");

                        for (int i = 0; i < strSupportDocs.Length; i++)
                        {
                            DataRow dr = dtblSupportingDocs.NewRow();
                            string strDocName = string.Empty;
                            // An entry with no "/" has LastIndexOf return -1, so the whole entry
                            // becomes the name.
                            if (!(strSupportDocs[i].EndsWith("/")))
                            {
                                int lastIndex = strSupportDocs[i].LastIndexOf(@"/");
                                strDocName = strSupportDocs[i].Substring(lastIndex + 1);
                            }
                            else
                            {
                                // A trailing "/" is removed from the stored link as well, so the
                                // name is the folder's own segment rather than an empty string.
                                strSupportDocs[i] = strSupportDocs[i].Substring(0, strSupportDocs[i].Length - 1);
                                int lastIndex = strSupportDocs[i].LastIndexOf(@"/");
                                strDocName = strSupportDocs[i].Substring(lastIndex + 1);
                            }

                            dr["DocLinks"] = strSupportDocs[i];
                            dr["DocName"] = strDocName;
                            dtblSupportingDocs.Rows.Add(dr);
                        }
                        if (dtblSupportingDocs.Rows.Count != 0)
                        {
                            dgvSupportingDocs.DataSource = dtblSupportingDocs;
                            dgvSupportingDocs.DataBind();
                        }
                    }
                    else
                    {
                        Logger.Debug("SupportingDocumentsList property null");
                        lblNoSupportingDocs.Visible = true;
                        lblNoSupportingDocs.Text = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.TalberenItems_IDM_NoSupportingDocument);
                    }
                    Logger.Debug("Exiting...");
                }
                catch (Exception ex)
                {
                    Logger.Error("Error occured: ", ex);
                }
            }
        }

        /// <summary>
        /// For data rows, takes the text of the HyperLink in cell 2 and picks an icon for the
        /// imgIcon control in cell 1 from its extension. The column positions must match the grid
        /// markup. The extension is upper-cased, so ".Docx" and ".DOCX" match the same case.
        /// </summary>
        protected void DgvSupportingDocs_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                HyperLink hyperLinkDocLinks = (HyperLink)e.Row.Cells[2].Controls[0];
                String txtocLinks = hyperLinkDocLinks.Text;
                string colExtention = Path.GetExtension(txtocLinks);
                colExtention = colExtention.ToUpperInvariant();
                switch (colExtention)
                {
                    case ".DOC":
                        {
                            Image imgIcon = (Image)e.Row.Cells[1].FindControl("imgIcon");
                            imgIcon.ImageUrl = "/_layouts/images/icdoc.gif";
                            imgIcon.ImageUrl = "/_layouts/15/images/icdoc.gif";
                            break;
                        }
                    case ".DOCX":
                        {
                            Image imgIcon = (Image)e.Row.Cells[1].FindControl("imgIcon");
                            imgIcon.ImageUrl = "/_layouts/images/icdoc.gif";
                            imgIcon.ImageUrl = "/_layouts/15/images/icdoc.gif";
                            break;
                        }
                    case ".TXR":
                        {
                            Image imgIcon = (Image)e.Row.Cells[1].FindControl("imgIcon");
                            imgIcon.ImageUrl = "/_layouts/images/txr.ico";
                            imgIcon.ImageUrl = "/_layouts/15/images/txr.ico";
                            break;
                        }
                    case ".HTML":
                        {
                            Image imgIcon = (Image)e.Row.Cells[1].FindControl("imgIcon");
                            imgIcon.ImageUrl = "/_layouts/images/ichtm.gif";
                            imgIcon.ImageUrl = "/_layouts/15/images/ichtm.gif";
                            break;
                        }
                    case ".XLS":
                        {
                            Image imgIcon = (Image)e.Row.Cells[1].FindControl("imgIcon");
                            imgIcon.ImageUrl = "/_layouts/images/icxls.gif";
                            imgIcon.ImageUrl = "/_layouts/15/images/icxls.gif";
                            break;
                        }
                    case ".XLST":
                        {
                            Image imgIcon = (Image)e.Row.Cells[1].FindControl("imgIcon");
                            imgIcon.ImageUrl = "/_layouts/images/icxls.gif";
                            imgIcon.ImageUrl = "/_layouts/15/images/icxls.gif";
                            break;
                        }
                    case ".XLSM":
                        {
                            Image imgIcon = (Image)e.Row.Cells[1].FindControl("imgIcon");
                            imgIcon.ImageUrl = "/_layouts/images/icxls.gif";
                            imgIcon.ImageUrl = "/_layouts/15/images/icxls.gif";
                            break;
                        }
                    case ".XLSX":
                        {
                            Image imgIcon = (Image)e.Row.Cells[1].FindControl("imgIcon");
                            imgIcon.ImageUrl = "/_layouts/images/icxls.gif";
                            imgIcon.ImageUrl = "/_layouts/15/images/icxls.gif";
                            break;
                        }
                    case ".TXT":
                        {
                            Image imgIcon = (Image)e.Row.Cells[1].FindControl("imgIcon");
                            imgIcon.ImageUrl = "/_layouts/images/ictxt.gif";
                            imgIcon.ImageUrl = "/_layouts/15/images/ictxt.gif";
                            break;
                        }
                    case ".QSQ":
                        {
                            Image imgIcon = (Image)e.Row.Cells[1].FindControl("imgIcon");
                            imgIcon.ImageUrl = "/_layouts/images/qsq.ico";
                            imgIcon.ImageUrl = "/_layouts/15/images/qsq.ico";
                            break;
                        }
                    // No extension, as with folder links that had their trailing slash removed,
                    // gets the folder icon.
                    case "":
                        {
                            Image imgIcon = (Image)e.Row.Cells[1].FindControl("imgIcon");
                            imgIcon.ImageUrl = "/_layouts/images/folder.gif";
                            imgIcon.ImageUrl = "/_layouts/15/images/folder.gif";
                            break;
                        }
                    // Any extension not listed above gets the generic document icon.
                    default:
                        {
                            Image imgIcon = (Image)e.Row.Cells[1].FindControl("imgIcon");
                            imgIcon.ImageUrl = "/_layouts/images/icgen.gif";
                            imgIcon.ImageUrl = "/_layouts/15/images/icgen.gif";
                            break;
                        }
                }
            }

        }
        /// <summary>
        /// Because OnLoad does nothing on postback, the grid is refilled here from the decoded
        /// label text after the new page index is set.
        /// </summary>
        protected void DgvSupportingDocs_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            Logger.Debug("Entering...");
            dgvSupportingDocs.PageIndex = e.NewPageIndex;
            string strItemURL = HttpUtility.HtmlDecode(lblFileURL.Text);
            BindSupportingDocsGrid(strItemURL);
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Asks WorkflowManager for the tasks on pstrFileURL for the current user, passing the
        /// display name and login name. The culture name is passed only under the same conditions
        /// InitializeCulture applies it, and as an empty string otherwise. On an error it logs and
        /// transfers to the URL built by GetExceptionURL from the message.
        /// </summary>
        private DataTable GetFileTask(string pstrFileURL)
        {
            DataTable dtblFileTask = null;
            try
            {
                string strCultureInfo = string.Empty;
                if (Request.QueryString["CultureInfo"] != null)
                {
                    if (ConfigurationSettings.AppSettings["CentralSPVersion"].ToString().StartsWith("14"))
                    {
                        strCultureInfo = Request.QueryString["CultureInfo"];
                    }
                }
                WorkflowManager workflowManager = new WorkflowManager();

                dtblFileTask = workflowManager.GetFileTasks(Web.Url, pstrFileURL, Web.CurrentUser.Name, Web.CurrentUser.LoginName, strCultureInfo);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strMessage = ex.Message.ToString();
                string strUrl = CommonFunctions.GetExceptionURL(strMessage);
                Server.Transfer(strUrl);
                lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_ErrorOccuredWhileDisplayingTaskList) + ex.Message;
                lblMessage.Visible = true;
            }
            return dtblFileTask;
        }

        /// <summary>
        /// Binds the task grid when the table has rows, and otherwise shows the no-tasks message. A
        /// null table falls into the catch, which shows the error message with the exception text
        /// appended.
        /// </summary>
        private void BindGrid(DataTable pdtblTask)
        {
            try
            {
                if (pdtblTask.Rows.Count > 0)
                {
                    spGridViewTasks.DataSource = pdtblTask;
                    spGridViewTasks.DataBind();
                }
                else
                {
                    lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.TalberenItems_IDM_NoTaskFound);
                    lblMessage.Visible = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_ErrorOccuredWhileDisplayingTaskList) + ex.Message;
                lblMessage.Visible = true;
            }
        }

        /// <summary>
        /// Returns true only for a table with exactly one row, after starting a redirect to that
        /// row's EditURL. The table must have an EditURL column. Passing false lets the page finish
        /// its life cycle, so the caller uses the return value to skip binding.
        /// </summary>
        private bool RedirectIfSingleTask(DataTable pdtblTask)
        {
            bool boolIsSingleTask = false;
            if (pdtblTask.Rows.Count == 1)
            {
                string strEditUrl = pdtblTask.Rows[0]["EditURL"].ToString();
                Response.Redirect(strEditUrl, false);
                boolIsSingleTask = true;
            }
            return boolIsSingleTask;
        }
    }
}
