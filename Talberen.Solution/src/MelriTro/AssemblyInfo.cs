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
				AssemblyCopyrightAttribute attribute = GetAssemblyAttribute<AssemblyCopyrightAttribute>();
				if (attribute != null)
					return attribute.Copyright;

				return string.Empty;
			}
		}


		private static T GetAssemblyAttribute<T>() where T : Attribute
		{
			object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof (T), true);

			if (attributes == null || attributes.Length == 0)
				return null;

			return (T) attributes[0];
		}
	}
}
