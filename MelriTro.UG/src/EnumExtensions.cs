using System;
using System.ComponentModel;
using System.Configuration;
using Newtonsoft.Json;

namespace MelriTro.UG
{
    public static class EnumExtensions
    {
        /// <summary>The Description attribute's text of an enum value, else its name.</summary>
        public static string GetDescription(this Enum value)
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

    public static class CommonUtil
    {
        /// <summary>A tenant's stored setting (JSON text) as T.</summary>
        public static T CastDynamicToType<T>(Guid tenantId, string value)
        {
            return JsonConvert.DeserializeObject<T>(value);
        }
    }
}
