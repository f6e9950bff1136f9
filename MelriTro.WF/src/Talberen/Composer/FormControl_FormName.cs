/*
 * Renders a form-name control into the ctlFormName resource. processCustomControl first normalises
 * the comma-separated template_name through scopeNameTemplates. It then maps it and the field,
 * URL, process and version strings, plus force_title_update as "-1" or "0", to template keys, each
 * through getVariantValue with the binding. Utils.ReplaceKeys builds the returned text.
 */
using System;
using System.Collections;
namespace Talberen.Composer {
	class FormControl_FormName : FormCustomControl {
		private static readonly string GLOBAL_PREFIX = "global_nt:";
		public string template_name { get; set; }
		public string field_name { get; set; }
		public string field_description { get; set; }
		public string url_field_name { get; set; }
		public string run_at { get; set; }
		public bool force_title_update { get; set; }
		public string process_definition_name { get; set; }
		public string process_definition_version { get; set; }
		public string form_definition_version { get; set; }
		public override string ToString() {
			return "FormControl_FormName: binding(" + binding + ") template_name(" + template_name + ") " + "field_name(" + field_name + ") field_description(" + field_description + ") url_field_name(" + url_field_name + ") " + "run_at(" + run_at + ") force_title_update(" + force_title_update.ToString() + ") process_definition_name(" + process_definition_name + ") " + "process_definition_version(" + process_definition_version + ") form_definition_version(" + form_definition_version + ")";
		}
		public override string processCustomControl() {
			Hashtable replacements = new Hashtable();
			// scopeNameTemplates runs before getVariantValue, so a null template_name throws
			// NullReferenceException here, before any key is filled.
			replacements["TemplateName"] = getVariantValue(binding, "TemplateName", scopeNameTemplates()); // string
			replacements["FieldName"] = getVariantValue(binding, "FieldName", field_name); // string
			replacements["FieldDescription"] = getVariantValue(binding, "FieldDescription", field_description); // string
			replacements["UrlFieldName"] = getVariantValue(binding, "UrlFieldName", url_field_name); // string
			replacements["ProcessDefinitionName"] = getVariantValue(binding, "ProcessDefinitionName", process_definition_name); // string
			replacements["ProcessDefinitionVersion"] = getVariantValue(binding, "ProcessDefinitionVersion", process_definition_version); // string
			replacements["FormDefinitionVersion"] = getVariantValue(binding, "FormDefinitionVersion", form_definition_version); // string
			replacements["RunAt"] = getVariantValue(binding, "RunAt", run_at); // string
			replacements["ForceTitleUpdate"] = getVariantValue(binding, "ForceTitleUpdate", (force_title_update ? "-1" : "0")); // int
			return Utils.ReplaceKeys(MelriTro.WF.Properties.Resource.ctlFormName, replacements);
		}
		/// <summary>
		/// Splits template_name on commas, trims each entry and rejoins the entries with commas: "
		/// a , b" gives "a,b". Empty entries are kept, so "a,,b" stays "a,,b", and "" gives "".
		/// </summary>
		private string scopeNameTemplates() {
			string templ = "";
			string[] names = template_name.Split(',');
			for (int j = 0; (j < names.Length); j += 1) {
				// Adds a comma only before the second and later entries, so the result never
				// starts or ends with an added comma.
				if ((j > 0)) {
					templ = templ + ",";
				}
				string _template_name2 = names[j].Trim();
				templ = templ + _template_name2;
			}
			return templ;
		}
	}
}
