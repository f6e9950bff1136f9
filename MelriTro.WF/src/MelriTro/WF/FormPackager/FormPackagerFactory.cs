/*
 * Hands out form packagers by type name through one lazily created factory instance: null, empty,
 * mht or mhtml give the default MHT packager, while pdf, jpg or jpeg give the conversion packager
 * for that extension.
 */
namespace MelriTro.WF.FormPackager
{
	using System;

	public class FormPackagerFactory
	{
		private static FormPackagerFactory instance = null;
		private static object lockObject = new object();

		private FormPackagerFactory()
		{
		}

		/// <summary>
		/// The lock makes concurrent first calls share a single instance.
		/// </summary>
		public static FormPackagerFactory GetInstance()
		{
			lock(lockObject)
			{
				if(instance == null)
					instance = new FormPackagerFactory();
			}
			return instance;
		}

		public IFormPackager GetFormPackager(string theType)
		{
			IFormPackager fp = null;
			// Matching is case-insensitive through ToLower, so "PDF" is accepted; any other name
			// throws ArgumentException.
			if(theType==null || theType.Length==0 || theType.ToLower() == "mht" || theType.ToLower() == "mhtml")
			{
				fp = new FormPackagerDefaultImpl();
			}
			else if(theType.ToLower()=="pdf" || theType.ToLower()=="jpg" || theType.ToLower()=="jpeg")
			{
				fp = new FormPackagerConversionImpl(theType);
			}
			else
			{
				throw new ArgumentException("Invalid form packager type '" + theType + "'.");
			}
			return fp;
		}
	}
}
