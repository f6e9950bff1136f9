/*
 * Static extension helpers that turn loosely typed input into typed values. They read DataRow
 * columns, date strings, XElement attributes and child elements, and object dictionaries. Most
 * readers return a neutral value (empty string, zero, false, DateTime.MinValue or default(T)) when
 * data is missing or won't parse; a few branches still let parse exceptions reach the caller. The
 * DataRow readers that parse go through ConvertToString, so parsing starts from the cell's
 * culture-formatted text. Date output uses one short-date pattern, captured when the class is
 * first used.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Talberen.Core.ClientData
{

    public static class ExtensionMethods
    {
        /// <summary>
        /// Read once when the class is initialised, so a later culture change doesn't alter it.
        /// Because it is a short date pattern, every method that uses it drops the time of day.
        /// </summary>
        static string stringFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;

        /// <summary>
        /// ToLocalTime treats an Unspecified value as UTC and leaves a Local one unchanged, so the
        /// input's Kind decides whether the shown day can move.
        /// </summary>
        public static string ConvertUTCtoLocalDateTime(this DateTime date)
        {
            return date.ToLocalTime().ToString(stringFormat);
        }

        /// <summary>
        /// Converts the date to universal time and formats it with the current culture's short date pattern
        /// </summary>
        public static string ConvertLocaltoUTCtoDateTime(this DateTime date)
        {
            return date.ToUniversalTime().ToString(stringFormat);
        }

        /// <summary>
        /// Returns DateTime.MinValue when the row has errors, the cell is null or DBNull, or its
        /// text won't parse. A stored DateTime round-trips through Convert.ToString and back, so
        /// fractional seconds are lost.
        /// </summary>
        public static DateTime ConvertToDateTime(this DataRow dataRow, string columnName)
        {
            if (!dataRow.HasErrors && !dataRow.IsNull(columnName) && dataRow[columnName] != DBNull.Value)
            {
                DateTime dtValue = DateTime.MinValue;
                if (DateTime.TryParse(dataRow.ConvertToString(columnName), out dtValue))
                {
                    return dtValue;
                }
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Parses with the current culture and AdjustToUniversal, so input carrying an offset is
        /// shifted to UTC before its date part is formatted. Both unparsable text and a parsed
        /// DateTime.MinValue give an empty string.
        /// </summary>
        public static string GetDateInStringFormat(this string strDate)
        {
            DateTime result;
            if (DateTime.TryParse(strDate, CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out result))
            {
                if (result == DateTime.MinValue)
                    return String.Empty;
                else
                    return result.ToString(stringFormat);
            }
            return string.Empty;
        }


        /// <summary>
        /// Parses with the invariant culture, so numeric dates are read month first whatever the
        /// user's settings. Failure returns DateTime.MinValue, which callers can't tell apart from
        /// a real input of that value.
        /// </summary>
        public static DateTime GetDateInDateTimeFormat(this string strDate)
        {
            DateTime result;
            if (DateTime.TryParse(strDate, CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out result))
            {
                return result;
            }

            return DateTime.MinValue;
        }

        public static DateTime GetDateInDateTimeFormatWithCurrentCulture(this string strDate)
        {
            DateTime result;
            if (DateTime.TryParse(strDate, CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out result))
            {
                return result;
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Text that Int32.TryParse rejects, such as "12.5" or a number beyond the int range, gives
        /// 0, just as errors, null and DBNull do. A stored 0 therefore looks the same as a failure.
        /// </summary>
        public static int ConvertToInt(this DataRow dataRow, string columnName)
        {
            if (!dataRow.HasErrors && !dataRow.IsNull(columnName) && dataRow[columnName] != DBNull.Value)
            {
                int iValue = 0;
                if (Int32.TryParse(dataRow.ConvertToString(columnName), out iValue))
                {
                    return iValue;
                }
            }
            return 0;
        }

        /// <summary>
        /// Checks that the column exists first, so an unknown name gives an empty string. Otherwise
        /// Convert.ToString renders the value using the current culture.
        /// </summary>
        public static string ConvertToString(this DataRow dataRow, string columnName)
        {
            if (!dataRow.HasErrors && dataRow.Table.Columns.Contains(columnName) && !dataRow.IsNull(columnName) && dataRow[columnName] != DBNull.Value)
            {
                return Convert.ToString(dataRow[columnName]);
            }
            return string.Empty;
        }

        /// <summary>
        /// A missing column, row errors, null or DBNull give false. Otherwise Convert.ToBoolean
        /// decides: nonzero numbers and the text "True" or "false" in any case convert, while other
        /// text throws FormatException to the caller.
        /// </summary>
        public static bool ConvertToBool(this DataRow dataRow, string columnName)
        {
            if (!dataRow.HasErrors && dataRow.Table.Columns.Contains(columnName) && !dataRow.IsNull(columnName) && dataRow[columnName] != DBNull.Value)
            {
                return Convert.ToBoolean(dataRow[columnName]);
            }
            return false;
        }
        /// <summary>
        /// Expects exactly three colon-separated parts, read as hours, minutes and seconds;
        /// "1:30:15" gives 1 h 30 min 15 s. Other part counts such as "90" or "1:30" leave a zero
        /// span, and a part Int32.Parse rejects, like "1.5", throws FormatException.
        /// </summary>
        public static TimeSpan ConvertToTimeSpan(this DataRow dataRow, string columnName)
        {
            TimeSpan ts = new TimeSpan(0, 0, 0);
            if (!dataRow.HasErrors && !dataRow.IsNull(columnName) && dataRow[columnName] != DBNull.Value)
            {
                string strTime = dataRow.ConvertToString(columnName);
                string[] timeParts = strTime.Split(new char[] { ':' });
                if (timeParts != null)
                {
                    if (timeParts.Length == 3)
                    {
                        ts = new TimeSpan(Int32.Parse(timeParts[0]), Int32.Parse(timeParts[1]), Int32.Parse(timeParts[2]));
                    }
                }
            }
            return ts;
        }

        /// <summary>
        /// Reads the cell as a number of seconds, so "90.5" gives 1 min 30.5 s. Unparsable text,
        /// NaN, infinities and values at or beyond the TimeSpan limits all leave a zero span.
        /// </summary>
        public static TimeSpan ConvertToTimeSpanFromSeconds(this DataRow dataRow, string columnName)
        {
            TimeSpan ts = new TimeSpan(0, 0, 0);
            if (!dataRow.HasErrors && !dataRow.IsNull(columnName) && dataRow[columnName] != DBNull.Value)
            {
                double seconds = Double.MinValue; ;
                if (Double.TryParse(dataRow.ConvertToString(columnName), out seconds))
                {
                    if (!Double.IsNaN(seconds) && !Double.IsInfinity(seconds) && !Double.IsNegativeInfinity(seconds) && !Double.IsPositiveInfinity(seconds))
                    {
                        if (seconds > TimeSpan.MinValue.TotalSeconds && seconds < TimeSpan.MaxValue.TotalSeconds)
                        {
                            ts = TimeSpan.FromSeconds(seconds);
                            return ts;
                        }
                    }
                }
            }
            return ts;
        }

        /// <summary>
        /// Flattens a tree lazily in depth-first pre-order, yielding each item before its
        /// descendants. Roots A and C, with B a child of A and D a child of B, give A, B, D, C. A
        /// null child list ends that branch, and the children function must not lead back to an
        /// ancestor, or enumeration never ends.
        /// </summary>
        public static IEnumerable<T> GetChildren<T>(this IEnumerable<T> parent, Func<T, IEnumerable<T>> children)
        {
            foreach (T v in parent)
            {
                yield return v;
                IEnumerable<T> childrenlist = children(v);
                if (childrenlist != null)
                {
                    foreach (T child in GetChildren(childrenlist, children))
                        yield return child;
                }
            }
        }

        /// <summary>
        /// Reads an attribute as T by switching on T's full name. A null element, a missing
        /// attribute or an empty value gives string.Empty when T is string and default(T)
        /// otherwise. Types not handled below, including long and nullable types, also return
        /// default(T).
        /// </summary>
        public static T GetValueOfAttribute<T>(this XElement parentElement, XName pstrAttributeName)
        {
            if (parentElement == null)
            {
                return typeof(T).FullName.Equals("System.String") ? (T)((object)string.Empty) : default(T);
            }
            string attributeValue = string.Empty;
            XAttribute xattribute = parentElement.Attribute(pstrAttributeName);

            if (xattribute != null)
            {
                attributeValue = xattribute.Value;
            }

            if (xattribute == null || string.IsNullOrEmpty(attributeValue))
            {
                return typeof(T).FullName.Equals("System.String") ? (T)((object)string.Empty) : default(T);
            }
            var returnType = typeof(T);
            if (returnType.FullName.Equals("System.Boolean"))
            {
                // XAttribute's explicit conversion accepts XML forms such as "true", "false", "1"
                // and "0", and throws FormatException on other text. The int branch behaves the
                // same way.
                return (T)((object)(bool)xattribute);
            }
            else if (returnType.FullName.Equals("System.String"))
            {
                return (T)(object)(string)xattribute;
            }
            else if (returnType.FullName.Equals("System.Int32"))
            {
                return (T)(object)(int)xattribute;
            }
            else if (returnType.FullName.Equals("System.Double"))
            {
                double val = 0;
                // A failed current-culture parse leaves 0, so "abc" and "0" both read as 0.0. The
                // decimal branch works the same way.
                Double.TryParse(attributeValue, out val);
                return (T)((object)val);
            }
            else if (returnType.FullName.Equals("System.DateTime"))
            {
                DateTime val;
                DateTime.TryParse(attributeValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out val);
                return (T)(object)val;
            }
            else if ((returnType.BaseType.FullName.Equals("System.Enum")))
            {
                // Enum.Parse is case-sensitive and throws on an unknown name. It accepts numeric
                // text even when no member has that value.
                return (T)Enum.Parse(returnType, xattribute.Value);
            }
            else if (returnType.FullName.Equals("System.Guid"))
            {
                Guid val;
                Guid.TryParse((string)xattribute, out val);
                return (T)((object)val);
            }
            else if (returnType.FullName.Equals("System.Decimal"))
            {
                decimal val = default(decimal);
                Decimal.TryParse(attributeValue, out val);
                return (T)((object)val);
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// Reads a child element's text as T under the same rules as GetValueOfAttribute, except
        /// that long is also handled. Guid uses Guid.Parse, which throws on malformed text instead
        /// of falling back to Guid.Empty.
        /// </summary>
        public static T GetValueOfElement<T>(this XElement parentElement, XName pstrChildName)
        {
            if (parentElement == null)
            {
                // A child whose local name is WriteLogHeaderEnabled, matched in any case, defaults
                // to true here and below. The value is boxed as bool, so any T other than bool or
                // object throws InvalidCastException.
                if (pstrChildName.LocalName.Equals("WriteLogHeaderEnabled", StringComparison.InvariantCultureIgnoreCase))
                    return (T)((object)true);
                return typeof(T).FullName.Equals("System.String") ? (T)((object)string.Empty) : default(T);
            }
            XElement xelement = null;
            string elementValue = string.Empty;
            xelement = parentElement.Element(pstrChildName);
            if (xelement != null)
            {
                // Value joins the text of all descendant nodes, so a child holding nested elements
                // reads as their concatenated text.
                elementValue = xelement.Value;
            }

            if (xelement == null || string.IsNullOrEmpty(elementValue))
            {
                if (pstrChildName.LocalName.Equals("WriteLogHeaderEnabled", StringComparison.InvariantCultureIgnoreCase))
                    return (T)((object)true);
                return typeof(T).FullName.Equals("System.String") ? (T)((object)string.Empty) : default(T);
            }
            var returnType = typeof(T);
            if (returnType.FullName.Equals("System.Boolean"))
            {
                return (T)((object)(bool)xelement);
            }
            else if (returnType.FullName.Equals("System.String"))
            {
                return (T)(object)(string)xelement;
            }
            else if (returnType.FullName.Equals("System.Int32"))
            {
                return (T)(object)(int)xelement;
            }
            else if (returnType.FullName.Equals("System.Int64"))
            {
                return (T)(object)(long)xelement;
            }
            else if (returnType.FullName.Equals("System.Double"))
            {
                double val = 0;
                Double.TryParse(elementValue, out val);
                return (T)((object)val);
            }
            else if (returnType.FullName.Equals("System.DateTime"))
            {
                DateTime val;
                DateTime.TryParse(elementValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out val);
                return (T)(object)val;
            }
            else if ((returnType.BaseType.FullName.Equals("System.Enum")))
            {
                return (T)(Enum.Parse(returnType, (string)xelement));
            }
            else if (returnType.BaseType.FullName.Equals("System.Guid") || returnType.FullName.Equals("System.Guid"))
            {
                return (T)((object)Guid.Parse((string)xelement));
            }
            else if (returnType.FullName.Equals("System.Decimal"))
            {
                decimal val = default(decimal);
                Decimal.TryParse(elementValue, out val);
                return (T)((object)val);
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// Returns true when the whole text parses as an XML document and false on XmlException,
        /// such as text with no root element or unbalanced tags. The parsed document is discarded.
        /// </summary>
        public static bool TryParseAsXdoc(this string xdoc)
        {
            bool ok = false;
            try
            {
                var dd = XDocument.Parse(xdoc);
                if (dd != null)
                {
                    ok = true;
                }
            }
            catch (XmlException)
            {
                ok = false;
            }

            return ok;
        }

        /// <summary>
        /// Converts the stored object with Convert.ChangeType under the current culture; "42" with
        /// T as int gives 42. A null dictionary, a missing key or any conversion failure returns
        /// default(T). Failures include "abc" to int and a null value for a value type.
        /// </summary>
        public static T GetValue<T>(this Dictionary<string, object> inputDict, string key)
        {
            T returnVal = default(T);
            if (inputDict != null)
            {
                if (inputDict.ContainsKey(key))
                {
                    try
                    {
                        returnVal = (T)Convert.ChangeType(inputDict[key], typeof(T), CultureInfo.CurrentCulture);
                    }
                    catch
                    {
                        //return the default from a conversion error
                    }

                }
            }

            return returnVal;
        }

        /// <summary>
        /// Same lookup and conversion as above, but every failure path returns defaultValue. With T
        /// as int and a default of 5, "abc" gives 5 and a stored "7" gives 7.
        /// </summary>
        public static T GetValue<T>(this Dictionary<string, object> inputDict, string key, T defaultValue)
        {
            T returnVal = defaultValue;
            if (inputDict != null)
            {
                if (inputDict.ContainsKey(key))
                {
                    try
                    {
                        returnVal = (T)Convert.ChangeType(inputDict[key], typeof(T), CultureInfo.CurrentCulture);
                    }
                    catch
                    {
                        returnVal = defaultValue;
                    }
                }
            }

            return returnVal;
        }

        /// <summary>
        /// True only for a non-empty string made entirely of whitespace, such as spaces and tabs.
        /// Unlike string.IsNullOrWhiteSpace, it returns false for null and empty.
        /// </summary>
        public static bool IsAllWhiteSpace(this string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            else
            {
                for (var i = 0; i < str.Length; i++)
                {
                    if (!char.IsWhiteSpace(str[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Adds the specified source to the Target collection.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="target">The target.</param>
        /// <param name="source">The source.</param>
        public static void AddRange<T>(this ICollection<T> target, IEnumerable<T> source)
        {
            // Does nothing if either side is null. Items go through target.Add one at a time, so
            // duplicates follow the target's own rules, and items added before an exception stay
            // in the target.
            if (target != null && source != null)
            {
                foreach (var element in source)
                    target.Add(element);
            }
        }
    }
}
