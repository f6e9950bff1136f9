/*
 * Turns a workflow participant control into markup by filling the ctlWorkflowParticipant resource
 * template through Utils.ReplaceKeys. The raw binding goes into the table as is. The fourteen
 * other settings are resolved by getVariantValue, which prefers a deployment variant stored under
 * binding + ">" + parameter, or its "&gt;" form, and XML-escapes the chosen value. The three
 * boolean properties are encoded as "-1" or "0" before that lookup, so a variant can replace them
 * with any string.
 */
using System.Collections;

namespace Talberen.Composer
{
    class FormControl_WorkflowParticipant : FormCustomControl
    {
        #region Fields
        public string swimlane { get; set; }
        public string processdefinitionname { get; set; }
        public bool allownone { get; set; }
        public bool deferloading { get; set; }
        public string useat { get; set; }
        public string displaytype { get; set; }
        public string reassignswimlane { get; set; }
        public string swimlanebehavior { get; set; }
        public bool commaseparated { get; set; }
        public string xpathfield { get; set; }
        public string loginname { get; set; }
        public string fullname { get; set; }
        public string email { get; set; }
        public string pool { get; set; }
        #endregion

        public override string ToString()
        {
            return "FormControl_WorkflowParticipant: binding(" + binding + ") swimlane(" + swimlane + ") processdefinitionname(" + processdefinitionname + ") allownone(" + allownone + ") deferloading(" + deferloading + ") useat(" + useat + ") displaytype(" + displaytype + ") reassignswimlane(" + reassignswimlane + ") swimlanebehavior(" + swimlanebehavior + ") commaseparated(" + commaseparated + ") xpathfield(" + xpathfield + ") loginname(" + loginname + ") fullname(" + fullname + ") email(" + email + ") pool(" + pool + ")";
        }

        public override string processCustomControl()
        {
            Hashtable lTable = new Hashtable();
            // binding is stored unescaped and no variant can override it.
            lTable["binding"] = binding;
            lTable["SwimLane"] = getVariantValue(binding, "SwimLane", swimlane);
            // This uses the processdefinitionname property declared here, not the
            // ProcessDefinitionName property inherited from FormCustomControl.
            lTable["ProcessDefinitionName"] = getVariantValue(binding, "ProcessDefinitionName", processdefinitionname);
            // Example: allownone = false with no variant under "/my:P>AllowNone" yields "0"; a
            // variant value "-1" there yields "-1".
            lTable["AllowNone"] = getVariantValue(binding, "AllowNone", (allownone) ? "-1" : "0");
            lTable["DeferLoading"] = getVariantValue(binding, "DeferLoading", (deferloading) ? "-1" : "0");
            lTable["UseAt"] = getVariantValue(binding, "UseAt", useat);
            lTable["DisplayType"] = getVariantValue(binding, "DisplayType", displaytype);
            lTable["ReassignSwimLane"] = getVariantValue(binding, "ReassignSwimLane", reassignswimlane);
            lTable["SwimlaneBehavior"] = getVariantValue(binding, "SwimlaneBehavior", swimlanebehavior);
            lTable["CommaSeparated"] = getVariantValue(binding, "CommaSeparated", (commaseparated) ? "-1" : "0");
            lTable["XPathField"] = getVariantValue(binding, "XPathField", xpathfield);
            lTable["LoginName"] = getVariantValue(binding, "LoginName", loginname);
            lTable["FullName"] = getVariantValue(binding, "FullName", fullname);
            lTable["Email"] = getVariantValue(binding, "Email", email);
            lTable["Pool"] = getVariantValue(binding, "Pool", pool);
            return Utils.ReplaceKeys(MelriTro.WF.Properties.Resource.ctlWorkflowParticipant, lTable);
        }
    }
}
