/*
 * Shows, for one SharePoint list item named in the query string, the supporting documents recorded
 * in its SupportingDocumentsList field as a grid of links with type icons. InitializeCulture can
 * switch the request culture from a CultureInfo query parameter. OnLoad binds the grid on the
 * first request, and the paging handler sets the new page and binds again. BindSupportingDocsGrid
 * finds the item's URL, splits the semicolon-separated field into link and name rows and binds
 * them, and DgvSupportingDocs_RowDataBound then picks each row's icon from the extension in its
 * link text. Errors while binding are only logged, and the user sees no message.
 */
namespace Talberen.ralneDor.ApplicationPages
{
    using System;
    using System.Data;
    using System.Web.UI.WebControls;
    using ApplicationPages.Common;
    using Logging;
    using Microsoft.SharePoint;
    using System.Web.UI;
    using System.Globalization;
    using System.Threading;
    using Talberen.ralneDor.Configuration;
    using Talberen.ralneDor.Localization;
    using System.Linq.Expressions;

    /// <summary>
    /// This class having method for display supporting document list.
    /// </summary>
    public class RalneDorSupportingDocs : CentralLayoutsPageBase
    {
        /// <summary>
        /// Control which contains supporting document list.
        /// </summary>
        protected GridView dgvSupportingDocs;

        /// <summary>
        /// Control which contains supporting document icons.
        /// </summary>
        protected Image imgIcon;

        /// <summary>
        /// Control which contains no supporting document message.
        /// </summary>
        protected Label lblNoSupportingDocs;

        /// <summary>
        /// Runs before the controls are built, so a culture set here applies to the whole request.
        /// It acts only when a CultureInfo parameter is present and the CentralSPVersion app
        /// setting starts with "14". CreateSpecificCulture returns a culture that can be used for
        /// formatting: for example "fr" gives fr-FR for CurrentCulture, while CurrentUICulture
        /// stays the neutral fr.
        /// </summary>
        protected override void InitializeCulture()
        {
            if (Request.QueryString["CultureInfo"] != null && ConfigurationSettings.AppSettings["CentralSPVersion"].ToString().StartsWith("14"))
            {
                string strCultureInfo = Request.QueryString["CultureInfo"];
                if (!string.IsNullOrEmpty(strCultureInfo))
                {
                    this.UICulture = strCultureInfo;
                    this.Culture = strCultureInfo;
                    Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(strCultureInfo);
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(strCultureInfo);
                }
            }
            base.InitializeCulture();
        }

        /// <summary>
        /// Method to load supporting document details.
        /// </summary>
        /// <param name="e">Event argument</param>
        protected override void OnLoad(EventArgs e)
        {
            // The grid is bound only on the first request. On a postback the GridView restores
            // itself from view state, and a page change binds it again through
            // DgvSupportingDocs_PageIndexChanging.
            if (!IsPostBack)
            {
                Logger.Debug("Page load started.");
                // The label is hidden first, and the bind below shows it only when the item's
                // SupportingDocumentsList field is null.
                lblNoSupportingDocs.Visible = false;
                this.BindSupportingDocsGrid();
                Logger.Debug("Page load ended.");
            }
        }

