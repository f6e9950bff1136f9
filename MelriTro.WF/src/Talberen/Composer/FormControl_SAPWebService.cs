/*
 * Fills the ctlSAPService resource template with this control's settings and returns the output of
 * Utils.ReplaceKeys. Each string property is escaped with Utils.XmlEscape, and the three run flags
 * are written as "True" or "False". The comma-separated service name list is first turned by
 * formatArray into an ArrayList serialized with Utils.Serialize. That serialized text is then
 * escaped like the other strings.
 */
using System.Collections;

namespace Talberen.Composer
{
    /// <summary>
    /// Service control whose markup comes from the ctlSAPService template. Unlike the other
    /// controls it never consults deployment variants.
    /// </summary>
    class FormControl_SAPWebService : FormCustomControl
    {
        #region Fields
        public string webServiceName { get; set; }
        public string webServiceNameArray { get; set; }
        public string buttonLabel { get; set; }
        public bool runWhenButtonPressed { get; set; }
        public bool runWhenFormLoads { get; set; }
        public bool runWhenFieldChanges { get; set; }
        public string autoRunField { get; set; }
        public string ordinal { get; set; }
        #endregion

        public override string ToString()
        {
            return "FormControl_SAPWebService: binding(" + binding + ") webServiceName(" + webServiceName + ") webServiceNameArray(" + webServiceNameArray + ") buttonLabel(" + buttonLabel + ") runWhenButtonPressed(" + runWhenButtonPressed + ") runWhenFormLoads(" + runWhenFormLoads + ") runWhenFieldChanges(" + runWhenFieldChanges + ") autoRunField(" + autoRunField + ") ordinal(" + ordinal + ")";
        }

        public override string processCustomControl()
        {
            Hashtable lTable = new Hashtable();
            lTable["binding"] = Utils.XmlEscape(binding);
            lTable["WebServiceName"] = Utils.XmlEscape(webServiceName);
            lTable["WebServiceNameArray"] = Utils.XmlEscape(formatArray(webServiceNameArray));
            lTable["ButtonLabel"] = Utils.XmlEscape(buttonLabel);
            // Flags are written as "True"/"False" here, unlike the "-1"/"0" encoding used by the
            // variant-aware controls.
            lTable["RunWhenButtonPressed"] = (runWhenButtonPressed) ? "True" : "False";
            lTable["RunWhenFormLoads"] = (runWhenFormLoads) ? "True" : "False";
            lTable["RunWhenFieldChanges"] = (runWhenFieldChanges) ? "True" : "False";
            lTable["AutoRunField"] = Utils.XmlEscape(autoRunField);
            lTable["Ordinal"] = Utils.XmlEscape(ordinal);

            return Utils.ReplaceKeys(MelriTro.WF.Properties.Resource.ctlSAPService, lTable);
        }


        private string formatArray(string commaDelimited)
        {
            // Empty input yields an empty string instead of a serialized empty list. A null
            // argument throws NullReferenceException here, so webServiceNameArray must be set
            // before processCustomControl runs.
            if (commaDelimited.Length == 0) return "";

            //Comma delimited (into an ArrayList)
            System.Collections.ArrayList lArray = new System.Collections.ArrayList();
            // Split keeps whitespace and empty entries, so "a, b,," yields "a", " b", "", "".
            lArray.AddRange(commaDelimited.Split(','));

            //Return the serialized object (serialized to an sdsql-valid xml string)
            return Utils.Serialize(typeof(System.Collections.ArrayList), lArray);
        }
    }

}
