/*
 * Each of the twelve properties is an expression-bodied getter, so it reads the same-named
 * template from ComposerFormPackager's Resources class on every access and keeps no copy here.
 */
namespace MelriTro.WF.Properties
{
    /// <summary>
    /// The control templates of this assembly's Resources, under the name that the form control
    /// classes shared with MelriTro.WF (compiled here) read them by.
    /// </summary>
    internal static class Resource
    {
        /// <summary>
        /// The name here must equal the property it forwards to. A new template in Resources needs
        /// its own line here with the same name before form control code can read it through this
        /// class.
        /// </summary>
        internal static string ctlAssignment => MelriTro.ComposerFormPackager.Properties.Resources.ctlAssignment;
        internal static string ctlAttachment => MelriTro.ComposerFormPackager.Properties.Resources.ctlAttachment;
        internal static string ctlComment => MelriTro.ComposerFormPackager.Properties.Resources.ctlComment;
        internal static string ctlCurrentUser => MelriTro.ComposerFormPackager.Properties.Resources.ctlCurrentUser;
        internal static string ctlFormCompletionDelegation => MelriTro.ComposerFormPackager.Properties.Resources.ctlFormCompletionDelegation;
        internal static string ctlFormDataExchange => MelriTro.ComposerFormPackager.Properties.Resources.ctlFormDataExchange;
        internal static string ctlFormHierarchy => MelriTro.ComposerFormPackager.Properties.Resources.ctlFormHierarchy;
        internal static string ctlFormName => MelriTro.ComposerFormPackager.Properties.Resources.ctlFormName;
        internal static string ctlFormValidation => MelriTro.ComposerFormPackager.Properties.Resources.ctlFormValidation;
        internal static string ctlHistory => MelriTro.ComposerFormPackager.Properties.Resources.ctlHistory;
        internal static string ctlLookup => MelriTro.ComposerFormPackager.Properties.Resources.ctlLookup;
        internal static string ctlProcess => MelriTro.ComposerFormPackager.Properties.Resources.ctlProcess;
    }
}
