/*
 * Fills the ctlWorkflowParticipant resource template for a participant control.
 * processCustomControl collects fifteen entries: the raw binding plus fourteen settings. Each
 * setting comes from a deployment variant keyed by the binding when one exists, otherwise from its
 * property, and is XML-escaped. The table then goes to Utils.ReplaceKeys with the template.
 */
using System.Collections;
using MelriTro.ComposerFormPackager.Properties;

namespace Talberen.Composer
{
    class FormControl_WorkflowParticipant : FormCustomControl
    {
        public string swimlane { get; set; }
        /// <summary>
        /// This is distinct from the inherited ProcessDefinitionName property because C# names are
        /// case-sensitive; only this lowercase one feeds the template.
        /// </summary>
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

        public override string ToString()
        {
            return "FormControl_WorkflowParticipant: binding(" + binding + ") swimlane(" + swimlane + ") processdefinitionname(" + processdefinitionname + ") allownone(" + allownone.ToString() + ") deferloading(" + deferloading.ToString() + ") useat(" + useat + ") displaytype(" + displaytype + ") reassignswimlane(" + reassignswimlane + ") swimlanebehavior(" + swimlanebehavior + ") commaseparated(" + commaseparated.ToString() + ") xpathfield(" + xpathfield + ") loginname(" + loginname + ") fullname(" + fullname + ") email(" + email + ") pool(" + pool + ")";
        }

        public override string processCustomControl()
        {
            Hashtable values = new Hashtable();
            // The binding goes into the template unescaped and cannot be overridden by a variant.
            values["binding"] = binding;
            values["SwimLane"] = getVariantValue(binding, "SwimLane", swimlane);
            values["ProcessDefinitionName"] = getVariantValue(binding, "ProcessDefinitionName", processdefinitionname);
            // The four booleans are encoded as "-1" for true and "0" for false; with allownone
            // false and no variant, AllowNone becomes "0".
            values["AllowNone"] = getVariantValue(binding, "AllowNone", allownone ? "-1" : "0");
            values["DeferLoading"] = getVariantValue(binding, "DeferLoading", deferloading ? "-1" : "0");
            values["UseAt"] = getVariantValue(binding, "UseAt", useat);
            values["DisplayType"] = getVariantValue(binding, "DisplayType", displaytype);
            values["ReassignSwimLane"] = getVariantValue(binding, "ReassignSwimLane", reassignswimlane);
            // Variant keys follow the parameter spelling exactly, so "SwimLane" and
            // "SwimlaneBehavior" differ in the case of the L, e.g. "b>SwimlaneBehavior".
            values["SwimlaneBehavior"] = getVariantValue(binding, "SwimlaneBehavior", swimlanebehavior);
            values["CommaSeparated"] = getVariantValue(binding, "CommaSeparated", commaseparated ? "-1" : "0");
            values["XPathField"] = getVariantValue(binding, "XPathField", xpathfield);
            values["LoginName"] = getVariantValue(binding, "LoginName", loginname);
            values["FullName"] = getVariantValue(binding, "FullName", fullname);
            values["Email"] = getVariantValue(binding, "Email", email);
            values["Pool"] = getVariantValue(binding, "Pool", pool);
            return Utils.ReplaceKeys(Resources.ctlWorkflowParticipant, values);
        }
    }
}
