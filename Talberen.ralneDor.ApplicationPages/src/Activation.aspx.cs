/*
 * Serves a license activation page. On load it lets only users who pass a license-admin role check
 * stay on the page, and on the first request it fills the labels and buttons with localized text.
 * Two download buttons build the same URL: the configured DownloadLink, then the encrypted and
 * URL-encoded farm ID and activation code, then the e-mail address. One button redirects to that
 * URL and the other shows it as text for offline use. The activate button checks an uploaded .xml
 * file's signature, then calls AddLicenseActivationInfo, which either updates a known activation
 * code or adds a new one after farm, expiry, count and license-type checks. lblMsg reports each
 * outcome with a success or error CSS class.
 */
using System;
using System.Data;
using System.Linq.Expressions;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages
{
    public class Activation : CentralLayoutsPageBase
    {
        #region Webcontrols

        protected Label lblMsg;
        protected Label lblPageDescription;
        protected Label lblActivationInfo;
        protected Label lblActivationCode;
        protected Label lblActivationCodeDescription;
        protected Label lblUserInfo;
        protected Label lblEmail;
        protected Label lblWriteEmail;
        protected Label lblURLForActivation;
        protected Label lblURLForActivationDesc;
        protected Label lblSelectActivationFile;
        protected Label lblSelectActivationFileDesc;
        protected Label lblDescActivation;
        protected Label lblDescActivationDesc;

        #endregion

        /// <summary>
        /// Localized page titles; unlike the labels, they are set on every load, postbacks
        /// included, not only on the first request.
        /// </summary>
        protected string strPageTitle;
        protected string strPageTitleInArea;
        protected Button btnActivate;
        protected FileUpload xmlFileUpload;
        protected TextBox txtDescription;
        protected Button btnDownloadXML;
        protected Button btnDownloadXMLOffline;
        protected TextBox txtActivationCode;
        protected TextBox txtEmail;
        /// <summary>
        /// Holds the offline download URL as plain text; its enclosing div is hidden on the first
        /// request and shown by BtnDownloadXMLOffline_click.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlTextArea offlineLicenseURL;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divOfflineLicenseUrl;

        #region Events

        protected override void OnLoad(EventArgs e)
        {
            Roles objFunctionsClass = null;
            // Opens its own SPSite and SPWeb from the current web's URL, and the using blocks
            // dispose both when the load finishes.
            using (SPSite siteColl = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb SPWeb = siteColl.OpenWeb())
                {
                    try
                    {
                        string currentSiteURL = SPWeb.ID.ToString().ToUpper();
                        objFunctionsClass = new Roles();

                        // Users who fail the license-admin check are transferred to the error page
                        // built from the localized unauthorised message instead of seeing this
                        // page.
                        bool bStatus = objFunctionsClass.CheckralneDorLicenseAdmin(SPWeb);
                        if (!bStatus)
                        {
                            string exceptionStr = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_Unauthorised);
                            string strExURL = CommonFunctions.GetExceptionURL(exceptionStr);
                            Server.Transfer(strExURL);
                        }

                        strPageTitle = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDPT);
                        strPageTitleInArea = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDPT_InArea);

                        // Label and button texts are set only on the first request; on postbacks
                        // the controls keep their text through view state.
                        if (!IsPostBack)
                        {
                            // The offline URL panel starts hidden and is shown only after the
                            // offline download button has produced a URL.
                            divOfflineLicenseUrl.Attributes["Style"] = "display: none";
                            
                            lblPageDescription.Text = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDPD_PageDescription);
                            lblActivationInfo.Text = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDC_ActivationInfo);
                            lblActivationCode.Text = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDC_ActivationCode);
                            lblActivationCodeDescription.Text = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDC_ActivationCodeDescription);
                            lblUserInfo.Text = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDC_UserInfo);
                            lblEmail.Text = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDC_Email);
                            lblWriteEmail.Text = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDC_WriteEmail);
                            btnDownloadXMLOffline.Text = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDC_DownloadXMLOffline);
                            btnDownloadXML.Text = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDC_DownloadXML);
                            lblURLForActivation.Text = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDC_URLForActivation);
                            lblURLForActivationDesc.Text = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDC_URLForActivationDesc);
                            lblSelectActivationFile.Text = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDC_SelectActivationFile);
                            lblSelectActivationFileDesc.Text = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDC_SelectActivationFileDesc);
                            lblDescActivation.Text = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDC_DescActivation);
                            lblDescActivationDesc.Text = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDC_DescActivationDesc);
                            btnActivate.Text = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDC_ActivateLicense);
                        }

                        // Attached on every load, so the activate click posts back only when the
                        // client function ChkDescription does not return false.
                        btnActivate.Attributes.Add("onClick", "javascript:return  ChkDescription();");
                    }
                    catch (Exception ex)
                    {
                        // Any load error is logged, and the user is transferred to an error page
                        // that carries the exception message.
                        Logger.Error("Error in Page Load.", ex);
                        string exceptionStr = ex.Message.ToString();
                        string strExURL = CommonFunctions.GetExceptionURL(exceptionStr);
                        Server.Transfer(strExURL);
                    }
                    finally
                    {
                        objFunctionsClass = null;
                    }
                }
            }
        }

        //Function to activate the license from the uploaded file
        protected void BtnActivate_Click(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Button Click: btnActivate");
                // With no posted file nothing happens, and lblMsg keeps its previous text.
                if (xmlFileUpload.HasFile)
                {
                    string extn = System.IO.Path.GetExtension(xmlFileUpload.FileName);
                    // The extension check ignores case, so "license.XML" passes; any other
                    // extension gets the "file incorrect" message without reading the file.
                    if (extn.Equals(".xml", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string FilePath = xmlFileUpload.PostedFile.FileName;

                        System.IO.Stream streamPath = xmlFileUpload.PostedFile.InputStream;

                        // The signature is checked on the raw upload stream, and that same stream
                        // is then handed to AddLicenseActivationInfo, which rewinds it before
                        // parsing.
                        bool bSignVerified = Signatures.VerifySignXML(streamPath);
                        if (bSignVerified)
                        {
                            Logger.Debug("XML sign verified.");

                            // On false, AddLicenseActivationInfo has already written its own error
                            // to lblMsg, so only success is reported here; the description is
                            // cleared either way once the signature matched.
                            if (AddLicenseActivationInfo(streamPath))
                            {
                                lblMsg.Text = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDM_Success);
                                lblMsg.CssClass = "ms-successcolor";
                            }
                            // Empty the controls
                            txtDescription.Text = string.Empty;
                        }
                        else
                        {
                            Logger.Debug("XML sign did not match.");
                            lblMsg.Text = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDM_FileIncorrect);
                            lblMsg.CssClass = "ms-error";
                        }
                    }
                    else
                    {
                        lblMsg.Text = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDM_FileIncorrect);
                        lblMsg.CssClass = "ms-error";
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors, including malformed XML or a file with no tables, are only logged;
                // lblMsg is not changed.
                Logger.Error("Error occured: ", ex);
            }
        }

        // This method call for download license file for offline activation
        protected void BtnDownloadXMLOffline_click(object sender, EventArgs e)
        {
            // The encrypted token is appended straight after this value, followed by "&EmailID=",
            // so the setting has to end where a query value can begin.
            string downloadAction = ConfigurationSettings.AppSettings["DownloadLink"].ToString();
            string finalOutPut = string.Empty;
            Cryptor objCryptor = null;

            using (SPSite site = new SPSite(SPContext.Current.Web.Url))
            {
                try
                {
                    Logger.Debug("Button Click: btnDownloadXML");
                    objCryptor = new Cryptor();
                    string txtActCode = txtActivationCode.Text;
                    string serverFarmID = SPFarm.Local.Id.ToString();
                    // The plain token is the farm ID, then the literal "ActCode", then the code,
                    // e.g. a farm GUID followed by "ActCodeABC123", which is then encrypted.
                    string finalStr = serverFarmID + "ActCode" + txtActCode;
                    string output = objCryptor.Encrypt(finalStr);
                    // URL-encoding keeps any reserved characters in the encrypted text intact
                    // inside the query string.
                    output = HttpUtility.UrlEncode(output);
                    string emailID = HttpUtility.UrlEncode(txtEmail.Text);
                    // Both inputs are cleared after being read, so the e-mail and code are not
                    // echoed back on the returned page.
                    txtEmail.Text = string.Empty;
                    txtActivationCode.Text = string.Empty;
                    finalOutPut = downloadAction + output + "&EmailID=" + emailID;


                    // Unlike BtnDownloadXML_click, this shows the URL as text in the revealed
                    // panel and does not navigate to it.
                    divOfflineLicenseUrl.Attributes["Style"] = "display: block";
                    offlineLicenseURL.InnerText = finalOutPut;
                }
                catch (Exception ex)
                {
                    Logger.Error("Error occured: ", ex);
                }
            }
        }

        // This method call for download license file
        protected void BtnDownloadXML_click(object sender, EventArgs e)
        {
            string downloadAction = ConfigurationSettings.AppSettings["DownloadLink"].ToString();

            Cryptor objCryptor = null;

            using (SPSite site = new SPSite(SPContext.Current.Web.Url))
            {
                try
                {
                    Logger.Debug("Button Click: btnDownloadXML");
                    objCryptor = new Cryptor();
                    string txtActCode = txtActivationCode.Text;
                    string serverFarmID = SPFarm.Local.Id.ToString();
                    string finalStr = serverFarmID + "ActCode" + txtActCode;
                    string output = objCryptor.Encrypt(finalStr);
                    output = HttpUtility.UrlEncode(output);
                    string emailID = HttpUtility.UrlEncode(txtEmail.Text);
                    txtEmail.Text = string.Empty;
                    txtActivationCode.Text = string.Empty;
                    // Passing false as endResponse avoids the ThreadAbortException that ending the
                    // response would raise inside this try; the page finishes processing and the
                    // browser then follows the redirect.
                    Response.Redirect(downloadAction + output + "&EmailID=" + emailID, false);
                }
                catch (Exception ex)
                {
                    Logger.Error("Error occured: ", ex);
                }
            }
        }
        #endregion

        #region Methods

        //Read the XML files
        private bool AddLicenseActivationInfo(System.IO.Stream streamPath)
        {
            DataSet ds = new DataSet();
            // Rewinds the stream because the signature check may have read it to the end; without
            // this, ReadXml could see no content.
            streamPath.Position = 0;
            // DTDs are prohibited and no resolver is set, so parsing never processes a DTD or
            // fetches external resources.
            XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (XmlReader reader = XmlReader.Create(streamPath, readerSettings))
            {
                ds.ReadXml(reader);
            }
            // Only the first table the DataSet infers from the XML is used; a file that yields no
            // tables throws here, and BtnActivate_Click's catch logs the error.
            DataTable dtActivation = ds.Tables[0];

            string strFarmID = SPFarm.Local.Id.ToString();
            string strDescription = txtDescription.Text;

            LicensesActivated objLicensesActivated = new LicensesActivated();
            // Check expiry date
            if (objLicensesActivated.VerifyExpiryDate(dtActivation))
            {
                // A true result from VerifyExpiryDate means the license has expired, so activation
                // stops here.
                Logger.Debug("Expiry Date Verified and is expired.");
                lblMsg.Text = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDM_LicenseExpired);
                lblMsg.CssClass = "ms-error";
                return false;
            }
            //Check if activation exists
            if (objLicensesActivated.VerifyActivationCodeExists(dtActivation))
            {
                Logger.Debug("Activation Code Already Exists.");
                // Known codes use LicensesActivated's farm check, while new codes use the local
                // VerifyNewFarmID, which reads the file's first row.
                if (!objLicensesActivated.VerifyExistingFarmID(dtActivation, strFarmID))
                {
                    Logger.Debug("Farm ID does not match.");
                    lblMsg.Text = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDM_FarmIdMismatch);
                    lblMsg.CssClass = "ms-error";
                    return false;
                }
                if (!objLicensesActivated.CheckAvailableLicenseCount(dtActivation))
                {
                    Logger.Debug("Activation assigned to more number of  users.");
                    lblMsg.Text = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDM_LicenseAssignedToMoreUsers);
                    lblMsg.CssClass = "ms-error";
                    return false;
                }
                if (!objLicensesActivated.UpdateExistingActivationCode(dtActivation, strDescription))
                {
                    Logger.Debug("An error has occurred while updating the license.");
                    lblMsg.Text = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDM_ErrorUpdating);
                    lblMsg.CssClass = "ms-error";
                    return false;
                }
            }
            else
            {
                Logger.Debug("New Activation Code.");

                // Check the SPFarm ID
                if (!VerifyNewFarmID(dtActivation, strFarmID))
                {
                    Logger.Debug("Farm ID does not match.");
                    lblMsg.Text = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDM_FarmIdMismatch);
                    lblMsg.CssClass = "ms-error";
                    return false;
                }

                // Only new codes are checked for license type; updates of known codes skip this
                // check.
                if (MismatchLicenseType(dtActivation))
                {
                    Logger.Debug("License type does not match.");
                    lblMsg.Text = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDM_LicenseTypeMismatch);
                    lblMsg.CssClass = "ms-error";
                    return false;
                }
                // The current user's login name is stored with the new activation, together with
                // the typed description.
                if (!objLicensesActivated.AddNewActivationCode(dtActivation, strDescription, Web.CurrentUser.LoginName))
                {
                    Logger.Debug("An error has occurred while activating the license.");
                    lblMsg.Text = SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.Activation_IDM_ErrorActivating);
                    lblMsg.CssClass = "ms-error";
                    return false;
                }
            }
            return true;
        }

        // Check if the farm id in the license matches the current farm
        private bool VerifyNewFarmID(DataTable dtActivation, string strFarmID)
        {
            // Compares only the first row's SPFarmID with the current farm ID, ignoring case. An
            // empty table, or an exception such as a missing column (which is logged), yields
            // false, so activation is refused.
            bool bResult = false;
            try
            {
                Logger.Debug("Entering...");
                if (dtActivation.Rows.Count > 0)
                {
                    string strDBFarmID = dtActivation.Rows[0]["SPFarmID"].ToString();
                    if (strDBFarmID.Equals(strFarmID, StringComparison.InvariantCultureIgnoreCase))
                    {
                        bResult = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                return bResult;
            }
            Logger.Debug("Exiting...");
            return bResult;
        }
        /// <summary>
        /// Returns true only when both the first row of GetLicenseInfoList and the uploaded file's
        /// first row have a parsable, non-zero PId and their IsEnterpriseLicensing results differ.
        /// For example, an enterprise PId installed and a non-enterprise PId uploaded gives true,
        /// and activation is rejected. No installed license, or a zero or non-numeric PId, gives
        /// false.
        /// </summary>
        private bool MismatchLicenseType(DataTable dtActivation)
        {
            bool bResult = false;
            bool bLicenseInstallEnterpriseType = false;
            bool bCurrentLicenseEnterpriseType = false;

            //Get latest activated license details
            LicensesActivated objLicensesActivated = new LicensesActivated();

            DataTable dtActivationInstalled = objLicensesActivated.GetLicenseInfoList();

            //Check latest active license enterprise type
            if (dtActivationInstalled != null && dtActivationInstalled.Rows.Count > 0)
            {
                int iProductID = 0;
                int.TryParse(dtActivationInstalled.Rows[0]["PId"].ToString(), out iProductID);
                if (iProductID != 0)
                {
                    bLicenseInstallEnterpriseType = CommonFunctions.IsEnterpriseLicensing(iProductID);

                    //Check license installing
                    if (dtActivation.Rows.Count > 0)
                    {
                        int iCurrentLicenseProddID = 0;
                        int.TryParse(dtActivation.Rows[0]["PId"].ToString(), out iCurrentLicenseProddID);
                        if (iCurrentLicenseProddID != 0)
                        {
                            bCurrentLicenseEnterpriseType = CommonFunctions.IsEnterpriseLicensing(iCurrentLicenseProddID);
                            if (bCurrentLicenseEnterpriseType != bLicenseInstallEnterpriseType)
                            {
                                bResult = true;
                            }
                        }
                    }
                }
            }
            return bResult;
        }

        #endregion
    }
}
