/*
 * Static helpers handle XML namespaces and XPath, string-to-type conversion, repeating-section
 * lookup, WSDL file caching, file I/O and XML serialization. The loop helpers work on dotted field
 * paths: GetFirstField picks an item that has the loop name as an ancestor segment, and
 * GetLevelDifference counts the segments after that name. GetLoopChildNodes climbs a given number
 * of parents from a "my:"-prefixed element, which needs a namespace manager such as the one
 * LoadXmlNamespace builds. GetXPath builds the absolute paths that FindNode evaluates while
 * searching outward. GetWSDLLocation fetches a WSDL through IWSDLService only when no file exists
 * at its computed path. SAPLogonTypeInfo holds a read-only pair of logon codes, and SVDateTime
 * turns universal times into local or client-offset times.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.IS;
using Microsoft.Extensions.Logging;

namespace MelriTro.Workflow.Shared
{
	public class SVCoreUtility
	{
		#region Constants
		public static string WORKFLOWSITECOLLECTIONFEATUREGUID = "e21fc3a4-3eb7-40a6-8407-02fa494d17dd";
		public static string WORKFLOWWEBAPPLICATIONFEATUREGUID = "b4fe549e-2a36-41fe-9de3-173e7d8edd0e";
		public static string PROCESSSTATUSLISTFEATUREGUID = "5BBB07C0-C09B-11DC-95FF-0800200C9A66";
		public static string PROCESSCONTROLLEDFORMLISTFEATUREGUID = "B46E8252-2A45-4526-B629-F6719D61717B";
		public static string PROCESSCONTROLLEDDOCUMENTLIBRARYFEATUREGUID = "455A7231-E0A7-4E09-97EB-C2A39C538840";
		public static string ASSIGNMENTSTATUSLISTFEATUREGUID = "8F94A5D0-C0CB-11DC-95FF-0800200C9A66";
		public const string TALBERENARCHIVEDHISTORYCOLUMN = "TalberenArchivedHistory";
		public const string ISOFFLINEHISTORYREADYCOLUMN = "IsOfflineHistoryReady";
		public const string W3WP = "w3wp";

		#endregion
		/// <summary>
		/// Read once when the type initializes, so every call returns the same name for the life of
		/// the process without querying Process again.
		/// </summary>
		private static readonly string CurrentProcessName = Process.GetCurrentProcess().ProcessName;
		private static string revision = null;
		#region Local Fields
		private const string WEBAPPNOTFOUNDMESSAGE = "Web application {0} not found. The URL for Web application {0} cannot be accessed. Please make sure the URL is entered correctly and accessible.";
		private static readonly ILogger<SVCoreUtility> logger = null;

		#endregion

		#region Public Functions

		public static string GetCurrentProcessName()
		{
			return CurrentProcessName;
		}
		/// <summary>
		/// Takes the fourth space-separated token (index 3) of the fixed revision string into
		/// revision. The string must keep at least four tokens, or type initialization throws and
		/// every static member becomes unusable.
		/// </summary>
		static SVCoreUtility()
		{
			string revstr = "Revision: $Id: SVCoreUtility.cs 137145 2018-07-30 06:50:42Z buildagent $";
			string[] revs = revstr.Split(' ');
			revision = revs[3];
		}

		/// <summary>
		/// Load XML namespace
		/// </summary>
		/// <param name="xmlDoc">XML Doc</param>
		/// <returns>namespace manager</returns>
		public static XmlNamespaceManager LoadXmlNamespace(XmlDocument xmlDoc)
		{
			//initnamespaces
			XmlNamespaceManager xmlns = new XmlNamespaceManager(xmlDoc.NameTable);
			// Only declarations on the document element are registered. Prefixes declared on
			// deeper elements, and the default namespace (an attribute named plain xmlns), are not
			// added, so XPath must use a root-declared prefix.
			foreach (XmlAttribute attr in xmlDoc.DocumentElement.Attributes)
			{
				if (attr.Name.IndexOf("xmlns:") == 0)
				{
					// Substring(6) drops the six characters of "xmlns:", so xmlns:my="..."
					// registers the prefix "my".
					string prefix = attr.Name.Substring(6);
					xmlns.AddNamespace(prefix, attr.Value);
				}
			}
			return xmlns;
		}
		#region Conversion Methods
		/// <summary>
		/// Check if the type is a basic type
		/// </summary>
		/// <param name="theType"></param>
		/// <returns></returns>
		public static bool IsBasicType(string theType)
		{
			bool result = false;
			// Matching ignores case: "System.Int32", "INT32" and "int32" all match, while names
			// outside the list, such as "char", return false. A null name throws.
			theType = theType.ToLower();

			switch (theType.ToLower())
			{
				case "system.string":
				case "string":
				case "system.byte":
				case "byte":
				case "system.sbyte":
				case "sbyte":
				case "system.int16":
				case "int16":
				case "system.uint16":
				case "uint16":
				case "system.int32":
				case "int32":
				case "system.uint32":
				case "uint32":
				case "system.int64":
				case "int64":
				case "system.uint64":
				case "uint64":
				case "system.decimal":
				case "decimal":
				case "system.double":
				case "double":
				case "system.boolean":
				case "bool":
				case "boolean":
				case "system.single":
				case "single":
				case "system.float":
				case "float":
				case "system.datetime":
				case "date":
				case "datetime":
				case "byte[]":
					result = true;
					break;
			}
			return result;
		}

		/// <summary>
		/// Converts theValue to the type named by theType, matching names without regard to case.
		/// Names with no case below, including "string" and "byte[]", return the input string
		/// unchanged. For the integer and single cases, Convert returns 0 for null, throws
		/// FormatException for empty or non-numeric text, and throws OverflowException when the
		/// value does not fit, as "300" does for byte.
		/// </summary>
		public static object ConvertObject(string theValue, string theType)
		{
			object result = theValue;
			switch (theType.ToLower())
			{
				case "system.byte":
				case "byte":
					result = Convert.ToByte(theValue);
					break;
				case "system.sbyte":
					result = Convert.ToSByte(theValue);
					break;
				case "system.int16":
				case "int16":
					result = Convert.ToInt16(theValue);
					break;
				case "system.uint16":
				case "uint16":
					result = Convert.ToUInt16(theValue);
					break;
				case "system.int32":
				case "int32":
					result = Convert.ToInt32(theValue);
					break;
				case "system.uint32":
				case "uint32":
					result = Convert.ToUInt32(theValue);
					break;
				case "system.int64":
				case "int64":
					result = Convert.ToInt64(theValue);
					break;
				case "system.uint64":
				case "uint64":
					result = Convert.ToUInt64(theValue);
					break;
				case "system.decimal":
				case "decimal":
					try {
						// The current culture is tried first, then the invariant culture. With a
						// German current culture "1,5" parses here as 1.5, while "1.5" fails
						// because NumberStyles.Float allows no group separator, so the fallback
						// reads it as 1.5. If both fail, the fallback's exception propagates.
						result = decimal.Parse(theValue, NumberStyles.Float, CultureInfo.CurrentCulture);
					} catch (Exception) {
						result = Convert.ToDecimal(theValue, CultureInfo.InvariantCulture);
					}
					break;
				case "system.double":
				case "double":
					try {
						result = double.Parse(theValue, NumberStyles.Float, CultureInfo.CurrentCulture);
					} catch (Exception) {
						result = Convert.ToDouble(theValue, CultureInfo.InvariantCulture);
					}
					break;
				case "system.boolean":
				case "bool":
				case "boolean":
					// Null or empty is read as "false". Convert.ToBoolean accepts only true/false
					// in any case, so "yes" or "1" throw FormatException.
					if (string.IsNullOrEmpty(theValue))
					{
						theValue = "false";
					}
					result = Convert.ToBoolean(theValue);
					break;
				case "system.single":
				case "single":
				case "system.float":
				case "float":
					result = Convert.ToSingle(theValue);
					break;
				case "system.datetime":
				case "date":
				case "datetime":
					// Empty input yields null rather than DateTime.MinValue, so callers using the
					// datetime names must handle a null result.
					if (string.IsNullOrEmpty(theValue))
					{
						result = null;
					}
					else
					{
						result = Convert.ToDateTime(theValue);
					}
					break;
			}
			return result;
		}
		
		#endregion

		#region ProductionStart - Shared

		/// <summary>
		/// Finds the first dotted field whose ancestor segment equals the loop name, searching one
		/// level further up per pass. For items "a.loop.x" and "a.b.loop.y" with loop "loop", pass
		/// 1 finds "a.loop.x" and returns it. Returns empty when nothing matches once every item
		/// has run out of dots.
		/// </summary>
		public static string GetFirstField(ArrayList plstSomething, string pstrLoopName)
		{
			string lstrFirstField = string.Empty;
			// Number of trailing segments stripped from each item in the current pass. It grows by
			// one per pass until a match is found or no item has dots left.
			int lintLevel = 1;

			if (plstSomething.Count > 0)
			{
				while (true)
				{
					bool lblnKeepGoing = false;
					foreach (string lstrItem in plstSomething)
					{
						string lstrNewItem = lstrItem;
						bool lblnFound = false;
						// Each pass strips again from the full item, checking levels 1 through
						// lintLevel. For "a.loop.b.c" with loop "loop", pass 1 checks "a.loop.b",
						// whose last segment "b" does not match; pass 2 reaches "a.loop", which
						// does.
						for (int i = 0; i < lintLevel; i++)
						{
							if (lstrNewItem.Contains("."))
							{
								// An item with a dot at this pass's last level can be searched a level further.
								if (i == lintLevel - 1) lblnKeepGoing = true;
								lstrNewItem = lstrNewItem.Substring(0, lstrNewItem.LastIndexOf("."));
								string[] larrItems = lstrNewItem.Split('.');
								if (larrItems != null && larrItems.Length > 0)
								{
									if (larrItems[larrItems.Length - 1].Equals(pstrLoopName))
									{
										lblnFound = true;
										break;
									}
								}
							}
							else
							{
								break;
							}
						}

						// Within a pass, the first item in list order that matches wins. Items
						// matching at a shallower level would already have been found in an
						// earlier pass.
						if (lblnFound)
						{
							lstrFirstField = lstrItem;
							break;
						}
					}

					if (string.IsNullOrEmpty(lstrFirstField))
					{
						if (!lblnKeepGoing)
						{
							break;
						}
						lintLevel++;
						continue;
					}
					break;
				}
			}

			return lstrFirstField;
		}

		public static XmlNodeList GetLoopChildNodes(XmlNode pobjParentNode, string pstrFirstField, int pintLevel, XmlNamespaceManager pobjNamespace)
		{
			// The "my" prefix must be registered in pobjNamespace, or SelectSingleNode throws an
			// XPathException. Only the first matching descendant in document order is used.
			XmlNode lobjTemp = pobjParentNode.SelectSingleNode(".//my:" + pstrFirstField, pobjNamespace);

			if (lobjTemp == null) return null;

			XmlNode lobjEachChild = lobjTemp;

			// Climbs pintLevel parents, then returns the children of that ancestor's parent, which
			// are the ancestor and its siblings. With pintLevel 1 and a match at
			// /root/list/row/field, the climb stops at row and the children of list are returned.
			// A climb past the document node meets a null ParentNode and throws.
			for (int i = 0; i < pintLevel; i++)
			{
				lobjEachChild = lobjEachChild.ParentNode;
			}

			return lobjEachChild.ParentNode.ChildNodes;
		}

		public static int GetLevelDifference(string pstrField, string pstrLoopName)
		{
			// When the loop name appears more than once, the last occurrence decides; a missing
			// name gives 0. For "a.loop.b.c" with loop "loop", i is 1, so 4 - 1 - 1 = 2.
			int lintLevels = 0;

			string[] larrField = pstrField.Split('.');

			for (int i = 0; i < larrField.Length; i++)
			{
				if (larrField[i].Equals(pstrLoopName))
				{
					lintLevels = larrField.Length - i - 1;
				}
			}

			return lintLevels;
		}

		#endregion ProductionStart - Shared

		#region ProductionStart - IS

		/// <summary>
		/// Builds an absolute path by recursing to the top and appending each node's Name, prefix
		/// included. With useIndexes, a node gets a 1-based position only when an earlier sibling
		/// has the same name: the third item under /root/list gives /root/list/item[3], while the
		/// first keeps /root/list/item.
		/// </summary>
		public static string GetXPath(XmlNode theNode, bool useIndexes)
		{
			string xpath = "";
			bool indexesInUse = false;

			// A node with no parent, or whose parent is the document, is top level; it yields "/"
			// plus its name and ends the recursion.
			if (theNode.ParentNode == null || theNode.ParentNode.Name == null || theNode.ParentNode == theNode.OwnerDocument)
			{
				xpath = "/" + theNode.Name + ((xpath != null) && (xpath.Length > 0) ? "/" + xpath : "");
			}
			else
			{
				if (useIndexes)
				{
					int indexCount = GetIndexCount(theNode);
					if (indexCount > 0)
					{
						xpath = GetXPath(theNode.ParentNode, useIndexes) + "/" + theNode.Name + "[" + (indexCount + 1) + "]" + ((xpath != null) && (xpath.Length > 0) ? "/" + xpath : "");
						indexesInUse = true;
					}
				}
				if(!indexesInUse)
				{
					xpath = GetXPath(theNode.ParentNode, useIndexes) + "/" + theNode.Name + ((xpath != null) && (xpath.Length > 0) ? "/" + xpath : "");
				}
			}

			return xpath;
		}

		private static int GetIndexCount(XmlNode theNode)
		{
			int indexCount = 0;

			string myName = theNode.Name;

			// Only earlier siblings with an identical Name count; text nodes are all named
			// "#text", so they count only against each other.
			for (XmlNode previous = theNode.PreviousSibling; previous != null; previous = previous.PreviousSibling)
			{
				if (previous.Name == myName)
				{
					indexCount++;
				}
			}

			return indexCount;
		}

		public static async Task<string> GetWSDLLocation(IWSDLService wsdlService,	SVRemotable.TalberenWebServiceData pobjWebservice, string processId, string pstrWSDLDirectory)
		{
			// The file name is the script name with every dot removed, plus ".wsdl", so ScriptName
			// "Order.Service" becomes "OrderService.wsdl" in pstrWSDLDirectory.
			string strWSDLLocation = Path.Combine(pstrWSDLDirectory, pobjWebservice.ScriptName.Replace(".", string.Empty));
			strWSDLLocation = strWSDLLocation + ".wsdl";
			// The service is called only when no file exists at that path, so an existing file is
			// reused as it is.
			if (!File.Exists(strWSDLLocation))
			{
				await RewriteWSDL(wsdlService, strWSDLLocation, pobjWebservice);
			}
			return strWSDLLocation;
		}

		public static string GetTimeStampFileName(string pstrProcessName, SVRemotable.TalberenWebServiceData pobjWebservice)
		{
			string strFileName = pstrProcessName + "_";
			// Name is used only when ScriptName is null or empty; process "P" with ScriptName "S"
			// gives "P_S".
			if (string.IsNullOrEmpty(pobjWebservice.ScriptName))
			{
				strFileName = strFileName + pobjWebservice.Name;
			}
			else
			{
				strFileName = strFileName + pobjWebservice.ScriptName;
			}
			return strFileName;
		}

		private static void RewriteFileData(string pstrFileData, string pstrFilePath)
		{
			// File.Create creates or truncates the file and is closed at once; the StreamWriter
			// then reopens the path and writes the whole text.
			FileStream lobjFileStream = File.Create(pstrFilePath);
			lobjFileStream.Close();

			StreamWriter lobjStreamWriter = new StreamWriter(pstrFilePath);
			lobjStreamWriter.Write(pstrFileData);
			lobjStreamWriter.Close();
		}

		private static async Task RewriteWSDL(IWSDLService wsdlService, string pstrWSDLLocation, SVRemotable.TalberenWebServiceData pobjWebservice)
		{
			// Wsdl must hold Guid text, or the Guid constructor throws FormatException before the
			// service is called. The response's Result is turned into text with ToString.
			string strWSDL = (await wsdlService.GetWsdl(new Guid(pobjWebservice.Wsdl))).Result.ToString();

			RewriteFileData(strWSDL, pstrWSDLLocation);
		}

		#endregion ProductionEnd

		#region ProductionStart - For Private Methods
		/// <summary>
		/// Writes the node itself, with its attributes and descendants, as markup; theIndent only
		/// switches between indented and single-line output.
		/// </summary>
		public static string GetString(XmlNode theNode, bool theIndent)
		{
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
			if (theIndent)
			{
				xmlWriter.Formatting = Formatting.Indented;
			}
			else
			{
				xmlWriter.Formatting = Formatting.None;
			}
			theNode.WriteTo(xmlWriter);
			xmlWriter.Close();
			return stringWriter.ToString();
		}

		public static string GetElementValue(XDocument parentDoc, string elementName, bool respectHierarchy)
		{
			string elementValue = string.Empty;
			if (parentDoc != null)
			{
				XElement element = null;

				// With respectHierarchy only a direct child is taken, which on an XDocument can
				// only be the root element; otherwise the first descendant in document order is
				// taken. The name carries no namespace, so namespaced elements never match.
				if (respectHierarchy)
				{
					element = parentDoc.Element(elementName);
				}
				else
				{
					element = parentDoc.Descendants(elementName).FirstOrDefault();
				}

				// Only a leaf element's text is returned; a null parent, a missing element, or one
				// with child elements all give an empty string.
				if (element != null && !element.HasElements)
				{
					elementValue = element.Value;
				}
			}
			return elementValue;
		}

		public static string GetElementValue(XElement parentElement, string elementName, bool respectHierarchy)
		{
			string elementValue = string.Empty;
			if (parentElement != null)
			{
				XElement element = null;

				// Same lookup as the XDocument overload, with direct children taken from
				// parentElement.
				if (respectHierarchy)
				{
					element = parentElement.Element(elementName);
				}
				else
				{
					element = parentElement.Descendants(elementName).FirstOrDefault();
				}

				if (element != null && !element.HasElements)
				{
					elementValue = element.Value;
				}
			}
			return elementValue;
		}

		public static string ReadFile(string theFilename)
		{
			if (logger != null && logger.IsEnabled(LogLevel.Debug))
			{
				logger.LogDebug("File Name: {0}", theFilename);
			}
			try
			{
				// The catch rethrows unchanged, so a missing file or an access error reaches the
				// caller as its original exception.
				using (StreamReader sr = new StreamReader(theFilename))
				{
					return sr.ReadToEnd();
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		public static void WriteFile(string theFilename, string theContents)
		{
			try
			{
				// Creates the file or overwrites its content; errors propagate unchanged.
				using (StreamWriter tw = new StreamWriter(theFilename))
				{
					tw.Write(theContents);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Replaces the three Base64 symbols that are not letters or digits with letters, then
		/// moves the first letter to the front. For "9+a=" the replacements give "9PaG"; the first
		/// letter is "P" at index 1, so the result is "P9aG". Text that already starts with a
		/// letter keeps its order.
		/// </summary>
		public static string HtmlizeBase64(string theBase64)
		{
			string result = theBase64;
			result = result.Replace('/', 'Z');
			result = result.Replace('+', 'P');
			result = result.Replace('=', 'G');
			for (int i = 0; i < result.Length;i++)
			{
				if (char.IsLetter(result[i]))
				{
					if (i!=0)
					{
						result = new string(result[i], 1) + result.Substring(0, i) + result.Substring(i + 1);
					}
					break;
					
				}
			}
			return result;
		}

		/// <summary>
		/// Searches outward from theNode using absolute paths from GetXPath with positions, so
		/// theNode only fixes the document. Any prefix in theFieldName must be registered in
		/// theNamespaceManager.
		/// </summary>
		public static XmlNode FindNode(XmlNode theNode, XmlNamespaceManager theNamespaceManager, string theFieldName)
		{
			string path = GetXPath(theNode, true);
			string preservedPath = path;
			XmlNode primaryNode = null;
			//Looking up the tree hierarchy until we find the specified node
			
			int maxcount = path.Split('/').Length;
			for (int i = 0; i <= maxcount; i++)
			{
				primaryNode = theNode.SelectSingleNode(path + "/" + theFieldName, theNamespaceManager);
				if (primaryNode != null)
					break;
				primaryNode = theNode.SelectSingleNode(path + "/" + "*" + "/" + theFieldName, theNamespaceManager);
				if (primaryNode != null)
					break;
				path = path + "/" + "..";
			}
			
			if (primaryNode == null)
			{
				//Looking up the tree hierarchy until we find the first node with that name
				path = preservedPath;
				for (int i = 0; i <= maxcount; i++)
				{
					// Only when both near searches fail is a match at least two levels below each
					// path accepted, again climbing with "..". The first match in document order
					// is returned, or null.
					primaryNode = theNode.SelectSingleNode(path + "//*" + "/" + theFieldName, theNamespaceManager);
					if (primaryNode != null)
						break;
					path = path + "/" + "..";
				}
			}
			return primaryNode;
		}

		//Helper method to read in affirmative expressions such as yes, ok, 1, on, true
		public static bool IsAffirmative(string s)
		{
			// Null gives false from both tests, and input is not trimmed, so " yes" is neither
			// affirmative nor negative.
			bool result = false;
			if (s!=null)
			{
				string lower = s.ToLower();
				result = (lower=="true" || lower=="on" || lower=="1" || lower=="yes");
			}
			return result;
		}
		public static bool IsNegative(string s)
		{
			bool result = false;
			if (s!=null)
			{
				string lower = s.ToLower();
				result = (lower=="false" || lower=="off" || lower=="0" || lower=="no");
			}
			return result;
		}
		/// <summary>
		/// Returns a new array of the same length with each entry trimmed; null entries stay null,
		/// and a null array gives null.
		/// </summary>
		public static string[] TrimStrings(string[] theStrings)
		{
			string[] result = null;
			if (theStrings!=null)
			{
				result = new string[theStrings.Length];
				for (int i = 0, n=theStrings.Length;i<n;i++)
				{
					result[i] = null;
					if (theStrings[i]!=null)
						result[i] = theStrings[i].Trim();
				}
			}
			return result;
		}

		#endregion ProductionEnd

		#region Serializer
		/// <summary>
		/// Because the writer is a StringWriter, the XML declaration names utf-16 encoding.
		/// </summary>
		public static string Serialize(Type theType, Object o)
		{
			XmlSerializer serializer = new XmlSerializer(theType);
			TextWriter writer = new StringWriter();

			serializer.Serialize(writer, o);
			writer.Close();
			return writer.ToString();
		}

		public static object Deserialize(Type theType, string theXml)
		{
			object result = null;
			// Null or empty XML returns null without creating a serializer; otherwise XML that
			// does not fit theType makes Deserialize throw InvalidOperationException.
			if (theXml!=null && theXml.Length>0)
			{
				StringReader reader = new StringReader(theXml);
				XmlSerializer serializer = new XmlSerializer(theType);
				result = serializer.Deserialize(reader);
			}
			return result;
		}
		#endregion Serializer

		#region UnusedMethods
		/// <summary>
		/// EPLogonType is set only for the two EPLogon cases, 1 for credentials and 2 for SpNego;
		/// any unlisted value yields 0 and 0.
		/// </summary>
		public static SAPLogonTypeInfo ResolveLogonTypes(LogonType penumLogonType)
		{
			int SSOType = 0;
			int EPLogonType = 0;
			switch (penumLogonType)
			{
				case LogonType.IntegratedLogon_SSO:
					SSOType = 1;
					break;
				case LogonType.IntegratedSSO_Certificate:
					SSOType = 4;
					break;
				case LogonType.EPLogon_Credentials:
					SSOType = 2;
					EPLogonType = 1;
					break;
				case LogonType.EPLogon_SpNego:
					SSOType = 2;
					EPLogonType = 2;
					break;
				case LogonType.SiteMinder:
					SSOType = 3;
					break;
				case LogonType.SAP_SSO:
					SSOType = 5;
					break;
				case LogonType.CyberSafe_SSO:
					SSOType = 6;
					break;
				default:
					break;
			}
			return new SAPLogonTypeInfo(SSOType, EPLogonType);
		}

		public static string GetDefaultWebAppGuid()
		{
			return string.Empty;
		}

		public static void SetOfflineHistoryReadyStatus(Guid pobjSiteGuid, Guid pobjWebGuid, Guid pobjListGuid, int pintItemID, bool pblnStatus)
		{
		}

		public static string GetFormXml(Guid documentId, INewDataItemService dataFileService)
		{
			// Runs the async lookup on the thread pool and blocks until it finishes, so a failure
			// surfaces from Wait as an AggregateException. The response's Result must be an
			// FR_FileInfo_DataFiles, or the cast throws InvalidCastException.
			var t = Task.Run(async () => await dataFileService.GetFormItemDbObject(documentId));
			t.Wait();
			var serviceResponse = t.Result;
			return ((FR_FileInfo_DataFiles)serviceResponse.Result).FormXml;
		}

		#endregion UnusedMethods

		#endregion

	}

	#region SVSAPLogonTypeInfo
	/// <summary>
	/// Read-only pair of logon codes; the parameterless constructor leaves both at 0.
	/// </summary>
	public class SAPLogonTypeInfo
	{
		private int intSSOType = 0;
		private int intEPLogonType = 0;

		public SAPLogonTypeInfo()
		{ }

		public SAPLogonTypeInfo(int pintSSOType, int pintEPLogonType)
		{
			intSSOType = pintSSOType;
			intEPLogonType = pintEPLogonType;
		}

		public int SSOType
		{
			get { return intSSOType; }
		}

		public int EPLogonType
		{
			get { return intEPLogonType; }
		}
	}
	#endregion
	#region Datatime
	public class SVDateTime
	{
		private Guid TeamspaceId;
		private Guid TenantId;
		private Guid LoggedInUser;
		/// <summary>
		/// Only the value 1 enables the client offset; the initial -1 leaves it off.
		/// </summary>
		private int _useUserRegionalSettings = -1;
		/// <summary>
		/// TimeSpan.MinValue marks an offset that is not set, and GetLocalizedTime then ignores it.
		/// </summary>
		private TimeSpan _clientOffset = TimeSpan.MinValue;
		private CultureInfo CurrentCulture = null;
		private FinxContext finxContext;
		// Fields
		private readonly ILoggerFactory logger = null;

		public SVDateTime(ILoggerFactory loggerFactory)
		{
			this.logger = loggerFactory;
		}

		public void setfinxContext(FinxContext finxContext)
		{
			this.finxContext = finxContext;
		}

		/// <summary>
		/// Captures the calling thread's culture at the time of the call.
		/// </summary>
		public void Init(FinxContext finxContext)
		{
			CurrentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
		}
		#region Private Properties
		private TimeSpan ClientOffset
		{
			get { return _clientOffset; }
		}
		private bool UseUserRegionalSettings
		{
			get
			{
				return _useUserRegionalSettings.Equals(1);
			}
		}

		private void LoadRegionalSettings()
		{
			Init(finxContext);
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// DefaultResult is returned for DateTime.MinValue; any other time is formatted with the
		/// current thread culture's default pattern.
		/// </summary>
		public string GetLocalizedTime(DateTime UniversalTime, String DefaultResult)
		{
			String result = DefaultResult;
			DateTime dtResult = GetLocalizedTime(UniversalTime);
			if (!UniversalTime.Equals(DateTime.MinValue))
			{
				result = dtResult.ToString();
			}
			return result;
		}

		public string GetLocalizedTime(DateTime UniversalTime, String DefaultResult, String DateFormatString)
		{
			String result = DefaultResult;
			DateTime dtResult = GetLocalizedTime(UniversalTime);
			if (!UniversalTime.Equals(DateTime.MinValue))
			{
				if ((DateFormatString == null) || (DateFormatString.Length.Equals(0)))
				{
					result = dtResult.ToString();
				}
				else
				{
					// An invalid format string makes ToString throw FormatException, which is
					// swallowed, so DefaultResult is returned.
					try
					{
						result = dtResult.ToString(DateFormatString);
					}
					catch (Exception)
					{
						// Nothing
					}
				}
			}
			return result;

		}

		public DateTime GetLocalizedTime(DateTime UniversalTime)
		{
			DateTime result = DateTime.MinValue;
			// DateTime.MinValue passes through as a no-value marker.
			if (UniversalTime.Equals(DateTime.MinValue))
			{
				return result;
			}

			// ToLocalTime uses the server's time zone and treats an Unspecified Kind as UTC. When
			// the client offset is enabled and set, UniversalTime plus that offset replaces this
			// result, so 10:00 with a +2 hour offset gives 12:00.
			result = UniversalTime.ToLocalTime();

			if (UseUserRegionalSettings)
			{
				TimeSpan offset = ClientOffset;
				if (!offset.Equals(TimeSpan.MinValue))
				{
					result = UniversalTime.Add(offset);
				}
			}
			return result;
		}
		#endregion
	}
	#endregion
}
