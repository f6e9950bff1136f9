/*
 * Rewrites the XSL of one form view so its controls work as browser HTML. Each step runs once for
 * the eXMLDOCUMENT_MSXML3 variant and once for the eXMLDOCUMENT_MSXML6 variant of the view. Some
 * steps edit the XmlDocument held in FormView.Document or Document6 and store it back. Others read
 * the view file as text, splice markup into it, write it with Utils.WriteFile and call
 * theView.Update(). ProcessXslDatePickerTextBox is the only step here that loads those documents
 * from disk, so the in-memory steps rely on it, or on other code setting Document and Document6,
 * having run first. The steps share the class fields tmpDir, sampleDataFile, templateFile,
 * schemaFile and repeatingSectionCaptions.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Services;
using MelriTro.WF.Common;
namespace MelriTro.WF.Services
{
    internal partial class FormPackageing : IFormPackageing
    {
        /// <summary>
        /// Runs the date-picker conversion for both view variants. Each call reloads its variant
        /// from the view file and replaces Document or Document6, so any in-memory edits not yet
        /// written to that file are lost.
        /// </summary>
        private void ProcessXslDatePickerTextBox(FormView theView)
        {
            ProcessXslDatePickerTextBox(Constants.eXMLDOCUMENT_MSXML3, theView);
            ProcessXslDatePickerTextBox(Constants.eXMLDOCUMENT_MSXML6, theView);
        }

        private void ProcessXslDatePickerTextBox(int theMsxmlVersion, FormView theView)

        {
            // A new document is parsed straight from the view file, so this step works from what
            // is on disk rather than from theView.Document or Document6.
            XmlDocument viewDoc = new XmlDocument();
            viewDoc.LoadXml(Utils.ReadFile(Utils.GetViewFilename(theMsxmlVersion, theView.Filename)));
            XmlElement newNode = null;
            XmlElement datepickerCalImg = null;
            XmlNode nextSiblingNode;
            XmlNamespaceManager nsmgr = null;
            XmlNodeList foundNodes;


            // Convert the DTPicker_DTText text boxes into a combination of a plain textbox
            // and a hidden textbox that shares the same id.
            nsmgr = Utils.LoadXmlNamespace(viewDoc);
            // The namespace manager from Utils.LoadXmlNamespace must map the xd prefix, or this
            // XPath cannot be evaluated.
            foundNodes = viewDoc.SelectNodes("//*[@xd:xctname='DTPicker_DTText']", nsmgr);
            // Each date text box becomes a hidden input followed by a visible text input. The
            // visible input takes the place of the element that followed the text box, and that
            // element is moved to the end of the parent. For a parent holding just [text box,
            // button], the result is [hidden input, visible input, button].
            foreach (XmlNode node in foundNodes)
            {
                // Create the invisible tag
                datepickerCalImg = viewDoc.CreateElement("input");
                datepickerCalImg.SetAttribute("type", "hidden");

                newNode = viewDoc.CreateElement("input");
                newNode.SetAttribute("type", "text");
                // Every DTPicker_DTText node must carry xd:binding. Example: binding my:startDate
                // gives the id and name SVID_{my:startDate/@SVFormElementId}. The braces make this
                // an XSL attribute value template, which the transform fills with the bound node's
                // SVFormElementId.
                string curId = node.Attributes["xd:binding"].Value;
                string svId = "SVID_{" + curId + "/@SVFormElementId}";
                newNode.SetAttribute("id", svId);
                newNode.SetAttribute("name", svId);


                // We need to store the original following sibling until the end
                nextSiblingNode = node.NextSibling;


                // Copy the style
                newNode.SetAttribute("style", node.ParentNode.Attributes["style"].Value.ToString());
                // Copy the attributes
                CopyTextBoxNode(node, datepickerCalImg);
                // The hidden input is filled through CopyTextBoxNode and the visible input through
                // CopyAttributes. The loop below then removes the first xd:binding found on the
                // visible input.
                CopyAttributes(node, newNode);



                // Remove the binding
                foreach (XmlAttribute attrNode in newNode.Attributes)
                {
                    if (attrNode.Name == "xd:binding")
                    {
                        newNode.Attributes.Remove(attrNode);

                        // The loop is left as soon as the attribute is removed, because the
                        // foreach is enumerating the collection that was just changed.
                        break;
                    }
                }

                // Copy the style value from the previous text box
                XmlNode styleNode = node.SelectSingleNode("xsl:attribute[@name='style']", nsmgr);
                // Only a direct xsl:attribute child named style is copied, so a style computed at
                // transform time also applies to the visible input.
                if (styleNode != null)
                {
                    newNode.AppendChild(styleNode.CloneNode(true));
                }


                // Now swap in the invisible copy box
                node.ParentNode.ReplaceChild(datepickerCalImg, node);

                // Now swap in the visible copy before the date picker text box
                datepickerCalImg.ParentNode.ReplaceChild(newNode, datepickerCalImg.NextSibling);

                // Now put the original following sibling at the end
                datepickerCalImg.ParentNode.AppendChild(nextSiblingNode);
            }

            // Now for the images
            foundNodes = viewDoc.SelectNodes("//*[@xd:xctname='DTPicker_DTButton']", nsmgr);
            // The calendar buttons are handled after all text boxes have been rebuilt, so
            // PreviousSibling below sees the rearranged siblings.
            foreach (XmlNode node in foundNodes)
            {
                // First set the picture
                XmlNode imageNode = node.SelectSingleNode("img"); ;
                if (imageNode != null)
                {
                    // An img child is assumed to already carry a src attribute; only its value is
                    // replaced.
                    imageNode.Attributes["src"].Value = "/_layouts/images/zentevex_calendar.png";
                }

                // First put  the onclicks in
                if (node.Attributes["onclick"] == null)
                {

                    // An empty attribute is created when one is missing, so the Value assignments
                    // below always find an attribute to set.
                    XmlAttribute actionNode = viewDoc.CreateAttribute("onclick");

                    node.Attributes.Append(actionNode);
                }

                if (node.Attributes["onmousedown"] == null)
                {
                    XmlAttribute actionNode = viewDoc.CreateAttribute("onmousedown");
                    node.Attributes.Append(actionNode);
                }


                // In the [hidden input, visible input, button] layout, the button's previous
                // sibling is the visible input. The handlers pass it to SVFormPopDatePicker and
                // SVFormInternalButtonMouseDown. If the previous sibling is not an input, the
                // attributes stay empty.
                XmlNode prevSibling = node.PreviousSibling;
                if (prevSibling.Name == "input")
                {

                    node.Attributes["onclick"].Value = "javascript:SVFormPopDatePicker(this.previousSibling, event); return false;";
                    node.Attributes["onmousedown"].Value = "javascript:SVFormInternalButtonMouseDown(this.previousSibling)";

                }

            }


            // The rebuilt document is stored on the property that matches the variant, and it
            // becomes the input for the other DOM-based steps.
            if (theMsxmlVersion == Constants.eXMLDOCUMENT_MSXML6)
            {
                theView.Document6 = viewDoc;
            }
            else
            {
                theView.Document = viewDoc;
            }
        }


        /// <summary>
        /// Both variants get the same two passes: DOM rewriting of bare image file names, then a
        /// text pass over linked pictures in the view file.
        /// </summary>
        private void ProcessXslImages(FormView theView, string thePublicPath)
        {
	        ProcessXslImages(Constants.eXMLDOCUMENT_MSXML3, theView, thePublicPath);
	        ProcessXslImages(Constants.eXMLDOCUMENT_MSXML6, theView, thePublicPath);
        }

        private void ProcessXslImages(int theMsxmlVersion, FormView theView, string thePublicPath)

        {
            string fsPath = "";

            string sharepointPath = "";

            // Halves each run of backslashes until no pair remains. For example, four backslashes
            // become two, then one.
            for (; sharepointPath.IndexOf("\\\\") != -1; sharepointPath = sharepointPath.Replace("\\\\", "\\")) { }

            // Guarantees a trailing "/" so that the concatenation of fsPath and the folder path
            // below always has a separator.
            if (!fsPath.EndsWith("/"))
            {
                fsPath += "/";
            }

            XmlDocument viewDoc;
            if (theMsxmlVersion == Constants.eXMLDOCUMENT_MSXML6)
            {
                viewDoc = theView.Document6;
            }
            else
            {
                viewDoc = theView.Document;
            }
            // No namespace manager is passed, so this matches only img elements that are in no
            // namespace.
            XmlNodeList foundNodes = viewDoc.SelectNodes("//img");

            foreach (XmlNode node in foundNodes)
            {
                XmlAttribute attrSrc = node.Attributes["src"];
                // Only src values without a forward slash count as local file names. URLs and
                // slash paths stay untouched, while a backslash path such as "pics\a.png" is still
                // rewritten.
                if (attrSrc != null && attrSrc.Value != null && attrSrc.Value.IndexOf("/") == -1)
                {
                    // This is a file reference that should be converted to a forms folder URL
                    string path = thePublicPath;
                    // Keeps the part of thePublicPath after the first occurrence of
                    // sharepointPath. When there is no occurrence, it drops as many leading
                    // characters as sharepointPath has.
                    int publicFilePathPos = path.IndexOf(sharepointPath);

                    if (publicFilePathPos != -1)
                    {
                        path = path.Substring(publicFilePathPos + sharepointPath.Length);
                    }
                    else
                    {
                        path = path.Substring(sharepointPath.Length);
                    }

                    // Both ends are trimmed of "/" and "\" so the join below adds exactly one
                    // separator between the folder and the file name.
                    while (path.EndsWith("\\") || path.EndsWith("/"))
                    {
                        path = path.Substring(0, path.Length - 1);
                    }

                    while (path.StartsWith("\\") || path.StartsWith("/"))
                    {
                        path = path.Substring(1);
                    }

                    // Example: trimmed path "Forms\Leave" and src "logo.png" give fsPath followed
                    // by "Forms/Leave/logo.png", once the next line turns every backslash into
                    // "/".
                    attrSrc.Value = fsPath + path + "/" + attrSrc.Value;
                    attrSrc.Value = attrSrc.Value.Replace("\\", "/");
                }
            }

            if (theMsxmlVersion == Constants.eXMLDOCUMENT_MSXML6)
            {
                theView.Document6 = viewDoc;
            }
            else
            {
                theView.Document = viewDoc;
            }

            // The second pass reads the view file as text, so it sees only what is on disk after
            // this Update.
            theView.Update();
	        {
		        // Fix up all of the linked images to allow auto-upload of a picture
		        bool changed = false;
		        string xslContents = Utils.ReadFile(Utils.GetViewFilename(theMsxmlVersion, theView.Filename));
		        {
			        const string imageClassName = "class=\"xdLinkedPicture";
                    int searchPos = 0;
                    int nameEndPos;
			        // searchPos moves to the end of the name="src"> found for the current match.
			        // That point lies before any inserted text and after the current match, so the
			        // same picture is not found twice.
			        for (int pos; (pos = xslContents.IndexOf(imageClassName, searchPos)) != -1; searchPos = nameEndPos)
			        {
                        string nameEndStr = "name=\"src\">";
				        nameEndPos = xslContents.IndexOf(nameEndStr, pos);
				        // If no name="src"> follows a match, no later picture has one either, so the
				        // search stops there.
				        if (nameEndPos != -1)
				        {
					        // newXslContents keeps everything up to and including name="src">,
					        // which is the start of the src attribute body.
					        string newXslContents = xslContents.Substring(0, nameEndPos + nameEndStr.Length);
                            nameEndStr = "select=\"";
					        // The first select=" after name="src"> is taken as the picture's bound
					        // expression. When there is none, this match leaves the text
					        // unchanged.
					        int valueStringStart = xslContents.IndexOf(nameEndStr, newXslContents.Length);
					        if (valueStringStart != -1)
					        {
						        int valueStringEnd = xslContents.IndexOf("\"", valueStringStart + nameEndStr.Length);
						        string valueStringValue = xslContents.Substring(valueStringStart + nameEndStr.Length, valueStringEnd - (valueStringStart + nameEndStr.Length));
						        // elementClose is the ">" that ends the element holding the
						        // select. Everything up to it is dropped and replaced by the
						        // xsl:choose.
						        int elementClose = xslContents.IndexOf(">", valueStringEnd);
						        // Example: select="my:pic" gives src = my:pic when that string is
						        // non-empty; otherwise src is the insert_picture placeholder path.
						        newXslContents += ("<xsl:choose>" +
							        "<xsl:when test=\"string-length(" + valueStringValue + ") &gt; 0\">" +
							        "<xsl:value-of select=\"" + valueStringValue + "\"/>" +
							        "</xsl:when>" +
							        "<xsl:otherwise>" +
							        "<xsl:text>/_layouts/images/zentevex_insert_picture.png</xsl:text>" +
							        "</xsl:otherwise>" +
							        "</xsl:choose>");
						        newXslContents += xslContents.Substring(elementClose + 1);
						        // The search starts at the match position in the rewritten text,
						        // so it finds the closing tag of this picture's img element.
						        int nodeEnd = newXslContents.IndexOf("</img>", pos);
                                if (nodeEnd != -1)
						        {
							        // Adds an onclick attribute only when the bound value is
							        // empty. The handler SVUpdateLinkedImageName receives the
							        // expression prefixed with "//", e.g. '//my:pic'.
							        newXslContents = (newXslContents.Substring(0, nodeEnd) + "<xsl:if test=\"string-length(" + valueStringValue + ") = 0\">" +
								        "<xsl:attribute name=\"onclick\">" +
								        "<xsl:text>javascript:SVUpdateLinkedImageName('//" + valueStringValue + "')</xsl:text>" +
								        "</xsl:attribute>" +
								        "</xsl:if>" + newXslContents.Substring(nodeEnd));
						        }

						        xslContents = newXslContents;
						        changed = true;
					        }
				        }
				        else
				        {
					        break;
				        }
			        }
		        }

		        // The file is rewritten and Update is called only when at least one picture was
		        // changed.
		        if (changed)
		        {
			        Utils.WriteFile(Utils.GetViewFilename(theMsxmlVersion, theView.Filename), xslContents);
                    theView.Update();
		        }
            }
        }

        /// <summary>
        /// Runs the expression-box conversion on the in-memory document of each variant; the
        /// date-picker step must already have set those documents.
        /// </summary>
        private void ProcessXslExpressionBox(FormView theView)
        {
            ProcessXslExpressionBox(Constants.eXMLDOCUMENT_MSXML3, theView);
            ProcessXslExpressionBox(Constants.eXMLDOCUMENT_MSXML6, theView);
        }

        /// <summary>
        /// Keeps an xsl:value-of inside an expression box when its select finds a node in the
        /// sample data. Any other child, and any value-of whose select finds nothing or cannot be
        /// evaluated, becomes xsl:text, so the expression text itself is shown.
        /// </summary>
        private void ProcessXslExpressionBox(int theMsxmlVersion, FormView theView)

        {
	        // Go through all the expression boxes and replace the expression with the contents
	        // of the expression box...but only if they aren't attached to data.
            XmlDocument schemaDoc = null;
            XmlNamespaceManager nsmgr = null;

            XmlDocument viewDoc;
            if (theMsxmlVersion == Constants.eXMLDOCUMENT_MSXML6)
            {
                viewDoc = theView.Document6;
            }
            else
            {
                viewDoc = theView.Document;
            }

            nsmgr = Utils.LoadXmlNamespace(viewDoc);

            // The XPath uses the nsmgr loaded from the view. nsmgr is later replaced by the sample
            // data's manager, which serves only the lookups against schemaDoc.
            XmlNodeList foundNodes = viewDoc.SelectNodes("//*[@xd:xctname='ExpressionBox']", nsmgr);
            foreach (XmlNode node in foundNodes)
            {
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    bool isNodeAlreadyExist = false;
                    // For a child that is not an xsl:value-of, nodeValue stays empty and the child
                    // is still replaced, so it becomes an empty xsl:text.
                    string nodeValue = "";
                    if (childNode.Name.Equals("xsl:value-of"))
                    {
                        if (childNode.Attributes["select"] != null)
                        {
                            nodeValue = childNode.Attributes["select"].Value;
                            // The sample data file is loaded once, at the first value-of with a
                            // select, and reused for every later box in the same call.
                            if (schemaDoc == null)
                            {
                                schemaDoc = new XmlDocument();
                                schemaDoc.Load(CombineInsideFolder(tmpDir, sampleDataFile));
                                nsmgr = Utils.LoadXmlNamespace(schemaDoc);
                            }

                            XmlNode foundNode;
                            try
                            {
                                // Tried as written first. An expression that is not a node path
                                // makes SelectSingleNode throw an XPathException; it is swallowed
                                // and counts as not found.
                                foundNode = schemaDoc.SelectSingleNode(nodeValue, nsmgr);
                                isNodeAlreadyExist = (foundNode != null);
                            }
                            catch
                            {
                            }

                            if (isNodeAlreadyExist == false)
                            {
                                try
                                {
                                    // Example: "my:total" misses when evaluated from the document
                                    // root if the root element is my:myFields. "//my:total" then
                                    // finds it at any depth, and the value-of is kept.
                                    foundNode = schemaDoc.SelectSingleNode("//" + nodeValue, nsmgr);
                                    isNodeAlreadyExist = (foundNode != null);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }

                    // Replace the node with what's already in there
                    if (isNodeAlreadyExist == false)
                    {
                        // Created in the XSLT namespace, so the output is a real xsl:text
                        // instruction that prints the expression string literally.
                        XmlElement replacementNode = viewDoc.CreateElement("xsl:text", "http://www.w3.org/1999/XSL/Transform");
                        replacementNode.InnerText = nodeValue;
                        node.ReplaceChild(replacementNode, childNode);

                    }
                }
            }

            // Now save it
            if (theMsxmlVersion == Constants.eXMLDOCUMENT_MSXML6)
            {
                theView.Document6 = viewDoc;
            }
            else
            {
                theView.Document = viewDoc;
            }
        }

        /// <summary>
        /// Runs the text-box conversion on the in-memory document of each variant; SetMaxLength
        /// receives the manifest for each one.
        /// </summary>
        private void ProcessXslTextBox(FormView theView, XmlDocument theManifest)
        {
            ProcessXslTextBox(Constants.eXMLDOCUMENT_MSXML3, theView, theManifest);
            ProcessXslTextBox(Constants.eXMLDOCUMENT_MSXML6, theView, theManifest);
        }
        private void ProcessXslTextBox(int theMsxmlVersion, FormView theView, XmlDocument theManifest)
        {
            XmlDocument viewDoc;
            if (theMsxmlVersion == Constants.eXMLDOCUMENT_MSXML6)
            {
                viewDoc = theView.Document6;
            }
            else
            {
                viewDoc = theView.Document;
            }
            XmlNamespaceManager nsmgr = Utils.LoadXmlNamespace(viewDoc);
            // Matches plain text boxes and rich text boxes whose contentEditable is exactly
            // 'true'.
            XmlNodeList nodelist = viewDoc.SelectNodes("//*[@xd:xctname='PlainText' or (@xd:xctname='RichText' and @contentEditable = 'true')]", nsmgr);

            // These flags live outside the loop and are reset at its end; without the reset, one
            // read-only or multiline node would mark every later node.
            bool isMultiLine = false;
            bool isReadOnly = false;
            foreach (XmlNode node in nodelist)
            {
                if (node.Attributes["xd:disableEditing"] != null)
                {
                    if (node.Attributes["xd:disableEditing"].Value == "yes")
                    {
                        isReadOnly = true;
                    }
                }
                // A plain box is multiline when xd:datafmt contains plainMultiline. Every rich
                // text box counts as multiline.
                if ((node.Attributes["xd:datafmt"] != null && node.Attributes["xd:datafmt"].Value != null
                    && node.Attributes["xd:datafmt"].Value.ToString().IndexOf("plainMultiline") != -1) ||
                    node.Attributes["xd:xctname"].Value.ToLower() == "richtext")
                {
                    isMultiLine = true;
                }
                // Only single-line read-only boxes are skipped. Multiline boxes are converted even
                // when read-only, and so are all editable boxes.
                if (isMultiLine || !isReadOnly)
                {

                    // Convert the plaintext textbox into something usable
                    XmlElement newNode;
                    bool isDataFmtNode = isMultiLine;

                    // Only do it if it's a multiline plaintext field

                    if (isDataFmtNode)
                    {

                        // Create the new nodes
                        newNode = viewDoc.CreateElement("textarea");


                    }
                    else
                    {
                        newNode = viewDoc.CreateElement("input");
                    }
                    // The textarea also receives type="text", because the attribute is set before
                    // the branch result is used.
                    newNode.SetAttribute("type", "text");

                    // SharePoint will not allow input here so we need to make it readonly
                    if (isReadOnly)
                        newNode.SetAttribute("readonly", "readonly");


                    // Copy the attributes
                    CopyTextBoxNode(node, newNode);
                    // As a backup plan for readonly fields we can set the class

                    if (isReadOnly)
                        newNode.SetAttribute("class", "xdTextBoxReadOnly");

                    // class is set only after CopyTextBoxNode, so any class attribute already on
                    // newNode is replaced by xdTextBoxReadOnly.
                    SetMaxLength(newNode, theManifest, theView.Viewname);


                    if (isDataFmtNode)
                    {

                        // Copy the value contents into the text area
                        XmlNode valueNode = newNode.SelectSingleNode("xsl:attribute[@name='value']/xsl:choose/xsl:otherwise", nsmgr);
                        // A textarea has no value attribute in HTML. The otherwise branch of the
                        // generated value attribute is therefore copied in as element content.
                        if (valueNode != null)
                        {

                            XmlNode nodeContents = valueNode.ChildNodes[0];
                            if (nodeContents != null)
                            {

                                nodeContents = nodeContents.CloneNode(true);
                                // Climbing from otherwise through choose and the value
                                // xsl:attribute leads back to newNode itself, so the clone becomes
                                // the textarea's body.
                                XmlNode textAreaNode = valueNode.ParentNode.ParentNode.ParentNode;
                                textAreaNode.AppendChild(nodeContents);
                            }
                        }




                    }


                    // Now swap in the new one
                    node.ParentNode.ReplaceChild(newNode, node);
                }
                isMultiLine = false;
                isReadOnly = false;
            }

            if (theMsxmlVersion == Constants.eXMLDOCUMENT_MSXML6)
            {
                theView.Document6 = viewDoc;
            }
            else
            {
                theView.Document = viewDoc;
            }
        }

        /// <summary>
        /// Runs the repeating-table text pass on the view file of each variant; each call reads
        /// from disk and writes back.
        /// </summary>
        private void ProcessXslRepeatingTable(FormView theView, XmlDocument theManifest)
        {
	        ProcessXslRepeatingTable(Constants.eXMLDOCUMENT_MSXML3, theView, theManifest);
	        ProcessXslRepeatingTable(Constants.eXMLDOCUMENT_MSXML6, theView, theManifest);
        }

        /// <summary>
        /// Adds the controller attributes to the first table row after each RepeatingTable marker.
        /// The manifest is checked for a fragmentToInsert entry; only when one exists are the
        /// mouseover and mouseout handlers added.
        /// </summary>
        private void ProcessXslRepeatingTable(int theMsxmlVersion, FormView theView, XmlDocument theManifest)

        {
            string xslContents = Utils.ReadFile(Utils.GetViewFilename(theMsxmlVersion, theView.Filename));
            // ReplaceMissingFunctions runs even when no table is found, and its result is still
            // written at the end.
            xslContents = ReplaceMissingFunctions(xslContents);

            // Fix up this file so all repeating tables are modifable
            System.Text.RegularExpressions.Match regexMatch = System.Text.RegularExpressions.Regex.Match(xslContents, "<xsl:template match=\\\"([^\"]+)\\\"");
            if (!regexMatch.Success)
            {
                string errMsg = String.Format("The XSL file '{0}' is in an unknown format.",
                        theView.Filename);
                throw new System.Exception(errMsg);
            }
            // The match of the first template in the file is taken as the container of every
            // table. When there is no template, an exception is thrown.
            string containingNodeName = regexMatch.Groups[1].Captures[0].Value; //"/my:myFields/my:section2";

            string newXslContents = xslContents;
            string matchString = "xd:xctname=\"RepeatingTable\"";
            int pos = xslContents.IndexOf(matchString, StringComparison.OrdinalIgnoreCase);

            XmlNamespaceManager manifestNsmgr = Utils.LoadXmlNamespace(theManifest);

            while (pos != -1)
            {

                // Get the group name

                regexMatch = System.Text.RegularExpressions.Regex.Match(xslContents.Substring(pos), "select=\\\"([^\"]+)\\\"");
                if (!regexMatch.Success)
                {
                    string errMsg = String.Format("The XSL file '{0}' is in an unknown format.", theView.Filename);
                    throw new System.Exception(errMsg);
                }
                // The first select=" after the marker gives the group path. shortGroupName keeps
                // only its last step, e.g. my:employee.
                string groupName = regexMatch.Groups[1].Captures[0].Value; // like "my:employeeData/my:employee" or "/my:myFields/my:employeeData/my:employee"">
                string shortGroupName = groupName;
                int slash2Pos = groupName.LastIndexOf("/");
                if (slash2Pos != -1)
                {
                    shortGroupName = shortGroupName.Substring(slash2Pos + 1);
                }
                // Example: container my:myFields and group my:employeeData/my:employee give item
                // "/my:myFields/my:employeeData/my:employee" and container "/my:myFields".
                string item = "/" + containingNodeName + "/" + groupName;
                string container = "/" + containingNodeName;

                // Find the manifest node
                string mfXPath = "//xsf:view[@name='" + theView.Viewname + "']/xsf:editing/xsf:xmlToEdit[@item='"
                      + item + "' and @container='" + container + "']/xsf:editWith/xsf:fragmentToInsert";
                XmlNode manifestNode = theManifest.SelectSingleNode(mfXPath, manifestNsmgr);
                // When the exact item and container pair is missing, the group is located in the
                // sample data and its full path is used instead.
                if (manifestNode == null)
                {
                    // Could this be a first-pass for _GETGROUP_?
                    string sampleDataFileContents = Utils.ReadFile(CombineInsideFolder(tmpDir, sampleDataFile));
                    XmlDocument sampleDataDoc = new XmlDocument();
                    sampleDataDoc.LoadXml(sampleDataFileContents);
                    XmlNamespaceManager sampleDataMgr = Utils.LoadXmlNamespace(sampleDataDoc);


                    // Check for the old style, where I would move arbitrairly into the structure
                    string getDomStr = "xdXDocument:GetDOM";
                    int getDomPos;

                    // Example: a prefix such as xdXDocument:GetDOM("x")/ is cut from the
                    // "xdXDocument" to the first ")". The leading slash left over is removed by
                    // the loop below.
                    if ((getDomPos = groupName.IndexOf(getDomStr)) != -1)
                    {
                        // Strip the GetDOM call from the path
                        string beforeText = groupName.Substring(0, getDomPos);
                        int endPos = groupName.IndexOf(")", getDomPos);
                        if (endPos != -1)
                        {
                            groupName = beforeText + groupName.Substring(endPos + 1);
                        }
                    }

                    while (groupName.StartsWith("/"))
                    {
                        groupName = groupName.Substring(1);
                    }
                    XmlNode sampleDataNode = sampleDataDoc.SelectSingleNode("//" + groupName, sampleDataMgr);
                    if (sampleDataNode != null)
                    {
                        item = Utils.GetFullPath(sampleDataNode);
                        string tempItem = item;
                        int backSlashPos;
                        // The path is shortened one step at a time, and each prefix is tried as
                        // the container. Example: item "/a/b/c" tries "/a/b", then "/a", then "".
                        // The first container the manifest has wins.
                        do
                        {
                            backSlashPos = tempItem.LastIndexOf("/");
                            if (backSlashPos != -1)
                            {
                                tempItem = tempItem.Substring(0, backSlashPos);
                                mfXPath = "//xsf:view[@name='" + theView.Viewname + "']/xsf:editing/xsf:xmlToEdit[@item='"
                                        + item + "' and @container='" + tempItem + "']/xsf:editWith/xsf:fragmentToInsert";
                                manifestNode = theManifest.SelectSingleNode(mfXPath, manifestNsmgr);
                                if (manifestNode != null)
                                {
                                    break;
                                }
                            }
                        } while (tempItem.IndexOf("/") != -1);
                    }
                    // The last attempt matches on item alone, with any container.
                    if (manifestNode == null)
                    {
                        mfXPath = "//xsf:view[@name='" + theView.Viewname + "']/xsf:editing/xsf:xmlToEdit[@item='"
                                + item + "']/xsf:editWith/xsf:fragmentToInsert";
                        manifestNode = theManifest.SelectSingleNode(mfXPath, manifestNsmgr);
                    }
                }

                // The first "<tr" after the marker is taken as the row that receives the
                // attributes; when there is none, processing stops.
                int rowPos = xslContents.Substring(pos).IndexOf("<tr");
                if (rowPos != -1)
                {
                    rowPos += pos;
                    // The cut is right after "<tr", so the attributes go into the row's opening
                    // tag.
                    newXslContents = xslContents.Substring(0, rowPos + 3);
                    // The result is quoted when unbounded and bare when numeric, as
                    // GetMaxOccurance produces it.
                    string maxOccurs = GetMaxOccurance(shortGroupName);
                    string insertText = "";

                    if (manifestNode != null)
                    {
                        insertText = " onmouseover=\"javascript:SVFormShowController(this, 'SVRepeatingTableControl', '{./@SVFormElementId}');\" onmouseout=\"javascript:SVFormHideController();\"";
                    }
                    insertText += (" SVRepeatingContainerId=\"{./@SVFormElementId}\"");
                    insertText += String.Format(" SVGroupName=\"{0}\"", System.Web.HttpUtility.HtmlEncode(shortGroupName));
                    insertText += String.Format(" maxoccurance=\"{0}\"", System.Web.HttpUtility.HtmlEncode(maxOccurs));

                    // Custom captions are looked up by short group name. Each value is passed
                    // through SafeToString and HTML-encoded before being placed in an attribute.
                    if ((repeatingSectionCaptions != null) && (repeatingSectionCaptions[shortGroupName] != null))
                    {
                        Hashtable colCaptions = (Hashtable)repeatingSectionCaptions[shortGroupName];
                        var insertBefore = MelriTro.Workflow.SVUtility.SafeToString(colCaptions["insertBefore"]);
                        var insertAfter = MelriTro.Workflow.SVUtility.SafeToString(colCaptions["insertAfter"]);
                        var remove = MelriTro.Workflow.SVUtility.SafeToString(colCaptions["remove"]);
                        insertText += String.Format(" SVInsertBeforeCaption=\"{0}\"", System.Web.HttpUtility.HtmlEncode(insertBefore));
                        insertText += String.Format(" SVInsertAfterCaption=\"{0}\"", System.Web.HttpUtility.HtmlEncode(insertAfter));
                        insertText += String.Format(" SVRemoveCaption=\"{0}\"", System.Web.HttpUtility.HtmlEncode(remove));
                    }

                    newXslContents += insertText;
                    newXslContents += xslContents.Substring(rowPos + 3);
                    xslContents = newXslContents;
                    // The next search starts past the inserted text, so the attribute names just
                    // added are not scanned for the marker.
                    int newPos = rowPos + insertText.Length + 3;
                    pos = xslContents.IndexOf(matchString, newPos, StringComparison.OrdinalIgnoreCase);

                }
                else
                {
                    break;
                }
            }


            // Save it back to disk
            Utils.WriteFile(Utils.GetViewFilename(theMsxmlVersion, theView.Filename), newXslContents);
            theView.Update();
        }
        /// <summary>
        /// Runs the repeating-section text pass on the view file of each variant.
        /// </summary>
        private void ProcessXslRepeatingSection(FormView theView, XmlDocument theManifest)
        {
	        ProcessXslRepeatingSection(Constants.eXMLDOCUMENT_MSXML3, theView, theManifest);
	        ProcessXslRepeatingSection(Constants.eXMLDOCUMENT_MSXML6, theView, theManifest);
        }

        /// <summary>
        /// Rewrites two patterns in the XSL text before the repeating passes parse it.
        /// </summary>
        private string ReplaceMissingFunctions(string theXslContents)
        {
            string Regex1 = @"xdXDocument:GetNamedNodeProperty\([^,]+, [^,]+, ([^\)]+)\)";
            // Example: GetNamedNodeProperty(my:f, "name", "x") becomes "x", the third argument.
            // The pattern needs ", " between the arguments, and the third argument ends at the
            // first ")".
            theXslContents = Regex.Replace(theXslContents, Regex1, ReplaceGetNamedNodeProperty);

            // The .* is greedy, so on a line holding several such selects the match runs to the
            // last &quot;".
            Regex1 = "select=\"&quot;(.*)&quot;+\"";
            // Example: select="&quot;abc&quot;" becomes select="abc".
            theXslContents = Regex.Replace(theXslContents, Regex1, ReplaceSelectQuote);
            // fix broken "select" in xml


            return theXslContents;
        }
        /// <summary>
        /// Match evaluator for the select pattern; it rebuilds the attribute around group 1.
        /// </summary>
        private string ReplaceSelectQuote(System.Text.RegularExpressions.Match m)
        {
            string x = m.Groups[1].ToString();
            return "select=\"" + x + "\"";
        }
        /// <summary>
        /// Match evaluator that keeps only the third argument captured in group 1.
        /// </summary>
        private string ReplaceGetNamedNodeProperty(System.Text.RegularExpressions.Match m)
        {
            return m.Groups[1].ToString();
        }
        /// <summary>
        /// Each xdRepeatingSection element gets controller attributes named after its group. The
        /// group is resolved through the nearest preceding template's match against the template
        /// file. Then a pair of insert links is added after each xCollection::insert.
        /// </summary>
        private void ProcessXslRepeatingSection(int theMsxmlVersion, FormView theView, XmlDocument theManifest)

        {
            string xslContents = Utils.ReadFile(Utils.GetViewFilename(theMsxmlVersion, theView.Filename));
            xslContents = ReplaceMissingFunctions(xslContents);

	        // Fix up this file so all repeating tables are modifable
	        System.Text.RegularExpressions.Match regexMatch = System.Text.RegularExpressions.Regex.Match(xslContents, "<xsl:template match=\\\"([^\"]+)\\\"");
	        if ( !regexMatch.Success )
	        {
                string errMsg = String.Format("The XSL file '{0}' is in an unknown format.",
                        theView.Filename);
                throw new System.Exception(errMsg);
	        }
	        XmlDocument sampleDataDoc = new XmlDocument();
            // The template file from tmpDir serves as the sample data here. A group name that is
            // missing from it aborts with an exception.
            sampleDataDoc.LoadXml(Utils.ReadFile(Path.Combine(tmpDir, templateFile)));
            XmlNamespaceManager nsmgr = Utils.LoadXmlNamespace(sampleDataDoc);
            string newXslContents = xslContents;
            string matchStr = "class=\"xdRepeatingSection xdRepeating\"";
	        int pos = xslContents.IndexOf(matchStr);
	        while ( pos != -1 )
	        {
		        // Get the group name
		        int templatePos = xslContents.Substring(0, pos).LastIndexOf("<xsl:template");
		        // The group is the match of the last xsl:template that starts before this section.
		        if ( templatePos == -1 )
		        {
                    string errMsg = String.Format("The XSL file '{0}' is in an unknown format.", theView.Filename);
                    throw new System.Exception(errMsg);
		        }
		        regexMatch = System.Text.RegularExpressions.Regex.Match(xslContents.Substring(templatePos), "match=\\\"([^\"]+)\\\"");
		        if ( !regexMatch.Success )
		        {
                    string errMsg = String.Format("The XSL file '{0}' is in an unknown format.", theView.Filename);
                    throw new System.Exception(errMsg);
		        }
		        string fieldName = regexMatch.Groups[1].Captures[0].Value;
                string xsXPathStr = "//" + fieldName;
                XmlNode sampleDataNode = sampleDataDoc.SelectSingleNode(xsXPathStr, nsmgr);
                if ( sampleDataNode == null )
                {
                    string errMsg = String.Format("The template file '{0}' does not contain the node '{1}'.", templateFile, fieldName);
                    throw new System.Exception(errMsg);
                }
        

		        // shortenFieldName is the last step of the full path, e.g. my:tabs for a path
		        // ending in my:tabs.
		        string item = Utils.GetFullPath(sampleDataNode);

		        // Prepare the name of the group, which is the field after the last slash "prefix:label/prefix:browseNavbar/prefix:tabs"
		        string shortenFieldName = item;
		        int backSlashPos = item.LastIndexOf("/");
		        if ( backSlashPos != -1 )
                {
                    shortenFieldName = shortenFieldName.Substring(backSlashPos + 1);
		        }

		        // Now look for the closing element
		        int closeElementPos = xslContents.Substring(pos).IndexOf(">");
		        // The attributes are inserted just before the first ">" after the class match,
		        // which closes the section element's opening tag.
		        if ( closeElementPos != -1 )
		        {
			        closeElementPos += pos;
			        newXslContents = xslContents.Substring(0, closeElementPos);

                    // Unlike tables, sections always receive the mouseover and mouseout handlers
                    // and no maxoccurance attribute.
                    string insertText = " onmouseover=\"javascript:SVFormShowController(this, 'SVRepeatingSectionControl', '{./@SVFormElementId}');\" onmouseout=\"javascript:SVFormHideController();\"";
                    insertText += (" SVRepeatingContainerId=\"{./@SVFormElementId}\"");
                    insertText += String.Format(" SVGroupName=\"{0}\"", System.Web.HttpUtility.HtmlEncode(shortenFieldName));
			        if ((repeatingSectionCaptions != null) && (repeatingSectionCaptions[shortenFieldName] != null))
			        {
                        Hashtable colCaptions = (Hashtable)repeatingSectionCaptions[shortenFieldName];
                        var insertBefore = MelriTro.Workflow.SVUtility.SafeToString(colCaptions["insertBefore"]);
                        var insertAfter = MelriTro.Workflow.SVUtility.SafeToString(colCaptions["insertAfter"]);
                        var remove = MelriTro.Workflow.SVUtility.SafeToString(colCaptions["remove"]);
                        insertText += String.Format(" SVInsertBeforeCaption=\"{0}\"", System.Web.HttpUtility.HtmlEncode(insertBefore));
                        insertText += String.Format(" SVInsertAfterCaption=\"{0}\"", System.Web.HttpUtility.HtmlEncode(insertAfter));
                        insertText += String.Format(" SVRemoveCaption=\"{0}\"", System.Web.HttpUtility.HtmlEncode(remove));
			        }

			        newXslContents += insertText;
			        newXslContents += xslContents.Substring(closeElementPos);
			        xslContents = newXslContents;
			        // The next search starts after the inserted text in the rewritten string.
			        int newPos = closeElementPos + insertText.Length;
			        pos = xslContents.IndexOf(matchStr, newPos);
		        }
		        else
		        {
			        break;
		        }
	        }
            // The Find calls below keep advancing through the text, which lets the loop pass each
            // xCollection::insert once.
            StringManipulator newXslManip = new StringManipulator(newXslContents);

	        // Fix the repeating section handler
	        while ( (newXslManip.Find("xCollection::insert", StringManipulator.FindType.CaseInsensitive, StringManipulator.PositionType.PositionAtEnd).Position != -1) )
	        {
		        if ( newXslManip.Find(">", StringManipulator.FindType.CaseInsensitive, StringManipulator.PositionType.PositionAtEnd).Position != -1 )
		        {
			        // After the ">" that follows the marker, an image link and a text link, both
			        // calling SVFormHandleInsertItem, are inserted. The text link is closed before
			        // the next "<", so it wraps the caption text there.
			        newXslManip.Insert("<a onmouseover=\"this.style.cursor='pointer'\" onclick=\"javascript:SVFormHandleInsertItem(this);\"><img border=\"0\" src=\"/_layouts/images/zentevex_repeating_table_control_small.png\"/></a>&#160;&#160;" +
				        "<a onmouseover=\"this.style.cursor='pointer'\" onclick=\"javascript:SVFormHandleInsertItem(this);\">");
			        if ( newXslManip.Find("<", StringManipulator.FindType.CaseInsensitive, StringManipulator.PositionType.PositionAtStart).Position != -1 )
			        {
				        newXslManip.Insert("</a>");
			        }
		        }
	        }

	        // Update the XSL
	        newXslContents = newXslManip.Value;
	        // newXslContents is written even when no section matched, so the
	        // ReplaceMissingFunctions result always reaches the file.
	        Utils.WriteFile(Utils.GetViewFilename(theMsxmlVersion, theView.Filename), newXslContents);
	        theView.Update();
        }

        /// <summary>
        /// Runs the bulleted-list conversion on the in-memory document of each variant.
        /// </summary>
        private void ProcessXslBulletedList(FormView theView, XmlDocument theManifest)
        {
	        ProcessXslBulletedList(Constants.eXMLDOCUMENT_MSXML3, theView, theManifest);
	        ProcessXslBulletedList(Constants.eXMLDOCUMENT_MSXML6, theView, theManifest);
        }

        /// <summary>
        /// Each BulletedList becomes a ul built from its first child. The list's first li gets a
        /// "+" link before its first child and a "-" link after it.
        /// </summary>
        private void ProcessXslBulletedList(int theMsxmlVersion, FormView theView, XmlDocument theManifest)

        {
            XmlDocument viewDoc;
            if (theMsxmlVersion == Constants.eXMLDOCUMENT_MSXML6)
            {
                viewDoc = theView.Document6;
            }
            else
            {
                viewDoc = theView.Document;
            }
            XmlNamespaceManager nsmgr = Utils.LoadXmlNamespace(viewDoc);
            XmlNodeList nodelist = viewDoc.SelectNodes("//*[@xd:xctname='BulletedList']", nsmgr);

            foreach (XmlNode node in nodelist)
            {
                // Convert this into a list
                XmlNode listContentsNode = node.FirstChild;
                XmlElement listNode = viewDoc.CreateElement("ul");

                // Insert the new bullet node
                XmlElement newBulletNode = viewDoc.CreateElement("a");

                // For cursor style
                newBulletNode.SetAttribute("style", "color: #800000; font-size:17px;");
                newBulletNode.SetAttribute("onmouseover", "style.cursor='pointer'");

                // The list's first child must itself have a first child with a select attribute.
                // Its value sets the limit passed to InsertNewItem, e.g.
                // InsertNewItem(this,0,'unbounded') or InsertNewItem(this,0,5).
                string maxOccurs = GetMaxOccurance(listContentsNode.FirstChild.Attributes["select"].Value);
                newBulletNode.SetAttribute("onclick", "javascript:InsertNewItem(this,0," + maxOccurs + ");");
                newBulletNode.InnerText = "+  ";

                // For delete item link
                XmlElement newDeleteBulletNode = viewDoc.CreateElement("a");
                newDeleteBulletNode.SetAttribute("style", "color: #800000; font-size:17px;");
                newDeleteBulletNode.SetAttribute("onmouseover", "style.cursor='pointer'");
                newDeleteBulletNode.SetAttribute("onclick", "javascript:RemoveThisItem(this);");
                newDeleteBulletNode.InnerText = "-  ";

               // This also rewrites the span inside the original content before cloning it into
               // listNode.
               PrepareBulletedListNode(viewDoc, listContentsNode, listNode);

                XmlNode listItemNode = listNode.SelectSingleNode(".//li");

                // Example: an li holding only [input] ends as [+, input, -]. The delete link goes
                // in first, and then the add link is placed before the input.
                listItemNode.InsertAfter(newDeleteBulletNode, listItemNode.FirstChild);

                // For bulleted lists turning multiline, keep the + button on the bullet
                listItemNode.InsertBefore(newBulletNode, listItemNode.FirstChild);

                // Now replace it
                node.ParentNode.ReplaceChild(listNode, node);

            }

            // Now save it
            if (theMsxmlVersion == Constants.eXMLDOCUMENT_MSXML6)
            {
                theView.Document6 = viewDoc;
            }
            else
            {
                theView.Document = viewDoc;
            }
        }


        /// <summary>
        /// Returns the maxOccurs of the schema element whose ref equals the name exactly, and
        /// defaults to unbounded. The schema file is reloaded on every call.
        /// </summary>
        private string GetMaxOccurance(string pstrFieldName)
        {
            string Reply = "unbounded";
            if (!string.IsNullOrEmpty(pstrFieldName))
            {
                XmlDocument docSchema = new XmlDocument();
                docSchema.Load(Path.Combine(tmpDir, schemaFile));
                XmlNamespaceManager nsmgr = Utils.LoadXmlNamespace(docSchema);
                XmlNode getNode = docSchema.SelectSingleNode("//xsd:element[@ref='" + pstrFieldName + "']", nsmgr);
                if (getNode != null)
                {
                    XmlAttribute getAttr = getNode.Attributes["maxOccurs"];
                    if (getAttr != null)
                    {
                        Reply = getAttr.Value;
                    }
                }
            }
            // The case-insensitive test quotes any spelling of unbounded, e.g. 'Unbounded', so it
            // works as a JavaScript string. Numbers stay bare.
            if (Reply.ToLower().Equals("unbounded"))
            {
                Reply = "'" + Reply + "'";
            }
            return Reply;
        }

        /// <summary>
        /// Copies originalNode's attributes onto newNode. Then the first span under originalNode's
        /// first child is replaced by a text input bound with value ".", and that child is appended
        /// to newNode as a clone.
        /// </summary>
        private void PrepareBulletedListNode(XmlDocument objViewXml, XmlNode originalNode, XmlElement newNode)
        {
            // First clone the list node
            foreach (XmlAttribute attribNode in originalNode.Attributes)
            {
                newNode.Attributes.Append((XmlAttribute)attribNode.Clone());
            }
            

            XmlNode listContentsNode = originalNode.FirstChild;  
            // A span must exist under the first child, since its attributes are read directly.
            XmlNode listSpan = listContentsNode.SelectSingleNode(".//span");

            string ctrlId = string.Empty;
            if (listSpan.Attributes["xd:CtrlId"] != null)
                ctrlId = listSpan.Attributes["xd:CtrlId"].Value;
            string tabIndex = string.Empty;
            if (listSpan.Attributes["tabIndex"] != null)
                tabIndex = listSpan.Attributes["tabIndex"].Value;
            string binding = string.Empty;
            if (listSpan.Attributes["xd:binding"] != null)
                binding = listSpan.Attributes["xd:binding"].Value;

            XmlElement newTextNode = objViewXml.CreateElement("input");
            newTextNode.SetAttribute("type", "text");
            newTextNode.SetAttribute("class", "xdTextBox");

            // Created with the xd namespace URI, so the attribute serializes with the xd prefix
            // and namespace like the view's own attributes.
            XmlAttribute attr = objViewXml.CreateAttribute("xd:xctname", "http://schemas.microsoft.com/office/infopath/2003");
            attr.Value = "PlainText";
            newTextNode.Attributes.Append(attr);

            newTextNode.SetAttribute("style", "WIDTH: 50%");
            if (!string.IsNullOrEmpty(ctrlId))
            {
                attr = objViewXml.CreateAttribute("xd:CtrlID", "http://schemas.microsoft.com/office/infopath/2003");
                attr.Value = ctrlId;
                newTextNode.Attributes.Append(attr);
            }
            if (!string.IsNullOrEmpty(tabIndex))
            {
                newTextNode.SetAttribute("tabIndex", tabIndex);
            }
            if (!string.IsNullOrEmpty(binding))
            {
                attr = objViewXml.CreateAttribute("xd:binding", "http://schemas.microsoft.com/office/infopath/2003");
                attr.Value = binding;
                newTextNode.Attributes.Append(attr);
            }

            // The generated value attribute outputs the current node, the list item, at transform
            // time.
            XmlElement valueOfNode = objViewXml.CreateElement("xsl:attribute", "http://www.w3.org/1999/XSL/Transform");
            valueOfNode.SetAttribute("name", "value");

            XmlElement valueOfNode2 = objViewXml.CreateElement("xsl:value-of", "http://www.w3.org/1999/XSL/Transform");
            valueOfNode2.SetAttribute("select", ".");
            valueOfNode.AppendChild(valueOfNode2);
            newTextNode.AppendChild(valueOfNode);

            listSpan.ParentNode.ReplaceChild(newTextNode, listSpan);

            // Now copy the list contents to the new list node
            newNode.AppendChild(listContentsNode.CloneNode(true));

        }

        /// <summary>
        /// Thin wrapper over Utils.GetViewFilename using the view's file name.
        /// </summary>
        private string GetViewFilename(int theMsxmlVersion, FormView theView)
        {
            return Utils.GetViewFilename(theMsxmlVersion, theView.Filename);
        }


        /// <summary>
        /// Adds an msxsl namespace declaration to the sample data text. Input always comes from the
        /// sampleDataFile field, while theSampleDataFile names only the output in tmpDir.
        /// </summary>
        private void ProcessSampleFile(string theSampleDataFile)
        {
            string sampleDataFileContent = Utils.ReadFile(CombineInsideFolder(tmpDir, this.sampleDataFile));
            int insertPos = sampleDataFileContent.IndexOf(">");
            if (insertPos != -1)
            {
                // The declaration is inserted before the first ">" in the text, so it lands inside
                // the file's first tag. Without any ">", nothing is written.
                sampleDataFileContent = sampleDataFileContent.Substring(0, insertPos) + " xmlns:msxsl=\"urn:schemas-microsoft-com:xslt\"" + sampleDataFileContent.Substring(insertPos);
                Utils.WriteFile(Path.Combine(tmpDir, theSampleDataFile), sampleDataFileContent);
            }


        }
    }
}
