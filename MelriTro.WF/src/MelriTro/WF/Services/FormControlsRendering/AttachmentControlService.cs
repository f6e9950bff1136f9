/*
 * Turns a form's attachment controls into rendering data. For each control it picks an XSL
 * template from resources according to the control's upload and inline-display settings, fills the
 * template's placeholders, and records which attachment entries belong to that control's binding.
 * A second pass over the same controls adds per-node attributes to the attachment XML itself. Both
 * passes need parseable XML, so an empty input is first replaced with an empty Attachments root.
 * The template list, the node map and the final XML are returned together in an AttachmentsInfo.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using MelriTro.Workflow.Shared.Models.Forms;
using MelriTro.SharedInfra;
using MelriTro.WF.Properties;
using MelriTro.WF.Interfaces;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;

namespace MelriTro.WF.Services.FormControlsRendering
{
    /// <summary>
    /// Class that contains services related to the Forms Control Attachment.
    /// </summary>
    public class AttachmentControlService : IAttachmentControlService
    {
        #region Activity Control Attachment

        /// <summary>
        /// Each entry in fz.AttachmentControls is a Hashtable of string properties keyed by name.
        /// When the form has no attachment controls, the XSL list and node map stay empty and the
        /// XML comes back unchanged, apart from the default root used for null or empty input.
        /// </summary>
        public AttachmentsInfo GetAttachmentsMarkup(FormZombie fz, string theAttachmentXml, bool isRepeatingAttachmentSupported)
        {
            List<string> attachmentXsl = new List<string>();
            string attachmentNodeMap = "";
            var allowUpload = true;

            if (string.IsNullOrEmpty(theAttachmentXml))
            {
                // This default lets LoadXml below succeed and gives the document a root element to
                // which the repeating-support attribute can be added.
                theAttachmentXml = "<?xml version=\"1.0\"?><Attachments></Attachments>";
            }

            if (fz.AttachmentControls.Count > 0)
            {
                // We need to loop through each attachment control, because some may be readonly and others hidden.
                // Need to generate the right HTML + Javascript based upon the attachment control properties.
                for (var i = 0; i < fz.AttachmentControls.Count; i++)
                {
                    Hashtable attachmentControl = (Hashtable)fz.AttachmentControls[i];
                    // A missing AllowUpload value casts to null, which differs from "0", so upload
                    // is allowed unless the property is exactly "0".
                    allowUpload = ((string)attachmentControl["AllowUpload"]) != "0";
                    var target = SVUtility.SafeToString(attachmentControl["Target"]);
                    var includeInline = false;
                    if (attachmentControl["IncludeInline"] != null)
                    {
                        // this should be false for older forms that don't have the "IncludeInline" property.
                        includeInline = ((string)attachmentControl["IncludeInline"]) != "0";
                    }


                    string attachmentControlXslTemplate = null;
                    // Four templates are possible: upload allowed or not, crossed with inline
                    // display or not.
                    if (allowUpload)
                    {
                        if (includeInline)
                        {
                            attachmentControlXslTemplate = Resource.ZenteVexAttachmentControlIncludeInline;
                            var svwidth = SVUtility.SafeToString((string)attachmentControl["InlineWidth"]);
                            var svheight = SVUtility.SafeToString((string)attachmentControl["InlineHeight"]);
                            // An empty width or height stays empty, so its placeholder is simply
                            // removed; a value such as 300 becomes width="300", ready to stand as
                            // an attribute.
                            if (svwidth.Length > 0) svwidth = "width=\"" + svwidth + "\"";
                            if (svheight.Length > 0) svheight = "height=\"" + svheight + "\"";

                            attachmentControlXslTemplate = attachmentControlXslTemplate.Replace("$svwidth", svwidth);
                            attachmentControlXslTemplate = attachmentControlXslTemplate.Replace("$svheight", svheight);
                        }
                        else
                        {
                            attachmentControlXslTemplate = Resource.ZenteVexAttachmentControl;
                        }
                    }
                    else // allowUpload == false
                    {
                        if (includeInline)
                        {
                            attachmentControlXslTemplate = Resource.ZenteVexAttachmentControlNoUploadIncludeInline;
                            var svwidth = SVUtility.SafeToString((string)attachmentControl["InlineWidth"]);
                            var svheight = SVUtility.SafeToString((string)attachmentControl["InlineHeight"]);
                            if (svwidth.Length > 0) svwidth = "width=\"" + svwidth + "\"";
                            if (svheight.Length > 0) svheight = "height=\"" + svheight + "\"";

                            attachmentControlXslTemplate = attachmentControlXslTemplate.Replace("$svwidth", svwidth);
                            attachmentControlXslTemplate = attachmentControlXslTemplate.Replace("$svheight", svheight);
                        }
                        else
                        {
                            attachmentControlXslTemplate = Resource.ZenteVexAttachmentControlNoUpload;
                        }
                    }


                    // Every occurrence of the literal text svtarget is replaced, with the Target
                    // value or with nothing when that value is empty.
                    if (target.Length > 0)
                    {
                        attachmentControlXslTemplate = attachmentControlXslTemplate.Replace("svtarget", target);
                    }
                    else
                    {
                        attachmentControlXslTemplate = attachmentControlXslTemplate.Replace("svtarget", "");
                    }

                    // in case we need to "look" at other services to show validation errors or whatever else.
                    attachmentControlXslTemplate = attachmentControlXslTemplate.Replace("$layoutPath", "/_layouts");
                    // The list holds one template per control, in control order, including
                    // controls that have no matching attachments.
                    attachmentXsl.Add(attachmentControlXslTemplate);

                    var associatedBindingNode = (string)attachmentControl["xd:binding"];
                    var xmlDoc = new XmlDocument();
                    // The attachment XML is parsed afresh for each control here; this pass only
                    // reads it, and all edits happen in the second pass.
                    xmlDoc.LoadXml(theAttachmentXml);
                    var nodes = xmlDoc.SelectNodes("//Attachment[@Binding='" + associatedBindingNode + "']");
                    foreach (XmlNode node in nodes)
                    {
                        var nodeIndex = node.Attributes["Index"].Value;
                        // Entries are appended as binding=Index plus a comma. For example, a
                        // binding my:att with two attachments indexed 0 and 1 yields
                        // "my:att=0,my:att=1,", trailing comma included, and bindings follow
                        // control order.
                        attachmentNodeMap = attachmentNodeMap + associatedBindingNode + "=" + nodeIndex + ",";
                    }
                }
            }

            // Second pass: one document is parsed and edited in place for all controls, so
            // attributes added for one control remain while later controls are processed.
            if (fz.AttachmentControls.Count > 0)
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(theAttachmentXml);

                for (var i = 0; i < fz.AttachmentControls.Count; i++)
                {
                    Hashtable attachmentControl = (Hashtable)fz.AttachmentControls[i];
                    var associatedBindingNode = (string)attachmentControl["xd:binding"];
                    var nodes = xmlDoc.SelectNodes("//Attachment[@Binding='" + associatedBindingNode + "']");

                    foreach (XmlNode node in nodes)
                    {
                        XmlAttribute attrName = node.Attributes["Name"];
                        if (attrName != null)
                        {
                            var originalName = attrName.Value;
                            var fromNameEncoded = originalName;

                            XmlAttribute newEncodedName = null;
                            // EncodedName is created only when absent and is then set to the
                            // unmodified Name value, so repeated calls overwrite it rather than
                            // duplicate it; nodes without a Name attribute are left alone.
                            if (node.Attributes["EncodedName"] == null)
                            {
                                newEncodedName = xmlDoc.CreateAttribute("EncodedName");
                                node.Attributes.Append(newEncodedName);
                            }
                            newEncodedName = node.Attributes["EncodedName"];
                            newEncodedName.Value = fromNameEncoded;
                        }
                    }

                    // Only the exact value "-1" enables deletion or hiding; any other value, or a
                    // missing property, adds nothing.
                    var allowDelete = (string)attachmentControl["AllowDeletion"] == "-1";
                    if (allowDelete)
                    {
                        foreach (XmlNode node2 in nodes)
                        {
                            XmlAttribute attrDeletion = xmlDoc.CreateAttribute("AllowDeletion");
                            attrDeletion.Value = "1";
                            node2.Attributes.Append(attrDeletion);
                        }
                    }

                    var hideExisting = (string)attachmentControl["HideExisting"] == "-1";
                    if (hideExisting)
                    {
                        foreach (XmlNode node2 in nodes)
                        {
                            XmlAttribute attrHide = xmlDoc.CreateAttribute("HideExisting");
                            attrHide.Value = "1";
                            node2.Attributes.Append(attrHide);
                        }
                    }
                }

                // The flag goes on the root element, so it applies to the whole attachment
                // document rather than to single nodes.
                if (isRepeatingAttachmentSupported)
                {
                    var newRepeatingAttachmentSupport = xmlDoc.CreateAttribute("RepeatingAttachmentSupport");
                    newRepeatingAttachmentSupport.Value = "1";
                    xmlDoc.DocumentElement.Attributes.Append(newRepeatingAttachmentSupport);
                }

                // The edited document is converted back to a string, which replaces the input XML
                // in the result.
                theAttachmentXml = SVCoreUtility.GetString(xmlDoc, false);
            }
            // AttachmentsInfo
            return new AttachmentsInfo
            {
                AttachmentNodeMap = attachmentNodeMap,
                AttachmentXml = theAttachmentXml,
                AttachmentXsl = attachmentXsl
            };
        }

        /// <summary>
        /// Returns the validation script already held on fz; nothing is computed here.
        /// </summary>
        public string GetAttachmentValidations(FormZombie fz)
        {
            return fz.AttachmentValidationJavascript;
        }

        #endregion
    }
}
