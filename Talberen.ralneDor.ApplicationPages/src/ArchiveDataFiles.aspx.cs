/*
 * Lists the completed data files in the "Data Files" list and lets the user move chosen ones,
 * under new names, into the completed-files destination or one of its folders. OnLoad rebuilds the
 * table's columns on every request, but it fills the folder drop-down and the grid only on the
 * first request. The Archive click reads each grid row's check box, name box and URL label. It
 * moves the file when the target is free and then rebinds the grid. The grid's row-bound handler
 * picks a file-type icon from the URL's extension, and errors in load and archive transfer to the
 * URL that CommonFunctions.GetExceptionURL builds from the message.
 */
using Microsoft.SharePoint;
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;
using Talberen.ralneDor.ApplicationPages.Common;
using Resources_Common = Talberen.ralneDor.Localization.Resources.Talberen_Common;
using Resources_Products = Talberen.ralneDor.Localization.Resources.Talberen_Products;
using SPResources = Talberen.ralneDor.Localization.SPResources;

namespace Talberen.ralneDor.ApplicationPages
{
    public class ArchiveDataFiles : CentralLayoutsPageBase
    {
        /// <summary>
        /// Names of the four base columns that CreateDataTableColumns creates; BindGridView adds
        /// FileId and CreatedOn on top of them.
        /// </summary>
        public struct DataTableColumns
        {
            public const string Name = "Name";
            public const string Title = "Title";
            public const string CreatedBy = "CreatedBy";
            public const string FileUrl = "FileUrl";
        }
        #region Private Properties
        protected GridView dgvDataFiles;
        protected DropDownList ddlFolderNames;
        protected Label lblFileDestValue;
        protected Label lblError;
        protected Button btnArchive;
        protected string strPageTitle;
        protected string strPageTitleInArea;
        /// <summary>
        /// A new table is created with each page instance, so every request starts with no columns.
        /// CreateDataTableColumns must run before BindGridView reads the column count.
        /// </summary>
        protected DataTable dtblDataFiles = new DataTable();
        #endregion

        #region Protected Methods
        protected override void OnLoad(EventArgs e)
        {
            try
            {
                strPageTitle = SPResources.GetLocalizedString<String>(
                    Resources_Products.ResourceManager.BaseName,
                    () => Resources_Products.ArchiveDataFiles_IDPT);
                strPageTitleInArea = SPResources.GetLocalizedString<String>(
                   Resources_Products.ResourceManager.BaseName,
                   () => Resources_Products.ArchiveDataFiles_IDPT_InArea);
                // Columns are added on postbacks too, because the Archive click ends by calling
                // BindGridView, which needs them.
                CreateDataTableColumns();
                // The drop-down and grid are loaded here only on the first request; on a postback
                // BtnArchive_onclick rebinds the grid itself.
                if (!IsPostBack)
                {
                    FillData(); //Load the Folder names - Root, directories in Completed Data Files
                    BindGridView(); //Loads the Data in Datagrid
                }
            }
            catch (Exception exp)
            {
                // The exception message is turned into an error page URL and the request is
                // transferred there, so the user sees that page instead of the archive form.
                string strError = exp.Message.ToString();
                string strLogURL = CommonFunctions.GetExceptionURL(strError);
                Server.Transfer(strLogURL);
            }
        }

        protected void FillData()
        {
            SPWeb objSPWeb = base.Web;
            string strFileURL = string.Empty;
            // The label holds the base destination URL that BtnArchive_onclick uses to build every
            // target path.
            lblFileDestValue.Text = BusinessAccessLayer.ShuttleServices.GenerateCompletedURL(base.Web.Url, ref strFileURL);
            // Index 0 is the localized root entry. BtnArchive_onclick treats SelectedIndex 0 as a
            // move into the destination root, so this entry must stay first.
            ddlFolderNames.Items.Insert(0, SPResources.GetLocalizedString<String>(
                Resources_Products.ResourceManager.BaseName,
                () => Resources_Products.ArchiveDataFiles_IDC_Root));
            SPListCollection objSPLists = objSPWeb.Lists;
            SPList objSPList = objSPLists["Completed Data Files"];
            // Only each folder's Name is added, and the archive step joins it directly onto the
            // destination URL.
            foreach (SPListItem objSPFolder in objSPList.Folders)
            {
                ddlFolderNames.Items.Add(objSPFolder.Name);
            }
            // With only the root entry there is nothing to choose, so the list is disabled.
            if (ddlFolderNames.Items.Count == 1)
            {
                ddlFolderNames.Enabled = false;
            }

        }
        protected void CreateDataTableColumns()
        {
            dtblDataFiles.Columns.Add(DataTableColumns.Name);
            dtblDataFiles.Columns.Add(DataTableColumns.Title);
            dtblDataFiles.Columns.Add(DataTableColumns.CreatedBy);
            dtblDataFiles.Columns.Add(DataTableColumns.FileUrl);
        }

