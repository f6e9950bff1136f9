using System;
using System.Reflection;

namespace MelriTro
{
    public static class AssemblyInfo
    {
        public static string Copyright
        {
            get
            {
                AssemblyCopyrightAttribute copyright = GetAssemblyAttribute<AssemblyCopyrightAttribute>();

                return copyright == null ? string.Empty : copyright.Copyright;
            }
        }

        static T GetAssemblyAttribute<T>() where T : System.Attribute
        {
            Object[] attrs = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T), true);

            return attrs == null || attrs.Length == 0 ? default(T) : (T)attrs[0];
        }
    }
}
