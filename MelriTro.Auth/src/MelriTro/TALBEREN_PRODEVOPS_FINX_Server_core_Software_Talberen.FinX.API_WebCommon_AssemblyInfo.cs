using System;
using System.Reflection;

namespace MelriTro
{
    public static class AssemblyInfo {
        
        public static string Copyright
        {
            get
            {                
                AssemblyCopyrightAttribute attrib = GetAssemblyAttribute<AssemblyCopyrightAttribute>();
                if (attrib != null) return attrib.Copyright; else return string.Empty;
            }
        }

        // Private Functions ##########

        private static T GetAssemblyAttribute <T>() where T: Attribute
        {
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T), true);
            
            if (attributes == null || attributes.Length == 0)
                return default(T);

            return (T) attributes[0];
        }
    }
}
