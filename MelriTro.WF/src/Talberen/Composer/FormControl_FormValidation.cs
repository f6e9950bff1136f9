/*
 * Renders a validation control into the ctlFormValidation resource. It holds three numbered regexp
 * slots with messages, three numbered comparison slots with messages, nine field values, and
 * assembly, class and ordinal strings. processCustomControl copies each of these unchanged to a
 * key of matching name, passes every value through getVariantValue with the binding, and returns
 * the text Utils.ReplaceKeys builds from the template.
 */
using System.Collections;
using System.Reflection;
namespace Talberen.Composer {
	class FormControl_FormValidation : FormCustomControl {
		/// <summary>
		/// Slots are numbered 0 to 2; regexp0 pairs with regexpmessage0 by number only, and the
		/// comparison properties below follow the same numbering.
		/// </summary>
		public string regexp0 { get; set; }
		public string regexp1 { get; set; }
		public string regexp2 { get; set; }
		public string regexpmessage0 { get; set; }
		public string regexpmessage1 { get; set; }
		public string regexpmessage2 { get; set; }
		public string comparison0 { get; set; }
		public string comparison1 { get; set; }
		public string comparison2 { get; set; }
		public string comparisonmessage0 { get; set; }
		public string comparisonmessage1 { get; set; }
		public string comparisonmessage2 { get; set; }
		/// <summary>
		/// Nine field values in three groups, field0 to field2, field10 to field12 and field20 to
		/// field22; each goes to the key with the same digits, for example field11 to Field11.
		/// </summary>
		public string field0 { get; set; }
		public string field1 { get; set; }
		public string field2 { get; set; }
		public string field10 { get; set; }
		public string field11 { get; set; }
		public string field12 { get; set; }
		public string field20 { get; set; }
		public string field21 { get; set; }
		public string field22 { get; set; }
		/// <summary>
		/// Key names are these property names in Pascal case, such as assembly to Assembly, except
		/// vclass, which is written under Class.
		/// </summary>
		public string assembly { get; set; }
		public string vclass { get; set; }
		public string ordinal { get; set; }
		/// <summary>
		/// Lists every property in declaration order on one line; null values show as empty
		/// parentheses.
		/// </summary>
		public override string ToString() {
			return "FormControl_FormValidation: binding(" + binding + ") regexp0(" + regexp0 + ") regexp1(" + regexp1 + ") " + "regexp2(" + regexp2 + ") regexpmessage0(" + regexpmessage0 + ") regexpmessage1(" + regexpmessage1 + ") " + "regexpmessage2(" + regexpmessage2 + ") comparison0(" + comparison0 + ") comparison1(" + comparison1 + ") " + "comparison2(" + comparison2 + ") comparisonmessage0(" + comparisonmessage0 + ") comparisonmessage1(" + comparisonmessage1 + ") " + "comparisonmessage2(" + comparisonmessage2 + ") field0(" + field0 + ") field1(" + field1 + ") " + "field2(" + field2 + ") field10(" + field10 + ") field11(" + field11 + ") field12(" + field12 + ") " + "field20(" + field20 + ") field21(" + field21 + ") field22(" + field22 + ") assembly(" + assembly + ") " + "vclass(" + vclass + ") ordinal(" + ordinal + ")";
		}
		/// <summary>
		/// Fills 24 keys, one per property, in declaration order. Nothing here checks or parses a
		/// value before getVariantValue receives it, so an invalid expression passes through.
		/// </summary>
		public override string processCustomControl() {
			Hashtable replacements = new Hashtable();
			replacements["RegExp0"] = getVariantValue(binding, "RegExp0", regexp0);
			replacements["RegExp1"] = getVariantValue(binding, "RegExp1", regexp1);
			replacements["RegExp2"] = getVariantValue(binding, "RegExp2", regexp2);
			replacements["RegExpMessage0"] = getVariantValue(binding, "RegExpMessage0", regexpmessage0);
			replacements["RegExpMessage1"] = getVariantValue(binding, "RegExpMessage1", regexpmessage1);
			replacements["RegExpMessage2"] = getVariantValue(binding, "RegExpMessage2", regexpmessage2);
			replacements["Comparison0"] = getVariantValue(binding, "Comparison0", comparison0);
			replacements["Comparison1"] = getVariantValue(binding, "Comparison1", comparison1);
			replacements["Comparison2"] = getVariantValue(binding, "Comparison2", comparison2);
			replacements["ComparisonMessage0"] = getVariantValue(binding, "ComparisonMessage0", comparisonmessage0);
			replacements["ComparisonMessage1"] = getVariantValue(binding, "ComparisonMessage1", comparisonmessage1);
			replacements["ComparisonMessage2"] = getVariantValue(binding, "ComparisonMessage2", comparisonmessage2);
			replacements["Field0"] = getVariantValue(binding, "Field0", field0);
			replacements["Field1"] = getVariantValue(binding, "Field1", field1);
			replacements["Field2"] = getVariantValue(binding, "Field2", field2);
			replacements["Field10"] = getVariantValue(binding, "Field10", field10);
			replacements["Field11"] = getVariantValue(binding, "Field11", field11);
			replacements["Field12"] = getVariantValue(binding, "Field12", field12);
			replacements["Field20"] = getVariantValue(binding, "Field20", field20);
			replacements["Field21"] = getVariantValue(binding, "Field21", field21);
			replacements["Field22"] = getVariantValue(binding, "Field22", field22);
			replacements["Assembly"] = getVariantValue(binding, "Assembly", assembly);
			replacements["Class"] = getVariantValue(binding, "Class", vclass);
			replacements["Ordinal"] = getVariantValue(binding, "Ordinal", ordinal);
			// The table is keyed by exact strings, and Hashtable keys are case-sensitive, so
			// RegExp0 and Regexp0 would be different entries.
			return Utils.ReplaceKeys(MelriTro.WF.Properties.Resource.ctlFormValidation, replacements);
		}
	}
}
