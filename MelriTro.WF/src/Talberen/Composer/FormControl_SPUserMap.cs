/*
 * Produces markup for a user-mapping control by filling the ctlSPUserMap template via
 * Utils.ReplaceKeys with four XPath settings. Each value comes from getVariantValue, so a variant
 * stored under binding + ">" + key, such as "/my:F1>EmailXPath", replaces the property. The chosen
 * value is XML-escaped.
 */
using System.Collections;

namespace Talberen.Composer
{
    class FormControl_SPUserMap : FormCustomControl
    {
        #region Fields
        public string loginname { get; set; }
        public string fullname { get; set; }
        public string email { get; set; }
        public string source { get; set; }
        #endregion

        public override string ToString()
        {
            return "FormControl_SPUserMap: binding(" + binding + ") loginname(" + loginname + ") fullname(" + fullname + ") email(" + email + ") source(" + source + ")";
        }

        public override string processCustomControl()
        {
            // No binding entry is added to the table; binding is used only to build the variant
            // keys.
            Hashtable lTable = new Hashtable();
            lTable["LoginNameXPath"] = getVariantValue(binding, "LoginNameXPath", loginname);
            lTable["FullNameXPath"] = getVariantValue(binding, "FullNameXPath", fullname);
            lTable["EmailXPath"] = getVariantValue(binding, "EmailXPath", email);
            lTable["SourceXPath"] = getVariantValue(binding, "SourceXPath", source);
            return Utils.ReplaceKeys(MelriTro.WF.Properties.Resource.ctlSPUserMap, lTable);
        }
    }
}