        protected void BindGridView()
        {
            // Four columns means FileId and CreatedOn have not been added yet in this request. The
            // check stops a second call in the same request from adding them again, which
            // DataTable would reject with a DuplicateNameException.
            if (dtblDataFiles.Columns.Count == 4)
            {
                dtblDataFiles.Columns.Add("FileId");
                dtblDataFiles.Columns.Add("CreatedOn");
            }
            SPSite objSpSite = SPContext.Current.Site;
            SPWeb objSPWeb = SPContext.Current.Web;
            SPListCollection objSPLists = objSPWeb.Lists;
            SPList objSPList = objSPLists["Data Files"];

            string strFieldName = "Status";
            string strFieldValue = "Completed";

            SPQuery objSPquery = new SPQuery();
            // CAML filter that keeps only items whose Status field equals "Completed".
            objSPquery.Query = "<Where><Eq><FieldRef Name='" + strFieldName + "'/>" + "<Value Type='Text'>" + strFieldValue + "</Value></Eq></Where>";
            // Recursive scope also returns items stored inside folders of the list, not just those
            // at its top level.
            objSPquery.ViewAttributes = "Scope=\"Recursive\"";

            SPListItemCollection objSPItems = objSPList.GetItems(objSPquery);
            // Rows are cleared so that a rebind after archiving starts from an empty table.
            dtblDataFiles.Rows.Clear();
            DataRow dr;

            foreach (SPListItem objSPItem in objSPItems)
            {
                dr = dtblDataFiles.NewRow();
                // Convert.ToString turns a missing title into an empty string.
                dr["Title"] = Convert.ToString(objSPItem["Title"]);
                dr["Name"] = objSPItem["Name"].ToString();
                // The Author value is in SharePoint's "id;#name" lookup form, so the text after
                // the first ";#" is kept. For example, "7;#Display Name" gives "Display Name", and
                // a value without the separator is used as it is.
                string strAuthor = objSPItem["Author"].ToString();
                int intSeparator = strAuthor.IndexOf(";#");
                dr["CreatedBy"] = intSeparator >= 0 ? strAuthor.Substring(intSeparator + 2) : strAuthor;
                // Site-relative item URL. It reaches the grid's lblFileUrl label, which both the
                // icon handler and the archive step read.
                dr["FileUrl"] = objSPItem.Url;
                dr["CreatedOn"] = objSPItem["Created"].ToString();
                dr["FileId"] = objSPItem["Id"];
                dtblDataFiles.Rows.Add(dr);
            }

            dgvDataFiles.DataSource = dtblDataFiles;
            dgvDataFiles.DataBind();

            // With no rows, the Archive button is hidden and the localized no-files message is
            // shown instead.
            if (dgvDataFiles.Rows.Count == 0)
            {
                btnArchive.Visible = false;
                lblError.Text = SPResources.GetLocalizedString<String>(
                    Resources_Products.ResourceManager.BaseName,
                    () => Resources_Products.ArchiveDataFiles_IDM_NoFiles);
            }
        }

        protected void DgvDataFiles_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                Label lblFileUrl = (Label)e.Row.Cells[0].FindControl("lblFileUrl");
                string strExtension = lblFileUrl.Text;
                strExtension = Path.GetExtension(strExtension);
                // Upper-casing makes the match case-insensitive, so "Report.XlSx" yields ".XLSX"
                // and the Excel icon.
                strExtension = strExtension.ToUpperInvariant();

