/*
 * Renders a data-exchange control: the push and pull strings go under Push and Pull, each through
 * getVariantValue with the binding, and Utils.ReplaceKeys fills the ctlFormDataExchange resource
 * with them.
 */
using System.Collections;
namespace Talberen.Composer {
	class FormControl_FormDataExchange : FormCustomControl {
		public string push { get; set; }
		public string pull { get; set; }
		public override string ToString() {
			return "FormControl_FormDataExchange: binding(" + binding + ") push(" + push + ") pull(" + pull + ")";
		}
		public override string processCustomControl() {
			Hashtable replacements = new Hashtable();
			replacements["Push"] = getVariantValue(binding, "Push", push);
			replacements["Pull"] = getVariantValue(binding, "Pull", pull);
			return Utils.ReplaceKeys(MelriTro.WF.Properties.Resource.ctlFormDataExchange, replacements);
		}
	}
}
