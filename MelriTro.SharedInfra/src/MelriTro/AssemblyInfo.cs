using System.Reflection;

namespace MelriTro
{
    public static class AssemblyInfo
    {
        public static string Copyright
        {
            get
            {
                var attribute = GetAssemblyAttribute<AssemblyCopyrightAttribute>();
                if (attribute != null)
                    return attribute.Copyright;
                return string.Empty;
            }
        }

        private static T GetAssemblyAttribute<T>() where T : System.Attribute
        {
            var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T), true);
            if (attributes == null || attributes.Length == 0)
                return null;
            return (T)attributes[0];
        }
    }
}
