/*
 * Converts a workflow value held as text into a typed object, choosing the type by a name that is
 * lowercased before matching. An unknown type name returns the input string unchanged. Numeric and
 * date cases go through Convert, so malformed or out-of-range text throws rather than being
 * coerced.
 */
using System;

namespace MelriTro.SharedInfra
{
    public static class WorkflowFunctions
    {
        /// <summary>
        /// Function to convert a string to specific type
        /// </summary>
        public static object ConvertObject(string theValue, string theType)
        {
            // Starts as the raw string, so a type name with no case returns it as is; ("abc",
            // "guid") returns "abc".
            object aResult = theValue;
            // A null type name throws here, before any case is tried.
            switch (theType.ToLower())
            {
                // "long" and "int64" are aliases for a 64-bit integer; ("42", "Int64") lowercases
                // to "int64" and returns 42L.
                case "long":
                    aResult = Convert.ToInt64(theValue);
                    break;
                case "int16":
                    // Range is checked by Convert; ("40000", "int16") throws OverflowException.
                    aResult = Convert.ToInt16(theValue);
                    break;
                case "uint16":
                    aResult = Convert.ToUInt16(theValue);
                    break;
                case "int32":
                    aResult = Convert.ToInt32(theValue);
                    break;
                case "uint32":
                    aResult = Convert.ToUInt32(theValue);
                    break;
                case "int64":
                    aResult = Convert.ToInt64(theValue);
                    break;
                case "uint64":
                    aResult = Convert.ToUInt64(theValue);
                    break;
                case "decimal":
                    aResult = Convert.ToDecimal(theValue);
                    break;
                case "double":
                    aResult = Convert.ToDouble(theValue);
                    break;
                case "bool":
                case "boolean":
                    theValue = theValue.ToLower();
                    // Only off, 0, false and no, in any letter case, give false; any other text,
                    // such as yes or maybe, gives true.
                    if (theValue == "off" || theValue == "0" || theValue == "false" || theValue =="no")
                    {
                        aResult = false;
                    }
                    else
                    {
                        aResult = true;
                    }
                    break;
		        // "single" and "float" both give a 32-bit float.
		        case "single":
                case "float":
                    aResult = Convert.ToSingle(theValue);
                    break;
                case "date":
                case "datetime":
                    aResult = Convert.ToDateTime(theValue);
                    break;
            }

            // The result is boxed, so callers must cast to the type they asked for.
            return aResult;
        }
    }
}
