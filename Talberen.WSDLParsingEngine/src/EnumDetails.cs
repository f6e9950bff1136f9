/*
 * Holds an enum's restriction type and allowed values, fixed at construction and exposed
 * read-only.
 */
using System.Collections.Generic;

namespace Talberen.WSDLParsingEngine
{
    public class EnumDetails
    {
        private string strRestrictionType = string.Empty;
        private List<string> lstPossibleValues = new List<string>();

        public EnumDetails(string pstrEnumRestrictionType, List<string> plstPossibleEntries)
        {
            strRestrictionType = pstrEnumRestrictionType;
            // Stores the caller's list, not a copy, so changes made through either reference are
            // shared.
            lstPossibleValues = plstPossibleEntries;
        }

        public string EnumRestrictionType
        {
            get { return strRestrictionType; }
        }

        public List<string> EnumPossibleEntries
        {
            get { return lstPossibleValues; }
        }
    }
}
