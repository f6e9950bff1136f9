/*
 * Renders an attachment control into the ctlAttachment resource. processCustomControl turns the
 * six boolean flags into "-1" or "0" strings and carries the limit, message, target and
 * inline-size strings unchanged. Each value goes through getVariantValue with the full binding,
 * and Utils.ReplaceKeys then fills the template. The binding itself is added only after fixBinding
 * cuts it down to its last path segment, a step ToString also uses.
 */
using System;
using System.Collections;
namespace Talberen.Composer {
	class FormControl_Attachment : FormCustomControl {
		public bool allowdelete { get; set; }
		public bool allowreplace { get; set; }
		public bool allowupdate { get; set; }
		public bool hideexisting { get; set; }
		public bool includeinline { get; set; }
		public bool requirereview { get; set; }
		public string maximum { get; set; }
		public string minimum { get; set; }
		public string message { get; set; }
		public string inlinewidth { get; set; }
		public string inlineheight { get; set; }
		public string target { get; set; }
		/// <summary>
		/// Calls fixBinding, so ToString throws just as processCustomControl does when binding is
		/// null.
		/// </summary>
		public override string ToString() {
			return "FormControl_Attachment: allowdelete(" + allowdelete.ToString() + ") allowreplace(" + allowreplace.ToString() + ") allowupdate(" + allowupdate.ToString() + ") " + "hideexisting(" + hideexisting.ToString() + ") includeinline(" + includeinline.ToString() + ") requirereview(" + requirereview.ToString() + ") " + "maximum(" + maximum + ") minimum(" + minimum + ") message(" + message + ") target(" + target + ") inlinewidth(" + inlinewidth + ") " + "inlineheight(" + inlineheight + ") binding(" + fixBinding(binding) + ")";
		}
		public override string processCustomControl() {
			Hashtable replacements = new Hashtable();
			// True becomes "-1" and false becomes "0". The AllowUpload key reads allowupdate,
			// since no property is named for it.
			replacements["AllowUpload"] = getVariantValue(binding, "AllowUpload", (allowupdate ? "-1" : "0"));
			replacements["AllowReplacement"] = getVariantValue(binding, "AllowReplacement", (allowreplace ? "-1" : "0"));
			replacements["AllowDeletion"] = getVariantValue(binding, "AllowDeletion", (allowdelete ? "-1" : "0"));
			replacements["HideExisting"] = getVariantValue(binding, "HideExisting", (hideexisting ? "-1" : "0"));
			replacements["RequireReview"] = getVariantValue(binding, "RequireReview", (requirereview ? "-1" : "0"));
			replacements["IncludeInline"] = getVariantValue(binding, "IncludeInline", (includeinline ? "-1" : "0"));
			replacements["Minimum"] = getVariantValue(binding, "Minimum", minimum);
			replacements["Maximum"] = getVariantValue(binding, "Maximum", maximum);
			replacements["Message"] = getVariantValue(binding, "Message", message);
			replacements["Target"] = getVariantValue(binding, "Target", target);
			replacements["InlineWidth"] = getVariantValue(binding, "InlineWidth", inlinewidth);
			replacements["InlineHeight"] = getVariantValue(binding, "InlineHeight", inlineheight);
			// Only this key gets the trimmed binding; the getVariantValue calls above still
			// receive the full binding string.
			replacements["binding"] = fixBinding(binding);
			return Utils.ReplaceKeys(MelriTro.WF.Properties.Resource.ctlAttachment, replacements);
		}
		/// <summary>
		/// Keeps the text after the last slash: "a/b/c" gives "c", and "c" with no slash stays "c".
		/// A null binding throws NullReferenceException from Contains.
		/// </summary>
		private string fixBinding(string binding) {
			return (binding.Contains("/") ? binding.Substring(binding.LastIndexOf("/") + 1) : binding);
		}
	}
}
