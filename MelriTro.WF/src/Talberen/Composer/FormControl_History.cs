/*
 * Renders a history control into the ctlHistory resource. processCustomControl puts the raw
 * binding under its own key. It copies the history type, graphic type, size and image URL strings
 * and turns three display flags into "-1" or "0", each through getVariantValue with the binding.
 * Utils.ReplaceKeys builds the returned text.
 */
using System.Collections;
namespace Talberen.Composer {
	class FormControl_History : FormCustomControl {
		public string historytype { get; set; }
		public string graphictype { get; set; }
		public bool highlightactivetask { get; set; }
		public bool historyintooltips { get; set; }
		public bool historyinlightbox { get; set; }
		public string graphicwidth { get; set; }
		public string graphicheight { get; set; }
		public string imageurl { get; set; }
		public override string ToString() {
			return "FormControl_History: binding(" + binding + ") historytype(" + historytype + ") graphictype(" + graphictype + ") " + "highlightactivetask(" + highlightactivetask.ToString() + ") historyintooltips(" + historyintooltips.ToString() + ") " + "historyinlightbox(" + historyinlightbox.ToString() + ") graphicwidth(" + graphicwidth + ") graphicheight(" + graphicheight + ") imageurl(" + imageurl + ")";
		}
		public override string processCustomControl() {
			Hashtable replacements = new Hashtable();
			// Stored as given, with no trimming as in the attachment control and no getXPathName
			// as in the hierarchy control.
			replacements["binding"] = binding;
			replacements["HistoryType"] = getVariantValue(binding, "HistoryType", historytype);
			replacements["GraphicType"] = getVariantValue(binding, "GraphicType", graphictype);
			// Three flags in a row, each true giving "-1" and false "0".
			replacements["HighlightActiveTask"] = getVariantValue(binding, "HighlightActiveTask", (highlightactivetask ? "-1" : "0"));
			replacements["HistoryInTooltips"] = getVariantValue(binding, "HistoryInTooltips", (historyintooltips ? "-1" : "0"));
			replacements["HistoryInLightBox"] = getVariantValue(binding, "HistoryInLightBox", (historyinlightbox ? "-1" : "0"));
			// Width and height stay strings and are not parsed, so values with units or blanks
			// pass on as typed.
			replacements["GraphicWidth"] = getVariantValue(binding, "GraphicWidth", graphicwidth);
			replacements["GraphicHeight"] = getVariantValue(binding, "GraphicHeight", graphicheight);
			replacements["ImageUrl"] = getVariantValue(binding, "ImageUrl", imageurl);
			return Utils.ReplaceKeys(MelriTro.WF.Properties.Resource.ctlHistory, replacements);
		}
	}
}
