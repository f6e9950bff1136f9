/*
 * Sets up a SharePoint web when the feature activates. It records the web's upper-cased ID, its
 * URL and two localized group names in the site configuration. It then stamps a version property
 * and updates task fields, the My Tasks view and event receivers through SiteCreation. For site
 * administrators only, it applies application content to the local server under elevated rights.
 * Finally it adds four file-extension icon mappings to DOCICON.XML. Errors in the main sequence
 * are logged and rethrown, so activation fails; the elevated step and each icon write log their
 * own errors and let activation go on.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using System.Xml;
using System.IO;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Localization.Resources;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization;

namespace Talberen.ralneDor.ApplicationPages.Features.PreRequisites
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("7d246d7b-d4c7-4953-9aba-fde7afb376bd")]
    public class PreRequisitesEventReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                Logger.Debug("PreRequisitesFeatureReciever FeatureActivated invoked");

                // The cast assumes a web-scoped feature; any other parent type throws here, and
                // the outer catch rethrows it.
                SPWeb objSPWeb = (SPWeb)properties.Feature.Parent;

                string strSiteID = objSPWeb.ID.ToString().ToUpper();
                SiteConfiguration objConfiguration = new SiteConfiguration();
                // Both group names are resolved against the site collection's root web, not the
                // web being activated.
                string adminGroupName = SPResources.GetLocalizedString<string>(objSPWeb.Site.RootWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.RoleDefinationName_RALNEDORSiteAdministrators);
                string queryRunnersGroupName = SPResources.GetLocalizedString<string>(objSPWeb.Site.RootWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.RoleDefinationName_QueryRunners);

                objConfiguration.AddWithOnlySiteID(strSiteID, adminGroupName, queryRunnersGroupName, objSPWeb.Url);

                SiteCreation objSiteCreation = new SiteCreation();
                objSiteCreation.CreatePropertyBagforSiteVersion(objSPWeb.Url, "10.6");
                objSiteCreation.UpdateTaskFields(objSPWeb);
                objSiteCreation.UpdateMyTasksView(objSPWeb);
                objSiteCreation.AddEventReceivers(objSPWeb);

                // IsSiteAdmin checks the activating user, so a non-admin activation skips the
                // content step entirely while every other step still runs.
                if (objSPWeb.CurrentUser.IsSiteAdmin)
                {
                    SPSecurity.CodeToRunElevated elevatedCode = new SPSecurity.CodeToRunElevated(delegate
                    {
                    SPFarm.Local.Services.GetValue<SPWebService>().ApplyApplicationContentToLocalServer();
                    objSPWeb.Site.WebApplication.WebService.ApplyApplicationContentToLocalServer();
                    });

                    try
                    {
                        // A failure here is logged and swallowed, so the icon registration below
                        // still runs.
                        SPSecurity.RunWithElevatedPrivileges(elevatedCode);
                        Logger.Debug("Merging ralneDor SiteMap successful.");
                    }
                    catch (Exception exc)
                    {
                        Logger.Error("Error occured in merging ralneDor SiteMap", exc);
                    }
                }
                // This runs on every activation; WriteDocIconXML leaves keys that already exist
                // untouched, so reactivating adds no duplicate mappings.
                WriteDocIconXML("txr", "txr.ico");
                WriteDocIconXML("txr(multi)", "txr_multi.ico");
                WriteDocIconXML("txr(link)", "txr_link.ico");
                WriteDocIconXML("qsq", "qsq.ico");
                Logger.Debug("Exiting PreRequisitesFeatureReciever FeatureActivated");
            }
            catch (Exception ex)
            {

                Logger.Error("Error while activating Pre requisites feature", ex);
                // Rethrowing makes SharePoint report the activation as failed.
                throw ex;
            }

        }




        /// <summary>
        /// Deactivation undoes nothing: the configuration record, the property bag values and the
        /// DOCICON.XML entries all stay.
        /// </summary>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
          

        }

        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {

        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {

        }

        #region WriteDocIconXML
        /// <summary>
        /// To register extension file and its icon within a file in the file system
        /// 
        /// </summary>
        /// <param name="pstrFileExt">File Extension</param>
        /// <param name="pstrFileIcon">File icon</param>

        private void WriteDocIconXML(string pstrFileExt, string pstrFileIcon)
        {
            // All errors are caught and logged, so a failed icon write for one extension does not
            // stop the others or the activation.
            try
            {
                Logger.Debug("Entering...");
                string strDocIcon = string.Empty;
                strDocIcon = Path.Combine(SPUtility.GetGenericSetupPath("TEMPLATE\\XML"), "DOCICON.XML"); //get the path of the DOCICON.XML file
                strDocIcon = strDocIcon.Replace("\\14\\", "\\15\\");// replace the path in to 15 
                XmlDocument docIndex = new XmlDocument(); // read the file as XMLDocument
                docIndex.Load(strDocIcon); // Load 15/template/XML/DOCICON.XML file 
                XmlNode root = docIndex.DocumentElement;
                // An existing mapping with exactly this Key is left as it is, even if its Value
                // differs from pstrFileIcon.
                XmlNode mappingNode = root.SelectSingleNode("ByExtension/Mapping[@Key='" + pstrFileExt + "']");
                if (mappingNode == null)
                {
                    mappingNode = docIndex.CreateElement("Mapping");

                    XmlAttribute attribKey = docIndex.CreateAttribute("Key");
                    attribKey.Value = pstrFileExt;
                    mappingNode.Attributes.Append(attribKey);

                    XmlAttribute attribValue = docIndex.CreateAttribute("Value");
                    attribValue.Value = pstrFileIcon;
                    mappingNode.Attributes.Append(attribValue);

                    // Every added mapping gets the same fixed EditText and OpenControl values.
                    XmlAttribute attribEdit = docIndex.CreateAttribute("EditText");
                    attribEdit.Value = "Talberen";
                    mappingNode.Attributes.Append(attribEdit);

                    XmlAttribute attribOpen = docIndex.CreateAttribute("OpenControl");
                    attribOpen.Value = "SharePoint.OpenDocuments";
                    mappingNode.Attributes.Append(attribOpen);

                    // The new node goes before the first ByExtension child whose Key sorts after
                    // it. For example, "qsq" placed among "pdf" and "rtf" lands before "rtf". This
                    // keeps an ordered list ordered.
                    bool bolInserted = false;
                    XmlNode extNode = root.SelectSingleNode("ByExtension");
                    foreach (XmlNode node in extNode.ChildNodes)
                    {

                        // Every child is expected to carry a Key attribute; a child without one
                        // throws, and the exception is logged by the catch below.
                        if (node.Attributes["Key"].Value.CompareTo(pstrFileExt) > 0)
                        {
                            extNode.InsertBefore(mappingNode, node);
                            bolInserted = true;
                            break;
                        }
                    }
                    // When no existing key sorts after the new one, the mapping is appended as the
                    // last child.
                    if (!bolInserted)
                    {
                        extNode.AppendChild(mappingNode);
                    }

                    // The file is written only when a mapping was added, and the write goes to the
                    // local file system of the machine running the activation.
                    docIndex.Save(strDocIcon);
                }
                Logger.Debug("Exiting...");
            }
            catch (System.Exception ex)
            {
                Logger.Error("Error occured: ", ex);
            }
        }
        #endregion
    }
}
