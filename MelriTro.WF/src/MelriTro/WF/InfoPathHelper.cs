/*
 * Unpacks an InfoPath template with extrac32, then reads its manifest.xsf and per-view XSL files
 * to list views, collect names from certain embedded objects, and reject templates that use
 * flagged features. Create goes the other way, writing a DDF through Utils.MakeDDFFile and packing
 * with MAKECAB. Every reader builds paths by concatenating onto expandDir, so extract (or a
 * constructor argument ending in a backslash) must set that folder before any reader is called.
 * Manifest and view files are reloaded on every call, and nothing besides the two fields is kept
 * between calls.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using MelriTro.SharedInfra.Services;

namespace MelriTro.WF
{
	public class InfoPathHelper
	{

		private string templateFile;
		/// <summary>
		/// Folder the template is unpacked into, used as a raw path prefix, so it must end with a
		/// backslash; null until extract supplies the default.
		/// </summary>
		private string expandDir;

		/// <summary>
		/// Leaves both fields null, so extract throws its "doesn't exist" exception because
		/// File.Exists returns false for a null path.
		/// </summary>
		public InfoPathHelper()
		{
		}

        public InfoPathHelper(string file)
        {
            templateFile = file;
            expandDir = null;
        }

        /// <summary>
        /// theExpansionDirectory is concatenated directly with file names, so pass it with a
        /// trailing backslash.
        /// </summary>
        public InfoPathHelper(string file, string theExpansionDirectory)
        {
            templateFile = file;
            expandDir = theExpansionDirectory;
        }

        /// <summary>
        /// Builds the DDF in theOptionsDirectory from expandDir and the template's file name, then
        /// runs MAKECAB there and blocks until it exits.
        /// </summary>
        public void Create(string theOptionsDirectory)
		{
			string ddfFileName = Utils.MakeDDFFile(theOptionsDirectory,this.expandDir, Path.GetFileName(templateFile));
			
			//call makecab
			//MAKECAB.EXE /F "aa.ddf"
			Process p = new Process();
			// The DDF path is quoted so a path containing spaces reaches MAKECAB as one argument.
			p.StartInfo = new ProcessStartInfo("MAKECAB.EXE", "/F \"" + ddfFileName + "\"");
			p.StartInfo.CreateNoWindow=true;
			// UseShellExecute must be false for CreateNoWindow to take effect.
			p.StartInfo.UseShellExecute=false;
			p.StartInfo.WorkingDirectory=theOptionsDirectory;
			p.Start();
			p.WaitForExit();	


		}

		/// <summary>
		/// Returns null until extract assigns the default, if the instance was built without a
		/// directory.
		/// </summary>
		public string ExpandDir
		{
			get
			{
				return expandDir;
			}
		}


		/// <summary>
		/// Unpacks the template into ExpandDir with extrac32, defaulting to a shared InfoTemp
		/// folder under the temp path when no directory was given. A missing template or an
		/// extraction tool that cannot start throws to the caller.
		/// </summary>
		public void extract()
		{
			string cmdParam = "";
			
			try
			{

			
				if (!File.Exists(templateFile))
				{
					throw new Exception("The InfoPath Form file(.xsn) doesn't exist");
				}

				if (expandDir == null)
				{
					string tempPath = Path.GetTempPath();
					expandDir = tempPath+  "InfoTemp\\";
				}


				if (!Directory.Exists(expandDir))
				{
					Directory.CreateDirectory(expandDir);
				}


				// Only these two files are cleared before extracting, so after this call a present
				// manifest.xsf or template.xml came from this extraction; other files left in the
				// folder are not removed.
				if (File.Exists(expandDir+"manifest.xsf"))
				{
					File.Delete(expandDir+"manifest.xsf");
				}

				if (File.Exists(expandDir+"template.xml"))
				{
					File.Delete(expandDir+"template.xml");
				}

				//extractor /Y /E /L "c:\TestExport" manifest.xsf           
				cmdParam = "/y /e /l " + " \"" + expandDir.TrimEnd('\\') + "\"" + "  \""+ templateFile  + "\"" ;
				// /y overwrites, /e extracts all files and /l sets the destination. The trailing
				// backslash is trimmed because a backslash just before the closing quote would
				// escape it, e.g. C:\Temp\InfoTemp\ becomes "C:\Temp\InfoTemp".
				Process p = Process.Start("extrac32",cmdParam);
				// Waits at most 60 seconds; on timeout execution continues silently and later
				// readers find files missing.
				p.WaitForExit(60000);


			}
			catch (Exception)
			{
				// Rethrows unchanged, so callers see the original exception and stack trace.
				throw;
			}
			
		}

		/// <summary>
		/// Gives the transform file name of each view, in manifest order, relative to ExpandDir.
		/// </summary>
		public string[] Views
		{
			get
			{
				XmlDocument xmlDoc;
				XmlNamespaceManager xmlNS;
				ArrayList viewFileList = new ArrayList();
				string file = expandDir+"manifest.xsf";
				if (!File.Exists(file))
				{
					throw new Exception("The definition file(manifest.xsf) doesn't exist, please extract InfoPath form(.xsn) before call this method");
				}
				
				xmlDoc = new XmlDocument();
				xmlDoc.Load(file);
				xmlNS = LoadXmlNamespace(xmlDoc);
				return getViewFiles(xmlDoc,xmlNS);
			}
		}


		/// <summary>
		/// Gives one "name,transform" string per view, e.g. "View 1,view1.xsl"; a comma inside a
		/// view name makes the first comma an unsafe split point.
		/// </summary>
		public string[] NamedViews
		{
			get
			{
				XmlDocument xmlDoc;
				XmlNamespaceManager xmlNS;
				ArrayList viewFileList = new ArrayList();
				string file = expandDir+"manifest.xsf";
				if (!File.Exists(file))
				{
					throw new Exception("The definition file(manifest.xsf) doesn't exist, please extract InfoPath form(.xsn) before call this method");
				}
				
				xmlDoc = new XmlDocument();
				xmlDoc.Load(file);
				xmlNS = LoadXmlNamespace(xmlDoc);

                return getViewNamesAndFiles(xmlDoc, xmlNS);
			}
		}

		/// <summary>
		/// Gathers one message per finding and throws a single Exception listing them all, so a
		/// clean template returns normally. A message can appear several times, once per offending
		/// rule action, event handler or view.
		/// </summary>
		public void checkUnsupportedFeatures()
		{

			XmlDocument xmlDoc;
			XmlNodeList nodeList;
			XmlNode node;
			XmlNamespaceManager xmlNS;
			ArrayList supportFiles = new ArrayList();
			string file = expandDir+"manifest.xsf";

			if (!File.Exists(file))
			{
				throw new Exception("The definition file(manifest.xsf) doesn't exist, please extract InfoPath form(.xsn) before call this method");
			}
				
			xmlDoc = new XmlDocument();
			xmlDoc.Load(file);
			xmlNS = LoadXmlNamespace(xmlDoc);

			//Template contains custom validations
			node = xmlDoc.SelectSingleNode("//xsf:customValidation",xmlNS);
			// An empty customValidation element is not flagged; only one with children is.
			if (node!=null)
			{
				if (node.ChildNodes.Count > 0)
				{
					supportFiles.Add("Template contains custom validations");
				}
			}

			//Template contains rules
			nodeList = xmlDoc.SelectNodes("//xsf:rule",xmlNS);
			foreach(XmlNode xmlNode in nodeList)
			{
				foreach(XmlNode subNode in xmlNode.ChildNodes)
				{
                    if (subNode.NodeType == XmlNodeType.Element)
                    {
                        // Rules made only of assignment actions pass; any other element child adds
                        // a message.
                        if (subNode.Name != "xsf:assignmentAction")
                        {
                            supportFiles.Add("Template contains rules");
                        }
                    }
				}
			}

			//Template contains Event Handler
			nodeList = xmlDoc.SelectNodes("//xsf:domEventHandler",xmlNS);
			foreach(XmlNode xmlNode in nodeList)
			{
				XmlNodeList subNodeList = xmlNode.SelectNodes("./xsf:ruleSetAction",xmlNS);
				// A handler is flagged when it has any child node besides ruleSetAction elements,
				// comment nodes included.
				if (subNodeList.Count != xmlNode.ChildNodes.Count)
				{
					supportFiles.Add("Template contains Event Handler");
				}
			}

			//Template contains Master Table
			string[] viewfiles = getViewFiles(xmlDoc,xmlNS);
			foreach(string theViewFile in viewfiles)
			{
				if (xdMasterFound(theViewFile))
				{
					supportFiles.Add("Template contains MasterDetail control");
				}
			}

			//Template contains button
			foreach(string theViewFile in viewfiles)
			{
				if (buttonFound(theViewFile))
				{
					supportFiles.Add("Template contains Button control");
				}
			}
                        
			//Template contains expression
			foreach(string theViewFile in viewfiles)
			{
				if (xdExpressionBox(theViewFile))
				{
					supportFiles.Add("Template contains ExpressionBox control");
				}
			}

			if (supportFiles.Count > 0)
			{
				string ErrorMessage = "";
				foreach(string s  in supportFiles)
				{                                        
					// Each entry is prefixed "- " and ended by "\n\r", line feed before carriage
					// return.
					ErrorMessage =  ErrorMessage + "- " + s + "\n\r";
				}
				throw new Exception(ErrorMessage);
			}

		}

		/// <summary>
		/// Loads one view file relative to expandDir; the XPath has no prefix, so only input
		/// elements in no namespace match.
		/// </summary>
		private bool buttonFound(string view)
		{
			XmlDocument xmlDoc;
			XmlNodeList buttonNodes;
			XmlNamespaceManager xmlNS;
			string viewFile = expandDir + view;
			if (!File.Exists(viewFile))
			{
				throw new Exception("The definition file(manifest.xsf) doesn't exist, please extract InfoPath form(.xsn) before call this method");
			}
				
			xmlDoc = new XmlDocument();
			xmlDoc.Load(viewFile);
			xmlNS = LoadXmlNamespace(xmlDoc);

			buttonNodes = xmlDoc.SelectNodes("//input[@type='button']",xmlNS);
			if (buttonNodes.Count > 0)
				return true;
			return false;
		}

		private string[] getViewFiles(XmlDocument theXmlDocument,XmlNamespaceManager theXmlNamespaceManager)
		{
			string[] viewfiles = new string[0];

			//Find All Views
			XmlNode root = theXmlDocument.SelectSingleNode("//xsf:views",theXmlNamespaceManager);
			int totalView = 0;
			foreach(XmlNode node in root.ChildNodes)
			{
                if (node.NodeType == XmlNodeType.Element) 
				{
					totalView++;
				}
			}

			viewfiles = new string[totalView];
			int j=0;
			foreach(XmlNode node in root.ChildNodes)
			{
                if (node.NodeType == XmlNodeType.Element) 
				{
					viewfiles[j] = node.Attributes["name"].Value;
                    XmlNode mainpaneNode = node.SelectSingleNode("xsf:mainpane/@transform", theXmlNamespaceManager);
					viewfiles[j] =  mainpaneNode.Value;
					j++;
				}
			}

			return viewfiles;

		}
        /// <summary>
        /// Same two-pass walk as getViewFiles, but each entry joins the view's name attribute and
        /// its transform with a comma.
        /// </summary>
        private string[] getViewNamesAndFiles(XmlDocument theXmlDocument, XmlNamespaceManager theXmlNamespaceManager)
        {
            string[] viewfiles = new string[0];

            //Find All Views
            XmlNode root = theXmlDocument.SelectSingleNode("//xsf:views", theXmlNamespaceManager);
            int totalView = 0;
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    totalView++;
                }
            }

            viewfiles = new string[totalView];
            int j = 0;
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    viewfiles[j] = node.Attributes["name"].Value;
                    XmlNode mainpaneNode = node.SelectSingleNode("xsf:mainpane/@transform", theXmlNamespaceManager);
                    viewfiles[j] = viewfiles[j] + "," + mainpaneNode.Value;
                    j++;
                }
            }

            return viewfiles;

        }

        /// <summary>
        /// Deletes the expansion folder recursively; any error, including a null expandDir, is
        /// ignored.
        /// </summary>
        public void DeleteDirectory()
		{
			try
			{
				Directory.Delete(expandDir,true);
			}
				
			catch(Exception)
			{}
		}

		/// <summary>
		/// True when any table's class attribute contains "xdMaster" as a substring; tables without
		/// a class are skipped.
		/// </summary>
		private bool xdMasterFound(string view)
		{
			XmlDocument xmlDoc;
			XmlNodeList nodes;
			XmlNamespaceManager xmlNS;
			string viewFile = expandDir + view;
			if (!File.Exists(viewFile))
			{
				throw new Exception("The definition file(manifest.xsf) doesn't exist, please extract InfoPath form(.xsn) before call this method");
			}
				
			xmlDoc = new XmlDocument();
			xmlDoc.Load(viewFile);
			xmlNS = LoadXmlNamespace(xmlDoc);
            
			//xdMaster 
			nodes = xmlDoc.SelectNodes("//table" , xmlNS);
			foreach(XmlNode node in nodes)
			{
				if (node.Attributes["class"] == null)
				{
					continue;
				}
				string classAttValue = node.Attributes["class"].Value;
				if (classAttValue.IndexOf("xdMaster") >= 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True when any span's class attribute contains "xdExpressionBox" as a substring.
		/// </summary>
		private bool xdExpressionBox(string view)
		{
			XmlDocument xmlDoc;
			XmlNodeList nodes;
			XmlNamespaceManager xmlNS;
			string viewFile = expandDir + view;
			if (!File.Exists(viewFile))
			{
				throw new Exception("The definition file(manifest.xsf) doesn't exist, please extract InfoPath form(.xsn) before call this method");
			}
				
			xmlDoc = new XmlDocument();
			xmlDoc.Load(viewFile);
			xmlNS = LoadXmlNamespace(xmlDoc);
            
			nodes = xmlDoc.SelectNodes("//span" , xmlNS);
			foreach(XmlNode node in nodes)
			{
                if(node.Attributes["class"] != null)
                {
                    string classAttValue = node.Attributes["class"].Value;
                    if (classAttValue.IndexOf("xdExpressionBox") >= 0)
                    {
                        return true;
                    }
                }
			}
			return false;
		}
		/// <summary>
		/// Unions names from every view, using the Hashtable to drop duplicates; the result order
		/// follows Hashtable enumeration, not view order.
		/// </summary>
		public string[] getNameControls()
		{
			string[] nameControlList=new string[0];
			string file = expandDir+"manifest.xsf";
			if (!File.Exists(file))
			{
				throw new Exception("The definition file(manifest.xsf) doesn't exist, please extract InfoPath form(.xsn) before call this method");
			}
				
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(file);
			XmlNamespaceManager xmlNS = LoadXmlNamespace(xmlDoc);
			string[] viewFiles = getViewFiles(xmlDoc,xmlNS);

			Hashtable hashNames = new Hashtable();
			for (int i=0; i< viewFiles.Length; i++)
			{
				string[] theControlName = getNameControl(viewFiles[i]);
				for (int j=0; j<theControlName.Length; j++)
				{
					// The null check is needed because getNameControl can return arrays with
					// unfilled trailing slots.
					if (theControlName[j] != null && !hashNames.ContainsKey(theControlName[j]))
					{
						hashNames.Add(theControlName[j], theControlName[j]);
					}
				}
			}

			nameControlList = new string[hashNames.Count];
			int count=0;
			foreach(string nameControl in hashNames.Keys)
			{
				nameControlList[count++] = nameControl;
			}
			return nameControlList;
		}

		/// <summary>
		/// The array is sized by matching objects, but objects without a TemplateName param are
		/// skipped, e.g. three objects with one lacking the param give [a, b, null].
		/// </summary>
		private string[] getNameControl(string viewFile)
		{
			string[] nameControl = new string[0];
			string file = expandDir + viewFile;
			if (!File.Exists(file))
			{
				throw new Exception("The definition file(view.xsl) doesn't exist, please extract InfoPath form(.xsn) before call this method");
			}
				
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(file);
			XmlNamespaceManager xmlNS = LoadXmlNamespace(xmlDoc);
            
			XmlNodeList nodes = xmlDoc.SelectNodes("//object[@classid='clsid:e847430b-82cd-4881-b1c7-1bddcfd603f1']" , xmlNS);
			nameControl = new string[nodes.Count];
			int count=0;
			foreach(XmlNode node in nodes)
			{

				// XPath matching is case-sensitive, so only the upper-case NAME and VALUE
				// attributes are found; a matching param without VALUE causes a
				// NullReferenceException.
				XmlNode paramNode = node.SelectSingleNode("param[@NAME='TemplateName']",xmlNS);
				if (paramNode==null)
				{
					continue;
				}
				string name = paramNode.Attributes["VALUE"].Value;
				if (name != null)
				{
					nameControl[count++] = name;
				}
			}
			return nameControl;
		}
        
		/// <summary>
		/// The xsf prefix used by every query here must be registered by Utils.LoadXmlNamespace.
		/// </summary>
		private XmlNamespaceManager  LoadXmlNamespace(XmlDocument xmlDoc)
		{
		    return Utils.LoadXmlNamespace(xmlDoc);
		}
	}
}
