/*
 * Fills the ctlSPUserMap resource template with four XPath values, each taken from a deployment
 * variant keyed by the binding or else from the matching property.
 */
using System.Collections;
using MelriTro.ComposerFormPackager.Properties;

namespace Talberen.Composer
{
    class FormControl_SPUserMap : FormCustomControl
    {
        public string loginname { get; set; }
        public string fullname { get; set; }
        public string email { get; set; }
        public string source { get; set; }

        public override string ToString()
        {
            return "FormControl_SPUserMap: binding(" + binding + ") loginname(" + loginname + ") fullname(" + fullname + ") email(" + email + ") source(" + source + ")";
        }

        public override string processCustomControl()
        {
            // No "binding" entry is added here; the binding serves only as the prefix of the
            // variant keys, such as "b>LoginNameXPath".
            Hashtable values = new Hashtable();
            values["LoginNameXPath"] = getVariantValue(binding, "LoginNameXPath", loginname);
            values["FullNameXPath"] = getVariantValue(binding, "FullNameXPath", fullname);
            values["EmailXPath"] = getVariantValue(binding, "EmailXPath", email);
            values["SourceXPath"] = getVariantValue(binding, "SourceXPath", source);
            return Utils.ReplaceKeys(Resources.ctlSPUserMap, values);
        }
    }
}
