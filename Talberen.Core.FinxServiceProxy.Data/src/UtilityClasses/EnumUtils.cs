using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses
{
    /// <summary>
    /// Class to Enum utils
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class EnumUtils<T>
    {
        /// <summary>
        /// Method to get Description
        /// </summary>
        /// <param name="description"></param>
        /// <returns></returns>
        public static T FromDescription(string description)
        {
            Type t = typeof(T);
            // iterate over the fields of the requested enum
            foreach (FieldInfo fieldInfo in t.GetFields())
            {
                // Scans public static fields only, so enum members match. Matching is exact and
                // case-sensitive, and the first match in declaration order wins.
                DescriptionAttribute[] attrs = (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), true);
                if (attrs != null && attrs.Length > 0)
                {
                    foreach (DescriptionAttribute attr in attrs)
                    {
                        if (attr.Description.Equals(description))
                        {
                            return (T)fieldInfo.GetValue(null);
                        }
                    }
                }
            }

            // return the default value if nothing is found
            return default(T);
        }

        /// <summary>
        /// return description from enum
        /// </summary>
        /// <param name="enumValue"></param>
        /// <param name="defDesc"></param>
        /// <returns></returns>
        public static string GetDescription(T enumValue, string defDesc)
        {
            string description;
            // A value with no named field, such as a combined flag, gives a null fieldInfo and
            // falls through to defDesc.
            FieldInfo fieldInfo = enumValue.GetType().GetField(enumValue.ToString());

            if (null != fieldInfo)
            {
                DescriptionAttribute[] attrs = (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), true);
                if (attrs != null && attrs.Length > 0)
                {
                    description = attrs[0].Description;
                    return description;
                }
            }

            return defDesc;
        }

        /// <summary>
        /// return description from enum
        /// </summary>
        /// <param name="enumValue"></param>
        /// <returns></returns>
        public static string GetDescription(T enumValue)
        {
            return GetDescription(enumValue, string.Empty);
        }

    }

}
