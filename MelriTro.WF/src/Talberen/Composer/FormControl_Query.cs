/*
 * Turns a query control's settings into markup by filling the ctlQuery resource template.
 * processCustomControl builds a Hashtable of placeholder values and passes it, with the template,
 * to Utils.ReplaceKeys, then returns that result. Apart from binding, every value comes from
 * getVariantValue. A deployment variant stored under binding + ">" + parameter, or under its
 * "&gt;" form, overrides the property. Whichever value wins is XML-escaped with
 * SecurityElement.Escape.
 */
using System.Collections;

namespace Talberen.Composer
{
    class FormControl_Query : FormCustomControl
    {
        #region Fields
        public string datasourcetype { get; set; }
        public string datasource { get; set; }
        public string connectionstring { get; set; }
        public string userprofilenamefield { get; set; }
        public string portalroot { get; set; }
        public string query { get; set; }
        public string runat { get; set; }
        public string ordinal { get; set; }
        public string setfields { get; set; }
        public string changefield { get; set; }
        public bool append { get; set; }
        public bool clearwhenempty { get; set; }
        public string emptymessage { get; set; }
        public string userid { get; set; }
        public string password { get; set; }
        #endregion

        public override string ToString()
        {
            return "FormControl_Query: binding(" + binding + ") datasourcetype(" + datasourcetype + ") datasource(" + datasource + ") connectionstring(" + connectionstring + ") userprofilenamefield(" + userprofilenamefield + ") portalroot(" + portalroot + ") query(" + query + ") runat(" + runat + ") ordinal(" + ordinal + ") setfields(" + setfields + ") changefield(" + changefield + ") append(" + append + ") clearwhenempty(" + clearwhenempty + ") emptymessage(" + emptymessage + ") userid(" + userid + ") password(" + password + ")";
        }

        /// <summary>
        /// Example: with binding "/my:F1" and a variant keyed "/my:F1&gt;Query", the table gets
        /// that variant's escaped value. Otherwise it gets the escaped query property, or null if
        /// query is null.
        /// </summary>
        public override string processCustomControl()
        {
            Hashtable lTable = new Hashtable();
            // binding is stored raw: it is not escaped and no variant can override it.
            lTable["binding"] = binding;
            lTable["DataSourceType"] = getVariantValue(binding, "DataSourceType", datasourcetype);
            lTable["DataSource"] = getVariantValue(binding, "DataSource", datasource);
            lTable["ConnectionString"] = getVariantValue(binding, "ConnectionString", connectionstring);
            lTable["UserProfileNameField"] = getVariantValue(binding, "UserProfileNameField", userprofilenamefield);
            lTable["PortalRoot"] = getVariantValue(binding, "PortalRoot", portalroot);
            lTable["Query"] = getVariantValue(binding, "Query", query);
            lTable["RunAt"] = getVariantValue(binding, "RunAt", runat);
            lTable["Ordinal"] = getVariantValue(binding, "Ordinal", ordinal);
            lTable["SetFields"] = getVariantValue(binding, "SetFields", setfields);
            lTable["ChangeField"] = getVariantValue(binding, "ChangeField", changefield);
            // Booleans are encoded as "-1" for true and "0" for false before the variant lookup,
            // so a variant can substitute any string.
            lTable["Append"] = getVariantValue(binding, "Append", (append) ? "-1" : "0");
            lTable["ClearWhenEmpty"] = getVariantValue(binding, "ClearWhenEmpty", (clearwhenempty) ? "-1" : "0");
            lTable["EmptyMessage"] = getVariantValue(binding, "EmptyMessage", emptymessage);
            lTable["UserId"] = getVariantValue(binding, "UserId", userid);
            lTable["Password"] = getVariantValue(binding, "Password", password);
            return Utils.ReplaceKeys(MelriTro.WF.Properties.Resource.ctlQuery, lTable);
        }
    }
}