        /// <summary>
        /// Bind the supporting documents grid
        /// </summary>
        protected void BindSupportingDocsGrid()
        {
            // A new SPSite and SPWeb are opened from the context URL and disposed when binding
            // ends. oSPWeb resolves the list item, while the unique-id lookup uses the page's
            // Web.Url.
            using (SPSite currentSite = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb oSPWeb = currentSite.OpenWeb())
                {
                    try
                    {
                        Logger.Debug("Entering...");
                        string diskFilePath = string.Empty;
                        string itemUniqueIDFromQString, docLibUniqueIDFromQString;

                        // The item path is chosen in this order. First comes the URL found from
                        // FileUniqueID and ListID, when FileURL and FileUniqueID are both in the
                        // query string. Next comes the decoded FileURL value. Last, when FileURL
                        // is absent from the query string, the FileURL text is read from the raw
                        // URL without decoding.
                        if (Request.QueryString["FileURL"] != null)
                        {
                            if (Request.QueryString["FileUniqueID"] != null)
                            {
                                // Both ids are read from the raw URL and URL-decoded before being
                                // parsed as GUIDs. A value that is not a GUID makes new Guid throw
                                // FormatException, which the catch only logs, so nothing is bound.
                                itemUniqueIDFromQString = CommonFunctions.GetQueryString(this.Request.RawUrl, "FileUniqueID=");
                                itemUniqueIDFromQString = System.Web.HttpUtility.UrlDecode(itemUniqueIDFromQString);

                                docLibUniqueIDFromQString = CommonFunctions.GetQueryString(this.Request.RawUrl, "ListID=");
                                docLibUniqueIDFromQString = System.Web.HttpUtility.UrlDecode(docLibUniqueIDFromQString);

                                // The item URL returned by the unique-id lookup is joined to the
                                // web URL, giving the full path that GetListItem receives.
                                diskFilePath = CommonFunctions.CombineUrl(Web.Url, SPCommonFunctions.GetItemURLFromUniqueID(Web.Url, new Guid(itemUniqueIDFromQString), new Guid(docLibUniqueIDFromQString)).Url);
                            }

                            if (string.IsNullOrEmpty(diskFilePath))
                            {
                                diskFilePath = CommonFunctions.GetQueryString(this.Request.RawUrl, "FileURL=");
                                diskFilePath = System.Web.HttpUtility.UrlDecode(diskFilePath);
                            }
                        }
                        if (string.IsNullOrEmpty(diskFilePath))
                        {
                            diskFilePath = CommonFunctions.GetQueryString(this.Request.RawUrl, "FileURL=");
                        }
                        Logger.Debug("strUrl : " + diskFilePath);
                        SPListItem li = oSPWeb.GetListItem(diskFilePath);

                        // A null field value takes the no-documents branch. Any non-null value,
                        // even an empty one, goes through the split below and produces at least
                        // one row.
                        if (((SPItem)li)["SupportingDocumentsList"] != null)
                        {
                            Logger.Debug("SupportingDocumentsList property not null");
                            string[] supportingDocuments;
                            string supportingDocumentsList = ((SPItem)li)["SupportingDocumentsList"].ToString();

                            // One trailing semicolon is removed so that Split does not add an
                            // empty last entry. For example, "Docs/Spec.docx;Docs/Folder/;" gives
                            // the two entries "Docs/Spec.docx" and "Docs/Folder/". Only one
                            // semicolon is removed, so "a;;" still gives "a" and an empty entry.
                            if (supportingDocumentsList.EndsWith(";"))
                            {
                                supportingDocumentsList = supportingDocumentsList.Substring(0, supportingDocumentsList.Length - 1);
                            }

                            supportingDocuments = supportingDocumentsList.Split(new char[] { ';' });

                            // DocLinks holds the whole entry, and DocName holds the part after its
                            // last slash.
                            DataTable SupportingDocList = new System.Data.DataTable();
                            SupportingDocList.Columns.Add("DocLinks");
                            SupportingDocList.Columns.Add("DocName");

                            for (int i = 0; i < supportingDocuments.Length; i++)
                            {
                                DataRow dRow = SupportingDocList.NewRow();
                                string strDocName = string.Empty;

                                // The name is the text after the last '/'; for example,
                                // "Docs/Spec.docx" gives "Spec.docx". With no slash at all,
                                // LastIndexOf returns -1 and Substring(0) keeps the whole entry,
                                // and an empty entry gives an empty name.
                                if (!supportingDocuments[i].EndsWith(@"/"))
                                {
                                    int pos = supportingDocuments[i].LastIndexOf('/');
                                    strDocName = supportingDocuments[i].Substring(pos + 1);
                                }
                                else
                                {
                                    // An entry ending in '/' loses that slash first, and the
                                    // result is written back into the array. So "Docs/Folder/"
                                    // gives the link "Docs/Folder" and the name "Folder".
                                    supportingDocuments[i] = supportingDocuments[i].Substring(0, supportingDocuments[i].Length - 1);
                                    int pos = supportingDocuments[i].LastIndexOf('/');
                                    strDocName = supportingDocuments[i].Substring(pos + 1);
                                }
                                dRow["DocLinks"] = supportingDocuments[i];
                                dRow["DocName"] = strDocName;
                                SupportingDocList.Rows.Add(dRow);
                            }
                            if (SupportingDocList.Rows.Count != 0)
                            {
                                // This DataTable is the source for this bind only. Every bind,
                                // paging included, builds it again from the list item.
                                this.dgvSupportingDocs.DataSource = SupportingDocList;
                                this.dgvSupportingDocs.DataBind();
                            }
                        }
                        else
                        {
                            //display no supporting documents
                            Logger.Debug("SupportingDocumentsList property null");
                            lblNoSupportingDocs.Visible = true;
                            lblNoSupportingDocs.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ralneDorSupportingDocs_IDM_NoDocsToShow);
                        }
                        Logger.Debug("Exiting...");
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged only. The page renders with whatever state the grid
                        // and label had before the error, and the user sees no message.
                        Logger.Error("Error occured: ", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Specify what should do after row binding.
        /// </summary>
        /// <param name="sender">Contains sender type</param>
        /// <param name="e">GridViewRowEventArgs</param>
        protected void DgvSupportingDocs_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // This depends on the grid's column layout: cell 2 must hold a HyperLink as its
                // first control, and cell 1 must hold an Image with the ID imgIcon. Otherwise the
                // cast fails or FindControl returns null. The extension is taken from the link's
                // text, not from its URL.
                HyperLink link = (HyperLink)e.Row.Cells[2].Controls[0];
                string urlName = link.Text;
                string extension = System.IO.Path.GetExtension(urlName);
                // Upper-cased with the invariant culture so that matching does not depend on the
                // culture InitializeCulture may have set; for example, "Report.Docx" gives
                // ".DOCX".
                extension = extension.ToUpperInvariant();
                switch (extension)
                {
                    // Every case assigns ImageUrl twice. The second assignment replaces the first,
                    // so the /_layouts/15/images path is the one that renders.
                    case ".DOC":
                        // Found a word file, show the word icon
                        Image imgWordIcon = (Image)e.Row.Cells[1].FindControl("imgIcon");
                        imgWordIcon.ImageUrl = "/_layouts/images/icdoc.gif";
                        imgWordIcon.ImageUrl = "/_layouts/15/images/icdoc.gif";
                        break;

                    case ".DOCX":
                        // Found a word file, show the word icon
                        Image imgWordIcon1 = (Image)e.Row.Cells[1].FindControl("imgIcon");
                        imgWordIcon1.ImageUrl = "/_layouts/images/icdoc.gif";
                        imgWordIcon1.ImageUrl = "/_layouts/15/images/icdoc.gif";
                        break;

                    case ".TXR":
                        // Found a txr file, show the txr icon
                        Image imgTxrIcon = (Image)e.Row.Cells[1].FindControl("imgIcon");
                        imgTxrIcon.ImageUrl = "/_layouts/images/txr.ico";
                        imgTxrIcon.ImageUrl = "/_layouts/15/images/txr.ico";
                        break;

                    case ".HTML":
                        // Found a html file, show the html icon
                        Image imgHtmlIcon = (Image)e.Row.Cells[1].FindControl("imgIcon");
                        imgHtmlIcon.ImageUrl = "/_layouts/images/ichtm.gif";
                        imgHtmlIcon.ImageUrl = "/_layouts/15/images/ichtm.gif";
                        break;

                    case ".XLS":
                        // Found a excel file, show the excel icon
                        Image imgExcelIcon = (Image)e.Row.Cells[1].FindControl("imgIcon");
                        imgExcelIcon.ImageUrl = "/_layouts/images/icxls.gif";
                        imgExcelIcon.ImageUrl = "/_layouts/15/images/icxls.gif";
                        break;

                    case ".XLST":
                        Image imgExcelIconxlst = (Image)e.Row.Cells[1].FindControl("imgIcon");
                        imgExcelIconxlst.ImageUrl = "/_layouts/images/icxls.gif";
                        imgExcelIconxlst.ImageUrl = "/_layouts/15/images/icxls.gif";
                        break;

                    case ".XLSM":
                        Image imgExcelIconxlsm = (Image)e.Row.Cells[1].FindControl("imgIcon");
                        imgExcelIconxlsm.ImageUrl = "/_layouts/images/icxls.gif";
                        imgExcelIconxlsm.ImageUrl = "/_layouts/15/images/icxls.gif";
                        break;

                    case ".XLSX":
                        Image imgExcelIconxlsx = (Image)e.Row.Cells[1].FindControl("imgIcon");
                        imgExcelIconxlsx.ImageUrl = "/_layouts/images/icxls.gif";
                        imgExcelIconxlsx.ImageUrl = "/_layouts/15/images/icxls.gif";
                        break;

                    case ".TXT":
                        Image imgTextFileIcon = (Image)e.Row.Cells[1].FindControl("imgIcon");
                        imgTextFileIcon.ImageUrl = "/_layouts/images/ictxt.gif";
                        imgTextFileIcon.ImageUrl = "/_layouts/15/images/ictxt.gif";
                        break;

                    case ".QSQ":
                        Image imgQueryIcon = (Image)e.Row.Cells[1].FindControl("imgIcon");
                        imgQueryIcon.ImageUrl = "/_layouts/images/qsq.ico";
                        imgQueryIcon.ImageUrl = "/_layouts/15/images/qsq.ico";
                        break;

                    // Path.GetExtension returns an empty string for text with no extension, such
                    // as the name "Folder" made from a trailing-slash entry, and that row gets the
                    // folder icon.
                    case "":
                        Image imgFolderIcon = (Image)e.Row.Cells[1].FindControl("imgIcon");
                        imgFolderIcon.ImageUrl = "/_layouts/images/folder.gif";
                        imgFolderIcon.ImageUrl = "/_layouts/15/images/folder.gif";
                        break;

                    // Any extension not listed above, for example ".PDF", gets the generic icon.
                    default:
                        // show generic image
                        Image imgGenericIcon = (Image)e.Row.Cells[1].FindControl("imgIcon");
                        imgGenericIcon.ImageUrl = "/_layouts/images/icgen.gif";
                        imgGenericIcon.ImageUrl = "/_layouts/15/images/icgen.gif";
                        break;
                }
            }
        }

        /// <summary>
        /// For supporting documents page.
        /// Method called on changing of page index for the grid
        /// </summary>
        /// <param name="sender">Contains sender type
        /// </param>
        /// <param name="e">GridViewPageEventArgs</param>
        protected void DgvSupportingDocs_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            Logger.Debug("Entering...");
            // The new index must be set before binding again. The grid does not keep its DataTable
            // between postbacks, so BindSupportingDocsGrid reads the item again and rebuilds all
            // rows, and the grid shows the page for the new index.
            this.dgvSupportingDocs.PageIndex = e.NewPageIndex;
            this.BindSupportingDocsGrid();
            Logger.Debug("Exiting...");
        }
    }
}
