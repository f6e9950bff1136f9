/*
 * Holds a button's submit type and actions for ToString; processCustomControl returns an empty
 * string, so a button adds no template text.
 */
namespace Talberen.Composer {
	class FormControl_Button : FormCustomControl {
		public string submittype { get; set; }
		public string setactions { get; set; }
		public override string ToString() {
			return "FormControl_Button: label(" + label + ") binding(" + binding + ") submittype(" + submittype + ") setactions(" + setactions + ")";
		}
		public override string processCustomControl() {
			return "";
		}
	}
}
