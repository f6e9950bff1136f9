/*
 * Fills the ctlUrl resource template for a link control. Each value is looked up as a deployment
 * variant keyed by the binding, with the property as fallback, and the results go to
 * Utils.ReplaceKeys.
 */
using System.Collections;
using MelriTro.ComposerFormPackager.Properties;

namespace Talberen.Composer
{
    class FormControl_Url : FormCustomControl
    {
        public bool newwindow { get; set; }
        public bool showinline { get; set; }
        public string linkxpath { get; set; }
        public string textxpath { get; set; }
        public string resultxpath { get; set; }
        public string showDFxpath { get; set; }
        public string showSDxpath { get; set; }

        public override string ToString()
        {
            return "FormControl_Url: binding(" + binding + ") linkxpath(" + linkxpath + ") textxpath(" + textxpath + ") resultxpath(" + resultxpath + ") showDFxpath(" + showDFxpath + ") showSDxpath(" + showSDxpath + ") newwindow(" + newwindow.ToString() + ") showinline(" + showinline.ToString() + ")";
        }

        public override string processCustomControl()
        {
            Hashtable values = new Hashtable();
            // newwindow and showinline become "-1" when true and "0" when false before the lookup;
            // an override supplies its own string.
            values["NewWindow"] = getVariantValue(binding, "NewWindow", newwindow ? "-1" : "0");
            values["ShowInline"] = getVariantValue(binding, "ShowInline", showinline ? "-1" : "0");
            values["Link"] = getVariantValue(binding, "Link", linkxpath);
            values["Text"] = getVariantValue(binding, "Text", textxpath);
            values["Result"] = getVariantValue(binding, "Result", resultxpath);
            // Template keys differ from property names: showDFxpath feeds DataFile and showSDxpath
            // feeds SupportingDocuments. Variants must use the template key names, e.g.
            // "b>DataFile".
            values["DataFile"] = getVariantValue(binding, "DataFile", showDFxpath);
            values["SupportingDocuments"] = getVariantValue(binding, "SupportingDocuments", showSDxpath);
            return Utils.ReplaceKeys(Resources.ctlUrl, values);
        }
    }
}
