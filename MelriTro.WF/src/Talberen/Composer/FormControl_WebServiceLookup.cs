/*
 * Produces markup for a web service lookup control by filling the ctlWebserviceLookup template via
 * Utils.ReplaceKeys. The binding placeholder gets Utils.getXPathName of the binding. The seven
 * other settings come from getVariantValue, which looks up variants with the unconverted binding
 * and XML-escapes the chosen value.
 */
using System.Collections;

namespace Talberen.Composer
{
    class FormControl_WebServiceLookup : FormCustomControl
    {
        #region instance variables
        public string webServiceName { get; set; }
        public string lookupType { get; set; }
        public string fieldBinding { get; set; }
        public string lovFieldName { get; set; }
        public string windowHeight { get; set; }
        public string windowWidth { get; set; }
        public string pageSize { get; set; }
        #endregion

        public override string ToString()
        {
            // Logs the converted binding form, matching what the template receives.
            return "FormControl_WebServiceLookup: binding(" + Utils.getXPathName(binding) + ") webserviceName(" + webServiceName + ") lookupType(" + lookupType + ") fieldBinding(" + fieldBinding + ") lovFieldName(" + lovFieldName + ") windowHeight(" + windowHeight + ") windowWidth(" + windowWidth + ") pageSize(" + pageSize + ")";
        }

        public override string processCustomControl()
        {
            Hashtable lTable = new Hashtable();
            // This entry does not go through getVariantValue, so no variant can override it.
            lTable["binding"] = Utils.getXPathName(binding);
            lTable["WebserviceName"] = getVariantValue(binding, "WebserviceName", webServiceName);
            lTable["LookupType"] = getVariantValue(binding, "LookupType", lookupType);
            lTable["FieldBinding"] = getVariantValue(binding, "FieldBinding", fieldBinding);
            lTable["LOVFieldName"] = getVariantValue(binding, "LOVFieldName", lovFieldName);
            lTable["WindowHeight"] = getVariantValue(binding, "WindowHeight", windowHeight);
            lTable["WindowWidth"] = getVariantValue(binding, "WindowWidth", windowWidth);
            lTable["PageSize"] = getVariantValue(binding, "PageSize", pageSize);

            return Utils.ReplaceKeys(MelriTro.WF.Properties.Resource.ctlWebserviceLookup, lTable);
        }
    }
}
