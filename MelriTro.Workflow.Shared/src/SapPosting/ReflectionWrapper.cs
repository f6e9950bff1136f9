/*
 * Reads and writes public fields, never properties, of a wrapped object by a dotted path such as
 * "Header.Amount". Hyphens are removed from each segment before lookup, so "Doc-No" finds the
 * field DocNo. GetObjectValue walks the live objects and gives null once a middle object is null
 * or an unmatched segment stops the walk; GetStringValue formats that result. GetObjectType
 * answers with the declared type of the last field. SetObjectValue creates null middle objects
 * through the instance factory, then converts the value to the target field's type, handling
 * Specified flags, nullable types and enum names.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml;
using MelriTro.WF.RunTimeProxy;

namespace MelriTro.Workflow.Shared.SapPosting
{
    public class ReflectionWrapper
    {
        private object obj;
        /// <summary>
        /// Null with the one-argument constructor. SetObjectValue calls it without a check, but
        /// only when a middle object on the path is null.
        /// </summary>
        private IInstanceFactory instanceFactory;

        public ReflectionWrapper(object o) : this(o, null)
        {
        }

        public ReflectionWrapper(object o, IInstanceFactory theInstanceFactory)
        {
            obj = o;
            this.instanceFactory = theInstanceFactory;
        }

        /// <summary>
        /// Looks at one field of the root object only, with no dotted path and no hyphen removal.
        /// </summary>
        public bool DoesFieldExist(string theFieldName)
        {
            return obj.GetType().GetField(theFieldName) != null;
        }

        /// <summary>
        /// Precondition: the field must exist on the root object, otherwise fieldInfo is null and
        /// reading FieldType throws.
        /// </summary>
        public bool IsArray(string theFieldName)
        {
            FieldInfo fieldInfo = obj.GetType().GetField(theFieldName);
            return fieldInfo.FieldType.IsArray;
        }

        /// <summary>
        /// Example: for "Header.Amount", Header is read from the root object and Amount from
        /// Header. If Header is null, the loop breaks at the top and null is returned.
        /// </summary>
        public object GetObjectValue(string theFieldName)
        {
            string[] parts = theFieldName.Split('.');
            object currentObject = obj;
            object retVal = null;

            for (int i = 0, n = parts.Length; i < n; i++)
            {
                if (currentObject == null)
                {
                    break;
                }

                if (i < parts.Length - 1)
                {
                    parts[i] = parts[i].Replace("-", "");
                    FieldInfo fieldInfo = currentObject.GetType().GetField(parts[i]);

                    if (fieldInfo != null)
                    {
                        currentObject = fieldInfo.GetValue(currentObject);
                    }
                    else
                    {
                        // An unmatched middle segment leaves currentObject where it is. If that
                        // object has any enum-typed field, the walk continues, so the next segment
                        // is looked up on the same object. For example, "X.Status" reads Status
                        // from the root when the root has no X but has an enum field. Otherwise
                        // the result is null.
                        if (!ContainsEnumField(currentObject))
                            break;
                    }
                }
                else
                {
                    parts[i] = parts[i].Replace("-", "");
                    if (currentObject.GetType() != null)
                    {
                        string fullClassName = currentObject.GetType().Name;
                        FieldInfo fieldInfo = currentObject.GetType().GetField(parts[i]);

                        // If the last segment names no field, an object that
                        // SVCoreUtility.IsBasicType accepts by short type name, or an enum, is
                        // itself the result. So a path ending one step past a simple value still
                        // yields that value. Any other object gives null.
                        if (fieldInfo != null)
                        {
                            retVal = fieldInfo.GetValue(currentObject);
                        }
                        else if (SVCoreUtility.IsBasicType(fullClassName))
                        {
                            retVal = currentObject;
                        }
                        else if (currentObject.GetType().IsEnum)
                        {
                            retVal = currentObject;
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// True when any public field of the object's type is an enum; false for null.
        /// </summary>
        private bool ContainsEnumField(object pobjObject)
        {
            bool isEnum = false;

            if (pobjObject != null)
            {

                foreach (FieldInfo fieldInfo in pobjObject.GetType().GetFields())
                {
                    if (fieldInfo.FieldType.IsEnum)
                    {
                        isEnum = true;
                        break;
                    }
                }

            }



            return isEnum;
        }

        public Type GetObjectType(string theFieldName)
        {
            string[] parts = theFieldName.Split('.');
            // The walk follows the declared field types, so a middle object that is still null
            // does not stop it.
            Type currentType = obj.GetType();
            Type retVal = null;

            for (int i = 0, n = parts.Length; i < n; i++)
            {
                if (i < parts.Length - 1)
                {
                    parts[i] = parts[i].Replace("-", "");

                    FieldInfo fieldInfo = currentType.GetField(parts[i]);
                    // An unmatched middle segment leaves currentType as it is, with no enum
                    // condition here, and the next segment is tried on the same type.
                    if (fieldInfo != null)
                    {
                        currentType = fieldInfo.FieldType;
                    }

                }
                else
                {
                    parts[i] = parts[i].Replace("-", "");

                    FieldInfo fieldInfo = currentType.GetField(parts[i]);
                    if (fieldInfo != null)
                    {
                        retVal = fieldInfo.FieldType;
                    }
                }
            }

            // Null when the last segment names no field on the type reached.
            return retVal;
        }

        /// <summary>
        /// Nothing is written when theValue is null or the last segment names no field. A middle
        /// segment with no matching field keeps currentObject in place for the next segment.
        /// </summary>
        public void SetObjectValue(string theFieldName, object theValue)
        {
            string[] parts = theFieldName.Split('.');
            object currentObject = obj;

            for (int i = 0, n = parts.Length; i < n; i++)
            {
                if (i < parts.Length - 1)
                {
                    // Middle segments are looked up with hyphens removed, like the last
                    // segment.
                    parts[i] = parts[i].Replace("-", "");
                    FieldInfo fieldInfo = currentObject.GetType().GetField(parts[i]);
                    if (fieldInfo != null)
                    {
                        object parentObject = currentObject;
                        currentObject = fieldInfo.GetValue(currentObject);
                        if (currentObject == null)
                        {
                            // A null middle object is replaced by a new instance of the field's
                            // declared type, made by full type name and stored on the parent.
                            // Later segments then write into that new instance.
                            currentObject = instanceFactory.CreateInstance(fieldInfo.FieldType.FullName);
                            fieldInfo.SetValue(parentObject, currentObject);
                        }
                    }
                }
                else
                {
                    parts[i] = parts[i].Replace("-", "");

                    FieldInfo fieldInfo = currentObject.GetType().GetField(parts[i]);
                    if (fieldInfo != null)
                    {

                        if (theValue != null)
                        {
                            // Array fields, such as a byte[] from SetByteArrayValue, get the value
                            // as given, with no conversion and no Specified handling.
                            if (!fieldInfo.FieldType.IsArray)
                            {
                                Type actualFieldType = fieldInfo.FieldType;
                                // A matching "<name>Specified" field is set to true, and back to
                                // false when a blank value is treated as absent.
                                bool specifiedFieldSet = SetSpecifiedFieldFlag(fieldInfo.Name, currentObject);
                                if (specifiedFieldSet)
                                {
                                    // A blank value with a Specified flag skips conversion and the
                                    // enum test, and reaches the final else branch, which assigns
                                    // null.
                                    if (theValue.ToString().Trim().Length == 0)
                                    {
                                        theValue = null;
                                        currentObject.GetType().GetField(fieldInfo.Name + "Specified").SetValue(currentObject, false);
                                    }
                                }

                                // An int? is treated as int here, so the conversion and the enum
                                // test see the underlying type.
                                if (Nullable.GetUnderlyingType(actualFieldType) != null)
                                {
                                    actualFieldType = Nullable.GetUnderlyingType(actualFieldType);
                                }

                                if (theValue != null)
                                {
                                    // Converts from the value's string form to the type named by
                                    // its full name, for example "System.Int32".
                                    theValue = SVCoreUtility.ConvertObject(theValue.ToString(), actualFieldType.ToString());
                                }

                                // Enum text is matched in three passes. The first tries the exact
                                // member name, or the text with hyphens removed when it has any.
                                // The second tries the same with "Item" prefixed, so "01" matches
                                // Item01. The third compares the Name of each member's
                                // XmlEnumAttribute.
                                if (actualFieldType.IsEnum && theValue != null)
                                {
                                    Array enumValues = Enum.GetValues(actualFieldType);
                                    bool isEnumFound = false;
                                    string theEnum = theValue.ToString();

                                    for (int j = 0; j < enumValues.Length; j++)
                                    {
                                        string enumUniqueValue = enumValues.GetValue(j).ToString();

                                        if (enumUniqueValue.Equals(theEnum))
                                        {
                                            isEnumFound = true;
                                            theValue = enumValues.GetValue(j);
                                            break;
                                        }

                                        // Tried inside the same loop, so for each member the exact
                                        // text and the hyphen-free text are both checked before
                                        // moving on. For example, "NO-TAX" matches a member named
                                        // NOTAX.
                                        if (!isEnumFound && theEnum.Contains("-"))
                                        {
                                            if (enumUniqueValue.Equals(theEnum.Replace("-", "")))
                                            {
                                                isEnumFound = true;
                                                theValue = enumValues.GetValue(j);
                                                break;
                                            }
                                        }
                                    }

                                    if (!isEnumFound)
                                    {
                                        theEnum = "Item" + theEnum;
                                        for (int j = 0; j < enumValues.Length; j++)
                                        {
                                            string enumUniqueValue = enumValues.GetValue(j).ToString();

                                            if (enumUniqueValue.Equals(theEnum))
                                            {
                                                theValue = enumValues.GetValue(j);
                                                isEnumFound = true;
                                                break;
                                            }

                                            if (!isEnumFound && theEnum.Contains("-"))
                                            {
                                                if (enumUniqueValue.Equals(theEnum.Replace("-", "")))
                                                {
                                                    theValue = enumValues.GetValue(j);
                                                    isEnumFound = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    if (!isEnumFound)
                                    {
                                        // The third pass compares against the value without the
                                        // "Item" prefix added in the second pass.
                                        theEnum = theValue.ToString();

                                        foreach (var enumValue in enumValues)
                                        {
                                            FieldInfo enumFieldInfo = actualFieldType.GetField(enumValue.ToString());
                                            if (enumFieldInfo != null)
                                            {
                                                object[] enumAttributes = enumFieldInfo.GetCustomAttributes(typeof(System.Xml.Serialization.XmlEnumAttribute), false);
                                                if (enumAttributes != null && enumAttributes.Length > 0)
                                                {
                                                    System.Xml.Serialization.XmlEnumAttribute enumVal = (System.Xml.Serialization.XmlEnumAttribute)enumAttributes[0];
                                                    string enuName = enumVal.Name;
                                                    if (enuName.Equals(theEnum))
                                                    {
                                                        theValue = enumValue;
                                                        isEnumFound = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // When a pass matched, theValue is already an enum member.
                                    // Otherwise the value from ConvertObject is passed on as it
                                    // is, and Enum.ToObject accepts only integral or enum values.
                                    object objEnumValue = Enum.ToObject(actualFieldType, theValue);
                                    fieldInfo.SetValue(currentObject, objEnumValue);
                                }
                                else
                                {
                                    fieldInfo.SetValue(currentObject, theValue);
                                }
                            }
                            else
                            {
                                fieldInfo.SetValue(currentObject, theValue);
                            }
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Sets &lt;name&gt;Specified to true whenever such a field exists, then reports whether it
        /// did. SetObjectValue sets the flag back to false for blank values.
        /// </summary>
        private bool SetSpecifiedFieldFlag(string strFieldName, object parentObject)
        {
            strFieldName = strFieldName + "Specified";
            FieldInfo fieldInfo = parentObject.GetType().GetField(strFieldName);
            if (fieldInfo != null)
            {
                fieldInfo.SetValue(parentObject, true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Null when the path does not resolve. Booleans go through XmlConvert, giving "true" or
        /// "false" rather than "True" or "False". Other values use their own ToString, so numbers
        /// and dates follow the current culture.
        /// </summary>
        public string GetStringValue(string theFieldName)
        {
            string returnValue = null;
            object returnObject = GetObjectValue(theFieldName);
            if (returnObject != null)
            {
                if (returnObject.GetType() == typeof(bool) || returnObject.GetType() == typeof(Boolean))
                {
                    returnValue = XmlConvert.ToString((bool)((returnObject)));
                }
                else
                {
                    returnValue = returnObject.ToString();
                }

            }
            return returnValue;
        }

        /// <summary>
        /// SetObjectValue converts the string to the field's type. A blank string sets a matching
        /// Specified flag back to false.
        /// </summary>
        public void SetStringValue(string theFieldName, string theValue)
        {
            SetObjectValue(theFieldName, theValue);
        }

        /// <summary>
        /// For a byte[] target field this reaches the array branch of SetObjectValue, so the bytes
        /// are stored as given.
        /// </summary>
        public void SetByteArrayValue(string theFieldName, byte[] theValue)
        {
            SetObjectValue(theFieldName, theValue);
        }
    }
}
