/*
 * Produces markup for a lookup control by filling the ctlSAPLookup resource template through
 * Utils.ReplaceKeys. getVariantValue takes each setting from a deployment variant keyed on the raw
 * binding when one exists, otherwise from the property, and XML-escapes it.
 */
using System.Collections;

namespace Talberen.Composer
{
    class FormControl_SAPLookup : FormCustomControl
    {
        #region instance variables
        public string webServiceName { get; set; }
        public string sapField { get; set; }
        public string fieldBinding { get; set; }
        public string windowHeight { get; set; }
        public string windowWidth { get; set; }
        public string pageSize { get; set; }
        #endregion

        public override string ToString()
        {
            return "FormControl_SAPWebService: binding(" + Utils.getXPathName(binding) + ") webserviceName(" + webServiceName + ") sapField(" + sapField + ") fieldBinding(" + fieldBinding + ") windowHeight(" + windowHeight + ") windowWidth(" + windowWidth + ") pageSize(" + pageSize + ")";
        }

        public override string processCustomControl()
        {
            Hashtable lTable = new Hashtable();
            // The binding placeholder gets Utils.getXPathName of the binding, but the variant
            // lookups below still key on the unconverted binding.
            lTable["binding"] = Utils.getXPathName(binding);
            lTable["WebserviceName"] = getVariantValue(binding, "WebserviceName", webServiceName);
            // Only the default for SAPField is converted with getXPathName; a variant value
            // replaces it unconverted.
            lTable["SAPField"] = getVariantValue(binding, "SAPField", Utils.getXPathName(sapField));
            lTable["FieldBinding"] = getVariantValue(binding, "FieldBinding", fieldBinding);
            lTable["WindowHeight"] = getVariantValue(binding, "WindowHeight", windowHeight);
            lTable["WindowWidth"] = getVariantValue(binding, "WindowWidth", windowWidth);
            lTable["PageSize"] = getVariantValue(binding, "PageSize", pageSize);

            return Utils.ReplaceKeys(MelriTro.WF.Properties.Resource.ctlSAPLookup, lTable);
        }
    }
}
