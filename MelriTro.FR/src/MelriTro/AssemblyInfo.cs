using System;
using System.Reflection;

namespace MelriTro
{
    public static class AssemblyInfo
    {
        /// <summary>
        /// Gets the copyright.
        /// </summary>
        public static string Copyright
        {
            get
            {
                var copyright = GetAssemblyAttribute<AssemblyCopyrightAttribute>();
                return copyright != null ? copyright.Copyright : string.Empty;
            }
        }

        /// <summary>
        /// Gets the assembly attribute.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        private static T GetAssemblyAttribute<T>() where T : Attribute
        {
            var fileVersionAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T), true);
            if (fileVersionAttributes == null || fileVersionAttributes.Length == 0)
                return (default(T));
            return ((T)fileVersionAttributes[0]);
        }
    }
}
