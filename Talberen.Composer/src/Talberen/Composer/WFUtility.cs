using System;
using System.IO;
using System.Collections;
using System.Xml;
using System.Text;
using System.Text.RegularExpressions;

namespace Talberen.Composer
{
	public class WFUtility
	{
		/// <summary>
		/// The first and last characters of theQuotes are the left and right quotes, so one
		/// character serves both. With "," and "\"", the text a, "b,c", d gives a / b,c / d. Empty
		/// fields are dropped, and an unquoted item keeps spaces that come before the next
		/// separator.
		/// </summary>
		public static string[] SplitQuoted(String theText, String theSeparator, String theQuotes, bool includeQuotes)
		{
			ArrayList results = new ArrayList();

			// quotes could be the same char or different
			String leftQuote = Regex.Escape(theQuotes.Substring(0, 1));
			String rightQuote = Regex.Escape(theQuotes.Substring(theQuotes.Length - 1, 1));

			// parse the text
			string p;
			// theSeparator goes into a character class unescaped, so it must be characters valid
			// there.
			p = @"\s*(" + leftQuote + "([^" + rightQuote + @"]*)" + rightQuote + @"|([^" + theSeparator + @"]+))\s*";
			
			foreach(Match m in Regex.Matches(theText, p))
			{
				string x = m.Groups[3].Value;
				if((x == null) || (x.Length == 0))
				{
					// nothing unquoted in the capture. use the quoted capture
					if(includeQuotes)
						results.Add(m.Groups[1].Value);
					else
						results.Add(m.Groups[2].Value);
				}
				else
				{
					// there were unquoted stuff in the expression.  add them
					results.Add(x);
				}
			}
			return (String[])results.ToArray(typeof(String));
		}


		/// <summary>
		/// Only prefixed declarations on the root element are registered. The default namespace and
		/// declarations on inner elements are not.
		/// </summary>
		public static XmlNamespaceManager LoadXmlNamespace( XmlDocument xmlDoc)
		{
			XmlNamespaceManager xnManager = new XmlNamespaceManager(xmlDoc.NameTable );

			foreach (XmlAttribute theAttribute  in xmlDoc.DocumentElement.Attributes)
			{
				if(theAttribute.Name.IndexOf("xmlns:")==0)
				{
					string nsName = theAttribute.Name.Substring(6);
					xnManager.AddNamespace(nsName, theAttribute.Value);
				}
			}

			return xnManager;
		}

		/// <summary>
		/// creates a ddf file  which contains the details to make a cabinet file for all files in the file directory.
		/// </summary>
		/// <param name="theOptionsDirectory"></param>
		/// <param name="theFileDirectory"></param>
		/// <param name="theCabFileName"></param>
		public static string MakeDDFFile(string theOptionsDirectory, string theFileDirectory, string theCabFileName)
		{
			// create the file
			string theOptionsFile = theOptionsDirectory;
			// Any previous options.ddf is replaced. The cabinet is also written into the options
			// directory.
			string theDdfFile = theOptionsFile + "\\options.ddf";
			if (File.Exists(theDdfFile))
			{
				File.Delete(theDdfFile);
			}
			StreamWriter ddfSw = File.CreateText(theDdfFile);

			// ddf contents
			ddfSw.WriteLine(".OPTION EXPLICIT ");
			ddfSw.WriteLine(".Set CabinetNameTemplate=" + theCabFileName );
			ddfSw.WriteLine(".Set DiskDirectoryTemplate=" + theOptionsDirectory);
			ddfSw.WriteLine(".Set CompressionType=MSZIP");
			ddfSw.WriteLine(".Set Compress=ON");
			ddfSw.WriteLine(".Set Cabinet=ON");

			// iterate through all the files in the given directory and add them to the ddf file
			DirectoryInfo theFileDirectoryObject = new DirectoryInfo(theFileDirectory);
			// Only top-level files are listed. options.ddf already exists at this point, so it is
			// packed too if both directories are the same.
			FileInfo[] theFiles = theFileDirectoryObject.GetFiles("*.*");
			foreach (FileInfo theFile in theFiles)
			{
				// Paths are quoted so names with spaces stay one entry.
				ddfSw.WriteLine("\"" + theFile.FullName + "\"");
			}
			ddfSw.Close();

			return theDdfFile;
		}

		public static string GetString(XmlNode theNode, bool theIndent)
		{
			StringWriter sw = new StringWriter();
			XmlTextWriter tw = new XmlTextWriter(sw);
			if (theIndent == true)
				tw.Formatting = Formatting.Indented;
			else
				tw.Formatting = Formatting.None;

			theNode.WriteTo(tw);
			// Flush before reading the StringWriter or buffered output is lost. No XML declaration
			// is written.
			tw.Flush();

			return sw.ToString();
		}

		/// <summary>
		/// Counts earlier siblings with the same name; the first one gets 0.
		/// </summary>
		private static int GetIndexCount(XmlNode theNode)
		{
			int indexCount = 0;
			string nodeName = theNode.Name;
			XmlNode curNode = theNode.PreviousSibling;

			// Iterate backwards through the nodes and count the number of ones with the same name
			while (curNode != null)
			{
				if (curNode.Name == nodeName)
				{
					indexCount++;
				}
				curNode = curNode.PreviousSibling;
			}

			return indexCount;
		}

