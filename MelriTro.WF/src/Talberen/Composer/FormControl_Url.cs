/*
 * Fills the ctlUrl template through Utils.ReplaceKeys with link-control settings: two flags plus
 * five XPath strings for the link, text, result, data file and supporting documents. Every value
 * passes through getVariantValue, so a deployment variant keyed on binding + ">" + name wins over
 * the property. The chosen value is XML-escaped.
 */
using System.Collections;

namespace Talberen.Composer
{
    class FormControl_Url : FormCustomControl
    {
        #region Fields
        public bool newwindow { get; set; }
        public bool showinline { get; set; }
        public string linkxpath { get; set; }
        public string textxpath { get; set; }
        public string resultxpath { get; set; }
        public string showDFxpath { get; set; }
        public string showSDxpath { get; set; }
        #endregion

        public override string ToString()
        {
            return "FormControl_Url: binding(" + binding + ") linkxpath(" + linkxpath + ") textxpath(" + textxpath + ") resultxpath(" + resultxpath + ") showDFxpath(" + showDFxpath + ") showSDxpath(" + showSDxpath + ") newwindow(" + newwindow + ") showinline(" + showinline + ")";
        }


        public override string processCustomControl()
        {
            Hashtable lTable = new Hashtable();
            // newwindow true becomes "-1" and false becomes "0" before the variant lookup. For
            // example, newwindow = true with a variant "/my:L>NewWindow" = "0" yields "0".
            lTable["NewWindow"] = getVariantValue(binding, "NewWindow", (newwindow) ? "-1" : "0");
            lTable["ShowInline"] = getVariantValue(binding, "ShowInline", (showinline) ? "-1" : "0");
            lTable["Link"] = getVariantValue(binding, "Link", linkxpath);
            lTable["Text"] = getVariantValue(binding, "Text", textxpath);
            lTable["Result"] = getVariantValue(binding, "Result", resultxpath);
            lTable["DataFile"] = getVariantValue(binding, "DataFile", showDFxpath);
            lTable["SupportingDocuments"] = getVariantValue(binding, "SupportingDocuments", showSDxpath);
            return Utils.ReplaceKeys(MelriTro.WF.Properties.Resource.ctlUrl, lTable);
        }
    }
}
