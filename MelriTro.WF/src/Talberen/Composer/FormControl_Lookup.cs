/*
 * Renders a lookup control into the ctlLookup resource. processCustomControl writes the raw
 * binding, then copies the data source, table, column, search, window and ordering settings into a
 * key table. Ten boolean flags become "-1" or "0". Every value except OrderBy goes through
 * getVariantValue with the binding, and the result of Utils.ReplaceKeys is returned.
 */
using System.Collections;
namespace Talberen.Composer {
	class FormControl_Lookup : FormCustomControl {
		/// <summary>
		/// These source and search settings are plain strings copied unchanged, with no parsing or
		/// checking here.
		/// </summary>
		public string datasourcename { get; set; }
		public string table { get; set; }
		public string displaycolumns { get; set; }
		public string searchcolumn { get; set; }
		public string searchoperator { get; set; }
		public string searchkeyfield { get; set; }
		public string setfields { get; set; }
		/// <summary>
		/// Ten properties in this class are booleans; each becomes "-1" when true and "0" when
		/// false in processCustomControl.
		/// </summary>
		public bool autorunatstart { get; set; }
		public bool autorunatend { get; set; }
		public bool fieldchange { get; set; }
		public string fieldchangefield { get; set; }
		public bool runqueryonly { get; set; }
		public bool interactive { get; set; }
		public string interactivetype { get; set; }
		public string dropdownlist { get; set; }
		public bool autowildcardstart { get; set; }
		public bool autowildcardend { get; set; }
		/// <summary>
		/// A string, not a number; it is passed on unparsed, so a non-numeric value is not caught
		/// here.
		/// </summary>
		public string minimumsearchkeysize { get; set; }
		public bool allowmultiple { get; set; }
		public bool append { get; set; }
		public string rawwhere { get; set; }
		public string autorunlockouts { get; set; }
		public string windowtitle { get; set; }
		public string tabletitle { get; set; }
		public string windowwidth { get; set; }
		public string windowheight { get; set; }
		public string ordinal { get; set; }
		public bool clearwhenempty { get; set; }
		public string imageurl { get; set; }
		/// <summary>
		/// Declared last, but ToString prints it after displaycolumns and processCustomControl
		/// stores it without getVariantValue.
		/// </summary>
		public string orderBy { get; set; }
		public override string ToString() {
			return "FormControl_Lookup: binding(" + binding + ") datasourcename(" + datasourcename + ") table(" + table + ") " + "displaycolumns(" + displaycolumns + ") orderBy(" + orderBy + ") searchcolumn(" + searchcolumn + ") searchoperator(" + searchoperator + ") " + "searchkeyfield(" + searchkeyfield + ") setfields(" + setfields + ") autorunatstart(" + autorunatstart.ToString() + ") " + "autorunatend(" + autorunatend.ToString() + ") fieldchange(" + fieldchange.ToString() + ") fieldchangefield(" + fieldchangefield + ") " + "runqueryonly(" + runqueryonly.ToString() + ") interactive(" + interactive.ToString() + ") interactivetype(" + interactivetype + ") " + "dropdownlist(" + dropdownlist + ") autowildcardstart(" + autowildcardstart.ToString() + ") autowildcardend(" + autowildcardend.ToString() + ") " + "minimumsearchkeysize(" + minimumsearchkeysize + ") allowmultiple(" + allowmultiple.ToString() + ") append(" + append.ToString() + ") " + "rawwhere(" + rawwhere + ") autorunlockouts(" + autorunlockouts + ") windowtitle(" + windowtitle + ") tabletitle(" + tabletitle + ") " + "windowwidth(" + windowwidth + ") windowheight(" + windowheight + ") ordinal(" + ordinal + ") clearwhenempty(" + clearwhenempty.ToString() + ") imageurl(" + imageurl + ")";
		}
		public override string processCustomControl() {
			Hashtable replacements = new Hashtable();
			// The raw binding, unchanged, is both this key's value and the first argument to every
			// getVariantValue call.
			replacements["binding"] = binding;
			replacements["DataSourceName"] = getVariantValue(binding, "DataSourceName", datasourcename); // string
			replacements["Table"] = getVariantValue(binding, "Table", table); // string
			replacements["DisplayColumns"] = getVariantValue(binding, "DisplayColumns", displaycolumns); // string
			// The only key stored directly without getVariantValue, so the binding has no effect
			// on it, and a null orderBy is stored as a null table value.
			replacements["OrderBy"] = orderBy; // string
			replacements["SearchColumn"] = getVariantValue(binding, "SearchColumn", searchcolumn); // string
			replacements["SearchOperator"] = getVariantValue(binding, "SearchOperator", searchoperator); // string
			replacements["SearchKeyField"] = getVariantValue(binding, "SearchKeyField", searchkeyfield); // string
			replacements["SetFields"] = getVariantValue(binding, "SetFields", setfields); // string
			// Boolean flags follow one rule: true gives "-1", false gives "0"; for example,
			// autorunatstart = true stores "-1" under AutoRunAtStart.
			replacements["AutoRunAtStart"] = getVariantValue(binding, "AutoRunAtStart", (autorunatstart ? "-1" : "0")); // int
			replacements["AutoRunAtEnd"] = getVariantValue(binding, "AutoRunAtEnd", (autorunatend ? "-1" : "0")); // int
			replacements["FieldChange"] = getVariantValue(binding, "FieldChange", (fieldchange ? "-1" : "0")); // int
			replacements["FieldChangeField"] = getVariantValue(binding, "FieldChangeField", fieldchangefield); // string
			replacements["RunQueryOnly"] = getVariantValue(binding, "RunQueryOnly", (runqueryonly ? "-1" : "0")); // int
			replacements["Interactive"] = getVariantValue(binding, "Interactive", (interactive ? "-1" : "0")); // int
			replacements["InteractiveType"] = getVariantValue(binding, "InteractiveType", interactivetype); // string
			replacements["DropDownList"] = getVariantValue(binding, "DropDownList", dropdownlist); // string
			replacements["AutoWildcardStart"] = getVariantValue(binding, "AutoWildcardStart", (autowildcardstart ? "-1" : "0")); // int
			replacements["AutoWildcardEnd"] = getVariantValue(binding, "AutoWildcardEnd", (autowildcardend ? "-1" : "0")); // int
			replacements["MinimumSearchKeySize"] = getVariantValue(binding, "MinimumSearchKeySize", minimumsearchkeysize); // string
			replacements["AllowMultiple"] = getVariantValue(binding, "AllowMultiple", (allowmultiple ? "-1" : "0")); // int
			replacements["Append"] = getVariantValue(binding, "Append", (append ? "-1" : "0")); // int
			replacements["RawWhere"] = getVariantValue(binding, "RawWhere", rawwhere); // string
			// The key's casing, AutorunLockouts, differs from AutoRunAtStart above; Hashtable keys
			// are case-sensitive, so the exact spelling matters.
			replacements["AutorunLockouts"] = getVariantValue(binding, "AutorunLockouts", autorunlockouts); // string
			replacements["WindowTitle"] = getVariantValue(binding, "WindowTitle", windowtitle); // string
			replacements["TableTitle"] = getVariantValue(binding, "TableTitle", tabletitle); // string
			// Window sizes are kept as strings, like the search-key size, and go through
			// getVariantValue without conversion.
			replacements["WindowWidth"] = getVariantValue(binding, "WindowWidth", windowwidth); // string
			replacements["WindowHeight"] = getVariantValue(binding, "WindowHeight", windowheight); // string
			replacements["Ordinal"] = getVariantValue(binding, "Ordinal", ordinal); // string
			replacements["ClearWhenEmpty"] = getVariantValue(binding, "ClearWhenEmpty", (clearwhenempty ? "-1" : "0")); // int
			replacements["ImageUrl"] = getVariantValue(binding, "ImageUrl", imageurl); // string
			// Twenty-nine keys reach Utils.ReplaceKeys together with the ctlLookup template.
			return Utils.ReplaceKeys(MelriTro.WF.Properties.Resource.ctlLookup, replacements);
		}
	}
}
