using System;

namespace MelriTro
{
    public static class AssemblyInfo
    {
        public static string Copyright
        {
            get
            {
                var x = GetAssemblyAttribute<System.Reflection.AssemblyCopyrightAttribute>();
                if (x != null) return x.Copyright;
                else return string.Empty;
            }
        }

        private static T GetAssemblyAttribute<T>() where T : Attribute
        {
            var x = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T),true);
            if (x == null || x.Length == 0) return default(T);
            else
                return (T)x[0];
        }

    }
}
