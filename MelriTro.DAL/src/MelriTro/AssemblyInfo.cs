using System;

namespace MelriTro
{
    public static class AssemblyInfo
    {
        public static string Copyright
        {
            get
            {
                var a = GetAssemblyAttribute<System.Reflection.AssemblyCopyrightAttribute>();
                if (a != null)
                    return a.Copyright;
                else
                    return String.Empty;
            }
        }

        private static T GetAssemblyAttribute<T>() where T: Attribute
        {
            var objArray = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T), true);
            if (objArray == null || objArray.Length == 0)
                return default(T);
            else
                return (T)objArray[0];
        }
    }
}
