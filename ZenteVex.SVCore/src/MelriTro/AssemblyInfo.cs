using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelriTro {
    /// <summary>
    /// Provides version and assembly information for a Talberen Finx Workflow component version 
    /// running under the `.NET CLR version 4.x`.<br/>
    /// <br/>
    /// <em>See also: <see cref="System.Environment.Version" />,
    /// <see cref="System.Runtime.InteropServices.RuntimeEnvironment" />,
    /// <br/>
    /// <see cref="Assembly.GetExecutingAssembly()"/>,
    /// <see cref="Assembly.GetCallingAssembly()"/>,
    /// <see cref="Assembly.FullName" />,
    /// <see cref="Assembly.GetName()" />,
    /// <see cref="AssemblyName.Version" /></em>
    /// <br/>
    /// <a href="https://msdn.microsoft.com/en-us/library/71hfce33%28v=vs.110%29.aspx">Common C# code patterns</a><br/>
    /// <a href="https://msdn.microsoft.com/en-us/library/w0x726c2.aspx">Retrieving Information Stored in Attributes</a>               
    /// </summary>

    public static class AssemblyInfo {

        /// <summary>
        /// The copyright message of the executing assembly, or an empty string when none is set.
        /// </summary>
        public static string Copyright {
            get {
                var copyright = GetAssemblyAttribute<AssemblyCopyrightAttribute>();
                if (copyright != null) return copyright.Copyright;
                else return string.Empty;
            }
        }

        /// <summary>
        /// Returns the value associated with @T attribute type. 
        /// Examples of type @T are: 
        ///  - <see cref="System.Reflection.AssemblyCompanyAttribute" />
        ///  - <see cref="System.Reflection.AssemblyCopyrightAttribute" />
        ///  - <see cref="System.Reflection.AssemblyTitleAttribute" />
        ///  - <see cref="System.Reflection.AssemblyFileVersionAttribute" />
        ///  - <see cref="System.Reflection.AssemblyInformationalVersionAttribute" />
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        private static T GetAssemblyAttribute<T>() where T : Attribute {
            var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T), true);

            if (attributes == null || attributes.Length == 0) return default(T);
            else return (T)attributes[0];
        }
    }
}
