/*
 * Returns an enum value's DescriptionAttribute text by reflection, and throws if the attribute is
 * missing or no single member name matches.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace MelriTro.SharedInfra.Extensions
{
    public static class StringExtension
    {
        public static string GetEnumDescription(Enum enumVal)
        {
            MemberInfo[] memInfo = enumVal.GetType().GetMember(enumVal.ToString());
            DescriptionAttribute attribute = memInfo[0].GetCustomAttribute<DescriptionAttribute>();
            return attribute.Description;
        }
    }
}
