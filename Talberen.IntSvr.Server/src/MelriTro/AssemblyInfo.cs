using System;
using System.Reflection;
using MelriTro.SharedInfra.Utility;

namespace MelriTro
{
    public static class AssemblyInfo
    {
        public static string Copyright
        {
            get
            {
                AssemblyCopyrightAttribute attribute = GetAssemblyAttribute<AssemblyCopyrightAttribute>();
                if (attribute != null)
                    return attribute.Copyright;
                else
                    return string.Empty;
            }
        }

        private static T GetAssemblyAttribute<T>() where T : Attribute
        {
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T), true);
            if (attributes == null || attributes.Length == 0)
                return default(T);
            return (T)attributes[0];
        }
    }
}
