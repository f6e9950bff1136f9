/*
 * Fills the ctlSAPLookup resource template for a lookup control. Each value comes from a
 * deployment variant keyed by the raw binding or from the matching property, and the template with
 * those values goes through Utils.ReplaceKeys.
 */
using System.Collections;
using MelriTro.ComposerFormPackager.Properties;

namespace Talberen.Composer
{
    class FormControl_SAPLookup : FormCustomControl
    {
        public string webServiceName { get; set; }
        public string sapField { get; set; }
        public string fieldBinding { get; set; }
        public string windowHeight { get; set; }
        public string windowWidth { get; set; }
        public string pageSize { get; set; }

        public override string ToString()
        {
            return "FormControl_SAPWebService: binding(" + Utils.getXPathName(binding) + ") webserviceName(" + webServiceName + ") sapField(" + sapField + ") fieldBinding(" + fieldBinding + ") windowHeight(" + windowHeight + ") windowWidth(" + windowWidth + ") pageSize(" + pageSize + ")";
        }

        public override string processCustomControl()
        {
            Hashtable values = new Hashtable();
            // The template receives the binding after Utils.getXPathName, while the variant
            // lookups below still use the unconverted binding as their key prefix.
            values["binding"] = Utils.getXPathName(binding);
            values["WebserviceName"] = getVariantValue(binding, "WebserviceName", webServiceName);
            // sapField is converted with Utils.getXPathName only for the fallback; a variant
            // override is used without that conversion.
            values["SAPField"] = getVariantValue(binding, "SAPField", Utils.getXPathName(sapField));
            values["FieldBinding"] = getVariantValue(binding, "FieldBinding", fieldBinding);
            values["WindowHeight"] = getVariantValue(binding, "WindowHeight", windowHeight);
            values["WindowWidth"] = getVariantValue(binding, "WindowWidth", windowWidth);
            values["PageSize"] = getVariantValue(binding, "PageSize", pageSize);
            return Utils.ReplaceKeys(Resources.ctlSAPLookup, values);
        }
    }
}
