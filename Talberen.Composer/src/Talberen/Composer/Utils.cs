using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Talberen.Composer
{
	
	/// <summary>
	/// Static helpers shared by the packager for settings, strings, XML and images.
	/// </summary>
	public class Utils
	{
		/// <summary>
		/// Any DeploymentType value, even an empty one, makes the application folder the root.
		/// Otherwise the documentRoot setting is used, then the system temp folder. The path is not
		/// checked for existence here.
		/// </summary>
		public static string getDocumentRoot()
		{
			// When a deployment type is configured, the application's own folder is the root.
			if ( System.Web.Configuration.WebConfigurationManager.AppSettings["DeploymentType"] != null )
			{
				return System.Web.Hosting.HostingEnvironment.ApplicationPhysicalPath;
			}

			// This allows us to supply the extra folder where images are
			string documentRoot = System.Web.Configuration.WebConfigurationManager.AppSettings["documentRoot"];
			if (documentRoot == null)
			{
				// use the standard temp folder
				documentRoot = System.IO.Path.GetTempPath();
			}

			return documentRoot;
		}

		public static int getWFServicesTimeout()
		{
			string wfservicesTimeoutStr = "100";
			if (System.Web.Configuration.WebConfigurationManager.AppSettings["WFServicesTimeout"] != null)
			{
				wfservicesTimeoutStr = System.Web.Configuration.WebConfigurationManager.AppSettings["WFServicesTimeout"];
			}

			int time;
			if (!int.TryParse(wfservicesTimeoutStr, out time))
			{
				time = 100;
			}
			// The setting is in seconds and the result is in milliseconds. A missing or
			// non-numeric value falls back to 100 s, so 100000; "30" gives 30000.
			return time * 1000;
		}

		public static string getImagesDirectory(string key)
		{
			// get the document root
			string documentRoot = getDocumentRoot();
			if (documentRoot == null || !Directory.Exists(documentRoot))
			{
				throw new Exception("Cannot get documentRoot directory! Check web.config file.");
			}

			string imagesDirectoryAbsPath = Path.Combine(documentRoot, key);
			// Does nothing when the folder already exists, so repeated calls with the same key
			// reuse it.
			Directory.CreateDirectory(imagesDirectoryAbsPath);
			return imagesDirectoryAbsPath;
		}

		public static string escapeSingleQuote(string s)
		{
			return s.Replace("'", "''");
		}

		public static string safeTrim(string s)
		{
			if (s == null) return null;
			return s.Trim();
		}

		public static string safeJSONString(string s)
		{
			return s.Replace("\\\"","\\\\\"").Replace("'", "\\\\\"");
		}

		public static string escapeNS(string s)
		{
			// "[0]" is added only when no indexed occurrence exists anywhere in the string.
			// Example: "my:Repeating_Content/my:Field" becomes "my_Repeating_Content[0].my_Field".
			if (s.IndexOf("Repeating_Content[") == -1)
				s = s.Replace("Repeating_Content", "Repeating_Content[0]");
			return s.Replace(':', '_').Replace('/', '.');
		}

		public static string XmlEscape(string unescaped)
		{
			return System.Security.SecurityElement.Escape(unescaped);
		}


		/// <summary>
		/// An empty name throws IndexOutOfRangeException. The first character is still copied after
		/// the added underscore, so "1a-b" becomes "_1a_b".
		/// </summary>
		public static string SafeXmlNodeName(string unsafeName)
		{
			// Xml nodes can only start with a letter or an underscore character. All chars must be letter, digit, or underscore.
			string safeName = "";
			// If the first character is not a letter or underscore, add an underscore and allow it to fall through to the next section
			if (!Char.IsLetter(unsafeName[0]) && unsafeName[0] != '_')
			{
				// We cant start this node with a number or any other special character
				safeName += "_";
			}

			// Iterate through the remaining valid characters in the unsafe name and add them on the end of our safe name
			foreach (char c in unsafeName)
			{
				if (!Char.IsLetterOrDigit(c) && c != '_')
				{
					safeName += "_";
				}
				else
				{
					safeName += c.ToString();
				}
			}

			return safeName;
		}


		/// <summary>
		/// Any type not listed, null included, maps to xsd:string.
		/// </summary>
		public static string convertDataType(string s)
		{
			if (s == "date")
				return "xsd:date";
			else if (s == "long")
				return "xsd:integer";
			else if (s == "double")
				return "xsd:double";
			else
				return "xsd:string";
		}
		/// <summary>
		/// Any kind other than text or longtext gets a length of 20.
		/// </summary>
		public static string getMaxLengthValue(string s)
		{
			if (s == "text")
				return "255";
			else if (s == "longtext")
				return "4096";
			else
				return "20";
		}

		public static String ReplaceKeys(String theOriginal, Hashtable theReplacements)
		{
			String result = theOriginal;
			foreach (String curKey in theReplacements.Keys)
			{
				// Each value must be a string or the cast throws. Keys are applied in hashtable
				// order, so a value holding another "{{key}}" may or may not be replaced.
				result = result.Replace("{{" + curKey + "}}", (String)theReplacements[curKey]);
			}
			return result;
		}
        
		// Serialize generic object
		public static String Serialize(Type theType, object o)
		{
			// use the xml builder and writer.
			XmlSerializer theXmlSerializer = new XmlSerializer(theType);
			// Reports UTF-8 so the XML declaration says utf-8 rather than the utf-16 of a plain
			// StringWriter.
			StringWriter sw = new Utils.Utf8StringWriter();
			theXmlSerializer.Serialize(sw, o);

			sw.Close();

			// return the result
			return sw.ToString();
		}

		// Returns the generic object from the xml string.
		public static object Deserialize(Type theType, String theXml)
		{
			object o = null;
			// Null or empty XML returns null without creating a serializer.
			if (theXml != null && theXml.Length > 0)
			{
				// use the xml reader
				StringReader sr = new StringReader(theXml);
				XmlSerializer theXmlSerializer = new XmlSerializer(theType);
				o = theXmlSerializer.Deserialize(sr);
			}
			return o;
		}

		public static string GetTemporaryDirectory()
		{
			// A new random folder under the document root on each call; nothing here deletes it.
			string tempDirectory = System.IO.Path.Combine(getDocumentRoot(), System.IO.Path.GetRandomFileName());
			System.IO.Directory.CreateDirectory(tempDirectory);
			return tempDirectory;
		}

		public static String fixXMLContent(String xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);

			// fix activy messages
			XmlNodeList activities = doc.SelectNodes("/SolutionModel/HomeNet/Node/Activity[@Type='Notification']");
			if (activities != null)
			{
				foreach (XmlNode activity in activities)
				{
					XmlAttribute msgAttr = ((XmlElement)activity).GetAttributeNode("Message");
					if ((msgAttr != null) && (msgAttr.Value.IndexOf('\n') >= 0))
					{
						// Value holds literal text, so OuterXml writes it as "&amp;#10;". The line
						// break survives as the characters &#10;.
						msgAttr.Value = msgAttr.Value.Replace("\n", "&#10;");
					}
				}
			}

			return doc.OuterXml;
		}

		public static string getXPathName(string xpath)
		{
			string[] elements = xpath.Split('/');
			return elements.Last();
		}

		public static byte[] getImageBytesFromDataURL(string imgStringURL, System.Drawing.Size size)
		{
			// Expects "data:<type>;base64,<data>". Extra parameters give more than two ';' parts
			// and are rejected.
			string[] splittedImgStringURL = imgStringURL.Split(';');
			if (splittedImgStringURL.Length == 2)
			{
				string[] splittedMimeType = splittedImgStringURL[0].Split(':');
				if (splittedMimeType.Length == 2 && splittedMimeType[0].Equals("data"))
				{
					string[] splittedBinaryData = splittedImgStringURL[1].Split(',');
					if (splittedBinaryData.Length == 2)
					{
						if (splittedBinaryData[0].Equals("base64", StringComparison.OrdinalIgnoreCase))
						{
							byte[] imageData = Convert.FromBase64String(splittedBinaryData[1]);

							// if the size is specified, crop the image to the specified size
							if (size.Width > 0 && size.Height > 0)
							{
								imageData = cropImage(imageData, size);
							}
							return imageData;
						}
						else
							throw new Exception("unknown binary encoding format: " + splittedBinaryData[0]);
					}
				}
			}

			throw new Exception("Invalid imgStringURL: " + imgStringURL);
		}

		/// <summary>
		/// Crops from the top-left corner and always returns PNG. The size is clamped to the image
		/// so Clone stays in bounds: 800x600 cut to 1000x300 gives 800x300.
		/// </summary>
		public static byte[] cropImage(byte[] origBytes, System.Drawing.Size cropSize)
		{
			System.ComponentModel.TypeConverter tc = System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Drawing.Bitmap));

			System.Drawing.Bitmap origImage = (System.Drawing.Bitmap)tc.ConvertFrom(origBytes);

			cropSize.Width = Math.Min(cropSize.Width, origImage.Width);
			cropSize.Height = Math.Min(cropSize.Height, origImage.Height);
			System.Drawing.Rectangle cropRect = new System.Drawing.Rectangle(0, 0, cropSize.Width, cropSize.Height);
			System.Drawing.Bitmap croppedImage = origImage.Clone(cropRect, origImage.PixelFormat);

			byte[] croppedImageBytes = new byte[0];
			using (MemoryStream ms = new MemoryStream())
			{
				croppedImage.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
				ms.Close();
				// MemoryStream.ToArray still works after Close.
				croppedImageBytes = ms.ToArray();
			}
			return croppedImageBytes;
		}

		/// <summary>
		/// gets the SAP Server value from the data returned by web service call
		/// </summary>
		/// <param name="sapServerValue">The Server value from the SAPSystems \ Transfer webservice \ getTransaction method name</param>
		/// <returns></returns>
		public static string parseSAPServer(string sapServerValue)
		{
			// Expects "label: server - client"; "Server: ABC - 100" gives "abc". It throws when
			// '-' is missing or comes before ':'.
			return sapServerValue.Substring(sapServerValue.IndexOf(':') + 1, sapServerValue.IndexOf("-") - sapServerValue.IndexOf(':') - 1).Trim().ToLower();
		}

		/// <summary>
		/// gets the SAP Client Value from the data returned by web service call
		/// </summary>
		/// <param name="sapServerValue">The Server value from the SAPSystems \ Transfer webservice \ getTransaction method name</param>
		/// <returns></returns>
		public static string parseSAPClient(string sapServerValue)
		{
			// For "Server: ABC - 100" this gives "100".
			return sapServerValue.Substring(sapServerValue.IndexOf('-') + 1, sapServerValue.Length - sapServerValue.IndexOf('-') - 1).Trim().ToLower();
		}

		/// <summary>
		/// An empty string decodes to zero bytes and counts as valid.
		/// </summary>
		public static bool IsValidBase64String(string pstrString)
		{
			bool blnResult = false;
			try
			{
				byte[] binValue = System.Convert.FromBase64String(pstrString);
				blnResult = true;
			}
			catch (System.FormatException)
			{
			}
			return blnResult;
		}

		public static string UpdateLegacyTransactionsAndQueries(string pstrSolutionXml)
		{
			System.Xml.XmlDocument pobjSolutionXml = new System.Xml.XmlDocument();
			pobjSolutionXml.LoadXml(pstrSolutionXml);

			foreach (System.Xml.XmlNode TransactionScript in pobjSolutionXml.SelectNodes(".//TransactionScript"))
			{
				// Every script must have a Content child, or this throws NullReferenceException.
				System.Xml.XmlNode ContentNode = TransactionScript.SelectSingleNode("Content");
				string ContentValue = ContentNode.InnerText;
				
				// Plain text that also happens to be valid base64, such as "abcd", is treated as
				// already encoded and left unchanged.
				if (!IsValidBase64String(ContentValue))
				{
					//This TransactionScript is in the old legacy format (not encoded in base64) and needs to be updated.
					ContentNode.InnerText = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(ContentValue));
				}
			}

			foreach (System.Xml.XmlNode QueryScript in pobjSolutionXml.SelectNodes(".//QueryScript"))
			{
				System.Xml.XmlNode ContentNode = QueryScript.SelectSingleNode("Content");
				string ContentValue = ContentNode.InnerText;
				// The CRLF conversion is kept only when the content gets encoded. Already encoded
				// content is not touched.
				ContentValue = ContentValue.Replace("\n", "\r\n");
				
				if (!IsValidBase64String(ContentValue))
				{
					//This QueryScript is in the old legacy format (not encoded in base64) and needs to be updated.
					ContentNode.InnerText = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(ContentValue));
				}
			}

			return pobjSolutionXml.OuterXml;
		}
		
		public static string CleanupURL(string theUrl)
		{
			theUrl = theUrl.ToLower();
			int urlLayoutsIndex = theUrl.IndexOf("/_layouts/");
			if (urlLayoutsIndex != -1)
			{
				theUrl = theUrl.Substring(0, urlLayoutsIndex);
			}
			return theUrl;
		}

		public sealed class Utf8StringWriter : StringWriter
		{
			public override Encoding Encoding
			{
				get
				{
					return Encoding.UTF8;
				}
			}
		}
	}
}
