/*
 * Renders a completion-delegation control into the ctlFormCompletionDelegation resource. The useat
 * flag becomes "-1" or "0", xpathlocation is copied as is, and both pass through getVariantValue
 * with the binding before Utils.ReplaceKeys fills the template.
 */
using System.Collections;
namespace Talberen.Composer {
	class FormControl_FormCompletionDelegation : FormCustomControl {
		public bool useat { get; set; }
		public string xpathlocation { get; set; }
		public override string ToString() {
			return "FormControl_FormCompletionDelegation: binding(" + binding + ") useat(" + useat.ToString() + ") xpathlocation(" + xpathlocation + ")";
		}
		public override string processCustomControl() {
			Hashtable replacements = new Hashtable();
			replacements["UseAt"] = getVariantValue(binding, "UseAt", (useat ? "-1" : "0"));
			replacements["XPathLocation"] = getVariantValue(binding, "XPathLocation", xpathlocation);
			return Utils.ReplaceKeys(MelriTro.WF.Properties.Resource.ctlFormCompletionDelegation, replacements);
		}
	}
}
