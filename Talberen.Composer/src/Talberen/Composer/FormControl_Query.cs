/*
 * Turns a query control's settings into text by filling the ctlQuery resource template.
 * processCustomControl builds a Hashtable of named values and hands it with the template to
 * Utils.ReplaceKeys. Each value comes from a deployment variant keyed by this control's binding
 * or, failing that, from the matching property. DeploymentVariants from the base class must be set
 * before that call.
 */
using System.Collections;
using MelriTro.ComposerFormPackager.Properties;

namespace Talberen.Composer
{
    class FormControl_Query : FormCustomControl
    {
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

        public override string ToString()
        {
            // Concatenates every property, password included, as name(value) pairs; a null string
            // shows as empty parentheses.
            return "FormControl_Query: binding(" + binding + ") datasourcetype(" + datasourcetype + ") datasource(" + datasource + ") connectionstring(" + connectionstring + ") userprofilenamefield(" + userprofilenamefield + ") portalroot(" + portalroot + ") query(" + query + ") runat(" + runat + ") ordinal(" + ordinal + ") setfields(" + setfields + ") changefield(" + changefield + ") append(" + append.ToString() + ") clearwhenempty(" + clearwhenempty.ToString() + ") emptymessage(" + emptymessage + ") userid(" + userid + ") password(" + password + ")";
        }

        public override string processCustomControl()
        {
            Hashtable values = new Hashtable();
            // The binding is stored as is: it is neither XML-escaped nor overridable by a variant,
            // unlike the entries below.
            values["binding"] = binding;
            // A variant keyed by binding, ">" and the parameter name, or with "&gt;" as the
            // separator, wins over the datasourcetype property; for binding "q1" the key tried
            // first is "q1>DataSourceType".
            values["DataSourceType"] = getVariantValue(binding, "DataSourceType", datasourcetype);
            values["DataSource"] = getVariantValue(binding, "DataSource", datasource);
            values["ConnectionString"] = getVariantValue(binding, "ConnectionString", connectionstring);
            values["UserProfileNameField"] = getVariantValue(binding, "UserProfileNameField", userprofilenamefield);
            values["PortalRoot"] = getVariantValue(binding, "PortalRoot", portalroot);
            values["Query"] = getVariantValue(binding, "Query", query);
            values["RunAt"] = getVariantValue(binding, "RunAt", runat);
            values["Ordinal"] = getVariantValue(binding, "Ordinal", ordinal);
            values["SetFields"] = getVariantValue(binding, "SetFields", setfields);
            values["ChangeField"] = getVariantValue(binding, "ChangeField", changefield);
            // Booleans are encoded as "-1" for true and "0" for false before the lookup, so a
            // variant override supplies its own string instead; append true with no variant gives
            // "-1".
            values["Append"] = getVariantValue(binding, "Append", append ? "-1" : "0");
            values["ClearWhenEmpty"] = getVariantValue(binding, "ClearWhenEmpty", clearwhenempty ? "-1" : "0");
            values["EmptyMessage"] = getVariantValue(binding, "EmptyMessage", emptymessage);
            values["UserId"] = getVariantValue(binding, "UserId", userid);
            values["Password"] = getVariantValue(binding, "Password", password);
            return Utils.ReplaceKeys(Resources.ctlQuery, values);
        }
    }
}
