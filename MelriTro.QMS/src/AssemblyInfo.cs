using System.Reflection;

namespace MelriTro
{
    public static class AssemblyInfo
    {
        /// <summary>Gets information about the specified <see cref="AssemblyCopyrightAttribute"/>.</summary>
        public static string Copyright
        {
            get
            {
                var atts = GetAssemblyAttribute<AssemblyCopyrightAttribute>();
                if (atts != null) return atts.Copyright;
                return string.Empty;
            }
        }

        private static T GetAssemblyAttribute<T>() where T : System.Attribute
        {
            var atts = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T), true);
            if (atts == null || atts.Length == 0) return default(T);
            return (T)atts[0];
        }
    }
}
