/*
 * Fills the ctlSPUsers template through Utils.ReplaceKeys with six user-list settings: site, site
 * groups, and the login, name, email and group fields. getVariantValue resolves each one,
 * preferring a deployment variant keyed on binding and parameter name over the property, and
 * XML-escapes the result. A null property with no variant stays null.
 */
using System.Collections;

namespace Talberen.Composer
{
    class FormControl_SPUsers : FormCustomControl
    {
        #region Fields
        public string site { get; set; }
        public string sitegroups { get; set; }
        public string loginname { get; set; }
        public string fullname { get; set; }
        public string email { get; set; }
        public string groupname { get; set; }
        #endregion

        public override string ToString()
        {
            return "FormControl_SPUsers: binding(" + binding + ") site(" + site + ") sitegroups(" + sitegroups + ") loginname(" + loginname + ") fullname(" + fullname + ") email(" + email + ") groupname(" + groupname + ")";
        }

        public override string processCustomControl()
        {
            // As in FormControl_SPUserMap, binding only forms the variant keys and is not placed
            // in the table.
            Hashtable lTable = new Hashtable();
            lTable["Site"] = getVariantValue(binding, "Site", site);
            lTable["SiteGroups"] = getVariantValue(binding, "SiteGroups", sitegroups);
            lTable["LoginName"] = getVariantValue(binding, "LoginName", loginname);
            lTable["FullName"] = getVariantValue(binding, "FullName", fullname);
            lTable["Email"] = getVariantValue(binding, "Email", email);
            lTable["GroupName"] = getVariantValue(binding, "GroupName", groupname);
            return Utils.ReplaceKeys(MelriTro.WF.Properties.Resource.ctlSPUsers, lTable);
        }
    }
}
