/*
 * Renders a process control into the ctlProcess resource. Four include flags become "-1" or "0",
 * commentLength is passed through getVariantValue with the binding, and Utils.ReplaceKeys fills
 * the template.
 */
using System.Collections;
namespace Talberen.Composer {
	class FormControl_Process : FormCustomControl {
		public bool attachments { get; set; }
		public bool assignments { get; set; }
		public bool comments { get; set; }
		public string commentLength { get; set; }
		public bool workflow { get; set; }
		/// <summary>
		/// The binding is left out of this description, unlike the other controls.
		/// </summary>
		public override string ToString() {
			return "FormControl_Process: attachments(" + attachments.ToString() + ") assignments(" + assignments.ToString() + ") comments(" + comments.ToString() + ") commentLength(" + commentLength + ") " + "workflow(" + workflow.ToString() + ")";
		}
		public override string processCustomControl() {
			Hashtable replacements = new Hashtable();
			// Only CommentLength goes through getVariantValue; the four flags are written straight
			// in, and workflow feeds IncludeProcesses.
			replacements["IncludeComment"] = (comments ? "-1" : "0");
			replacements["CommentLength"] = getVariantValue(binding, "CommentLength", commentLength);
			replacements["IncludeAssignments"] = (assignments ? "-1" : "0");
			replacements["IncludeProcesses"] = (workflow ? "-1" : "0");
			replacements["IncludeAttachments"] = (attachments ? "-1" : "0");
			return Utils.ReplaceKeys(MelriTro.WF.Properties.Resource.ctlProcess, replacements);
		}
	}
}
