/*
 * Empties the form XML nodes bound to comment controls, deciding for each control whether to clear
 * on the form's launch or on a later pass, and edits formXmlDoc in place.
 */
using System.Collections;
using System.Xml;
using Microsoft.Extensions.Logging;
using MelriTro.WF.Interfaces;

namespace MelriTro.WF.Services.FormControlsRendering
{
    /// <summary>
    /// Class that contains the Comment Control related services.
    /// </summary>
    public class CommentControlService : ICommentControlService
    {
        private readonly ILogger<ProcessControlService> _logger;

        public CommentControlService(ILogger<ProcessControlService> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Clears the Comments at the 'beginning' of the workflow form.
        /// </summary>
        /// <param name="fz"></param>
        /// <param name="formXmlDoc"></param>
        /// <param name="xmlNamespaceManager"></param>
        public void UpdateFormXml(FormZombie fz, XmlDocument formXmlDoc, XmlNamespaceManager xmlNamespaceManager, bool isFormLaunch)
        {
            _logger.LogDebug("Exiting");

            var commentControls = fz.CommentControls;
            foreach (Hashtable commentControl in commentControls)
            {
                // Clearing happens when the relevant flag is anything other than "0":
                // AutoClearAtBegin is checked when isFormLaunch is true, and AutoClearAtEnd
                // otherwise. A missing property casts to null, which is not "0", so it also leads
                // to clearing; at launch, a control with AutoClearAtBegin "1" or absent is
                // cleared, while one with "0" is kept.
                var autoClearAtBegin = (string)commentControl["AutoClearAtBegin"] == "0";
                var autoClearAtEnd = (string)commentControl["AutoClearAtEnd"] == "0";

                if ((!autoClearAtBegin & isFormLaunch) || (!autoClearAtEnd & !isFormLaunch))
                {
                    var commentControlXPath = (string)commentControl["CommentXPath"];

                    if (!string.IsNullOrEmpty(commentControlXPath))
                    {
                        // The XPath is evaluated with the caller's namespace manager, so any
                        // prefixes it uses must be registered there; only the first matching node
                        // is cleared, and nodes that are already empty are skipped.
                        XmlNode commentNode = formXmlDoc.SelectSingleNode(commentControlXPath, xmlNamespaceManager);
                        if (commentNode != null &&
                            commentNode.InnerText != null &&
                            commentNode.InnerText.Length > 0)
                        {
                            _logger.LogDebug("Clearing comment node at '{0}'.", commentControlXPath);

                            commentNode.InnerText = "";
                        }
                    }
                }
            }

            _logger.LogInformation("Processed clearing of comment controls.");
            _logger.LogDebug("Exiting");
        }
    }
}
