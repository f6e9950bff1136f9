/*
 * Copies a reflected result object into form XML under the my: namespace, growing or shrinking
 * repeating sections so their rows match the arrays in the object. Compose picks the root node
 * (my:myFields of the document, or the given node) and passes it to ComposeLoops. ComposeLoops
 * sorts the object's public fields into arrays (tables) and nested structures, and maps each
 * dotted entry of fields to a form field through the mapping collection. It then clones or removes
 * row nodes to fit each array's length, writes the values, and calls itself on each row node with
 * the matching element or structure. For each mapped table, the XPath of the parent of its first
 * matched node is collected in ChangedRepeatingNodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using MelriTro.Workflow.Shared.Models;
using MelriTro.SVRemotable;

namespace MelriTro.Workflow.Shared.SapPosting
{

	/// <summary>
	/// Automatic Loop Detect
	/// </summary>
	public class StructArrayToRepeatingSectionComposer
	{
		/// <summary>
		/// Root object whose public fields are read; Compose does nothing when it is null.
		/// </summary>
		private object obj;
		/// <summary>
		/// Set by the XmlDocument constructors; when present, Compose starts at its my:myFields
		/// element, otherwise at xmlElement.
		/// </summary>
		private XmlDocument xmlDocument;
		private TalberenMappingDataCollection mappingDataCollection;
		/// <summary>
		/// Dotted web service field paths such as ORDER.ITEM.MATNR; a path belongs to a table or
		/// structure when the text before its last dot equals that name or ends with a dot plus
		/// that name.
		/// </summary>
		private ArrayList fields;
		/// <summary>
		/// Starting node used by the XmlNode constructors, where no document is given.
		/// </summary>
		private System.Xml.XmlNode xmlElement;
		/// <summary>
		/// Must resolve the my prefix; the XmlNode constructors supply it, and Compose builds it
		/// from the document only when it is null.
		/// </summary>
		private System.Xml.XmlNamespaceManager nm;
		/// <summary>
		/// Form fields whose non-empty values are not written, so those nodes keep their existing
		/// text; null means every value is written.
		/// </summary>
		private List<string> fieldsToEncrypt;
		/// <summary>
		/// Supplies the format string for the invalid mapping error thrown by ComposeLoops.
		/// </summary>
		private static System.Resources.ResourceManager rm = new System.Resources.ResourceManager("ZenteVex.ZenteVex", Assembly.GetExecutingAssembly());

		public StructArrayToRepeatingSectionComposer(object theObject, XmlDocument theXmlDocument, TalberenMappingDataCollection theMappingDataCollection, ArrayList theFields)
		{
			obj = theObject;
			xmlDocument = theXmlDocument;
			mappingDataCollection = theMappingDataCollection;
			fields = theFields;
		}

		public StructArrayToRepeatingSectionComposer(object theObject, XmlNode theXmlElement, TalberenMappingDataCollection theMappingDataCollection, ArrayList theFields, XmlNamespaceManager theXmlnm)
		{
			obj = theObject;
			xmlElement = theXmlElement;
			mappingDataCollection = theMappingDataCollection;
			fields = theFields;
			nm = theXmlnm;
		}

		public StructArrayToRepeatingSectionComposer(object theObject, XmlDocument theXmlDocument, TalberenMappingDataCollection theMappingDataCollection, ArrayList theFields, List<string> theFieldsToEncrypt)
		{
			obj = theObject;
			xmlDocument = theXmlDocument;
			mappingDataCollection = theMappingDataCollection;
			fields = theFields;
			this.fieldsToEncrypt = theFieldsToEncrypt;
		}

		public StructArrayToRepeatingSectionComposer(object theObject, XmlNode theXmlElement, TalberenMappingDataCollection theMappingDataCollection, ArrayList theFields, XmlNamespaceManager theXmlnm, List<string> theFieldsToEncrypt)
		{
			obj = theObject;
			xmlElement = theXmlElement;
			mappingDataCollection = theMappingDataCollection;
			fields = theFields;
			nm = theXmlnm;
			this.fieldsToEncrypt = theFieldsToEncrypt;
		}
		public XmlDocument Document
		{
			get
			{
				return xmlDocument;
			}
		}

		/// <summary>
		/// Only ever added to, so calling Compose twice on one instance accumulates entries.
		/// </summary>
		private List<string> lstChangedNodes = new List<string>();

		public List<string> ChangedRepeatingNodes
		{
			get
			{
				return lstChangedNodes;
			}
		}

		public void Compose()
		{
			XmlNode xmlParentNode = null;

			// The XmlNode constructors have no document to load namespaces from, so they must pass
			// their own manager.
			if (xmlDocument != null && nm == null)
			{
				nm = SVCoreUtility.LoadXmlNamespace(xmlDocument);
			}

			if (xmlDocument != null)
			{
				xmlParentNode = xmlDocument.SelectSingleNode("my:myFields", nm);
			}
			else
			{
				System.Xml.XmlNode xmlnode = xmlElement;

				xmlParentNode = xmlnode;
			}

			if (obj != null)
			{
				ComposeLoops(xmlParentNode, obj);
			}
		}


		/// <summary>
		/// Works in three stages: classify the shape of objParentReturnData, handle each array as a
		/// table, then handle each nested non-array structure. Rows and structures are handled by
		/// recursion, so deeper arrays are matched only within their own row node.
		/// </summary>
		public void ComposeLoops(XmlNode objParentNode, object objParentReturnData)
		{
			if (objParentReturnData != null)
			{
				ArrayList simpleTableNames = new ArrayList();
				ArrayList simpleStructs = new ArrayList();

				FieldInfo[] objReturnData = objParentReturnData.GetType().GetFields();

				bool isBasicType = false;



				// An array whose element type is basic, e.g. string[], makes every path in fields
				// a candidate table name, later matched by exact equality.
				try
				{
					//To identify union/array of basic type
					Type t = objParentReturnData.GetType().GetElementType();

					if (t != null)
					{
						if (SVCoreUtility.IsBasicType(t.Name))
						{
							isBasicType = true;
							foreach (string f in fields)
							{
								simpleTableNames.Add(f);
							}
						}
					}
				}
				catch (Exception)
				{
					isBasicType = false;
				}


				//To identify simple structures
				bool isSimpleStruct = false;

				// Array types expose no public fields, so an empty field list together with
				// IsArray marks an array of complex elements. It is handled as one table named
				// after the element type.
				if (isBasicType == false)
				{
					if (objReturnData == null || objReturnData.Length == 0)
					{
						isSimpleStruct = objParentReturnData.GetType().IsArray;
					}

					if (isSimpleStruct)
					{
						//setting the element type name
						Type t = objParentReturnData.GetType().GetElementType();
						if (t != null)
						{
							simpleTableNames.Add(t.Name);
						}
					}
					else
					{
						//regular complex types

						foreach (FieldInfo a in objReturnData)
						{
							// Array fields become tables. Non-array fields whose type, after
							// unwrapping Nullable, is neither basic nor an enum become structures.
							// Basic and enum fields are skipped here.
							if (a.FieldType.IsArray)
							{
								simpleTableNames.Add(a.Name);
							}
							else
							{
								Type ttt = a.FieldType;
								if (Nullable.GetUnderlyingType(ttt) != null)
								{
									ttt = Nullable.GetUnderlyingType(ttt);
								}
								if ((!SVCoreUtility.IsBasicType(ttt.Name)) && (!ttt.IsEnum))
								{
									simpleStructs.Add(a.Name);
								}
							}
						}

					}
				}




				foreach (string simpleTableName in simpleTableNames)//coming with the GFT_IS
				{
					// For the isSimpleStruct case the element type name is not a field, so
					// GetField yields null, the FieldType access throws, and the catch leaves this
					// false.
					bool hasBasicTypeArrayType = isBasicType;

					if (isBasicType == false)
					{	 
						try
						{
							System.Reflection.FieldInfo objField = objParentReturnData.GetType().GetField(simpleTableName);
							Type fieldElement = objField.FieldType;
							if (fieldElement.IsArray)
							{
								fieldElement = fieldElement.GetElementType();
								if (fieldElement != null)
								{
									if (SVCoreUtility.IsBasicType(fieldElement.Name))
									{
										hasBasicTypeArrayType = true;
									}
								}
							}
						}
						catch (Exception)
						{
							hasBasicTypeArrayType = false;
						}
					}

					ArrayList tableFieldNames = new ArrayList();

					foreach (string f in fields)
					{
						if (!hasBasicTypeArrayType)
						{
							// Every path must contain a dot here, since LastIndexOf returning -1
							// makes Substring throw. Example: ORDER.ITEM.MATNR has the parent
							// chain ORDER.ITEM and goes to table ITEM.
							string strParentChainField = f.Substring(0, f.LastIndexOf("."));
							// The table name must match the last whole segment of the parent
							// chain, so a table named "ITEM" does not claim fields under "LINEITEM".
							if (strParentChainField == simpleTableName || strParentChainField.EndsWith("." + simpleTableName))
							{
								tableFieldNames.Add(f);
							}
						}
						else
						{
							// For basic arrays the path must equal the table name exactly.
							if (f.Equals(simpleTableName))
							{
								tableFieldNames.Add(f);
							}
						}
					}

					object objParentTableData = null;

					// Only a regular complex value holds the array in a named field; in the other
					// two shapes the value itself is the array.
					if (isBasicType == false && isSimpleStruct == false)
					{
						System.Reflection.FieldInfo objField = objParentReturnData.GetType().GetField(simpleTableName);
						objParentTableData = objField.GetValue(objParentReturnData);
					}
					else
					{
						objParentTableData = objParentReturnData;
					}

					// Table names come only from array fields or array values, so the cast holds;
					// a null field gives a null table and leaves tableCount at 1.
					Array table = (Array)objParentTableData;

					int tableCount = 1;

					if (objParentTableData != null)
					{
						tableCount = table.Length;
						if (tableCount == 0)
						{
							tableCount = 1;
							//At least one record must present to copy/paste the template					
						}
					}


					if (tableFieldNames.Count > 0)
					{
						// In InputMapping, at least it has one primitive type field in structTable
						// by taking it count of occurance existing in the XML we identify record count

						TalberenMappingData dataItem = mappingDataCollection.GetDataForWebServiceField(tableFieldNames[0].ToString());
						// Every occurrence of the first mapped field below objParentNode counts as
						// an existing row; the parent of the first occurrence is the row whose
						// XPath is recorded.
						XmlNodeList changedNodes = objParentNode.SelectNodes(".//my:" + dataItem.FormField, nm);
						if (changedNodes != null && changedNodes.Count > 0)
						{
							XmlNode lightUp = changedNodes[0].ParentNode;
							if (lightUp != null)
								lstChangedNodes.Add(SVCoreUtility.GetXPath(lightUp, false));
						}
						XmlNode templateNode = objParentNode.SelectSingleNode(".//my:" + dataItem.FormField, nm);

						int counter = tableFieldNames.Count;

						// If the first field is not in the form, the remaining mapped fields are
						// tried in order and the first one found becomes the template; dataItem
						// and changedNodes then follow the last field tried.
						if (templateNode == null)
						{

							for (int fldCounter = 1; fldCounter < counter; fldCounter++)
							{
								dataItem = mappingDataCollection.GetDataForWebServiceField(tableFieldNames[fldCounter].ToString());

								changedNodes = objParentNode.SelectNodes(".//my:" + dataItem.FormField, nm); ;
								templateNode = objParentNode.SelectSingleNode(".//my:" + dataItem.FormField, nm);
								if (templateNode != null)
								{
									break;
								}

							}
						}


						if (templateNode == null)
						{
							// Reached when no mapped field of this table exists under
							// objParentNode; the message names the last form field tried.
							throw new Exception(string.Format(rm.GetString("WebService.InvalidMapping"), dataItem.FormField));
						}

						//Simple structure or any other types
						for (int j = 0; j < tableCount - changedNodes.Count; j++)
						{
							// Adds tableCount minus the existing count in copies, e.g. 3 array
							// entries and 1 row give 2 clones; nothing is added when rows already
							// suffice.
							XmlNode parentTemplateNode = templateNode.ParentNode;
							XmlNode cloneNode = parentTemplateNode.CloneNode(true);

							// Basic arrays clone the value node into the same parent. Other tables
							// clone the whole row (the template's parent) and append it to the
							// row's parent, so rows stay siblings.
							if (hasBasicTypeArrayType == true)
							{
								cloneNode = templateNode.CloneNode(true);
								parentTemplateNode.AppendChild(cloneNode);
							}
							else
							{
								parentTemplateNode.ParentNode.AppendChild(cloneNode);
							}
						}

						//Remove extra nodes (if any)
						changedNodes = objParentNode.SelectNodes(".//my:" + dataItem.FormField, nm);
						// Excess occurrences are removed from the end: with 5 occurrences and
						// tableCount 2, indexes 4, 3 and 2 go. Non-basic tables drop the whole
						// row; basic arrays drop only the value node.
						int existingCount = changedNodes.Count;
						int diff = existingCount - tableCount;

						if (diff > 0)
						{
							for (int z = existingCount; z > tableCount; z--)
							{
								XmlNode currentNode = changedNodes[z - 1];
								XmlNode currentParentNode = currentNode.ParentNode;

								//Remove the appended nodes if and only if they are not present in the SAP posting result 
								if (hasBasicTypeArrayType == false)
								{
									currentParentNode.ParentNode.RemoveChild(currentParentNode);
								}
								else
								{
									currentParentNode.RemoveChild(currentNode);
								}
							}
						}

						// Reselected so the list reflects the clones and removals before values
						// are written.
						changedNodes = objParentNode.SelectNodes(".//my:" + dataItem.FormField, nm);


						//Setting the values
						if ((table != null) && (table.Length > 0))
						{
							for (int index = 0; index < changedNodes.Count; index++)
							{
								//Assigning values to each nodes 
								XmlNode currentLoopNode = changedNodes[index];

								//Read object Value to populate the loop
								object theCurrenObject = table.GetValue(index);

								// This row node is the parent for the recursive call at the end of
								// the iteration, so the element's nested arrays and structures are
								// matched only within this row.
								XmlNode currentParentNode = currentLoopNode.ParentNode;



								foreach (string fld in tableFieldNames)
								{
									object valueObject = table.GetValue(index);
									ReflectionWrapper rw = new ReflectionWrapper(valueObject);
									// Only the last path segment names the member read from the
									// element, e.g. MATNR from ORDER.ITEM.MATNR.
									string fieldValue = rw.GetStringValue(fld.Substring(fld.LastIndexOf(".") + 1));

									TalberenMappingData dataObject = mappingDataCollection.GetDataForWebServiceField(fld);

									XmlNode node = null;

									// All values of a basic array share one parent, so the index
									// picks the matching occurrence; rows of other tables hold one
									// node per field.
									if (hasBasicTypeArrayType)
									{
										node = currentParentNode.SelectNodes(".//my:" + dataObject.FormField, nm)[index];
									}
									else
									{
										node = currentParentNode.SelectSingleNode(".//my:" + dataObject.FormField, nm);
									}




									if (node != null)
									{
										// A non-empty value for a form field listed in
										// fieldsToEncrypt is skipped and the node keeps its text;
										// empty values are still written.
										if (!string.IsNullOrEmpty(fieldValue) && fieldsToEncrypt != null && fieldsToEncrypt.Contains(dataObject.FormField))
										{
										}
										else
										{
											node.InnerText = fieldValue;
										}
									}

								}

								//cloned nodes complete

								ComposeLoops(currentParentNode, theCurrenObject);
							}
						}
						else
						{
							//empty table
							if (changedNodes[0] != null && changedNodes[0].ParentNode != null)
							{
								// This reassigns the method parameter, so later tables and the
								// structure loop below also search from this row node.
								objParentNode = changedNodes[0].ParentNode;
							}

							foreach (string fld in tableFieldNames)
							{
								TalberenMappingData dataObject = mappingDataCollection.GetDataForWebServiceField(fld);

								XmlNode node = objParentNode.SelectSingleNode(".//my:" + dataObject.FormField, nm);
								if (node != null)
								{
									// With a null or empty array one row remains (tableCount is
									// 1), and its mapped fields are cleared.
									node.InnerText = String.Empty;
								}


							}
						}
					}
					else
					{
						// In WebServicesData.InputMappingItems, none of the primitive type fields are in structTable
						// (means the complex struct is not added in the mapping)
						//But we need to keep count same so copy/paste the first nodes


						string firstField = SVCoreUtility.GetFirstField(fields, simpleTableName);


						// A table with no directly mapped field still gets its row count matched.
						// The match uses the field SVCoreUtility.GetFirstField returns for it, and
						// nothing happens when none is returned.
						if (!String.IsNullOrEmpty(firstField))
						{

							TalberenMappingData dataObject = mappingDataCollection.GetDataForWebServiceField(firstField);

							int levelDifference = SVCoreUtility.GetLevelDifference(firstField, simpleTableName);

							XmlNodeList childLoopNodes = SVCoreUtility.GetLoopChildNodes(objParentNode, dataObject.FormField, levelDifference, nm);

							if (childLoopNodes != null && childLoopNodes.Count > 0)
							{
								if ((table != null) && (table.Length > 0))
								{
									// In structTable , at least it has one primitive type field
									// by taking it count of occurance of primitive field existing in the XML we identify record count

									int tableLength = table.Length;

									// Surplus entries clone the first row node into its parent,
									// and a shortfall removes rows from the front. Example: 4
									// entries and 2 rows give 2 clones.
									int diff = tableLength - childLoopNodes.Count;


									if (diff > 0)
									{
										for (int z = 0; z < diff; z++)
										{
											childLoopNodes[0].ParentNode.AppendChild(childLoopNodes[0].CloneNode(true));
										}
									}

									if (diff < 0)
									{
										diff = diff * (-1);

										for (int z = 0; z < diff; z++)
										{
											childLoopNodes[0].ParentNode.RemoveChild(childLoopNodes[0]);
										}
									}

									for (int count = 0; count < table.Length; count++)
									{
										object currentObj = table.GetValue(count);
										// Each row node is paired with the array element at the
										// same index for the recursive fill.
										ComposeLoops(childLoopNodes[count], currentObj);
									}
								}
							}
						}
					}
				}

				//handling simple structure ColumnItem in example/BapiTemplate/example.xml
				foreach (string simpleStructName in simpleStructs)
				{
					ArrayList structFieldNames = new ArrayList();

					// Each nested structure is filled from the paths whose parent chain ends with
					// its field name, then recursed into so its own arrays and structures are
					// handled.
					System.Reflection.FieldInfo objField = objParentReturnData.GetType().GetField(simpleStructName);

					if (objField != null)
					{
						object objStructData = null;


						objStructData = objField.GetValue(objParentReturnData);



						if (objStructData != null)
						{
							XmlNode objParentXmlNode = objParentNode;


							//processing starts from here
							foreach (string f in fields)
							{
								string strParentChainField = f.Substring(0, f.LastIndexOf("."));
								if (strParentChainField == simpleStructName || strParentChainField.EndsWith("." + simpleStructName))
								{
									structFieldNames.Add(f);
								}
							}

							if (structFieldNames.Count > 0)
							{
								if (objStructData != null)
								{
									for (int indexPos = 0; indexPos < structFieldNames.Count; indexPos++)
									{
										if (structFieldNames[indexPos] != null)
										{
											//The ccurrent field ex. BPCS-DOCUMENTHEADER
											string fld = structFieldNames[indexPos].ToString();

											//Getting the map object
											TalberenMappingData dataObject = mappingDataCollection.GetDataForWebServiceField(fld);

											//Getting a node with the mapped value
											XmlNode currentNode = objParentNode.SelectSingleNode(".//my:" + dataObject.FormField, nm);

											if (currentNode != null)
											{
												// When the second matched field is non-repeating,
												// its parent becomes the node passed to the
												// recursive call; otherwise recursion starts from
												// objParentNode.
												if (indexPos == 1 && dataObject.Repeating == false)
												{
													objParentXmlNode = currentNode.ParentNode;
												}

												if (fld.Contains("."))
												{
													// Only the last segment names the member, e.g.
													// HEADER.DOC_DATE becomes DOC_DATE.
													fld = fld.Substring(fld.LastIndexOf(".") + 1);
												}

												ReflectionWrapper rw = new ReflectionWrapper(objStructData);

												//Introduced 11.6 support multiple occurrences
												string fieldValue = null;

												object objValue = rw.GetObjectValue(fld);

												//There was a node in the node with static value
												XmlNodeList listField = currentNode.ParentNode.ChildNodes;
												//2018-07-09: Change to support selection label on selection screen -- start

												int counter = listField.Count;

												// Following siblings with the same name are deleted,
												// so two adjacent my:F nodes become one. The
												// remaining node is emptied before any value is
												// written, and it stays empty when the member is
												// null.
												if (counter > 1 && currentNode.NextSibling != null && currentNode.Name == currentNode.NextSibling.Name)
												{
													//remove the static value
													while (currentNode.NextSibling != null && currentNode.Name == currentNode.NextSibling.Name)
													{

														// The next sibling is removed each pass until no
														// repeat of this field follows the node.
														currentNode.ParentNode.RemoveChild(currentNode.NextSibling);
													}

													currentNode.InnerText = string.Empty;
												}
												else
												{
													currentNode.InnerText = String.Empty;
												}

												//2018-07-09: Change to support selection label on selection screen -- End


												if (objValue != null)
												{
													if (objValue.GetType().IsArray == false)
													{

														fieldValue = rw.GetStringValue(fld);

														//2018-07-09: Change to support selection label on selection screen -- Start 
														if (fieldValue != null && fieldValue.Length > 0)
														{

															if (!string.IsNullOrEmpty(fieldValue) && fieldsToEncrypt != null && fieldsToEncrypt.Contains(dataObject.FormField))
															{
															}
															else
															{
																currentNode.InnerText = fieldValue;
															}
														}
														else
														{
															currentNode.InnerText = String.Empty;
														}

														//2018-07-09: Change to support selection label on selection screen -- End 
													}
													else
													{
														//loop through all values
														Array arrDataValue = (Array)objValue;
														int counterA = arrDataValue.Length;



														// An array value gives one node per element: length
														// minus one clones of the emptied node are appended,
														// e.g. 3 values give 2 clones. An empty array leaves
														// the single empty node.
														for (int x = 0; x < counterA - 1; x++)
														{
															currentNode.ParentNode.AppendChild(currentNode.CloneNode(true));
														}


														// All matches under the parent are reselected in
														// document order so counterB addresses the clones;
														// null elements are written as empty text.
														listField = currentNode.ParentNode.SelectNodes(".//my:" + dataObject.FormField, nm);

														for (int counterB = 0; counterB < counterA; counterB++)
														{
															//get the int value into the data value
															object simpleItemValue = arrDataValue.GetValue(counterB);

															if (simpleItemValue != null)
															{
																fieldValue = simpleItemValue.ToString();
															}
															else
															{
																fieldValue = string.Empty;
															}

															//2018-07-09: Change to support selection label on selection screen -- Start
															if (fieldValue != null && fieldValue.Length > 0)
															{


																if (!string.IsNullOrEmpty(fieldValue) && fieldsToEncrypt != null && fieldsToEncrypt.Contains(dataObject.FormField))
																{
																}
																else
																{
																	listField[counterB].InnerText = fieldValue;
																}
															}
															else
															{
																listField[counterB].InnerText = String.Empty;
															}
															//2018-07-09: Change to support selection label on selection screen -- End
														}
													}
												}

											}


										}
									}
								}
							}

							// Recursion uses objParentXmlNode, which is objParentNode unless the
							// second field moved it.
							ComposeLoops(objParentXmlNode, objStructData);
						}
					}
				}
			}
		}
	}
}