                switch (strExtension)
                {
                    case ".DOC":
                        Image imgFileType = (Image)e.Row.Cells[1].FindControl("imgIcon");
                        imgFileType.ImageUrl = "/_layouts/images/icdoc.gif";
                        break;
                    case ".DOCX":
                        Image imgFileusingName = (Image)e.Row.Cells[1].FindControl("imgIcon");
                        imgFileusingName.ImageUrl = "/_layouts/images/icdoc.gif";
                        break;
                    case ".TXR":
                        Image imgFileCreated = (Image)e.Row.Cells[1].FindControl("imgIcon");
                        imgFileCreated.ImageUrl = "/_layouts/images/txr.ico";
                        break;
                    case ".HTML":
                        Image imgFileLocation = (Image)e.Row.Cells[1].FindControl("imgIcon");
                        imgFileLocation.ImageUrl = "/_layouts/images/ichtm.gif";
                        break;
                    case ".XLS":
                        Image imgFileName = (Image)e.Row.Cells[1].FindControl("imgIcon");
                        imgFileName.ImageUrl = "/_layouts/images/icxls.gif";
                        break;
                    case ".XLST":
                        Image imgFileStatus = (Image)e.Row.Cells[1].FindControl("imgIcon");
                        imgFileStatus.ImageUrl = "/_layouts/images/icxls.gif";
                        break;
                    case ".XLSM":
                        Image imgXLSM = (Image)e.Row.Cells[1].FindControl("imgIcon");
                        imgXLSM.ImageUrl = "/_layouts/images/icxls.gif";
                        break;
                    case ".XLSX":
                        Image imgFileType1 = (Image)e.Row.Cells[1].FindControl("imgIcon");
                        imgFileType1.ImageUrl = "/_layouts/images/icxls.gif";
                        break;
                    case ".TXT":
                        Image imgFileusingName1 = (Image)e.Row.Cells[1].FindControl("imgIcon");
                        imgFileusingName1.ImageUrl = "/_layouts/images/ictxt.gif";
                        break;
                    // Path.GetExtension returns an empty string when the URL has no extension, and
                    // such rows get the folder icon.
                    case "":
                        Image imgFileCreated1 = (Image)e.Row.Cells[1].FindControl("imgIcon");
                        imgFileCreated1.ImageUrl = "/_layouts/images/folder.gif";
                        break;
                    // Any extension not listed above gets the generic icon.
                    default:
                        Image imgFileLocation1 = (Image)e.Row.Cells[1].FindControl("imgIcon");
                        imgFileLocation1.ImageUrl = "/_layouts/images/icgen.gif";
                        break;
                }
            }
            
            
        }
        #endregion

        #region Events
        protected void BtnArchive_onclick(object sender, EventArgs e)
        {
            try
            {
                SPWeb objSPWeb = SPContext.Current.Web;

                SPSite objSPSite = SPContext.Current.Site;
                // Site-level unsafe updates stay allowed for the whole loop and are switched off
                // after it. The web-level flag is switched on and off around each single move.
                objSPSite.AllowUnsafeUpdates = true;


                // Collects the names of checked files that could not be moved, each followed by "
                // ; ".
                string strFileExists = string.Empty;
                foreach (GridViewRow gridviewrow in dgvDataFiles.Rows)
                {
                    bool boolCheck = ((CheckBox)gridviewrow.FindControl("chkMove")).Checked;
                    string strFileusingName = ((TextBox)gridviewrow.FindControl("txtFileName")).Text;
                    string strFileUrl = ((Label)gridviewrow.FindControl("lblFileUrl")).Text;
                    bool validName = ValidateFileName(strFileusingName);
                    // A row is moved only when it is checked and its new name is non-empty and
                    // passes ValidateFileName. That check already rejects an empty name, so a
                    // checked row with a blank name falls to the else branch and is reported.
                    if (boolCheck && strFileusingName.Length > 0 && validName != false)
                    {
                        // The source file's extension is appended to the typed name, so the user
                        // enters the name without it.
                        string strExtension = Path.GetExtension(strFileUrl);
                        string strFileByName = string.Empty;
                        // The label holds a web-relative URL, so the web's URL is put in front of
                        // it to open the source file.
                        strFileUrl = objSPWeb.Url + "/" + strFileUrl;
                        SPFile objOldFile = objSPWeb.GetFile(strFileUrl);
                        // Worked example: destination D, new name N and source extension ".xlsx"
                        // give "D/N.xlsx" for the root entry, and "D/F/N.xlsx" when folder F is
                        // selected.
                        if (ddlFolderNames.SelectedIndex == 0)
                        {
                            strFileByName = lblFileDestValue.Text + "/" + strFileusingName + strExtension;
                        }
                        else
                        {
                            string strNewFolderName = ddlFolderNames.Text;
                            strFileByName = lblFileDestValue.Text + "/" + strNewFolderName + "/" + strFileusingName + strExtension;
                        }

                        SPFile objNewFile = objSPWeb.GetFile(strFileByName);
                        // A file already at the target is never overwritten; the source file's
                        // name is reported instead.
                        if (!objNewFile.Exists)
                        {
                            objSPWeb.AllowUnsafeUpdates = true;
                            objOldFile.MoveTo(strFileByName);
                            // When eConnect is enabled, each successful move also pushes a
                            // "Renamed" change event carrying the old and new file names.
                            if (ApplicationGlobal.eConnectEnabled)
                            {
                                Logging.Logger.Debug("ArcheiveDataFiles:File  move: SerializeToJson");
                                // Before it is sent, the destination path in the event is passed
                                // through CommonFunctions.ReplaceFirst with two configured
                                // ApplicationGlobal values.
                                string strDestinationPath = CommonFunctions.ReplaceFirst(strFileByName, ApplicationGlobal.DestinationURLIngoare, ApplicationGlobal.eConnectIngoreToUrl);
                                object changeEvent = new { EventDateTime = DateTime.Now, ChangeType = "Renamed", ObjectType = "File", ItemName = System.IO.Path.GetFileName(strFileByName), ChangedBy = objSPWeb.CurrentUser.ToString(), ByServer = ApplicationGlobal.ServerName, ClientAppVersion = ApplicationGlobal.Version, SiteId = objSPWeb.ID, DestinationPath = strDestinationPath, PreviousName = System.IO.Path.GetFileName(strFileUrl), OldDestinationPath = (string)null };
                                ApplicationGlobal.PushEvent(changeEvent);
                            }
                            objSPWeb.AllowUnsafeUpdates = false;
                        }
                        else
                        {
                            strFileExists += Path.GetFileName(strFileUrl) + " ; ";
                        }
                    }
                    else
                    {
                        // In this branch a row is reported only when it is checked and its name
                        // failed ValidateFileName; unchecked rows are skipped without a message.
                        if (strFileusingName.Length < 0 || validName == false)
                        {
                            if (boolCheck)
                            {
                                strFileExists += Path.GetFileName(strFileUrl) + " ; ";
                            }
                        }
                    }
                }
                if (strFileExists.Length > 0)
                {
                    // Drops the trailing " ; ", so "a.doc ; b.txt ; " becomes "a.doc ; b.txt",
                    // which is then shown after the localized incorrect-filename message.
                    strFileExists = strFileExists.Substring(0, strFileExists.Length - 3);
                    lblError.Text = SPResources.GetLocalizedString<String>(
                    Resources_Products.ResourceManager.BaseName,
                    () => Resources_Products.ArchiveDataFiles_IDM_IncorrectFilename) + strFileExists;

                }
                objSPSite.AllowUnsafeUpdates = false;

                // The grid's rows are read again from the list after the moves.
                BindGridView();


            }
            catch (Exception exp)
            {
                string strError = exp.Message.ToString();
                string strLogURL = CommonFunctions.GetExceptionURL(strError);
                Server.Transfer(strLogURL);
            }

        }
        private bool ValidateFileName(string pstrFileName)
        {
            // Returns true only for a non-empty name made of ASCII letters, digits, spaces,
            // underscores, at signs, dots and hyphens that also meets the dot rules below. For
            // example, "Q1 report_v2" passes, while "Q1/report" and "Q1..x" fail.
            var regexItem = new Regex("^[a-zA-Z0-9 _@.-]+$");

            bool isMatch = regexItem.Match(pstrFileName).Success;

            // Checks that the file name does not end in any periods, 
            // begin with any periods, or doesn't contain a case 
            // where there are 2 dots next to each other "..".
            // Also validates special characters, 
            // Example valid: " x " , "x", "x.txt" etc.
            // Example invalid: ".x", "..x", "x..", "x...x", "x....", ".", ".." etc.
            if (pstrFileName.EndsWith(".") || pstrFileName.StartsWith(".") ||
                pstrFileName.IndexOf("..") >= 0 || isMatch == false)
            {
                return false;
            }
            else
            {
                return true;
            }

        }
        #endregion
    }
}