		/// <summary>
		/// An index appears only when earlier same-named siblings exist. The first &lt;p&gt; stays
		/// "p" and the second becomes "p[2]". Names keep their prefixes.
		/// </summary>
		public static string GetXPath(XmlNode theNode, bool useIndexes)
		{
			string xPath = "";
			bool didTheIndexing = false;

			// Check for the top level
			if (theNode.ParentNode == null || theNode.ParentNode.Name == null || theNode.ParentNode == theNode.OwnerDocument)
			{
				// This is the top level
				xPath = "/" + theNode.Name + ((xPath != null && xPath.Length > 0) ? "/" + xPath:"");
			}
			else
			{
				if (useIndexes == true) {
					// calculate this index
					int indexCount = GetIndexCount(theNode);

					// check to see if there are others in our index count
					if (indexCount > 0)
					{
						// apply an index to this node
						xPath = GetXPath(theNode.ParentNode, useIndexes) + "/" + theNode.Name + "[" + (indexCount + 1).ToString() + "]" + ((xPath != null && xPath.Length > 0) ? "/" + xPath:"");
						didTheIndexing = true;
					}
				}

				if (didTheIndexing == false)
				{
					// recurse
					xPath = GetXPath(theNode.ParentNode, useIndexes) + "/" + theNode.Name + ((xPath != null && xPath.Length > 0) ? "/" + xPath:"");
				}
			}

			return xPath;
		}

		/// <summary>
		/// This method insures that the services url for the given source has the services page by appending the default services name portion to the url
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public static string ServicesUrl(string source)
		{
			source = source.ToLower();

			// No backslashes
			source = source.Replace("\\", "/");
			// Repeats until no ".aspx" remains, each time trimming back to the last '/'.
			while (!source.IndexOf(".aspx").Equals(-1))
			{
				// Cleanup the url if it already is to a page instead of the services collection
				source = source.Substring(0, source.IndexOf(".aspx"));

				// strip off the extra
				for (; !source.EndsWith("/") && source.Length > 0; source = source.Substring(0, source.Length - 1));
			}

			// We are looking for something like http://server/ or http://server
			StringBuilder destination = new StringBuilder(source);
			string servicesPortion = "/_vti_bin/WFServices.asmx";

			// Add the required stuff if it is not here

			// Add the http portion
			if (!source.StartsWith("http://") && !source.StartsWith("https://"))
				destination.Insert(0, "http://");

			// Add the services portion
			if (!source.EndsWith(servicesPortion, StringComparison.OrdinalIgnoreCase))
			{
				// Remove the trailing /
				if (source.EndsWith("/"))
					destination.Remove(destination.Length - 1, 1);

				// Add the services name
				destination.Append(servicesPortion);
			}

			return destination.ToString();
		}

		/// <summary>
		/// The raw text is edited instead of saving the DOM, so formatting is kept. Every
		/// occurrence of the old publishUrl becomes the file's own path. Any failure, such as a
		/// missing node or attribute or an I/O error, is ignored.
		/// </summary>
		public static void UpdateManifestPubishURL(string strPath)
		{
			try
			{
				XmlDocument objXmlDoc = new XmlDocument();
				StreamReader objReader = new StreamReader(strPath);
				string strContents = objReader.ReadToEnd();
				objReader.Close();

				// modify the manifest file to have the same publishURL as the documentName
				objXmlDoc.Load(strPath);

				XmlNamespaceManager xmlnsMgrManifest = new XmlNamespaceManager(objXmlDoc.NameTable);
				xmlnsMgrManifest.AddNamespace("xsf", "http://schemas.microsoft.com/office/infopath/2003/solutionDefinition");
				XmlNode nodeXDoc = objXmlDoc.SelectSingleNode("//xsf:xDocumentClass", xmlnsMgrManifest);
				String oldpUrl = nodeXDoc.Attributes["publishUrl"].Value;
				strContents = strContents.Replace(oldpUrl, strPath);
				System.IO.File.WriteAllText(strPath, strContents);
			}
			catch (Exception)
			{
				// do nothing because this isn't an error case, just that there is no publish url
			}
		}

		public static bool HasValidateParameter(XmlDocument pobjWSDL)
		{
			bool blnVal = false;
			
			XmlNamespaceManager xnManager = LoadXmlNamespace(pobjWSDL);
			// The prefix "s" must be declared on the WSDL root, or SelectSingleNode throws. Only
			// "validate" and "Validate" match.
			XmlNode sNodevalue = pobjWSDL.SelectSingleNode("//s:element/s:complexType/s:sequence/s:element[@name='validate' or @name='Validate']", xnManager);
                  
			if (sNodevalue != null)
			{
				blnVal = true; 
			}
			
			return blnVal;
		}

		public static void ModifyValidateDataType(MelriTro.SVRemotable.TalberenWebServiceData pobjWebserviceData)
		{
			MelriTro.SVRemotable.TalberenMappingDataCollection m_objwmdInputItems = pobjWebserviceData.InputMappingItems;
			foreach (MelriTro.SVRemotable.TalberenMappingData objItem in m_objwmdInputItems)
			{
				if (objItem.WebServiceField.Equals("validate", StringComparison.CurrentCultureIgnoreCase))
				{
					objItem.DataType = "validate";
					// Only the first matching input mapping is changed.
					break;
				}
			}
		}
	} 
}
