/*
 * Fills the ctlSPUsers resource template with site, group and user-field settings. Each is
 * resolved through getVariantValue, so a deployment variant keyed by the binding overrides the
 * property, and the result is XML-escaped.
 */
using System.Collections;
using MelriTro.ComposerFormPackager.Properties;

namespace Talberen.Composer
{
    class FormControl_SPUsers : FormCustomControl
    {
        public string site { get; set; }
        public string sitegroups { get; set; }
        public string loginname { get; set; }
        public string fullname { get; set; }
        public string email { get; set; }
        public string groupname { get; set; }

        public override string ToString()
        {
            return "FormControl_SPUsers: binding(" + binding + ") site(" + site + ") sitegroups(" + sitegroups + ") loginname(" + loginname + ") fullname(" + fullname + ") email(" + email + ") groupname(" + groupname + ")";
        }

        public override string processCustomControl()
        {
            // The binding is not passed to the template itself; it only prefixes the variant keys,
            // so two controls with the same binding share the same overrides.
            Hashtable values = new Hashtable();
            values["Site"] = getVariantValue(binding, "Site", site);
            values["SiteGroups"] = getVariantValue(binding, "SiteGroups", sitegroups);
            values["LoginName"] = getVariantValue(binding, "LoginName", loginname);
            values["FullName"] = getVariantValue(binding, "FullName", fullname);
            values["Email"] = getVariantValue(binding, "Email", email);
            values["GroupName"] = getVariantValue(binding, "GroupName", groupname);
            return Utils.ReplaceKeys(Resources.ctlSPUsers, values);
        }
    }
}
