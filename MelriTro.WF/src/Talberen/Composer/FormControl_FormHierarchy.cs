/*
 * Renders a form-hierarchy control into the ctlFormHierarchy resource. The label and form name
 * strings are copied, and the showparent and newwindow flags become "-1" or "0". Each passes
 * through getVariantValue with the binding before Utils.ReplaceKeys runs.
 */
using System.Collections;
namespace Talberen.Composer {
	class FormControl_FormHierarchy : FormCustomControl {
		public string inheritancelabel { get; set; }
		public string formname { get; set; }
		public bool showparent { get; set; }
		public bool newwindow { get; set; }
		public override string ToString() {
			return "FormControl_FormHierarchy: binding(" + binding + ") inheritancelabel(" + inheritancelabel + ") formname(" + formname + ") showparent(" + showparent.ToString() + ") newwindow(" + newwindow.ToString() + ")";
		}
		public override string processCustomControl() {
			Hashtable replacements = new Hashtable();
			// The binding key gets the result of Utils.getXPathName, while the getVariantValue
			// calls below still receive the raw binding.
			replacements["binding"] = Utils.getXPathName(binding);
			replacements["InheritanceLabel"] = getVariantValue(binding, "InheritanceLabel", inheritancelabel);
			replacements["FormName"] = getVariantValue(binding, "FormName", formname); // string
			replacements["ShowParent"] = getVariantValue(binding, "ShowParent", (showparent ? "-1" : "0")); // int
			replacements["NewWindow"] = getVariantValue(binding, "NewWindow", (newwindow ? "-1" : "0")); // int
			return Utils.ReplaceKeys(MelriTro.WF.Properties.Resource.ctlFormHierarchy, replacements);
		}
	}
}
