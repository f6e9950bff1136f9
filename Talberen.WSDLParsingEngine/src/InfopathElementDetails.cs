/*
 * Describes one element: its name, type, unique and parent IDs, section and repeating flags,
 * scope, owning operation, occurrence bounds, nillability, optional enum details, SOAP header type
 * and field length. Three full constructors fill these values, differing only in whether enum
 * details and a SOAP header type are taken, while the parameterless one keeps the field defaults.
 * After construction only ElementType can change, so the other values stay as first given.
 */
namespace Talberen.WSDLParsingEngine
{
    public class InfopathElementDetails
    {
        /// <summary>
        /// Left false by the parameterless constructor; each full constructor sets it from its last
        /// bool argument.
        /// </summary>
        private bool blnIsUnendingSection;
        private string strElementName = string.Empty;
        private string strElementType = string.Empty;
        private string strParentOperation = string.Empty;
        /// <summary>
        /// Occurrence bounds stay as the raw strings passed in; nothing here parses them or checks
        /// them against each other.
        /// </summary>
        private string strMinOccurs = string.Empty;
        private string strMaxOccurs = string.Empty;
        private bool blnIsSection = false;
        private bool blnIsRepeating = false;
        private bool blnIsEnum = false;
        /// <summary>
        /// The nillable value and whether it was specified come in as separate arguments; the
        /// defaults, false and true, apply only to objects from the parameterless constructor.
        /// </summary>
        private bool blnIsNillableSpecified = false;
        private bool blnIsNillable = true;
        /// <summary>
        /// Input is the scope only when the parameterless constructor is used; the others take the
        /// scope as an argument.
        /// </summary>
        private InfopathElementScope objElementScope = InfopathElementScope.Input;
        /// <summary>
        /// Set only by the constructor that takes an EnumDetails; the other constructors leave it
        /// null even when their IsEnum argument is true, so check for null before reading its
        /// values.
        /// </summary>
        private EnumDetails objEnumDetails = null;
        private string strID = string.Empty;
        /// <summary>
        /// Stored as given; nothing here checks that it matches another element's unique ID.
        /// </summary>
        private string strParentID = string.Empty;
        /// <summary>
        /// Stays empty when built with the first full constructor, which takes no SOAP header type.
        /// </summary>
        private string strSOAPHeaderType = string.Empty;
        /// <summary>
        /// 512 survives only with the parameterless constructor; every full constructor overwrites
        /// it with its last argument.
        /// </summary>
        private int intFieldLength = 512;

        /// <summary>
        /// Yields empty strings, false flags except IsNillable, Input scope, no enum details and a
        /// field length of 512.
        /// </summary>
        public InfopathElementDetails()
        {
        }

        /// <summary>
        /// Same values as the constructor taking a SOAP header type, minus that type and the enum
        /// details.
        /// </summary>
        public InfopathElementDetails(string pstrElementID, string pstrElementName, string pstrElementType, string pstrParentID, bool pblnIsSection, bool pblnIsRepeating, InfopathElementScope pobjElementScope, string pstrParentOperation, bool pblnIsEnum, string pstrMinOccurs, string pstrMaxOccurs, bool pblnIsNillableSpecified, bool pblnNillable, bool pblnIsUnendingSection, int pintFieldLength)
        {
            strElementName = pstrElementName;
            strElementType = pstrElementType;
            blnIsSection = pblnIsSection;
            blnIsRepeating = pblnIsRepeating;
            objElementScope = pobjElementScope;
            strParentOperation = pstrParentOperation;
            strMinOccurs = pstrMinOccurs;
            strMaxOccurs = pstrMaxOccurs;
            blnIsEnum = pblnIsEnum;
            blnIsNillable = pblnNillable;
            blnIsNillableSpecified = pblnIsNillableSpecified;
            blnIsUnendingSection = pblnIsUnendingSection;

            strID = pstrElementID;
            strParentID = pstrParentID;
            intFieldLength = pintFieldLength;
        }

