/*
 * Fills the ctlSAPService resource template for a web-service control. Each entry comes from a
 * deployment variant keyed by the binding, or from the property when no variant matches. The
 * comma-delimited list of service names is also split, serialized as an ArrayList through
 * Utils.Serialize and XML-escaped as a whole before Utils.ReplaceKeys fills the template.
 */
using System;
using System.Collections;
using MelriTro.ComposerFormPackager.Properties;

namespace Talberen.Composer
{
    class FormControl_SAPWebService : FormCustomControl
    {
        public string webServiceName { get; set; }
        public string webServiceNameArray { get; set; }
        public string buttonLabel { get; set; }
        public bool runWhenButtonPressed { get; set; }
        public bool runWhenFormLoads { get; set; }
        public bool runWhenFieldChanges { get; set; }
        public string autoRunField { get; set; }
        public string ordinal { get; set; }

        public override string ToString()
        {
            return "FormControl_SAPWebService: binding(" + binding + ") webServiceName(" + webServiceName + ") webServiceNameArray(" + webServiceNameArray + ") buttonLabel(" + buttonLabel + ") runWhenButtonPressed(" + runWhenButtonPressed.ToString() + ") runWhenFormLoads(" + runWhenFormLoads.ToString() + ") runWhenFieldChanges(" + runWhenFieldChanges.ToString() + ") autoRunField(" + autoRunField + ") ordinal(" + ordinal + ")";
        }

        public override string processCustomControl()
        {
            Hashtable values = new Hashtable();
            values["binding"] = binding;
            values["WebServiceName"] = getVariantValue(binding, "WebServiceName", webServiceName);
            // getVariantValue has already XML-escaped this value; formatArray then splits and
            // serializes it, and the serialized text is escaped again.
            values["WebServiceNameArray"] = Utils.XmlEscape(formatArray(getVariantValue(binding, "WebServiceNameArray", webServiceNameArray)));
            values["ButtonLabel"] = getVariantValue(binding, "ButtonLabel", buttonLabel);
            // Here booleans are encoded as "True" or "False", not as the "-1" or "0" used by the
            // query, URL and workflow participant controls.
            values["RunWhenButtonPressed"] = getVariantValue(binding, "RunWhenButtonPressed", runWhenButtonPressed ? "True" : "False");
            values["RunWhenFormLoads"] = getVariantValue(binding, "RunWhenFormLoads", runWhenFormLoads ? "True" : "False");
            values["RunWhenFieldChanges"] = getVariantValue(binding, "RunWhenFieldChanges", runWhenFieldChanges ? "True" : "False");
            values["AutoRunField"] = getVariantValue(binding, "AutoRunField", autoRunField);
            values["Ordinal"] = getVariantValue(binding, "Ordinal", ordinal);
            return Utils.ReplaceKeys(Resources.ctlSAPService, values);
        }

        /// <summary>
        /// Returns "" for null or empty input. Otherwise it splits on every comma without trimming
        /// or dropping blanks, so "A, B,,C" yields the four items "A", " B", "" and "C".
        /// </summary>
        private string formatArray(string commaDelimited)
        {
            if (string.IsNullOrEmpty(commaDelimited))
            {
                return "";
            }
            else
            {
                ArrayList items = new ArrayList();
                items.AddRange(commaDelimited.Split(new char[] { ',' }));
                return Utils.Serialize(typeof(ArrayList), items);
            }
        }
    }
}
