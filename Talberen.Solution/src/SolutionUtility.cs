/*
 * Provides static helpers for packaging solutions: building and unpacking cabinet archives by
 * running makecab.exe and expand.exe as child processes, a lazily built locale name-to-code table,
 * URL normalisation, XML loading, XPath building and serialisation, timestamp formatting, file I/O
 * with logging, an MD5 hex digest and Base64 encoding. The methods share no state except the
 * logger and the cached locale list, so they can be called in any order. MakeCab writes a dir.ddf
 * directive file, runs makecab in the target folder and deletes the file, with ScanCabDirs
 * supplying the subfolder entries. ExpandCab works the other way, creating the form, workflow,
 * transaction, query and wsdl folders before extracting into them.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using ZenteVex.SVCore;

namespace Talberen.Solution
{
	public class SolutionUtility
	{
		/// <summary>
		/// Logger named after this class's full type name. ReadFile and both WriteFile overloads
		/// log exception messages through it before rethrowing.
		/// </summary>
		static private ZenteVex.SVCore.SVLogger logger = ZenteVex.SVCore.SVLogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString());

        /// <summary>
        /// Reports whether the file can't be opened for exclusive read-write access. Any
        /// IOException counts as locked, and FileNotFoundException and DirectoryNotFoundException
        /// derive from IOException, so a missing file also returns true. Other exceptions, such as
        /// UnauthorizedAccessException, reach the caller.
        /// </summary>
        public static bool IsFileLocked(string file)
        {
            FileStream stream = null;

            try
            {
                // FileShare.None fails if any other handle is open on the file, which is what
                // turns another process's open handle into an IOException here.
                stream = File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                return true;
            }
            finally
            {
                // The probe handle is released at once so the check itself doesn't leave the file
                // locked.
                if (stream != null)
                    stream.Close();
            }

            return false;
        }

		/// <summary>
		/// Extracts the cabinet at theSolutionPath into theDirectory. The root and its five fixed
		/// subfolders are created first so every expand call has an existing working directory.
		/// When the OS major version is above 5, a single expand call pulls every file into
		/// theDirectory. Otherwise solution.xml goes to the root and each subfolder's entries are
		/// extracted by a separate call run inside the matching folder. Each call waits at most 30
		/// seconds, and the method returns without inspecting exit codes.
		/// </summary>
		public static void ExpandCab (string theDirectory, string theSolutionPath)
		{
			if (!Directory.Exists(theDirectory))
			{
				Directory.CreateDirectory(theDirectory);
			}
			string formpath = Path.Combine(theDirectory, "form");
			if (!Directory.Exists(formpath))
			{
				Directory.CreateDirectory(formpath);
			}
			string workflowpath = Path.Combine(theDirectory, "workflow");
			if (!Directory.Exists(workflowpath))
			{
				Directory.CreateDirectory(workflowpath);
			}

			string transactionpath = Path.Combine(theDirectory, "transaction");
			if (!Directory.Exists(transactionpath))
			{
				Directory.CreateDirectory(transactionpath);
			}

			string querypath = Path.Combine(theDirectory, "query");
			if (!Directory.Exists(querypath))
			{
				Directory.CreateDirectory(querypath);
			}

			string wsdlpath = Path.Combine(theDirectory, "wsdl");
			if (!Directory.Exists(wsdlpath))
			{
				Directory.CreateDirectory(wsdlpath);
			}

			// call expand to extract the cab based on the OS version of the system.
            if (Environment.OSVersion.Version.Major > 5)
            {
                // With a major version above 5 this single-pass branch runs: -F:* selects every
                // entry and '.' targets the working directory set below.
                Process prc = new Process();
                prc.StartInfo.UseShellExecute = false;
                prc.StartInfo.RedirectStandardOutput = true;
                prc.StartInfo.FileName = "expand.exe";
                // FileInfo.FullName turns a relative theSolutionPath into an absolute one,
                // resolved against the current process directory. This matters because the child
                // runs in theDirectory, where a relative path would resolve differently. The path
                // is quoted so spaces survive as one argument.
                FileInfo file = new FileInfo(theSolutionPath);
                prc.StartInfo.Arguments = "-F:* \"" + file.FullName + "\" .";
                prc.StartInfo.CreateNoWindow = true;
                prc.StartInfo.WorkingDirectory = theDirectory;
                prc.Start();

                // read out the data so that we know when the process has completed, or if there is some kind of error set the return value
                string x = prc.StandardOutput.ReadToEnd();
                // Standard output is drained before waiting so a full redirected pipe can't stall
                // expand. WaitForExit then gives up after 30 000 ms, and the code moves on even if
                // the process is still running.
                prc.WaitForExit(30000);
                // Returning here skips the per-folder extraction below, which runs only on major
                // version 5 or lower.
                return;

            }
            // Lower-version path, first step: only solution.xml is extracted, into theDirectory
            // itself.
            Process tempprc = new Process();
            tempprc.StartInfo.UseShellExecute = false;
            tempprc.StartInfo.RedirectStandardOutput = true;
            tempprc.StartInfo.FileName = "expand.exe";
            FileInfo tempfile = new FileInfo(theSolutionPath);
            tempprc.StartInfo.Arguments = "-F:solution.xml \"" + tempfile.FullName + "\" .";
			tempprc.StartInfo.CreateNoWindow = true;
			tempprc.StartInfo.WorkingDirectory = theDirectory;
			tempprc.Start();

			// read out the data so that we know when the process has completed, or if there is some kind of error set the return value
			string tempData = tempprc.StandardOutput.ReadToEnd();
            tempprc.WaitForExit(30000);

            // Each of the five calls below has the same shape. The -F filter selects the entries
            // under one folder name (workflow\*, form\* and so on), and the working directory is
            // the matching subfolder created above, so '.' drops the files there. The calls run
            // one after another, each waiting up to 30 seconds for its child.
            Process wprc = new Process();
			wprc.StartInfo.UseShellExecute = false;
			wprc.StartInfo.RedirectStandardOutput = true;
			wprc.StartInfo.FileName = "expand.exe";
			wprc.StartInfo.Arguments = "-F:workflow\\* \"" + tempfile.FullName + "\" .";
			wprc.StartInfo.CreateNoWindow = true;
			wprc.StartInfo.WorkingDirectory = workflowpath;;
			wprc.Start();

			// read out the data so that we know when the process has completed, or if there is some kind of error set the return value
			tempData = wprc.StandardOutput.ReadToEnd();
            wprc.WaitForExit(30000);

            Process fprc = new Process();
			fprc.StartInfo.UseShellExecute = false;
			fprc.StartInfo.RedirectStandardOutput = true;
			fprc.StartInfo.FileName = "expand.exe";
			fprc.StartInfo.Arguments = "-F:form\\* \"" + tempfile.FullName + "\" .";
			fprc.StartInfo.CreateNoWindow = true;
			fprc.StartInfo.WorkingDirectory = formpath;;
			fprc.Start();

			// read out the data so that we know when the process has completed, or if there is some kind of error set the return value
			tempData = fprc.StandardOutput.ReadToEnd();
            fprc.WaitForExit(30000);

            Process tprc = new Process();
			tprc.StartInfo.UseShellExecute = false;
			tprc.StartInfo.RedirectStandardOutput = true;
			tprc.StartInfo.FileName = "expand.exe";
			tprc.StartInfo.Arguments = "-F:transaction\\* \"" + tempfile.FullName + "\" .";
			tprc.StartInfo.CreateNoWindow = true;
			tprc.StartInfo.WorkingDirectory = transactionpath;;
			tprc.Start();

			// read out the data so that we know when the process has completed, or if there is some kind of error set the return value
			tempData = tprc.StandardOutput.ReadToEnd();
            tprc.WaitForExit(30000);

            Process qprc = new Process();
			qprc.StartInfo.UseShellExecute = false;
			qprc.StartInfo.RedirectStandardOutput = true;
			qprc.StartInfo.FileName = "expand.exe";
			qprc.StartInfo.Arguments = "-F:query\\* \"" + tempfile.FullName + "\" .";
			qprc.StartInfo.CreateNoWindow = true;
			qprc.StartInfo.WorkingDirectory = querypath;;
			qprc.Start();

			// read out the data so that we know when the process has completed, or if there is some kind of error set the return value
			tempData = qprc.StandardOutput.ReadToEnd();
            qprc.WaitForExit(30000);

            Process wsdlprc = new Process();
			wsdlprc.StartInfo.UseShellExecute = false;
			wsdlprc.StartInfo.RedirectStandardOutput = true;
			wsdlprc.StartInfo.FileName = "expand.exe";
			wsdlprc.StartInfo.Arguments = "-F:wsdl\\* \"" + tempfile.FullName + "\" .";
			wsdlprc.StartInfo.CreateNoWindow = true;
			wsdlprc.StartInfo.WorkingDirectory = wsdlpath;;
			wsdlprc.Start();

			// read out the data so that we know when the process has completed, or if there is some kind of error set the return value
			tempData = wsdlprc.StandardOutput.ReadToEnd();
            wsdlprc.WaitForExit(30000);
		}

		/// <summary>
		/// Writes options.ddf into theOptionsDirectory, creating the directory if needed and
		/// replacing any old copy, and returns the file's full path. The file holds MSZIP cabinet
		/// settings that name theCabFileName and put the output in theOptionsDirectory. These are
		/// followed by the quoted absolute path of each file directly inside theFileDirectory;
		/// subfolders are not walked.
		/// </summary>
		public static string MakeDDFFile(string theOptionsDirectory, string theFileDirectory, string theCabFileName)
		{
			
			if(!Directory.Exists(theOptionsDirectory))
			{
				Directory.CreateDirectory(theOptionsDirectory);
			}
			string solpath = theOptionsDirectory;
            string filepath = solpath + @"\options.ddf";
			if (File.Exists(filepath))
			{
				File.Delete(filepath);
			}
			StreamWriter writer = File.CreateText(filepath);

			writer.WriteLine(".OPTION EXPLICIT ");
			writer.WriteLine(".Set CabinetNameTemplate=" + theCabFileName );
			writer.WriteLine(".Set DiskDirectoryTemplate=" + solpath );
			writer.WriteLine(".Set CompressionType=MSZIP");
			writer.WriteLine(".Set Compress=ON" );
			writer.WriteLine(".Set Cabinet=ON" );
			writer.WriteLine(".Set MaxDiskSize=0" );
			

			DirectoryInfo info = new DirectoryInfo(theFileDirectory);
			// The *.* pattern matches every file, including names without an extension. Each path
			// is written in quotes so a path with spaces stays one entry, and absolute paths let
			// makecab find the files whatever its working directory is.
			FileInfo[] myFiles = info.GetFiles("*.*");
			for(int i = 0; i < myFiles.Length; i++ )
			{
				writer.WriteLine("\"" + myFiles[i].FullName + "\"" );
				
			}

			// Closing flushes the writer, so the returned path points at complete content only
			// after this.
			writer.Close();
			return filepath;
		}

		/// <summary>
		/// Cache for GetLocales, built on the first call and shared by the two lookup methods.
		/// </summary>
		private static SortedList _locales;

		/// <summary>
		/// Returns a SortedList keyed by display name with string codes as values; the list keeps
		/// itself in key order. Add throws ArgumentException on a repeated key, so a new entry
		/// needs a name not already present. Callers receive the cached instance itself, so any
		/// change they make is seen by every later lookup.
		/// </summary>
		public static SortedList GetLocales()
		{
			if (_locales == null)
			{
				_locales = new SortedList();

				_locales.Add("Afrikaans", "1078");
				_locales.Add("Albanian", "1052");
				_locales.Add("Amharic", "1118");
				_locales.Add("Arabic - Algeria", "5121");
				_locales.Add("Arabic - Bahrain", "15361");
				_locales.Add("Arabic - Egypt", "3073");
				_locales.Add("Arabic - Iraq", "2049");
				_locales.Add("Arabic - Jordan", "11265");
				_locales.Add("Arabic - Kuwait", "13313");
				_locales.Add("Arabic - Lebanon", "12289");
				_locales.Add("Arabic - Libya", "4097");
				_locales.Add("Arabic - Morocco", "6145");
				_locales.Add("Arabic - Oman", "8193");
				_locales.Add("Arabic - Qatar", "16385");
				_locales.Add("Arabic - Saudi Arabia", "1025");
				_locales.Add("Arabic - Syria", "10241");
				_locales.Add("Arabic - Tunisia", "7169");
				_locales.Add("Arabic - United Arab Emirates", "14337");
				_locales.Add("Arabic - Yemen", "9217");
				_locales.Add("Armenian", "1067");
				_locales.Add("Assamese", "1101");
				_locales.Add("Azeri - Cyrillic", "2092");
				_locales.Add("Azeri - Latin", "1068");
				_locales.Add("Basque", "1069");
				_locales.Add("Belarusian", "1059");
				_locales.Add("Bengali - Bangladesh", "2117");
				_locales.Add("Bengali - India", "1093");
				_locales.Add("Bosnian", "5146");
				_locales.Add("Bulgarian", "1026");
				_locales.Add("Burmese", "1109");
				_locales.Add("Catalan", "1027");
				_locales.Add("Chinese - China", "2052");
				_locales.Add("Chinese - Hong Kong SAR", "3076");
				_locales.Add("Chinese - Macau SAR", "5124");
				_locales.Add("Chinese - Singapore", "4100");
				_locales.Add("Chinese - Taiwan", "1028");
				_locales.Add("Croatian", "1050");
				_locales.Add("Czech", "1029");
				_locales.Add("Danish", "1030");
				_locales.Add("Divehi; Dhivehi; Maldivian", "1125");
				_locales.Add("Dutch - Belgium", "2067");
				_locales.Add("Dutch - Netherlands", "1043");
				_locales.Add("Edo", "1126");
				_locales.Add("English - Australia", "3081");
				_locales.Add("English - Belize", "10249");
				_locales.Add("English - Canada", "4105");
				_locales.Add("English - Caribbean", "9225");
				_locales.Add("English - Great Britain", "2057");
				_locales.Add("English - India", "16393");
				_locales.Add("English - Ireland", "6153");
				_locales.Add("English - Jamaica", "8201");
				_locales.Add("English - New Zealand", "5129");
				_locales.Add("English - Phillippines", "13321");
				_locales.Add("English - Southern Africa", "7177");
				_locales.Add("English - Trinidad", "11273");
				_locales.Add("English - United States", "1033");
				_locales.Add("English - Zimbabwe", "12297");
				_locales.Add("Estonian", "1061");
				_locales.Add("FYRO Macedonia", "1071");
				_locales.Add("Faroese", "1080");
				_locales.Add("Farsi - Persian", "1065");
				_locales.Add("Filipino", "1124");
				_locales.Add("Finnish", "1035");
				_locales.Add("French - Belgium", "2060");
				_locales.Add("French - Cameroon", "11276");
				_locales.Add("French - Canada", "3084");
				_locales.Add("French - Congo", "9228");
				_locales.Add("French - Cote d'Ivoire", "12300");
				_locales.Add("French - France", "1036");
				_locales.Add("French - Luxembourg", "5132");
				_locales.Add("French - Mali", "13324");
				_locales.Add("French - Monaco", "6156");
				_locales.Add("French - Morocco", "14348");
				_locales.Add("French - Senegal", "10252");
				_locales.Add("French - Switzerland", "4108");
				_locales.Add("French - West Indies", "7180");
				_locales.Add("Frisian - Netherlands", "1122");
				_locales.Add("Gaelic - Ireland", "2108");
				_locales.Add("Gaelic - Scotland", "1084");
				_locales.Add("Galician", "1110");
				_locales.Add("Georgian", "1079");
				_locales.Add("German - Austria", "3079");
				_locales.Add("German - Germany", "1031");
				_locales.Add("German - Liechtenstein", "5127");
				_locales.Add("German - Luxembourg", "4103");
				_locales.Add("German - Switzerland", "2055");
				_locales.Add("Greek", "1032");
				_locales.Add("Guarani - Paraguay", "1140");
				_locales.Add("Gujarati", "1095");
				_locales.Add("HID (Human Interface Device)", "1279");
				_locales.Add("Hebrew", "1037");
				_locales.Add("Hindi", "1081");
				_locales.Add("Hungarian", "1038");
				_locales.Add("Icelandic", "1039");
				_locales.Add("Igbo - Nigeria", "1136");
				_locales.Add("Indonesian", "1057");
				_locales.Add("Italian - Italy", "1040");
				_locales.Add("Italian - Switzerland", "2064");
				_locales.Add("Japanese", "1041");
				_locales.Add("Kannada", "1099");
				_locales.Add("Kashmiri", "1120");
				_locales.Add("Kazakh", "1087");
				_locales.Add("Khmer", "1107");
				_locales.Add("Konkani", "1111");
				_locales.Add("Korean", "1042");
				_locales.Add("Kyrgyz - Cyrillic", "1088");
				_locales.Add("Lao", "1108");
				_locales.Add("Latin", "1142");
				_locales.Add("Latvian", "1062");
				_locales.Add("Lithuanian", "1063");
				_locales.Add("Malay - Brunei", "2110");
				_locales.Add("Malay - Malaysia", "1086");
				_locales.Add("Malayalam", "1100");
				_locales.Add("Maltese", "1082");
				_locales.Add("Manipuri", "1112");
				_locales.Add("Maori", "1153");
				_locales.Add("Marathi", "1102");
				_locales.Add("Mongolian", "2128");
				_locales.Add("Nepali", "1121");
				_locales.Add("Norwegian - Bokml", "1044");
				_locales.Add("Norwegian - Nynorsk", "2068");
				_locales.Add("Oriya", "1096");
				_locales.Add("Polish", "1045");
				_locales.Add("Portuguese - Brazil", "1046");
				_locales.Add("Portuguese - Portugal", "2070");
				_locales.Add("Punjabi", "1094");
				_locales.Add("Raeto-Romance", "1047");
				_locales.Add("Romanian - Moldova", "2072");
				_locales.Add("Romanian - Romania", "1048");
				_locales.Add("Russian", "1049");
				_locales.Add("Russian - Moldova", "2073");
				_locales.Add("Sami Lappish", "1083");
				_locales.Add("Sanskrit", "1103");
				_locales.Add("Serbian - Cyrillic", "3098");
				_locales.Add("Serbian - Latin", "2074");
				_locales.Add("Sesotho (Sutu)", "1072");
				_locales.Add("Setsuana", "1074");
				_locales.Add("Sindhi", "1113");
				_locales.Add("Sinhala; Sinhalese", "1115");
				_locales.Add("Slovak", "1051");
				_locales.Add("Slovenian", "1060");
				_locales.Add("Somali", "1143");
				_locales.Add("Sorbian", "1070");
				_locales.Add("Spanish - Argentina", "11274");
				_locales.Add("Spanish - Bolivia", "16394");
				_locales.Add("Spanish - Chile", "13322");
				_locales.Add("Spanish - Colombia", "9226");
				_locales.Add("Spanish - Costa Rica", "5130");
				_locales.Add("Spanish - Dominican Republic", "7178");
				_locales.Add("Spanish - Ecuador", "12298");
				_locales.Add("Spanish - El Salvador", "17418");
				_locales.Add("Spanish - Guatemala", "4106");
				_locales.Add("Spanish - Honduras", "18442");
				_locales.Add("Spanish - Mexico", "2058");
				_locales.Add("Spanish - Nicaragua", "19466");
				_locales.Add("Spanish - Panama", "6154");
				_locales.Add("Spanish - Paraguay", "15370");
				_locales.Add("Spanish - Peru", "10250");
				_locales.Add("Spanish - Puerto Rico", "20490");
				_locales.Add("Spanish - Spain (Traditional)", "1034");
				_locales.Add("Spanish - Uruguay", "14346");
				_locales.Add("Spanish - Venezuela", "8202");
				_locales.Add("Swahili", "1089");
				_locales.Add("Swedish - Finland", "2077");
				_locales.Add("Swedish - Sweden", "1053");
				_locales.Add("Syriac", "1114");
				_locales.Add("Tajik", "1064");
				_locales.Add("Tamil", "1097");
				_locales.Add("Tatar", "1092");
				_locales.Add("Telugu", "1098");
				_locales.Add("Thai", "1054");
				_locales.Add("Tibetan", "1105");
				_locales.Add("Tsonga", "1073");
				_locales.Add("Turkish", "1055");
				_locales.Add("Turkmen", "1090");
				_locales.Add("Ukrainian", "1058");
				_locales.Add("Unicode", "0");
				_locales.Add("Urdu", "1056");
				_locales.Add("Uzbek - Cyrillic", "2115");
				_locales.Add("Uzbek - Latin", "1091");
				_locales.Add("Venda", "1075");
				_locales.Add("Vietnamese", "1066");
				_locales.Add("Welsh", "1106");
				_locales.Add("Xhosa", "1076");
				_locales.Add("Yiddish", "1085");
				_locales.Add("Zulu", "1077");
			}

			return _locales;
		}

        /// <summary>
        /// Looks up the exact key through the list's binary search. An unknown name returns
        /// string.Empty, and a null name makes IndexOfKey throw ArgumentNullException. Example:
        /// "Japanese" is found and the stored "1041" is returned.
        /// </summary>
        public static string GetLocaleCodeFromDisplayText(string theDisplayName)
        {
            SortedList locales = GetLocales();
            int index =  locales.IndexOfKey(theDisplayName);
            if (index >= 0)
                return (string)locales.GetByIndex(index);
            else
                return string.Empty ;
        }

		/// <summary>
		/// Reverse lookup by a linear scan of the values with Equals. The first match in
		/// alphabetical key order wins, and a code not in the table returns string.Empty.
		/// </summary>
		public static string GetLocaleDisplayTextFromCode(string theCode)
		{
			SortedList locales = GetLocales();
			int index =  locales.IndexOfValue(theCode);
			if (index >= 0)
				return (string)locales.GetKey(index);
			else
                return string.Empty;
		}

		public static string UpdateCentralUrl(string url)
		{
			url = url.Trim();
			if(url.Length > 0)
			{
				url = url.Replace(@"\", @"/").TrimEnd('/');
                // Input made only of slashes, such as "//", is empty after TrimEnd and is returned
                // as "".
                if (!string.IsNullOrEmpty(url) && !url.EndsWith("/"))
				{
                    // Other URLs, such as ones ending in .php or a folder name, get a slash
                    // appended; only these four extensions are treated as page names.
                    if (!url.EndsWith(".aspx") && !url.EndsWith(".html") && !url.EndsWith(".htm") && !url.EndsWith(".asp"))
						url += "/";
					else
					{
						url = url.Remove(url.LastIndexOf("/") + 1);
					}
				}
			}

			return url;
		}

		/// <summary>
		/// Loads the XML directly. If that throws for any reason, the file is copied to the temp
		/// folder as copy_ plus the text after its last backslash, overwriting any earlier copy.
		/// The copy is then loaded and deleted. Errors from the copy or from the second Load reach
		/// the caller.
		/// </summary>
		public static XmlDocument LoadXmlDocumentFromFile(string thePath)
		{
			XmlDocument figuresXml = new XmlDocument();
			try
			{
				// Load the parsed document.
				figuresXml.Load(thePath);

			}
			catch (Exception)
			{
				// just try to copy it to another version..
				string copyPath =Path.Combine(Path.GetTempPath(), "copy_" + thePath.Substring(thePath.LastIndexOf(@"\")+1));
				File.Copy(thePath, copyPath, true);
				figuresXml.Load(copyPath);
				// delete this file after all the file operations are done..
				File.Delete(copyPath);
			}

			return figuresXml;		
		}

		/// <summary>
		/// Returns false if any character falls outside ASCII letters, digits and the space. The
		/// empty string has no such character, so it is valid. Example: "Form 1" passes, while
		/// "Form_1" and "Café" fail.
		/// </summary>
		internal static bool IsNameValid(string theName)
		{
			bool valid = true;

			Regex validName = new Regex("[^a-zA-Z0-9 ]");
			if (validName.IsMatch(theName))
			{
				valid = false;
			}
			return valid;
		}

		/// <summary>
		/// Builds a namespace manager over the document's name table, holding each prefix declared
		/// on the root element only; prefixes declared on descendants are not added. Example:
		/// xmlns:ns0="urn:x" on the root registers prefix ns0. The default xmlns attribute has no
		/// colon, so it is skipped.
		/// </summary>
		public static XmlNamespaceManager LoadXmlNamespace(XmlDocument xmlDoc)
		{
			XmlNamespaceManager ns = new XmlNamespaceManager(xmlDoc.NameTable);

			foreach (XmlAttribute attr in xmlDoc.DocumentElement.Attributes)
			{
				if (attr.Name.IndexOf("xmlns:") == 0)
				{
					string key = attr.Name.Substring(6); // xmlns: is 6 chars
					ns.AddNamespace(key, attr.Value);
				}
			}

			return ns;
		}

		/// <summary>
		/// Returns theNode's zero-based position among earlier siblings with the same Name;
		/// siblings with other names are ignored. Example: in
		/// &lt;a/&gt;&lt;b/&gt;&lt;a/&gt;&lt;a/&gt; the last a returns 2.
		/// </summary>
		private static int GetIndexCount(XmlNode theNode)
		{
			int index = 0;
			string key = theNode.Name;
			for (XmlNode aNode = theNode.PreviousSibling; aNode != null; aNode = aNode.PreviousSibling)
			{
				if (aNode.Name == key)
				{
					index++;
				}
			}
			return index;
		}

		/// <summary>
		/// Builds an absolute path by recursing from the node up to the root element, which yields
		/// "/" + Name once its parent is the owner document or null. With useIndexes, a node with
		/// earlier same-name siblings gets a one-based predicate: the third &lt;item&gt; under
		/// &lt;list&gt; under &lt;root&gt; yields /root/list/item[3]. The first such sibling gets
		/// no predicate, because index 0 means none came before it. Without useIndexes every step
		/// is a bare name, so the path may match several nodes.
		/// </summary>
		public static string GetXPath(XmlNode theNode, bool useIndexes)
		{
			string path = "";
			bool foundOne = false;

			if ( theNode.ParentNode == null || theNode.ParentNode.Name == null || theNode.ParentNode == theNode.OwnerDocument )
			{
				path = "/" + theNode.Name + ((path != null && path.Length > 0) ? "/" + path : "");
			}
			else
			{
				if (useIndexes)
				{
					int index = GetIndexCount(theNode);
					// index + 1 converts the zero-based count to XPath's one-based position.
					if (index > 0)
					{
					path	= GetXPath(theNode.ParentNode, useIndexes) + 
                            "/" + theNode.Name + "[" + (index+1).ToString() + "]" + 
						   ((path != null && path.Length > 0) ? "/" + path : "");
					foundOne = true;
					}
				}
				if (!foundOne)
				{
					path = GetXPath(theNode.ParentNode, useIndexes) + "/" + theNode.Name + ((path != null && path.Length > 0) ? "/" + path : "");
				}
			}

			return path;
		}

		/// <summary>
		/// Serialises the node and its children as markup into a string, indented when theIndent is
		/// true and with no added whitespace otherwise.
		/// </summary>
		public static string GetString(XmlNode theNode, bool theIndent)
		{
			StringWriter theWriter = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(theWriter);
			if (theIndent)
			{
				xmlWriter.Formatting = Formatting.Indented;
			}
			else
			{
				xmlWriter.Formatting = Formatting.None;
			}
			theNode.WriteTo(xmlWriter);
			// Close flushes buffered output into the StringWriter; reading the StringWriter before
			// this could miss the tail.
			xmlWriter.Close();
			return theWriter.ToString();
		}

		/// <summary>
		/// Get the string as YYYY-MM-DDTHH:MM:SS
		/// </summary>
		public static string GetColonDateString(DateTime now)
		{
			// Each field below 10 gets a leading zero, so month 3 at 9:05:07 is written as 03 and
			// 09:05:07. The year is written as is, and Hour is the 24-hour value. Fractions of a
			// second are dropped, and so is the DateTime's Kind.
			StringWriter buffer = new StringWriter();
			buffer.Write(now.Year);
			buffer.Write(@"-");
			if (now.Month < 10)
			{
				buffer.Write(@"0");
			}
			buffer.Write(now.Month);
			buffer.Write(@"-");
			if (now.Day < 10)
			{
				buffer.Write(@"0");
			}
			buffer.Write(now.Day);
			buffer.Write(@"T");
			if (now.Hour < 10)
			{
				buffer.Write(@"0");
			}
			buffer.Write(now.Hour);
			buffer.Write(@":");
			if (now.Minute < 10)
			{
				buffer.Write(@"0");
			}
			buffer.Write(now.Minute);
			buffer.Write(@":");
			if (now.Second < 10)
			{
				buffer.Write(@"0");
			}
			buffer.Write(now.Second);
			buffer.Close();
			return buffer.ToString();
		}

		/// <summary>
		/// Get the string as YYYY-MM-DDTHH-MM-SS
		/// </summary>
		public static string GetHyphenDateString(DateTime now)
		{
			// Uses the same padding rules as GetColonDateString, but hyphens separate the time
			// fields, so the result contains no colons and can appear in Windows file names.
			StringWriter buffer = new StringWriter();
			buffer.Write(now.Year);
			buffer.Write(@"-");
			if (now.Month < 10)
			{
				buffer.Write(@"0");
			}
			buffer.Write(now.Month);
			buffer.Write(@"-");
			if (now.Day < 10)
			{
				buffer.Write(@"0");
			}
			buffer.Write(now.Day);
			buffer.Write(@"T");
			if (now.Hour < 10)
			{
				buffer.Write(@"0");
			}
			buffer.Write(now.Hour);
			buffer.Write(@"-");
			if (now.Minute < 10)
			{
				buffer.Write(@"0");
			}
			buffer.Write(now.Minute);
			buffer.Write(@"-");
			if (now.Second < 10)
			{
				buffer.Write(@"0");
			}
			buffer.Write(now.Second);
			buffer.Close();
			return buffer.ToString();
		}

		/// <summary>
		/// Writes the object graph with BinaryFormatter. The type and every object it reaches must
		/// be marked serializable, or Serialize throws.
		/// </summary>
		public static byte[] Serialize(Object o)
		{
			MemoryStream ms = new MemoryStream(100);
			BinaryFormatter serializer = new BinaryFormatter();
			serializer.Serialize(ms, o);
			ms.Close();
			return ms.GetBuffer();
		}

		/// <summary>
		/// XML-serialises o as theType into a string. Because a StringWriter is the target, the XML
		/// declaration names utf-16 encoding.
		/// </summary>
		public static string Serialize(Type theType, Object o)
		{
			XmlSerializer xmlserializer = new XmlSerializer(theType);
			TextWriter textWriter = new StringWriter();
			xmlserializer.Serialize(textWriter, o);
			textWriter.Close();
			return textWriter.ToString();
		}

		/// <summary>
		/// Null or empty XML returns null without building a serializer. Otherwise XmlSerializer
		/// reads theType back, and XML that doesn't match throws InvalidOperationException.
		/// </summary>
		public static object Deserialize(Type theType, string theXml)
		{
			object theObject = null;
			if ((theXml != null) && (theXml.Length > 0))
			{
				StringReader theReader = new StringReader(theXml);
				XmlSerializer xmlserializer = new XmlSerializer(theType);
				theObject = xmlserializer.Deserialize(theReader);
			}
			return theObject;
		}

		/// <summary>
		/// Reads the whole file as text, honouring a byte-order mark and otherwise decoding UTF-8.
		/// On failure the message is logged and the same exception is rethrown with its stack trace
		/// intact.
		/// </summary>
		public static string ReadFile(string theFilename)
		{
			try
			{
				using (StreamReader reader = new StreamReader(theFilename))
				{
					return reader.ReadToEnd();
				}
			}
			catch (Exception ex)
			{
				logger.Error("Exception thrown {0}", ex.Message);
				throw;
			}
		}

		/// <summary>
        /// Writes the specified contents to a file
        /// </summary>
		public static void WriteFile(string theFilename, string theContents)
		{
			// Creates or overwrites the file, writing UTF-8 without a byte-order mark. The using
			// block disposes, and so flushes, the writer even when Write throws.
			try
			{
				using (StreamWriter writer = new StreamWriter(theFilename))
				{
					writer.Write(theContents);
				}
			}
			catch (Exception ex)
			{
				logger.Error("Exception thrown {0}", ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Writes the specified contents to a file using the specified encoding
		/// </summary>
		/// <param name="theFilename"></param>
		/// <param name="theContents"></param>
		/// <param name="pobjEncoding"></param>
		public static void WriteFile(string theFilename, string theContents, System.Text.Encoding pobjEncoding)
		{
			// Append is false, so an existing file is replaced. The chosen encoding also decides
			// whether a preamble such as a byte-order mark is written first.
			try
			{
				using (StreamWriter writer = new StreamWriter(theFilename, false,pobjEncoding))
				{
					writer.Write(theContents);
				}
			}
			catch (Exception ex)
			{
				logger.Error("Exception thrown {0}", ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Computes MD5 over the UTF-8 bytes of theString and renders each byte as two uppercase
		/// hex digits, so the result is always 32 characters; a byte 0x0A becomes "0A". Null input
		/// throws in GetBytes.
		/// </summary>
		public static string GetHexSignature(string theString)
        {
            byte[] cryptBytes = Encoding.UTF8.GetBytes(theString);

            MD5 MDGenerator = new MD5CryptoServiceProvider();

            byte[] cryptHash = MDGenerator.ComputeHash(cryptBytes);

            StringBuilder hash = new StringBuilder();

            foreach (byte at in cryptHash)
            {
                hash.Append(at.ToString("X2"));
            }

            return hash.ToString();
        }

        /// <summary>
        /// Packs theDirectory's top-level files plus one level of subfolders, the depth set by
        /// HIERARCHY_DEPTH.
        /// </summary>
        public static void MakeCab(string theDirectory, string theCabName)
		{
			MakeCab(theDirectory, theCabName, HIERARCHY_DEPTH);
		}

		const int HIERARCHY_DEPTH = 1;
		/// <summary>
		/// Generates dir.ddf listing the files to pack and runs makecab.exe in theDirectory so the
		/// bare names resolve there. dir.ddf is deleted once makecab exits or 30 seconds pass, and
		/// the cabinet goes to a CAB folder under theDirectory, per DiskDirectory1. MaxDepth counts
		/// subfolder levels: 1 includes the immediate subfolders, and 0 includes only top-level
		/// files.
		/// </summary>
		public static void MakeCab(string theDirectory, string theCabName, int MaxDepth)
		{

			// strip off the final \ if it exists
			while (theDirectory.EndsWith(@"\"))
			{
                // Trailing backslashes are removed so that theDirectory + \dir.ddf has a single
                // separator; C:\sol\\ becomes C:\sol.
                theDirectory = theDirectory.Substring(0, theDirectory.Length - 1);
			}
			// The file list is taken before dir.ddf is written, so a dir.ddf written by this call
			// is not listed among the packed files.
			string[] files = Directory.GetFiles( theDirectory ) ;

            var dirDdf = "\r\n.OPTION EXPLICIT\r\n" +
                ".Set CabinetNameTemplate=" + theCabName + "\r\n" +
                ".Set CompressionType=MSZIP\r\n" +
                ".Set UniqueFiles=\"OFF\"\r\n" +
                ".Set Cabinet=on\r\n" +
                ".Set DiskDirectory1=CAB\r\n" +
                ".Set FolderSizeThreshold=200000000\r\n" +
                ".Set Compress=on\r\n" +
                ".Set MaxDiskFileCount=10000\r\n" +
                ".Set MaxDiskSize=200000000\r\n"; 
            // Top-level files are listed by quoted bare name. makecab resolves each name against
            // its working directory and stores the file at the cabinet root.
            for (int i = 0 ; i < files.Length ; i ++)
			{
				dirDdf += "\"" + new FileInfo( files[i] ).Name + "\"";
				dirDdf += "\r\n" ;
			}

			// now scan through the sub directories
			int depth = 0 ;
			// Subfolder entries come after the top-level list because ScanCabDirs emits its own
			// DestinationDir lines, while the root files rely on none being set yet.
			dirDdf += ScanCabDirs(theDirectory, depth, MaxDepth, "");

			// write the directory contents and then call cab..
            string ddfFile = theDirectory + @"\dir.ddf";
			// Encoding.Default writes the directive file without a UTF-8 byte-order mark ahead of
			// the first directive.
			WriteFile( ddfFile, dirDdf, System.Text.Encoding.Default ) ; 

			Process prc = new Process();
			prc.StartInfo.UseShellExecute = false;
			prc.StartInfo.RedirectStandardOutput = true;
			prc.StartInfo.FileName = "makecab.exe" ;
			prc.StartInfo.Arguments = "/f dir.ddf" ;
			prc.StartInfo.CreateNoWindow = true;
			prc.StartInfo.WorkingDirectory = theDirectory;
			prc.Start();

			// read out the data so that we know when the process has completed, or if there is some kind of error set the return value
			string tempData = prc.StandardOutput.ReadToEnd();
            // Output is drained first so makecab can't block on a full pipe. After at most 30
            // seconds the code moves on to delete the ddf, whether or not makecab has finished.
            prc.WaitForExit(30000);

            File.Delete(ddfFile);
		}

        /// <summary>
        /// Returns DDF lines for the subfolders of theDirectory, with paths relative to the root
        /// being packed. Depth is raised on entry, and nothing is returned once it exceeds
        /// MaxDepth. So MakeCab's call with 0 and MaxDepth 1 lists the immediate subfolders, and
        /// its recursive calls, at depth 2, stop at once. Example at MaxDepth 2: root\form\a.xml
        /// gives ".Set DestinationDir=form" and "form\a.xml". Later, root\form\sub\b.xml gives
        /// DestinationDir form\sub and "form\sub\b.xml".
        /// </summary>
        private static string ScanCabDirs(string theDirectory, int Depth, int MaxDepth, string PathPrefix)
		{
			string cabDdf = "" ;
			Depth ++ ;
			if ( Depth > MaxDepth)
			{
				return cabDdf ;
			}

			// otherwise, scan directory contents
			string[] dirs = Directory.GetDirectories( theDirectory );			
			// First pass: lists the files directly inside each sibling folder, with each block
			// headed by its DestinationDir so makecab stores the files under that folder name.
			for (int i = 0 ; i < dirs.Length ; i ++)
			{

				string dirname = new DirectoryInfo(dirs[i]).Name;
				// Path.Combine with an empty prefix returns the name alone, so first-level folders
				// get no leading separator.
				dirname = Path.Combine(PathPrefix, dirname);
				cabDdf += ".Set DestinationDir=" + dirname ;
				cabDdf += "\r\n" ;
				string []files = Directory.GetFiles ( dirs[i] ) ;
				for (int j = 0 ; j < files.Length ; j ++)
				{
					cabDdf += "\"" + dirname + @"\" + new FileInfo( files[j] ).Name + "\"" ;
					cabDdf += "\r\n" ;
					
				}
				
				
			}

			// Second pass: recurses into each folder only after all siblings are listed. Because
			// every block sets its own DestinationDir, this order doesn't mix entries between
			// folders.
			for (int i = 0 ; i < dirs.Length ; i ++)
			{
				string dirname = new DirectoryInfo(dirs[i]).Name;
                dirname = Path.Combine(PathPrefix, dirname);
				cabDdf += ScanCabDirs ( dirs[i], Depth, MaxDepth, dirname) ;
			}
			
			return cabDdf ;
		}

		/// <summary>
		/// Returns the Base64 text of the UTF-8 bytes of data: "abc" gives bytes 61 62 63 and then
		/// "YWJj". Any failure, including null data, is rethrown as a plain Exception whose message
		/// is "Error in base64Encode" followed directly by the original message.
		/// </summary>
		public static string Base64Encode(string data)

		{
			try
			{
			//Convert the input to a byte array
			byte[] byteArray = new byte[data.Length];
			byteArray = System.Text.Encoding.UTF8.GetBytes(data);
			//Convert the byte array to a Base 64 string
			return Convert.ToBase64String(byteArray);
			}

			catch(Exception exp)
		
			{
				throw new Exception("Error in base64Encode" + exp.Message);
		
			}

		}
    }
}
