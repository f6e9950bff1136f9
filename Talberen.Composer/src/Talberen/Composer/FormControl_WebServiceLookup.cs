/*
 * Fills the ctlWebserviceLookup resource template for a lookup control. Each setting is resolved
 * through getVariantValue, where a deployment variant keyed by the raw binding overrides the
 * property, and the values are passed to Utils.ReplaceKeys.
 */
using System.Collections;
using MelriTro.ComposerFormPackager.Properties;

namespace Talberen.Composer
{
    class FormControl_WebServiceLookup : FormCustomControl
    {
        public string webServiceName { get; set; }
        public string lookupType { get; set; }
        public string fieldBinding { get; set; }
        public string lovFieldName { get; set; }
        public string windowHeight { get; set; }
        public string windowWidth { get; set; }
        public string pageSize { get; set; }

        public override string ToString()
        {
            return "FormControl_WebServiceLookup: binding(" + Utils.getXPathName(binding) + ") webserviceName(" + webServiceName + ") lookupType(" + lookupType + ") fieldBinding(" + fieldBinding + ") lovFieldName(" + lovFieldName + ") windowHeight(" + windowHeight + ") windowWidth(" + windowWidth + ") pageSize(" + pageSize + ")";
        }

        public override string processCustomControl()
        {
            Hashtable values = new Hashtable();
            // Only this template entry uses the binding converted by Utils.getXPathName; variant
            // keys are built from the unconverted binding, so overrides must be named after it.
            values["binding"] = Utils.getXPathName(binding);
            // The parameter is spelled "WebserviceName" here, while FormControl_SAPWebService uses
            // "WebServiceName"; a variant key must match the spelling used here.
            values["WebserviceName"] = getVariantValue(binding, "WebserviceName", webServiceName);
            values["LookupType"] = getVariantValue(binding, "LookupType", lookupType);
            values["FieldBinding"] = getVariantValue(binding, "FieldBinding", fieldBinding);
            values["LOVFieldName"] = getVariantValue(binding, "LOVFieldName", lovFieldName);
            values["WindowHeight"] = getVariantValue(binding, "WindowHeight", windowHeight);
            values["WindowWidth"] = getVariantValue(binding, "WindowWidth", windowWidth);
            values["PageSize"] = getVariantValue(binding, "PageSize", pageSize);
            return Utils.ReplaceKeys(Resources.ctlWebserviceLookup, values);
        }
    }
}
