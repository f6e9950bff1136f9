using System;
using System.ComponentModel;
using System.Configuration;

namespace MelriTro.UG
{
    public static class EnumExtensions
    {
        /// <summary>The Description attribute's text of an enum value, else its name.</summary>
        public static string GetDescription(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute == null ? value.ToString() : attribute.Description;
        }
    }

    public static class UtilityFunctions
    {
        /// <summary>The authentication mode configured for the server (appSettings AuthType), or null.</summary>
        public static string GetAuthMode()
        {
            return ConfigurationManager.AppSettings["AuthType"];
        }
    }
}
