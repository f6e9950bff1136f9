/*
 * Renders an assignment control's task, participant and date settings as text.
 * processCustomControl pairs each property with a template key and passes the value, with the
 * control's binding, through getVariantValue. It then hands the finished table and the
 * ctlAssignment resource to Utils.ReplaceKeys and returns that result.
 */
using System.Collections;
namespace Talberen.Composer {
	class FormControl_Assignment : FormCustomControl {
		public string taskname { get; set; }
		public string partcomment { get; set; }
		public string partemail { get; set; }
		public string partname { get; set; }
		public string disposition { get; set; }
		public string completiondate { get; set; }
		public string duedate { get; set; }
		public string processduedate { get; set; }
		/// <summary>
		/// Lists the binding and every property on one line; a null property shows as empty
		/// parentheses, because string concatenation treats null as empty.
		/// </summary>
		public override string ToString() {
			return "FormControl_Assignment: binding(" + binding + ") taskname(" + taskname + ") " + "partcomment(" + partcomment + ") partemail(" + partemail + ") partname(" + partname + ") disposition(" + disposition + ") " + "completiondate(" + completiondate + ") duedate(" + duedate + ") processduedate(" + processduedate + ")";
		}
		public override string processCustomControl() {
			Hashtable replacements = new Hashtable();
			replacements["TaskName"] = getVariantValue(binding, "TaskName", taskname);
			// Key names differ from property names here: partname feeds ActorName, partemail feeds
			// ActorEmail and partcomment feeds ActorComment, so renaming either side changes which
			// value lands under which key.
			replacements["ActorName"] = getVariantValue(binding, "ActorName", partname);
			replacements["ActorEmail"] = getVariantValue(binding, "ActorEmail", partemail);
			replacements["ActorComment"] = getVariantValue(binding, "ActorComment", partcomment);
			replacements["Disposition"] = getVariantValue(binding, "Disposition", disposition);
			replacements["DueDate"] = getVariantValue(binding, "DueDate", duedate);
			replacements["CompletionDate"] = getVariantValue(binding, "CompletionDate", completiondate);
			replacements["ProcessDueDate"] = getVariantValue(binding, "ProcessDueDate", processduedate);
			return Utils.ReplaceKeys(MelriTro.WF.Properties.Resource.ctlAssignment, replacements);
		}
	}
}