        /// <summary>
        /// Only constructor that stores enum details; it also takes the SOAP header type.
        /// </summary>
        public InfopathElementDetails(string pstrElementID, string pstrElementName, string pstrElementType, string pstrParentID, bool pblnIsSection, bool pblnIsRepeating, InfopathElementScope pobjElementScope, string pstrParentOperation, bool pblnIsEnum, string pstrMinOccurs, string pstrMaxOccurs, EnumDetails pobjEnumDetails, bool pblnIsNillableSpecified, bool pblnNillable, bool pblnIsUnendingSection, string pstrSOAPHeaderType, int pintFieldLength)
        {
            strElementName = pstrElementName;
            strElementType = pstrElementType;
            blnIsSection = pblnIsSection;
            blnIsRepeating = pblnIsRepeating;
            objElementScope = pobjElementScope;
            strParentOperation = pstrParentOperation;
            strMinOccurs = pstrMinOccurs;
            strMaxOccurs = pstrMaxOccurs;
            blnIsEnum = pblnIsEnum;
            objEnumDetails = pobjEnumDetails;
            blnIsNillable = pblnNillable;
            blnIsNillableSpecified = pblnIsNillableSpecified;
            blnIsUnendingSection = pblnIsUnendingSection;

            strID = pstrElementID;
            strParentID = pstrParentID;
            strSOAPHeaderType = pstrSOAPHeaderType;
            intFieldLength = pintFieldLength;
        }

        public InfopathElementDetails(string pstrElementID, string pstrElementName, string pstrElementType, string pstrParentID, bool pblnIsSection, bool pblnIsRepeating, InfopathElementScope pobjElementScope, string pstrParentOperation, bool pblnIsEnum, string pstrMinOccurs, string pstrMaxOccurs, bool pblnIsNillableSpecified, bool pblnNillable, bool pblnIsUnendingSection, string pstrSOAPHeaderType, int pintFieldLength)
        {
            strElementName = pstrElementName;
            strElementType = pstrElementType;
            blnIsSection = pblnIsSection;
            blnIsRepeating = pblnIsRepeating;
            objElementScope = pobjElementScope;
            strParentOperation = pstrParentOperation;
            strMinOccurs = pstrMinOccurs;
            strMaxOccurs = pstrMaxOccurs;
            blnIsEnum = pblnIsEnum;
            blnIsNillable = pblnNillable;
            blnIsNillableSpecified = pblnIsNillableSpecified;
            blnIsUnendingSection = pblnIsUnendingSection;

            strID = pstrElementID;
            strParentID = pstrParentID;
            strSOAPHeaderType = pstrSOAPHeaderType;
            intFieldLength = pintFieldLength;
        }

        public string ElementName
        {
            get { return strElementName; }
        }

        /// <summary>
        /// The one writable property, letting callers replace the type after construction.
        /// </summary>
        public string ElementType
        {
            get { return strElementType; }
            set { strElementType = value; }
        }

        public bool IsSection
        {
            get { return blnIsSection; }
        }

        public bool IsRepeating
        {
            get { return blnIsRepeating; }
        }

        public InfopathElementScope ElementScope
        {
            get { return objElementScope; }
        }

        public string ParentOperation
        {
            get { return strParentOperation; }
        }

        public bool IsEnum
        {
            get { return blnIsEnum; }
        }

        public string MinOccurs
        {
            get { return strMinOccurs; }
        }

        public string MaxOccurs
        {
            get { return strMaxOccurs; }
        }

        public EnumDetails TheEnumDetails
        {
            get { return objEnumDetails; }
        }

        public bool IsNillableSpecified
        {
            get { return blnIsNillableSpecified; }
        }

        public bool IsNillable
        {
            get { return blnIsNillable; }
        }

        public bool IsUnendingSection
        {
            get { return blnIsUnendingSection; }
        }

        public string ElementUniqueID
        {
            get { return strID; }
        }

        public string ParentID
        {
            get { return strParentID; }
        }

        public string SOAPHeaderType
        {
            get { return strSOAPHeaderType; }
        }

        public int FieldLength
        {
            get { return intFieldLength; }
        }
    }
}
