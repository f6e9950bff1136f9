/*
 * Renders a comment control into the ctlComment resource. The clearstart and clearend flags become
 * "-1" or "0", the comment string goes under CommentXPath, and each value passes with the binding
 * through getVariantValue before Utils.ReplaceKeys runs.
 */
using System.Collections;
namespace Talberen.Composer {
	class FormControl_Comment : FormCustomControl {
		public bool clearstart { get; set; }
		public bool clearend { get; set; }
		public string comment { get; set; }
		public override string ToString() {
			return "FormControl_Comment: binding(" + binding + ") comment(" + comment + ") clearstart(" + clearstart.ToString() + ") " + "clearend(" + clearend.ToString() + ")";
		}
		public override string processCustomControl() {
			Hashtable replacements = new Hashtable();
			replacements["AutoClearAtBegin"] = getVariantValue(binding, "AutoClearAtBegin", (clearstart ? "-1" : "0"));
			replacements["AutoClearAtEnd"] = getVariantValue(binding, "AutoClearAtEnd", (clearend ? "-1" : "0"));
			replacements["CommentXPath"] = getVariantValue(binding, "CommentXPath", comment);
			return Utils.ReplaceKeys(MelriTro.WF.Properties.Resource.ctlComment, replacements);
		}
	}
}
