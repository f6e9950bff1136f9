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
                var objCopyrighr = GetAssemblyAttribute<AssemblyCopyrightAttribute>();
                if (objCopyrighr != null)
                    return objCopyrighr.Copyright;
                else return string.Empty;
            }
        }

        /// <summary>
        /// Returns default(T), which is null, when the assembly has no attribute of type T. If
        /// there are several, only the first is used.
        /// </summary>
        private static T GetAssemblyAttribute<T>() where T : Attribute
        {
            object[] attributes =
                Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T), true);
            if (attributes == null || attributes.Length == 0)
                return default(T);
            return (T)attributes[0];
        }
    }
}
