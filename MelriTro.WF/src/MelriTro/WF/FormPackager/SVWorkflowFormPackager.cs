/*
 * Turns form XML into one MHTML file. The form is rendered through an XSL stylesheet, history and
 * process markup are grafted into named span containers, and the page can be made read-only.
 * Attachment-review handlers and xd: schema attributes are then stripped and long lines split, and
 * the HTML plus image files are packed as parts of a multipart/related MIME message written to a
 * .mht file. FormPackagerConversionImpl reuses this packager with another default extension and
 * can rename a finished .mht file to it after rewriting generic image content types. Steps hand
 * each other serialized strings, so markup is reparsed with XmlDocument at each stage.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using System.Net;
using System.Text;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;
using MelriTro.WF.Form;
using MelriTro.WF.Properties;
using MelriTro.WF.Services;
using MelriTro.WF.Mime;
using XSLTransformationHelper = MelriTro.Workflow.Shared.Models.CommonInfra.XslTransformationHelper;

namespace MelriTro.WF.FormPackager
{
	/// <summary>
	/// Packager the factory returns for pdf, jpg and jpeg; it changes the extension reported by
	/// GetDefaultExt and inherits the packaging methods.
	/// </summary>
	internal class FormPackagerConversionImpl : FormPackagerDefaultImpl
	{
		public FormPackagerConversionImpl(string theType)
		{
			// Lowercased so GetDefaultExt yields "jpeg" for "JPEG"; a null type throws here.
			_defaultExt = theType.ToLower();
		}

		/// <summary>
		/// Patches the image part headers, then renames the packaged .mht file to the conversion
		/// extension and updates MainFile on the same results object it returns. For
		/// "C:\out\ab12.mht" with type pdf the target is "C:\out\ab12.pdf". A path with no dot
		/// makes LastIndexOf return -1 and Substring throw, and File.Move throws if the target
		/// already exists.
		/// </summary>
		private FormPackagerResults ConvertFromMht(FormPackagerResults theFormPackagerResults)
		{
			string strMhtFile = theFormPackagerResults.MainFile;
			string strTargetFile = strMhtFile.Substring(0, strMhtFile.LastIndexOf(".")) + "." + GetDefaultExt();
			HackImagesContentType(strMhtFile);
			File.Move(strMhtFile, strTargetFile);
			theFormPackagerResults.MainFile = strTargetFile;
			return theFormPackagerResults;
		}

		/// <summary>
		/// Replaces each MIME header declaring application/octet-stream with a name parameter by
		/// image/ plus the text after the base name. For application/octet-stream;CRLF TAB
		/// name="logo1.png" the whole match, name line included, becomes "image/png". Exceptions
		/// from the replace or the write are swallowed; a failure while reading the file is not
		/// caught.
		/// </summary>
		private void HackImagesContentType(string strFile)
		{
			string strPattern = "application/octet-stream;\\r\\n\\tname=\"[a-zA-Z0-9]+.(.*)\"";
			string strMhtContent = SVCoreUtility.ReadFile(strFile);
			try
			{
				strMhtContent = Regex.Replace(strMhtContent, strPattern, new MatchEvaluator(ReplaceFileExt));
				FileStream strFs = new FileStream(strFile, System.IO.FileMode.Create);
				// ASCIIEncoding gives one byte per character, so the string length equals the byte
				// count written.
				strFs.Write(new System.Text.ASCIIEncoding().GetBytes(strMhtContent), 0, strMhtContent.Length);
				strFs.Close();
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Group 1 runs from after the base name and its separator to the last quote on that line,
		/// because .* is greedy and does not cross a newline.
		/// </summary>
		private string ReplaceFileExt(Match m)
		{
			return "image/" + m.Groups[1].ToString();
		}
	}


	/// <summary>
	/// Pairs serialized markup with a list of file paths meant to be packed alongside it.
	/// </summary>
	class ReferencedItemInfo
	{
		public ReferencedItemInfo()
		{
		}
		public String xml;
		public ArrayList filenames;
	}


	public class FormPackagerDefaultImpl : IFormPackager
	{

		/// <summary>
		/// Extension returned by GetDefaultExt; subclasses replace it in their constructor.
		/// </summary>
		protected string _defaultExt = "mht";


		/// <summary>
		/// Tries three credential setups in turn: the given user, then the process default
		/// credentials, then a cache offering Basic and Negotiate for this URL with the given user.
		/// Returns the first response obtained, or null once all three fail; every exception along
		/// the way is discarded and disposing the response is left to the caller.
		/// </summary>
		private static HttpWebResponse GetWebResponse(string theUrl, string theUserName, string thePassword, string theDomain)
		{
			HttpWebResponse response = null;
			try
			{
				HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(theUrl);
				req.Credentials = new NetworkCredential(theUserName, thePassword, theDomain);
				HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
				response = resp;
			}
			catch (Exception e0)
			{
				try
				{
					HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(theUrl);
					req.Credentials = CredentialCache.DefaultCredentials;
					HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
					response = resp;
				}
				catch (Exception e1)
				{
					try
					{
						HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(theUrl);
						CredentialCache crd = new CredentialCache();
						crd.Add(new Uri(theUrl), "Basic", new NetworkCredential(theUserName, thePassword, theDomain));
						crd.Add(new Uri(theUrl), "Negotiate", new NetworkCredential(theUserName, thePassword, theDomain));
						req.Credentials = crd;
						HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
						response = resp;
					}
					catch (Exception e2)
					{
						response = null;
					}
				}
			}
			return response;
		}

		/// <summary>
		/// Renders an attachment list inside each span whose id starts with svattachmentcontainer_,
		/// by filling a stylesheet template per span and transforming theAttachmentXml with it.
		/// With no reference id nothing is parsed and an empty Attachments document is returned.
		/// Every Attachment element must carry Binding and Index, and every matching span a binding
		/// attribute, or reading .Value throws.
		/// </summary>
		private static ReferencedItemInfo GetAttachments(string theSource, string theAttachmentXml, string theReferenceId, string theTemporaryDirectory)
		{
			ReferencedItemInfo ri = null;

			if (theReferenceId != null && theReferenceId.Length > 0)
			{
				ArrayList items = new ArrayList();
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(theSource);
				string strTemplate = Resource.ZenteVexAttachmentControlNoUpload;
				string strBindings = "";
				XmlDocument docAttachments = new XmlDocument();
				docAttachments.LoadXml(theAttachmentXml);
				foreach (XmlNode attachment in docAttachments.SelectNodes("//Attachment"))
				{
					string binding = attachment.Attributes["Binding"].Value;
					string index = attachment.Attributes["Index"].Value;
					// Two attachments on one binding give "Files=0,Files=1,"; the trailing comma
					// leaves an empty last entry after Split, which is why the pair loop below
					// stops at Length - 1.
					strBindings = strBindings + binding + "=" + index + ",";
				}
				string[] bindings = strBindings.Split(new char[] { ',' });

				foreach (XmlNode span in doc.SelectNodes("//span"))
				{
					if (span.Attributes["id"] == null)
					{
						continue;
					}
					string key = span.Attributes["id"].Value;
					string prefix = "svattachmentcontainer_";
					if (!key.StartsWith(prefix))
					{
						continue;
					}
					// The id suffix, such as "3" for svattachmentcontainer_3, serves as the
					// container key and as the index when no binding pair matches.
					key = key.Substring(prefix.Length);
					string spanBinding = span.Attributes["binding"].Value;
					string spanIndex = key;
					// The first unused pair with the span's binding supplies the index and is
					// blanked, so a second span on the same binding takes the next pair: with
					// "Files=0,Files=1," the first span gets 0 and the second 1.
					for (int n = 0; n < bindings.Length - 1; n++)
					{
						string[] pair = bindings[n].Split(new char[] { '=' });
						if (pair[0] == spanBinding)
						{
							spanIndex = pair[1];
							bindings[n] = "";
							break;
						}
					}

					string xsl = strTemplate;
					xsl = xsl.Replace("$svbinding", spanBinding);
					xsl = xsl.Replace("$svindex", spanIndex);
					xsl = xsl.Replace("$attachmentcontainerkey", key);
					// The transform helper is given a stylesheet file name, so the filled template
					// goes through a temp file that is deleted right after the transform.
					string tempFile = Path.GetTempFileName();
					SVUtility.WriteFile(tempFile, xsl);
					string strAttachmentMarkup = XSLTransformationHelper.TransformToString(theAttachmentXml, tempFile);
					File.Delete(tempFile);

					XmlDocument docAttachmentMarkup = new XmlDocument();
					docAttachmentMarkup.LoadXml(strAttachmentMarkup);
					XmlNodeList links = docAttachmentMarkup.SelectNodes("//a");
					foreach (XmlNode link in links)
					{
						string fileName = link.InnerText;
						if (fileName == null || fileName.Length == 0)
						{
							continue;
						}
						// Only the final path segment reaches href: link text "sub\report.pdf"
						// becomes "report.pdf". Each link must already have an href attribute.
						tempFile = Path.Combine(theTemporaryDirectory, fileName);
						FileInfo fi = new FileInfo(tempFile);
						link.Attributes["href"].Value = fi.Name;
					}
					XmlNode imported = doc.ImportNode(docAttachmentMarkup.DocumentElement, true);
					span.AppendChild(imported);
				}

				ri = new ReferencedItemInfo();
				ri.xml = SVUtility.GetString(doc);
				// Empty tables, which serialize as a self-closing table element, are dropped from
				// the text.
				ri.xml = ri.xml.Replace("<table />", "");
				ri.filenames = items;
				return ri;
			}

			ri = new ReferencedItemInfo();
			ri.xml = "<?xml version=\"1.0\"?><Attachments></Attachments>";
			ri.filenames = new ArrayList();
			return ri;

		}

		/// <summary>
		/// Every img must carry a src attribute, or reading its value throws; the document is then
		/// reserialized through SVUtility.GetString.
		/// </summary>
		private static ReferencedItemInfo GetImages(string theSource, bool theEmbeddImagesInline)
		{
			ArrayList items = new ArrayList();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(theSource);

			XmlNamespaceManager ns = SVUtility.LoadXmlNamespace(doc);
			XmlNodeList nl = doc.SelectNodes("//img");
			foreach (XmlNode n in nl)
			{
				string src = n.Attributes["src"].Value;
				string strSrc = src;
				if (!theEmbeddImagesInline)
				{
					n.Attributes["src"].Value = strSrc;
				}
			}

			ReferencedItemInfo ri = new ReferencedItemInfo();
			ri.filenames = items;
			ri.xml = SVUtility.GetString(doc);
			return ri;
		}

		/// <summary>
		/// Rewrites rendered form markup so nothing can be edited or expanded: text inputs get
		/// readonly, contentEditable is removed, selects become readonly text boxes, item-insert
		/// links and row controller hover handlers go, and date pickers are flattened to readonly
		/// inputs. Non-breaking spaces in the serialized result are written as the &amp;nbsp;
		/// entity.
		/// </summary>
		private string TransformToReadOnly(string theSource)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(theSource);
			XmlNamespaceManager ns = SVUtility.LoadXmlNamespace(doc);

			XmlNodeList nl = doc.SelectNodes("//input[@type='text']");
			foreach (XmlNode node in nl)
			{
				XmlAttribute attr = doc.CreateAttribute("readonly");
				attr.Value = "readonly";
				node.Attributes.Append(attr);
			}

			// Only the exact value 'true' matches; any other spelling of the value keeps the
			// attribute.
			nl = doc.SelectNodes("//*[@contentEditable='true']", ns);
			foreach (XmlNode node in nl)
			{
				if (node.Attributes != null)
				{
					XmlAttribute attr = node.Attributes["contentEditable"];
					if (attr != null)
					{
						node.Attributes.Remove(attr);
					}
				}
			}

			/// Replace drop down with textbox
			nl = doc.SelectNodes("//select", ns);
			// Each select becomes a readonly text input carrying the select's own value attribute,
			// or empty text when that attribute is absent.
			foreach (XmlNode node in nl)
			{
				string val = "";
				if (node.Attributes["value"] != null && node.Attributes["value"].Value != null)
				{
					val = node.Attributes["value"].Value;
				}

				XmlNode input = doc.CreateElement("input");
				XmlAttribute attr = doc.CreateAttribute("value");
				attr.Value = val;
				input.Attributes.Append(attr);

				attr = doc.CreateAttribute("type");
				attr.Value = "text";
				input.Attributes.Append(attr);

				attr = doc.CreateAttribute("readonly");
				attr.Value = "readonly";
				input.Attributes.Append(attr);

				node.ParentNode.ReplaceChild(input, node);
			}

			// The onclick value must equal this string exactly, including the javascript: prefix
			// and trailing semicolon.
			nl = doc.SelectNodes("//a[@onclick='javascript:SVFormHandleInsertItem(this);']", ns);
			foreach (XmlNode node in nl)
			{
				node.ParentNode.RemoveChild(node);
			}

			nl = doc.SelectNodes("//tr", ns);
			foreach (XmlNode node in nl)
			{
				XmlAttribute attr = node.Attributes["onmouseover"];
				if (attr != null && attr.Value != null)
				{
					// Only hover handlers mentioning the controller show and hide functions are
					// removed; other mouse handlers on the row stay.
					if (attr.Value.IndexOf("SVFormShowController") != -1)
					{
						node.Attributes.Remove(attr);
					}
				}

				attr = node.Attributes["onmouseout"];
				if (attr != null && attr.Value != null)
				{
					if (attr.Value.IndexOf("SVFormHideController") != -1)
					{
						node.Attributes.Remove(attr);
					}
				}
			}

			/// Persist datapicker value
			nl = doc.SelectNodes("//div[@xd:xctname='DTPicker']", ns);
			// The xd prefix is resolved through ns, and every picker div needs a first child, or
			// child.Name throws below.
			foreach (XmlNode node in nl)
			{
				XmlNode child = node.FirstChild;
				if (child.Name.ToLower() == "input")
				{
					// change type to text inorder to display value and hide controller
					if (child.Attributes != null)
					{
						if (child.Attributes["type"] != null)
						{
							child.Attributes["type"].Value = "text";
						}
						if (child.Attributes["class"] != null)
						{
							if (child.Attributes["class"].Value.StartsWith("xdDTText") || child.Attributes["class"].Value.StartsWith("xdTextBox"))
							{
								child.Attributes["class"].Value = "xdTextBox";
							}
						}
						if (child.Attributes["style"] == null)
						{
							XmlAttribute attrStyle = doc.CreateAttribute("style");
							attrStyle.Value = "WIDTH: 100%";
							child.Attributes.Append(attrStyle);
						}
						else
						{
							child.Attributes["style"].Value = "WIDTH: 100%";
						}
						XmlAttribute attr = doc.CreateAttribute("readonly");
						child.Attributes.Append(attr);
						attr.Value = "readonly";

					}

					// remove input and move it out of and outside parent
					child.ParentNode.RemoveChild(child);
					// The input is placed right after the picker div and the div is removed,
					// taking the rest of its content with it.
					node.ParentNode.InsertAfter(child, node);
					node.ParentNode.RemoveChild(node);
				}
				// When the input was moved, its next siblings are what followed the picker div, so
				// an input and then a button directly after the div are removed; otherwise the
				// check runs on siblings inside the div.
				XmlNode nextSibling = child.NextSibling;
				if (nextSibling != null && nextSibling.Name.ToLower() == "input")
				{
					nextSibling.ParentNode.RemoveChild(nextSibling);
				}
				nextSibling = child.NextSibling;
				if (nextSibling != null && nextSibling.Name.ToLower() == "button")
				{
					nextSibling.ParentNode.RemoveChild(nextSibling);
				}


			}

			string strResults = SVUtility.GetString(doc);
			// XmlDocument writes non-breaking spaces as the raw U+00A0 character; they are turned
			// into entity text here.
			strResults = strResults.Replace("\u00A0", "&nbsp;");

			return strResults;
		}

		/// <summary>
		/// Returns the inclusive end index of a chunk within theStart..theEnd: the last '&gt;' in
		/// the range, else the last space, else theEnd itself. For a range 0..949 whose last '&gt;'
		/// sits at 930, the chunk is 0..930 and the next one starts at 931.
		/// </summary>
		int FindSplitPoint(string theMarkup, int theStart, int theEnd)
		{
			int orig = theEnd;

			while (theEnd >= theStart)
			{
				if (theMarkup[theEnd] == '>')
				{
					break;
				}
				--theEnd;
			}

			if (theEnd < theStart)
			{
				theEnd = orig;
				while (theEnd >= theStart)
				{
					if (theMarkup[theEnd] == ' ')
					{
						break;
					}
					--theEnd;
				}
			}
			if (theEnd < theStart)
			{
				theEnd = orig;
			}
			return theEnd;
		}

		/// <summary>
		/// Breaks markup into lines of at most 950 characters, inserting CRLF after each split
		/// point. For 2000 characters with split points at 930 and 1860 it writes 0..930, CRLF,
		/// 931..1860, CRLF, then the remaining 139 characters with no trailing CRLF. Empty input
		/// returns an empty string.
		/// </summary>
		string SplitLines(string theMarkup)
		{
			StringWriter writer = new StringWriter();
			const int maxAlloed = 950;
			int s = 0;
			int e = s + maxAlloed - 1;

			// The loop continues while a full window still ends before the last character; the
			// final window, however short, is written whole below.
			while (e < theMarkup.Length - 1)
			{
				int split = FindSplitPoint(theMarkup, s, e);
				writer.Write(theMarkup.Substring(s, split - s + 1));
				writer.Write("\r\n");
				s = split + 1;
				e = s + maxAlloed - 1;
			}
			if (e >= theMarkup.Length - 1)
			{
				writer.Write(theMarkup.Substring(s, theMarkup.Length - s));
			}
			writer.Close();
			return writer.ToString();
		}

		private FormPackagerResults InternalCreateMhtFromImage(string theReferenceId, string theImageFile, string[] attachedFiles)
		{
			FileInfo fi = new FileInfo(theImageFile);
			ArrayList moreFiles = new ArrayList();

			string markup = "<html><body><img src=\"" + fi.Name + "\" />";
			if (attachedFiles.Length != 0)
			{
				markup = markup + "<p>Attachments</p><li>";
				for (int n = 0, o = attachedFiles.Length; n < o; n++)
				{
					string fileName = System.IO.Path.GetFileName(attachedFiles[n]);
					markup = markup + "<ul><a href=\"" + fileName + "\">" + fileName + "</a></ul>";
					moreFiles.Add(attachedFiles[n]);
				}
				markup = markup + "</li>";
			}
			markup = markup + "</body></html>";


			return null;
		}

		/// <summary>
		/// Core pipeline: form XML through theXslFilename, history and process markup merged,
		/// images collected, an optional read-only pass, entity and handler cleanup, line
		/// splitting, xd: attribute removal, and finally packing as MHT.
		/// </summary>
		private FormPackagerResults InternalCreateMhtFromXml(string theFormXml, string theAttachmentXml, string theProcessXml, string theProcessXslFilename, string theXslFilename, string theReferenceId, Hashtable theHistoryMarkups, bool theAutoTransformToReadOnly, bool EmbeddImagesInline)
		{
			string strMarkup = XSLTransformationHelper.TransformToString(theFormXml, theXslFilename);
			if (theHistoryMarkups != null)
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(strMarkup);
				// Keys are span ids in the rendered form; a key with no matching span is skipped.
				foreach (string controlContainerKey in theHistoryMarkups.Keys)
				{
					XmlNode n = doc.SelectSingleNode("//span[@id='" + controlContainerKey + "']");
					if (n != null)
					{
						string markup = (string)theHistoryMarkups[controlContainerKey];
						XmlDocument docDetail = new XmlDocument();
						// Wrapping in a span lets markup with several top-level nodes load as one
						// document. &nbsp; is not defined in XML, hence the numeric reference.
						markup = "<span>" + markup + "</span>";
						markup = markup.Replace("&nbsp;", "&#160;");
						docDetail.LoadXml(markup);
						XmlNode nDetails = doc.ImportNode(docDetail.DocumentElement, true);
						n.AppendChild(nDetails);
					}
				}
				strMarkup = SVUtility.GetString(doc);
			}
			// Process markup is added only when both the process XML and its stylesheet name are
			// non-empty, and only into a span with id svcontrolcontainer.
			if (theProcessXml != null && theProcessXml.Length > 0)
			{
				if (theProcessXslFilename != null && theProcessXslFilename.Length > 0)
				{
					string strProcessMarkup = XSLTransformationHelper.TransformToString(theProcessXml, theProcessXslFilename);
					XmlDocument docMarkup = new XmlDocument();
					docMarkup.LoadXml(strMarkup);
					XmlNode docMarkupControlContainerNode = docMarkup.SelectSingleNode("//span[@id='svcontrolcontainer']");
					if (docMarkupControlContainerNode != null)
					{
						XmlDocument docProcessMarkup = new XmlDocument();
						docProcessMarkup.LoadXml(strProcessMarkup);
						XmlNode nProcessMarkup = docProcessMarkup.DocumentElement;
						XmlNode nProcessMarkupImported = docMarkup.ImportNode(nProcessMarkup, true);
						docMarkupControlContainerNode.AppendChild(nProcessMarkupImported);
						XmlNode nStyle = docMarkup.CreateElement("style");
						// The style block for the sv- table and result classes is added only when
						// the page has a head; the process markup is appended either way.
						XmlNode nodeHead = docMarkup.SelectSingleNode("//head");
						if (nodeHead != null)
						{
							nodeHead.AppendChild(nStyle);
							nStyle.InnerText = @"
.sv-tableHeader{
	border: solid; 
	border-width: 1px; 
	border-color: #95B7F3; 
	background-color: #D3E4FD;
	height: 20px;	
}

.sv-tableHeaderText{
	margin-left: 10px;
	font: Arial;
	font-family: Arial, Verdana, Geneva, Helvetica, sans-serif;
	font-weight: bold;
	color: #074CAF;
	font-size: 12px;	
	text-decoration: none;
	font-style: normal;
	vertical-align:middle;
	line-height: 20px;
	text-align:center;
}

.sv-dataResultsTitle{
	text-align: right;
	margin-top: 3px;
	margin-bottom: 3px;
	margin-right: 8px;	
	padding-right: 4px;
	font-family: Arial, Helvetica, sans-serif;
	font-weight: bold;
	color: #3A5469;
	font-size: 12px;	
	text-decoration: none;
	line-height: 20px;
	border-bottom: solid; 
	border-width: 1px; 
	border-color: #EEEEEE;	
}

.sv-dataResultsText{
	text-align: left;
	margin-top: 3px;
	margin-bottom: 3px;
	margin-left: 8px;
	padding-left:4px;	
	font-family: arial;
	font-weight: normal;
	color: #57626B;
	font-size: 12px;	
	text-decoration: none;
	line-height: 20px;
	border-bottom: solid; 
	border-width: 1px; 
	border-color: #EEEEEE;	
}
";
						}
						strMarkup = SVUtility.GetString(docMarkup);
					}
				}
			}
			// The file list returned here becomes the image parts of the package.
			ReferencedItemInfo riImages = GetImages(strMarkup, EmbeddImagesInline);
			ArrayList attachedFiles = riImages.filenames;
			strMarkup = riImages.xml;
			if (theAutoTransformToReadOnly)
			{
				strMarkup = TransformToReadOnly(strMarkup);
			}
			// Entity text stored literally in nodes serializes escaped, as &amp;nbsp;; these
			// replacements turn it back into entity references, and empty comment elements are
			// dropped.
			strMarkup = strMarkup.Replace("&amp;nbsp;", "&nbsp;");
			strMarkup = strMarkup.Replace("&amp;#183;", "&#183;");
			strMarkup = strMarkup.Replace("\u00A0", "&nbsp;");
			strMarkup = strMarkup.Replace("<comment />", "");

			StringManipulator sm = new StringManipulator(strMarkup);
			// Removes each onclick attribute whose handler calls
			// SVFormInternalSetAttachmentReview: every pass finds the name, steps back to the
			// nearest preceding onclick, and deletes from there through the second quote after it,
			// so the whole attribute and value go. The loop ends once the name no longer occurs.
			while (sm.Find("SVFormInternalSetAttachmentReview", StringManipulator.FindType.CaseSensitive, StringManipulator.PositionType.PositionAtEnd).Position != -1)
			{
				if (sm.ReverseFind("onclick", StringManipulator.FindType.CaseInsensitive, StringManipulator.PositionType.PositionAtStart).Position != -1)
				{
					int anchor = sm.Position;
					if (sm.Find("\"", StringManipulator.FindType.CaseInsensitive, StringManipulator.PositionType.PositionAtEnd).Position != -1)
					{
						if (sm.Find("\"", StringManipulator.FindType.CaseInsensitive, StringManipulator.PositionType.PositionAtEnd).Position != -1)
						{
							int end = sm.Position;
							sm.Position = anchor;
							sm.Replace("", end - anchor);
						}
					}
				}
			}
			strMarkup = sm.Value;

			strMarkup = SplitLines(strMarkup);
			strMarkup = RemoveSchemaAttributes(strMarkup);
			// A meta content of plain text/html is given an explicit utf-8 charset, matching the
			// charset set on the HTML part.
			if (strMarkup.IndexOf("content=\"text/html\"") != -1)
			{
				strMarkup = strMarkup.Replace("content=\"text/html\"", "content=\"text/html;charset=utf-8\"");
			}

			// No temporary directory, title or separate attachments are passed; the collected
			// images are the only extra parts.
			return InternalCreateMhtFromHTML((string)null, strMarkup, (string)null, attachedFiles, new ArrayList());
		}

		/// <summary>
		/// Packs the HTML as the first part of a multipart/related MIME message, followed by one
		/// base64 part per image and then per attachment, each labelled in Content-Location with
		/// its bare file name so relative src and href values can resolve to it. Image files are
		/// deleted once read; attachment files stay and are returned in the results. The message is
		/// written to a new GUID-named .mht file under theTemporaryDirectory.
		/// </summary>
		private FormPackagerResults InternalCreateMhtFromHTML(string theTemporaryDirectory, string theResults, string theTitle, ArrayList theImages, ArrayList theAttachments)
		{
			MimeMessage msg = new MimeMessage();
			msg.SetDate();
			msg.Setversion();
			msg.SetFrom("WorkflowAdmin", (string)null);
			msg.SetTo("WorkflowAdmin", (string)null);
			string strSubject = theTitle;
			msg.SetSubject(strSubject, (string)null);

			msg.SetContentType("multipart/related");
			msg.SetBoundary((string)null);

			MimeBody part;
			part = msg.CreatePart();
			part.SetCharset("utf-8");
			part.SetText(theResults);
			part.SetContentType("text/html");

			for (int n = 0, o = theImages.Count; n < o; n++)
			{
				part = msg.CreatePart();
				part.SetTransferEncoding("base64");
				part.ReadFromFile((string)theImages[n]);
				part.SetFieldValue("Content-Location", new FileInfo((string)theImages[n]).Name, (string)null);
				System.IO.File.Delete((string)theImages[n]);
			}
			for (int n = 0, o = theAttachments.Count; n < o; n++)
			{
				part = msg.CreatePart();
				part.SetTransferEncoding("base64");
				part.ReadFromFile((string)theAttachments[n]);
				part.SetFieldValue("Content-Location", new FileInfo((string)theAttachments[n]).Name, (string)null);
			}
			StringBuilder strMht = new StringBuilder();
			msg.StoreBody(strMht);
			string tempFile = theTemporaryDirectory + "\\" + Guid.NewGuid().ToString() + ".mht";
			SVUtility.WriteFile(tempFile, strMht.ToString());
			return new FormPackagerResults(tempFile, theTemporaryDirectory, (string[])theAttachments.ToArray(typeof(string)));
		}

		protected FormPackagerResults CreateMhtFromXml(string theUrl, string theFormXml, string theAttachmentXml, string theProcessXml, string theProcessXslFilename, string theReferenceId, string theViewName, bool theAutoTransformToReadOnly, bool useDefaultView, bool theEmbeddImagesInline)
		{
			return null;
		}

		private FormPackagerResults InternalCreateHeadlessWrapper(string theUrl, string theReferenceId, string theViewName, bool theIncludeAttachments, bool theAutoTransformToReadOnly, bool useDefaultView, bool theEmbeddImagesInline)
		{
			/// Create image packager
			IFormPackager nip = FormPackagerFactory.GetInstance().GetFormPackager("hdl");

			/// Create package based on the list item wrapper
			FormPackagerResults frmResults = nip.CreatePackageFromListItem(theUrl, theReferenceId, theViewName, theIncludeAttachments, theAutoTransformToReadOnly, useDefaultView, theEmbeddImagesInline);

			// Only a non-empty MainFile counts as success; otherwise the outcome is traced, with
			// MainFile logged as the error message, and a generic Exception is thrown.
			if (frmResults != null && frmResults.MainFile != null && frmResults.MainFile.Length > 0)
			{
				string image = frmResults.MainFile;
				return InternalCreateMhtFromImage(theReferenceId, image, frmResults.Attachments);
			}
			else
			{
				if (frmResults == null)
				{
					System.Diagnostics.Trace.WriteLine("Call form packager HdlWrapper.aspx produce nothing.");
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("Form packager HdlWrapper.aspx produce nothing. \n Error message: " + frmResults.MainFile);
				}
				throw new Exception("Error creating form image!");
			}
		}

		/// <summary>
		/// Overload without process XML or process stylesheet.
		/// </summary>
		protected FormPackagerResults CreateMhtFromListItem(string theUrl, string theReferenceId, string theViewName, bool theIncludeAttachments, bool theAutoTransformToReadOnly, bool useDefaultView, bool theEmbeddImagesInline)
		{
			return CreateMhtFromListItem(theUrl, theReferenceId, (string)null, (string)null, theViewName, theIncludeAttachments, theAutoTransformToReadOnly, useDefaultView, theEmbeddImagesInline);
		}

		protected FormPackagerResults CreateMhtFromListItem(string theUrl, string theReferenceId, string theProcessXml, string theProcessXslFilename, string theViewName, bool theIncludeAttachments, bool theAutoTransformToReadOnly, bool useDefaultView, bool theEmbeddImagesInline)
		{
			return null;
		}

		/// <summary>
		/// Strips double-quoted xd: attributes preceded by a space, such as '
		/// xd:binding="my:field1"'; empty or single-quoted values do not match and stay.
		/// </summary>
		string RemoveSchemaAttributes(string strXml)
		{
			return Regex.Replace(strXml, " xd:[0-9a-zA-Z]+=\\\"[^\"]+?\"", "");
		}

		public virtual FormPackagerResults CreatePackageFromXml(string theUrl, string theFormXml, string theAttachmentXml, string theProcessXml, string theProcessXslFilename, string theReferenceId, string theViewName, bool theAutoTransformToReadOnly, bool useDefaultView, bool theEmbeddImagesInline)
		{
			return CreateMhtFromXml(theUrl, theFormXml, theAttachmentXml, theProcessXml, theProcessXslFilename, theReferenceId, theViewName, theAutoTransformToReadOnly, useDefaultView, theEmbeddImagesInline);
		}

		/// <summary>
		/// Forwards null process XML and stylesheet to the nine-argument overload through virtual
		/// dispatch, so a subclass overriding only that overload also changes this path.
		/// </summary>
		public virtual FormPackagerResults CreatePackageFromListItem(string theUrl, string theReferenceId, string theViewName, bool theIncludeAttachments, bool theAutoTransformToReadOnly, bool useDefaultView, bool theEmbeddImagesInline)
		{
			return CreatePackageFromListItem(theUrl, theReferenceId, (string)null, (string)null, theViewName, theIncludeAttachments, theAutoTransformToReadOnly, useDefaultView, theEmbeddImagesInline);
		}

		public virtual FormPackagerResults CreatePackageFromListItem(string theUrl, string theReferenceId, string theProcessXml, string theProcessXslFilename, string theViewName, bool theIncludeAttachments, bool theAutoTransformToReadOnly, bool useDefaultView, bool theEmbeddImagesInline)
		{
			return CreateMhtFromListItem(theUrl, theReferenceId, theProcessXml, theProcessXslFilename, theViewName, theIncludeAttachments, theAutoTransformToReadOnly, useDefaultView, theEmbeddImagesInline);
		}

		/// <summary>
		/// Returns "mht" unless a subclass constructor replaced it.
		/// </summary>
		public string GetDefaultExt()
		{
			return _defaultExt;
		}
	}
}
