using System;
using System.Reflection;
using System.Runtime.CompilerServices;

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
                return string.Empty;
            }
        }

        static T GetAssemblyAttribute<T>() where T : Attribute
        {
            var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T), true);
            if (attributes == null || attributes.Length == 0) return null;
            return (T)attributes[0];
        }

    }
}
