/*
 * Renders a current-user control into the ctlCurrentUser resource. processCustomControl copies the
 * user, date and task strings and the autorefresh flag into a table of template keys, passing each
 * through getVariantValue with the binding. It then returns what Utils.ReplaceKeys produces from
 * the template and that table.
 */
using System.Collections;
namespace Talberen.Composer {
	class FormControl_CurrentUser : FormCustomControl {
		public bool autorefresh { get; set; }
		public string currentdate { get; set; }
		public string email { get; set; }
		public string fullname { get; set; }
		public string loginname { get; set; }
		public string taskdesc { get; set; }
		public string taskname { get; set; }
		public string userid { get; set; }
		public string username { get; set; }
		public override string ToString() {
			return "FormControl_CurrentUser: binding(" + binding + ") autorefresh(" + autorefresh.ToString() + ") currentdate(" + currentdate + ") email(" + email + ") fullname(" + fullname + ") loginname(" + loginname + ") taskdesc(" + taskdesc + ") taskname(" + taskname + ") userid(" + userid + ") username(" + username + ")";
		}
		public override string processCustomControl() {
			Hashtable replacements = new Hashtable();
			replacements["LoginName"] = getVariantValue(binding, "LoginName", loginname);
			// fullname goes under UserName while username goes under UserNameOnly, so the key
			// names do not follow the property names one to one.
			replacements["UserName"] = getVariantValue(binding, "UserName", fullname);
			replacements["UserNameOnly"] = getVariantValue(binding, "UserNameOnly", username);
			replacements["UserId"] = getVariantValue(binding, "UserId", userid);
			replacements["CurrentDate"] = getVariantValue(binding, "CurrentDate", currentdate);
			replacements["EMail"] = getVariantValue(binding, "EMail", email);
			replacements["TaskName"] = getVariantValue(binding, "TaskName", taskname);
			replacements["TaskDescription"] = getVariantValue(binding, "TaskDescription", taskdesc);
			// The only boolean here, encoded like the others: true becomes "-1", false becomes
			// "0".
			replacements["Autorefresh"] = getVariantValue(binding, "Autorefresh", (autorefresh ? "-1" : "0"));
			return Utils.ReplaceKeys(MelriTro.WF.Properties.Resource.ctlCurrentUser, replacements);
		}
	}
}
