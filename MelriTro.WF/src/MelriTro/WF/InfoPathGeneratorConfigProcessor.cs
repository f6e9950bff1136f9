/*
 * Turns a flat list of InfopathElementDetails, linked by ParentID, plus web service data into the
 * element tree of an InfoPathGeneratorConfig. Process builds a root group with Input and Output
 * subgroups (or one _Repeat group when the call repeats), places each top-level element under
 * them, and hands nested complex types to the recursive ProcessType. Simple types become fields
 * through GetFormType, enums become fields with my:-prefixed types, and other types become groups.
 * Every InfoPath name passes through GetUniqueName, whose usedNames table lives as long as the
 * instance. Every lookup scans objElements, which the four-argument constructor supplies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using Talberen.WSDLParsingEngine;
using MelriTro.SharedInfra.Services;


namespace MelriTro.WF
{
	public class InfoPathGeneratorConfigProcessor
	{
		private XmlDocument xmlDocument;
		private SVRemotable.TalberenWebServiceData data;
		private String xsnFileName;
		/// <summary>
		/// Names already handed out by this instance. The default Hashtable compares string keys
		/// case-sensitively.
		/// </summary>
		Hashtable usedNames = new Hashtable();
		/// <summary>
		/// Flat list of all elements; parents and children are found by scanning it for
		/// ElementUniqueID and ParentID.
		/// </summary>
		List<InfopathElementDetails> objElements;

		public InfoPathGeneratorConfigProcessor(XmlDocument theXmlDocument, SVRemotable.TalberenWebServiceData theData, String theXsnFileName)
		{
			this.xmlDocument = theXmlDocument;
			this.data = theData;
			this.xsnFileName = theXsnFileName;
		}

		public InfoPathGeneratorConfigProcessor(XmlDocument theXmlDocument, SVRemotable.TalberenWebServiceData theData,
			String theXsnFileName, List<InfopathElementDetails> pobjElementDetails)
		{
			this.xmlDocument = theXmlDocument;
			this.data = theData;
			this.xsnFileName = theXsnFileName;
			this.objElements=pobjElementDetails;
		}

		/// <summary>
		/// Returns theBase if it is unused, otherwise the first free theBase_N counting from 1;
		/// e.g. with Name and Name_1 taken, the result is Name_2. The returned name is recorded, so
		/// one instance never returns the same name twice.
		/// </summary>
		private String GetUniqueName(String theBase)
		{
			String retval = theBase;

			if (usedNames[theBase] != null)
			{
				int suffix = 1;
				while (usedNames[theBase + "_" + suffix] != null)
					suffix++;
				
				retval = theBase + "_" + suffix;
			}
			
			usedNames[retval] = true;
			return retval;
		}

		/// <summary>
		/// Case-insensitive map from a web service type name to an XSD type; null means not a
		/// simple type, which callers treat as enum or complex. decimal and double both become
		/// xsd:double, int becomes xsd:integer, and base64binary becomes xsd:string. A null theType
		/// throws on ToLower.
		/// </summary>
		private String GetFormType(String theType)
		{
			String formType = null;
			String lowerType = theType.ToLower();

			switch (lowerType)
			{
				case "string": formType = "xsd:string"; break;
				case "datetime": formType = "xsd:dateTime"; break;
				case "date": formType = "xsd:date"; break;
				case "boolean": formType = "xsd:boolean"; break;
				case "unsignedbyte": formType = "xsd:unsignedByte"; break;
				case "decimal": case "double": formType = "xsd:double"; break;
				case "short": formType = "xsd:short"; break;
				case "int": formType = "xsd:integer"; break;
				case "long": formType = "xsd:long"; break;
				case "base64binary": formType = "xsd:string"; break;
				case "byte": formType = "xsd:byte"; break;
				case "time": formType = "xsd:time"; break;
				case "float": formType = "xsd:float"; break;
				default: formType = null; break;
			}
			return formType;
		}

		/// <summary>
		/// Recursively adds the children of pobjParent under theParent, building a web service path
		/// (nextpath) for each from the parent's path. ignoreParentName makes simple children
		/// replace the parent's last path segment instead of extending it.
		/// </summary>
		private void ProcessType(String theType, String theName, IInfoPathElement theParent, XmlNamespaceManager nm,
			InfopathElementDetails pobjParent, bool ignoreParentName)
		{
			List<InfopathElementDetails> children = GetChildElements(pobjParent.ElementUniqueID);
			
			foreach (InfopathElementDetails onechild in children)
			{
				String childName = onechild.ElementName;
				String childType = onechild.ElementType;
				bool childIsRepeating = onechild.IsRepeating;

				// A non-section child also counts as repeating when any ancestor repeats, as found
				// by IsParentRepeating.
				if (!childIsRepeating && !onechild.IsSection)
				{
					childIsRepeating = IsParentRepeating(onechild);
				}

				bool isArrayElement = false;
				if (onechild.MaxOccurs.ToLower().Equals("unbounded"))
				{
					isArrayElement = true;
				}

				String thispath = childName;
				String nextpath = null;
				IInfoPathElement elt;
				String formType = GetFormType(childType);
				if (formType != null)
				{
					// An array item maps to the array's own path rather than getting a segment of
					// its own.
					if (isArrayElement)
					{
						nextpath = theParent.WebServiceFieldName;
					}
					else
					{
						if(theParent!=null)
						{
							if (!ignoreParentName)
							{
								nextpath = theParent.WebServiceFieldName + "." + childName;
							}
							else
							{
								// e.g. parent path Orders.Item with child Id gives Orders.Id. A
								// path with no dot after position 0 just gets .Id appended.
								if(theParent.WebServiceFieldName.LastIndexOf(".")>0)
									nextpath = theParent.WebServiceFieldName.Substring(0, theParent.WebServiceFieldName.LastIndexOf(".")) + "." + childName;
								else
									nextpath =theParent.WebServiceFieldName + "." + childName;
							}
						}
					}

					elt = new InfoPathElementFieldImpl(theParent, theType, GetUniqueName(thispath), nextpath, childIsRepeating, formType,
						onechild.IsNillable, onechild.MinOccurs, onechild.MaxOccurs, onechild.IsNillableSpecified,
						onechild.ElementScope, onechild.FieldLength);
				}
				else if (onechild.IsEnum)
				{
					if (isArrayElement)
					{
						nextpath = theParent.WebServiceFieldName;
					}
					else
					{
						if (theParent != null)
							nextpath = theParent.WebServiceFieldName + "." + childName;
					}
					// Enum fields are typed by a my:-prefixed name, and their allowed entries and
					// the restriction's XSD type are passed alongside.
					childType = "my:" + childType;
					elt = new InfoPathElementFieldImpl(theParent, theType, GetUniqueName(thispath), nextpath,
						childIsRepeating, childType, onechild.IsNillable, true, onechild.TheEnumDetails.EnumPossibleEntries,
						GetFormType(onechild.TheEnumDetails.EnumRestrictionType), onechild.MinOccurs, onechild.MaxOccurs,
						onechild.IsNillableSpecified, onechild.ElementScope, onechild.FieldLength);
				}
				else
				{
					// An unending section is skipped together with all its descendants, since the
					// recursion below is not reached.
					if (onechild.IsUnendingSection)
					{
						continue;
					}
					// A child named like its parent group has that name reserved first, so it gets
					// a suffix: Address under Address becomes Address_1 when that name is free.
					if (thispath == theParent.InfoPathFieldName)
						usedNames[thispath] = true;

					if (isArrayElement)
					{
						nextpath = theParent.WebServiceFieldName + "." + childName;
					}
					else
					{
						if (theParent != null && theParent.WebServiceFieldName != null && theParent.WebServiceFieldName.Length > 0)
						{
							nextpath = theParent.WebServiceFieldName + "." + childName;
						}
					}

					// The group takes its scope and field length from pobjParent, not from the
					// child. Its own children get ignoreParentName only when this child is
					// unbounded and pobjParent is in Output scope.
					elt = new InfoPathElementGroupImpl(theParent,theType, GetUniqueName(thispath), nextpath, childIsRepeating, pobjParent.ElementScope, pobjParent.FieldLength);
					ProcessType(childType, childName, elt, nm, onechild,
						(isArrayElement && (pobjParent.ElementScope == InfopathElementScope.Output)));
                }
			}
		}

		/// <summary>
		/// Builds the whole tree and wraps it with the .xsn path. The config root is the outer
		/// repeat group when data.IsRepeating is true, otherwise the GroupName group.
		/// </summary>
		public InfoPathGeneratorConfig Process()
		{
			InfoPathGeneratorConfig retval = null;
			IInfoPathElement repeatTypeElement = null;

			IInfoPathElement root = new InfoPathElementGroupImpl(null, "Root", data.GroupName, null, InfopathElementScope.Group, 255);

			IInfoPathElement input =
				new InfoPathElementGroupImpl(root, "Input", data.GroupName + "_Input", null, InfopathElementScope.Input, 255);
			IInfoPathElement output =
				new InfoPathElementGroupImpl(root, "Output", data.GroupName + "_Output", null, InfopathElementScope.Output, 255);

			//adding this section to the InfoPath, if the function call is repeated
			if (data.IsRepeating)
			{
				// For a repeated call, input and output are both redirected to one _Repeat group
				// under a new outer group, so the Input and Output groups built above are no
				// longer used. An AllowRun boolean field is added to the _Repeat group first.
				repeatTypeElement = new InfoPathElementGroupImpl(null, "Root", data.GroupName, null, InfopathElementScope.Group, 255);
				
				//creating a dummy _Repeat group under repeating group
				root = new InfoPathElementGroupImpl(repeatTypeElement, "Root", data.GroupName + "_Repeat", null, data.IsRepeating, InfopathElementScope.Group, 255);

				InfoPathElementFieldImpl allowRun =
					new InfoPathElementFieldImpl(root, "AllowRun", GetUniqueName(data.GroupName + "_allowRun"), null, false, "xsd:boolean", true, "true", InfopathElementScope.Group, 255);
				input = root;
				output = root;
            }

			XmlDocument xmlDoc = this.xmlDocument;
			XmlNamespaceManager nm = Utils.LoadXmlNamespace(xmlDoc);

			// Top-level elements are those whose ParentID is the empty string.
			List<InfopathElementDetails> children = GetChildElements(string.Empty);

			List<InfopathElementDetails> grandChildren = new List<InfopathElementDetails>();

			// For a service's own WSDL, each complex top-level wrapper is replaced by its
			// children, so a wrapper with fields A and B contributes A and B. Third-party WSDL
			// elements are used as they are.
			if (!data.IsThirdPartyWSDL)
			{
				foreach (InfopathElementDetails onegrandchild in children)
				{
					if (GetFormType(onegrandchild.ElementType) == null)
						grandChildren.AddRange(this.GetChildElements(onegrandchild.ElementUniqueID));
					else
						grandChildren.Add(onegrandchild);
				}
			}
			else
			{
				grandChildren = children;
			}

			foreach (InfopathElementDetails onegrandchild in grandChildren)
			{
				// Complex top-level entries become groups under Input or Output according to
				// scope. Simple and enum entries go straight into those groups in the else branch.
				if (GetFormType(onegrandchild.ElementType) == null && !onegrandchild.IsEnum)
				{
					IInfoPathElement parent = null;
					if (onegrandchild.ElementScope == InfopathElementScope.Input || onegrandchild.ElementScope == InfopathElementScope.InputArray)
					{
						parent = new InfoPathElementGroupImpl(input, onegrandchild.ElementName, GetUniqueName(onegrandchild.ElementName),
							null, onegrandchild.IsRepeating, onegrandchild.ElementScope, onegrandchild.FieldLength);

					}
					else
					{
						parent = new InfoPathElementGroupImpl(output, onegrandchild.ElementName, GetUniqueName(onegrandchild.ElementName),
							null, onegrandchild.IsRepeating, onegrandchild.ElementScope, onegrandchild.FieldLength);

					}

					List<InfopathElementDetails> childChild = GetChildElements(onegrandchild.ElementUniqueID);
					foreach (InfopathElementDetails onechildchild in childChild)
					{
						String childchildName = onechildchild.ElementName;
						String childchildType = onechildchild.ElementType;
						String formType = GetFormType(childchildType);
						String nextpath = onegrandchild.ElementName + "." + childchildName;

						if (formType != null)
						{
							// For third-party WSDL the path is just the child name, except for
							// repeating children in Input scope, which keep the Parent.Child path.
							if (this.data.IsThirdPartyWSDL)
							{
								if (onechildchild.IsRepeating && onechildchild.ElementScope == InfopathElementScope.Input)
								{
								}
								else
								{
									nextpath = childchildName;
								}
							}
							IInfoPathElement eltOne =
								new InfoPathElementFieldImpl(parent, onegrandchild.ElementType, GetUniqueName(childchildName),
								nextpath,
								onegrandchild.IsRepeating || onechildchild.IsRepeating, formType, onechildchild.IsNillable,
								onechildchild.MinOccurs, onechildchild.MaxOccurs, onechildchild.IsNillableSpecified, onechildchild.ElementScope,
								onechildchild.FieldLength);
						}
						else if (onechildchild.IsEnum)
						{
							childchildType = "my:" + childchildType;
							IInfoPathElement eltTwo =
								new InfoPathElementFieldImpl(parent,
								onegrandchild.ElementType, GetUniqueName(childchildName), nextpath,
								onegrandchild.IsRepeating || onechildchild.IsRepeating, childchildType,
								onechildchild.IsNillable, true, onechildchild.TheEnumDetails.EnumPossibleEntries,
								GetFormType(onechildchild.TheEnumDetails.EnumRestrictionType), onechildchild.MinOccurs,
								onechildchild.MaxOccurs, onechildchild.IsNillableSpecified, onechildchild.ElementScope,
								onechildchild.FieldLength);
						}
						else
						{
							// For third-party WSDL the nested group is named after the child and
							// mapped to the child name. Otherwise it reuses the top-level
							// element's name for both, made unique, before ProcessType fills it.
							bool isChildComplexTypeRepeating = onechildchild.IsRepeating;

							IInfoPathElement elt = null;
							if (this.data.IsThirdPartyWSDL)
							{
								elt = new InfoPathElementGroupImpl(parent,
								onechildchild.ElementName, GetUniqueName(childchildName), childchildName, isChildComplexTypeRepeating, onechildchild.ElementScope, 255);
							}
							else
							{
								elt = new InfoPathElementGroupImpl(parent,
								onegrandchild.ElementName, GetUniqueName(onegrandchild.ElementName), onegrandchild.ElementName,
						isChildComplexTypeRepeating, onechildchild.ElementScope, 255);
							}

							ProcessType(childchildType, childchildName, elt, nm, onechildchild, false);
						}
					}

					// After the group is filled, a visitor sets data types over it from a type
					// expression. For own WSDL this is the type of the element's parent. For
					// third-party WSDL it is the element type, or the element name for array
					// scopes, or the child's type for an Input wrapper around a single repeating
					// child.
					InfoPathElementVisitorSetDataTypeImpl thevisitor = null;
					if (!this.data.IsThirdPartyWSDL)
					{
						thevisitor = new InfoPathElementVisitorSetDataTypeImpl(GetElementFromID(onegrandchild.ParentID).ElementType);
					}
					else
					{
						String expressionToCheck = onegrandchild.ElementType;
						if (onegrandchild.ElementScope == InfopathElementScope.InputArray ||
							onegrandchild.ElementScope == InfopathElementScope.OutputArray)
						{
							expressionToCheck = onegrandchild.ElementName;
						}

						if (onegrandchild.ElementScope == InfopathElementScope.Input)
						{
							if (this.IsArray(onegrandchild))
								expressionToCheck = GetChildElements(onegrandchild.ElementUniqueID)[0].ElementType;
						}

						thevisitor =
							new InfoPathElementVisitorSetDataTypeImpl(expressionToCheck);
                    }
					// Each group is visited with a new context, separate from the one
					// InfoPathGenerator uses.
					parent.Visit(new InfoPathElementVisitorContext(), thevisitor);
				}
				else
				{
					IInfoPathElement parent = null;

					if (onegrandchild.ElementScope == InfopathElementScope.Input || onegrandchild.ElementScope == InfopathElementScope.InputArray)
					{
						parent = input;
					}
					else
					{
						parent = output;
					}

					String childchildName = onegrandchild.ElementName;
					String childchildType = onegrandchild.ElementType;
					String formType = GetFormType(childchildType);

					// The field's type argument is the parent element's type when the parent is in
					// the list, else the element's own type; its web service path is just its
					// name.
					InfopathElementDetails parentDetails = GetElementFromID(onegrandchild.ParentID);

					String thisElementType = childchildType;
					if (parentDetails != null)
					{
						thisElementType = parentDetails.ElementType;
					}

					if (formType != null)
					{
						IInfoPathElement theField = new InfoPathElementFieldImpl(parent,
							thisElementType, GetUniqueName(childchildName),
							childchildName, onegrandchild.IsRepeating, formType, onegrandchild.IsNillable,
							onegrandchild.MinOccurs, onegrandchild.MaxOccurs, onegrandchild.IsNillableSpecified,
							onegrandchild.ElementScope, onegrandchild.FieldLength);
					}
					else if (onegrandchild.IsEnum)
					{
						childchildType = "my:" + childchildType;

						IInfoPathElement theField =
							new InfoPathElementFieldImpl(parent, thisElementType, GetUniqueName(childchildName), childchildName, onegrandchild.IsRepeating,
								childchildType, onegrandchild.IsNillable, true,
								onegrandchild.TheEnumDetails.EnumPossibleEntries, GetFormType(onegrandchild.TheEnumDetails.EnumRestrictionType),
								onegrandchild.MinOccurs, onegrandchild.MaxOccurs, onegrandchild.IsNillableSpecified, onegrandchild.ElementScope, onegrandchild.FieldLength);
					}
				}
			}

			if (!data.IsRepeating)
				retval = new InfoPathGeneratorConfig(xsnFileName, root);
			else
				retval = new InfoPathGeneratorConfig(xsnFileName, repeatTypeElement);

			return retval;
		}

		/// <summary>
		/// True only when the element has exactly one child and that child repeats, e.g. a wrapper
		/// around a single repeating item.
		/// </summary>
		private bool IsArray(InfopathElementDetails pobjInput)
		{
			bool blnValue = false;
			List<InfopathElementDetails> childelements = GetChildElements(pobjInput.ElementUniqueID);
			if (childelements != null && childelements.Count == 1)
			{
				if (childelements[0].IsRepeating)
				{
					blnValue = true;
				}
			}
			return blnValue;
		}

		/// <summary>
		/// Linear search that returns the first element with the given ID, or null when none
		/// matches.
		/// </summary>
		private InfopathElementDetails GetElementFromID(String pstrElementId)
		{
			InfopathElementDetails objReqElements = null;
			foreach (InfopathElementDetails objel in objElements)
			{
				if (objel.ElementUniqueID.Equals(pstrElementId))
				{
					objReqElements = objel;
					break;
				}
			}
			return objReqElements;
		}

		/// <summary>
		/// Walks up from the child's parent, stops at the first repeating ancestor or at the top
		/// level (empty ParentID), and returns whether the element it stopped on repeats. For top
		/// (repeating) &gt; mid &gt; child, it checks mid, then top, and returns true. Every
		/// ParentID on the chain must match an element, because the lookup result is dereferenced.
		/// </summary>
		private bool IsParentRepeating(InfopathElementDetails pobjChildElement)
		{
			InfopathElementDetails objParent = GetElementFromID(pobjChildElement.ParentID);
			while (!String.IsNullOrEmpty(objParent.ParentID))
			{
				if (objParent.IsRepeating)
					break;

				objParent = GetElementFromID(objParent.ParentID);
			}
			return objParent.IsRepeating;
		}

		/// <summary>
		/// Collects, in list order, every element whose ParentID equals the given ID; an unknown ID
		/// gives an empty list.
		/// </summary>
		private List<InfopathElementDetails> GetChildElements(String pstrParentID)
		{
			List<InfopathElementDetails> objChildElements = new List<InfopathElementDetails>();
			foreach (InfopathElementDetails objel in objElements)
			{
				if (objel.ParentID.Equals(pstrParentID))
				{
					objChildElements.Add(objel);
				}
			}
			return objChildElements;
		}
	}
}
