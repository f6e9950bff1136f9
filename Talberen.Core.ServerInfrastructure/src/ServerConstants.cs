/*
 * Groups string constants into small classes by purpose: an encryption key, server key names, loop
 * markers, special field type names, and the attribute, tag and value names used when reading WSDL
 * schema elements.
 */
namespace Talberen.Core.ServerInfrastructure
{
    public class Encryption
    {
        public const string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";
    }

    public class ServerKeys
    {
        /// <summary>
        /// Each value here is spelled exactly like its constant name.
        /// </summary>
        public const string Transaction = "Transaction";
        public const string JournalEntry = "JournalEntry";
    }

    /// <summary>
    /// Constant names use for wsdl parser
    /// </summary>
    public class WsdlConst
    {
        /// <summary>
        /// Text markers only. loopnumber ends with a colon, while noloop stands alone.
        /// </summary>
        public const string loopnumber = "Loop Number :";
        public const string noloop = "No Loop";
    }

    public class SpecialTypes
    {
        /// <summary>
        /// LongText with no suffix is the standard variant, and LongTextWfm is a separate value.
        /// </summary>
        public const string LongTextWfm = "LongTextWfm";
        public const string LongTextStandard = "LongText";
        public const string DocumentAttachment = "DocumentAttachment";
    }

    public class WsdlListName
    {
        public const string DocumentUploadList = "DocumentUploadList";
        public const string DocumentUpload = "DocumentUpload";
    }

    /// <summary>
    /// These names are case-sensitive in XML, so maxOccurs and minOccurs must keep their camel
    /// casing.
    /// </summary>
    public class WSDLAttributes
    {
        public const string MaxOccurs = "maxOccurs";
        public const string MinOccurs = "minOccurs";
        public const string Name = "name";
        public const string Type = "type";
        public const string Value = "value";
        public const string FieldLength = "fieldLength";
    }

    public class WSDLTagNames
    {
        public const string All = "all";
        public const string ComplexType = "complexType";
        public const string Element = "element";
        public const string Enumeration = "enumeration";
        public const string Sequence = "sequence";
        public const string SimpleType = "simpleType";
    }

    public class WSDLValues
    {
        /// <summary>
        /// As literal strings, these type values include the s: prefix.
        /// </summary>
        public const string SBoolean = "s:boolean";
        public const string SString = "s:string";
        public const string Unbounded = "unbounded";
    }
}
