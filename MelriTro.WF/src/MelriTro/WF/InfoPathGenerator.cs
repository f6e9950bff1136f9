/*
 * Builds or updates an InfoPath form template (.xsn) from the element tree in an
 * InfoPathGeneratorConfig. Generate prepares a working folder in one of three ways: from five
 * resource files when the target file does not exist, from the existing file via InfoPathHelper,
 * or, in solution mode, from the caller's forms directory. It then fills date placeholders and
 * runs a chain of visitors over config.Root against the manifest, schema, sample data and template
 * files. All visitors share one context object and the date and namespace fields, which Generate
 * sets before any Process step reads them. Outside solution mode the folder is packed with
 * MAKECAB.EXE, and the result replaces the target file.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;

using MelriTro.SharedInfra.Services;


namespace MelriTro.WF
{
	public class InfoPathGenerator
	{
		private InfoPathGeneratorConfig config;
		/// <summary>
		/// One context is shared by every visitor pass in Generate, so state a pass leaves in it is
		/// seen by the next. ReuseElements comes from the constructor's theUseExisting flag.
		/// </summary>
		private InfoPathElementVisitorContext context = new InfoPathElementVisitorContext();

		/// <summary>
		/// Current UTC time as year-month-dayThour-minute-second with hyphens in the time part,
		/// while the colon field below uses colons. Both are set only when a new template is built
		/// outside solution mode, and they replace the {Hyphen-Date} and {Colon-Date} placeholders.
		/// </summary>
		private String nowHyphenString;
		private String nowColonString;
		/// <summary>
		/// Namespace bound to the my prefix. For a new template it is built from the colon
		/// timestamp; otherwise it is read from the xmlns:my attribute of the manifest's root
		/// element.
		/// </summary>
		private String myNamespace;
		/// <summary>
		/// Set by Generate to fresh GUID-named folders under the system temp path; Generate's
		/// finally block deletes both.
		/// </summary>
		private String optionsDirectory;
		private String expansionDirectory;
		private IFormFieldSource formFieldSource;

		public InfoPathGenerator(InfoPathGeneratorConfig theConfig, IFormFieldSource theFormFieldSource, bool theUseExisting)
		{
			config = theConfig;
			formFieldSource = theFormFieldSource;
			context.ReuseElements = theUseExisting;
		}

		private Boolean ValidateGroups(ArrayList theGroups)
		{
			return true;
		}

		/// <summary>
		/// Only a newly copied manifest carries placeholders. {Path} is replaced with the target
		/// .xsn path along with both timestamps, and an existing manifest is left as is.
		/// </summary>
		private void ProcessManifest(String theExpansionDirectory, bool isNew)
		{
			if (isNew)
			{
				String manifestFileName = Path.Combine(theExpansionDirectory, "manifest.xsf");
				String content = File.ReadAllText(manifestFileName);
				content = content.Replace("{Colon-Date}", nowColonString);
				content = content.Replace("{Hyphen-Date}", nowHyphenString);
				content = content.Replace("{Path}", config.XsnFileName);
				File.WriteAllText(manifestFileName, content);
			}
		}

		/// <summary>
		/// Substitution and write-back happen only when the colon placeholder is present. The first
		/// load in Generate therefore clears the placeholders on disk, and ProcessSchema's reload
		/// finds none.
		/// </summary>
		private XmlDocument GetSchema(String theExpansionDirectory)
		{
			XmlDocument theDoc = new XmlDocument();
			String schemaFileName = Path.Combine(theExpansionDirectory, "myschema.xsd");
			String content = File.ReadAllText(schemaFileName);
			if (content.IndexOf("{Colon-Date}") != -1)
			{
				content = content.Replace("{Colon-Date}", nowColonString);
				content = content.Replace("{Hyphen-Date}", nowHyphenString);
				File.WriteAllText(schemaFileName, content);
			}
			theDoc.LoadXml(content);
			return theDoc;
		}

		/// <summary>
		/// Loads a fresh copy of the schema file rather than the one Generate gave the
		/// name-adjustment visitor. The schema visitor edits that copy, and then myschema.xsd is
		/// overwritten with the result.
		/// </summary>
		private void ProcessSchema(String theExpansionDirectory, bool isNew)
		{
			XmlDocument schema = GetSchema(theExpansionDirectory);

			IInfoPathElementVisitor visitor = new InfoPathElementVisitorSchemaImpl(schema);
			config.Root.Visit(context, visitor);

			String schemaFileName = Path.Combine(theExpansionDirectory, "myschema.xsd");
			File.WriteAllText(schemaFileName, Utils.GetString(schema, true));
		}

		/// <summary>
		/// Same placeholder handling as GetSchema: sampledata.xml is rewritten only while it still
		/// contains the colon placeholder.
		/// </summary>
		private XmlDocument GetSample(String theExpansionDirectory)
		{
			XmlDocument theDoc = new XmlDocument();
			String sampleFileName = Path.Combine(theExpansionDirectory, "sampledata.xml");
			String content = File.ReadAllText(sampleFileName);
			if (content.IndexOf("{Colon-Date}") != -1)
			{
				content = content.Replace("{Colon-Date}", nowColonString);
				content = content.Replace("{Hyphen-Date}", nowHyphenString);
				File.WriteAllText(sampleFileName, content);
			}
			theDoc.LoadXml(content);
			return theDoc;
		}

		/// <summary>
		/// Reloads the sample file, lets the sample visitor edit it with the my namespace, and
		/// overwrites sampledata.xml with the result.
		/// </summary>
		private void ProcessSample(String theExpansionDirectory, bool isNew)
		{
			XmlDocument sample = GetSample(theExpansionDirectory);
			IInfoPathElementVisitor visitor = new InfoPathElementVisitorSampleImpl(sample, myNamespace);
			config.Root.Visit(context, visitor);
			String sampleFileName = Path.Combine(theExpansionDirectory, "sampledata.xml");
			File.WriteAllText(sampleFileName, Utils.GetString(sample, true));
			
		}

		/// <summary>
		/// Unlike the schema and sample, the template's placeholders are replaced only when isNew
		/// is true, not by searching the text. The file is then loaded with XmlDocument.Load,
		/// edited by the template visitor and written back.
		/// </summary>
		private void ProcessTemplate(String theExpansionDirectory, bool isNew)
		{
			String templateFileName = Path.Combine(theExpansionDirectory, "template.xml");
			if (isNew)
			{
				String content = File.ReadAllText(templateFileName);
				content = content.Replace("{Colon-Date}", nowColonString);
				content = content.Replace("{Hyphen-Date}", nowHyphenString);
				File.WriteAllText(templateFileName, content);
			}

			XmlDocument template = new XmlDocument();
			template.Load(templateFileName);

			IInfoPathElementVisitor visitor = new InfoPathElementVisitorTemplateImpl(template, myNamespace);
			config.Root.Visit(context, visitor);

			File.WriteAllText(templateFileName, Utils.GetString(template, true));
		}

		/// <summary>
		/// No visitor edits the view; only a new copy gets its timestamps filled. Generate calls
		/// this only outside solution mode.
		/// </summary>
		private void ProcessView(String theExpansionDirectory, bool isNew)
		{
			if (isNew)
			{
				String viewFileName = Path.Combine(theExpansionDirectory, "view1.xsl");
				String content = File.ReadAllText(viewFileName);
				content = content.Replace("{Colon-Date}", nowColonString);
				content = content.Replace("{Hyphen-Date}", nowHyphenString);
				File.WriteAllText(viewFileName, content);
			}
		}

		/// <summary>
		/// Copies a file from the resource subfolder of the application base directory. File.Copy
		/// without overwrite throws if the target exists, but the target folder is freshly created.
		/// </summary>
		private void CopyResourceFile(String theExpansionDirectory, String theFilename)
		{
			File.Copy(Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resource"), theFilename), Path.Combine(theExpansionDirectory, theFilename));
		}

		/// <summary>
		/// Returns true when the work finished. A missing cabinet, a failed delete of the old file,
		/// or any exception leaves false, and the temp folders are removed in each case.
		/// </summary>
		public bool Generate(String pstrFormsDirectory, bool blnIsSolutionMode)
		{
			bool retVal = false;

			optionsDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			string makeCABDir = optionsDirectory;

			expansionDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			String xsnCacheDir = expansionDirectory;

			try
			{
				Directory.CreateDirectory(makeCABDir);
				Directory.CreateDirectory(xsnCacheDir);
				// isNew holds only when the target .xsn does not exist yet; solution mode forces
				// it to false below.
				bool isNew = !(File.Exists(config.XsnFileName));
				if (isNew && !blnIsSolutionMode)
				{
					// Each part below 10 gets a leading zero, so month 7 and minute 5 are written
					// as 07 and 05.
					DateTime today = DateTime.UtcNow;

					StringWriter writer = new StringWriter();
					writer.Write(today.Year);
					writer.Write("-");
					if (today.Month < 10)
						writer.Write("0");
					writer.Write(today.Month);
					writer.Write("-");
					if (today.Day < 10)
						writer.Write("0");
					writer.Write(today.Day);
					writer.Write("T");
					if (today.Hour < 10)
						writer.Write("0");
					writer.Write(today.Hour);
					writer.Write("-");
					if (today.Minute < 10)
						writer.Write("0");
					writer.Write(today.Minute);
					writer.Write("-");
					if (today.Second < 10)
						writer.Write("0");
					writer.Write(today.Second);
					writer.Close();
					nowHyphenString = writer.ToString();

					writer = new StringWriter();
					writer.Write(today.Year);
					writer.Write("-");
					if (today.Month < 10)
						writer.Write("0");
					writer.Write(today.Month);
					writer.Write("-");
					if (today.Day < 10)
						writer.Write("0");
					writer.Write(today.Day);
					writer.Write("T");
					if (today.Hour < 10)
						writer.Write("0");
					writer.Write(today.Hour);
					writer.Write(":");
					if (today.Minute < 10)
						writer.Write("0");
					writer.Write(today.Minute);
					writer.Write(":");
					if (today.Second < 10)
						writer.Write("0");
					writer.Write(today.Second);
					writer.Close();
					nowColonString = writer.ToString();

					// A new template gets a namespace unique to its creation second, made by
					// appending the colon timestamp to a fixed prefix.
					myNamespace = "http://schemas.microsoft.com/office/infopath/2003/myXSD/" + nowColonString;

					CopyResourceFile(xsnCacheDir, "manifest.xsf");
					CopyResourceFile(xsnCacheDir, "myschema.xsd");
					CopyResourceFile(xsnCacheDir, "sampledata.xml");
					CopyResourceFile(xsnCacheDir, "template.xml");
					CopyResourceFile(xsnCacheDir, "view1.xsl");
				}
				else
				{
					if (!blnIsSolutionMode)
					{
						InfoPathHelper helper = new InfoPathHelper(config.XsnFileName, xsnCacheDir);
						helper.extract();
					}
					else
					{
						// Solution mode edits the caller's forms directory in place and treats it
						// as existing, so manifest and template placeholders are not replaced.
						isNew = false;
						xsnCacheDir = pstrFormsDirectory;
					}

					XmlDocument doc = new XmlDocument();
					doc.Load(Path.Combine(xsnCacheDir, "manifest.xsf"));

					XmlNode node = doc.DocumentElement;
					// Takes the first xmlns:my attribute on the root element; if there is none,
					// myNamespace keeps its prior value.
					foreach (XmlAttribute oneAtt in node.Attributes)
					{
						if (oneAtt.Name == "xmlns:my")
						{
							myNamespace = oneAtt.Value;
							break;
						}
					}
				}

				// These loads fill date placeholders on disk. The documents themselves are
				// separate from the ones the later Process steps reload.
				XmlDocument schema = GetSchema(xsnCacheDir);
				XmlDocument sample = GetSample(xsnCacheDir);

				// The name-adjustment pass runs first, over the same tree and shared context that
				// the Process steps visit afterwards.
				IInfoPathElementVisitor visitor = new InfoPathElementVisitorNameAdjustmentImpl(schema, sample, myNamespace);
				config.Root.Visit(context, visitor);

				ProcessManifest(xsnCacheDir, isNew);
				ProcessSchema(xsnCacheDir, isNew);
				ProcessSample(xsnCacheDir, isNew);
				ProcessTemplate(xsnCacheDir, isNew);

				if (!blnIsSolutionMode)
				{
					ProcessView(xsnCacheDir, isNew);
					string ddfFile = Utils.MakeDDFFile(makeCABDir, xsnCacheDir, Path.GetFileName(config.XsnFileName));

					// MAKECAB.EXE runs with no window and makeCABDir as its working folder. The
					// exit code is not read; success is judged only by whether the output file
					// exists.
					System.Diagnostics.Process process = new System.Diagnostics.Process();
					process.StartInfo = new System.Diagnostics.ProcessStartInfo("MAKECAB.EXE", "/F \"" + ddfFile + "\"");
					process.StartInfo.CreateNoWindow = true;
					process.StartInfo.UseShellExecute = false;
					process.StartInfo.WorkingDirectory = makeCABDir;
					process.Start();
					process.WaitForExit();

					// Without the new cabinet, the old .xsn is kept and false is returned.
					if (!File.Exists(Path.Combine(makeCABDir, Path.GetFileName(config.XsnFileName))))
					{
						return retVal;
					}

					try
					{
						// The old file is deleted first because File.Move does not overwrite. A
						// failed delete returns false and leaves the old file in place.
						if (File.Exists(config.XsnFileName))
						{
							File.Delete(config.XsnFileName);
						}
					}
					catch (Exception)
					{
						return retVal;
					}

					string xsn = Path.Combine(makeCABDir, Path.GetFileName(config.XsnFileName));
					// The cabinet was confirmed to exist before the old file was deleted.
					if (File.Exists(xsn))
					{
						File.Move(xsn, config.XsnFileName);
					}
				}
				else
				{
					// Points xsnCacheDir back at the temp directory; the finally block removes
					// only the temp directories, never the caller's forms directory.
					xsnCacheDir = expansionDirectory;
				}
				retVal = true;
			}
			catch (Exception)
			{
			}
			finally
			{
				// Both GUID folders are removed whether or not generation succeeded.
				if (Directory.Exists(makeCABDir))
					Directory.Delete(makeCABDir, true);
				if (Directory.Exists(expansionDirectory))
					Directory.Delete(expansionDirectory, true);
			}
			return retVal;
		}
	}
}
