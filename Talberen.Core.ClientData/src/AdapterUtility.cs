/*
 * Converts the program's adapter data objects to and from XML, builds a DataAdapterConfig from a
 * configuration document, and evaluates single IF-style conditions written as operand and operator
 * strings. Serialization starts from TxAdapterobjtoXML or ReferenceAdapterobjtoXML, which put
 * field and loop elements under a MapperData root through per-item builders. XmlToAdapterobject
 * reads that layout back, and the XmlToRFQ methods read reference-data layouts. LoopData trees are
 * written and read recursively, so nested loops keep their parent-child shape both ways. Every
 * member is static and no state is shared between calls, so the methods can be called in any
 * order.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Talberen.Common.Logging;
using Talberen.Core.ClientData.Transaction;
using Talberen.Core.ClientData.Enums;
using Talberen.Core.ClientData.ReferenceData;

namespace Talberen.Core.ClientData
{
    /// <summary>
    /// Static-only helper; it holds no fields, so each call depends only on its arguments and the
    /// XML or objects passed in.
    /// </summary>
    public sealed class AdapterUtility
    {
        #region Constructors

        /// <summary>
        /// The private constructor stops instances from being created, so callers can only use the
        /// static members.
        /// </summary>
        private AdapterUtility() { }

        #endregion

        /// <summary>
        /// Cloning method to make a separate Copy for values as used from PopUp Mode cache.
        /// </summary>
        /// <param name="lstRowSourcefield"></param>
        /// <returns></returns>
        public static List<RowSourceField> CloneRowSourcefieldlist(List<RowSourceField> lstRowSourcefield)
        {
            // The result is a new list, so adding or removing entries does not touch the cached
            // list; each element is replaced by its Clone() result, in the same order. A null
            // input list throws when the foreach starts.
            List<RowSourceField> CloneList = new List<RowSourceField>();
            foreach (RowSourceField RSField in lstRowSourcefield)
            {
                CloneList.Add(RSField.Clone());
            }
            return CloneList;
        }

        /// <summary>
        /// Cloning method to make a separate Copy for values as used from PopUp Mode cache.
        /// </summary>
        /// <param name="lstRowSourcefield"></param>
        /// <returns></returns>
        public static List<ReferenceDataField> CloneReferencefieldlist(List<ReferenceDataField> lstRowSourcefield)
        {
            // Same pattern as CloneRowSourcefieldlist, for reference-data fields: a new list
            // holding each field's Clone() result in the original order.
            List<ReferenceDataField> CloneList = new List<ReferenceDataField>();
            foreach (ReferenceDataField RSField in lstRowSourcefield)
            {
                CloneList.Add(RSField.Clone());
            }
            return CloneList;
        }

        /// <summary>
        /// Maps the children of the Config root element onto a new DataAdapterConfig. Unconditional
        /// reads come first. Optional elements are then read only when present, so absent ones
        /// leave the object's defaults. The later steps depend on earlier values, so their order
        /// matters.
        /// </summary>
        public static DataAdapterConfig CreateConfigObject(XDocument pobjConfig)
        {
            DataAdapterConfig objConfig = new DataAdapterConfig();
            // Every read below is relative to this element, so the document's root element must be
            // named Config.
            XElement Configxml = pobjConfig.Element("Config");
            objConfig.CanChangeFormat = Configxml.GetValueOfElement<bool>("CanChangeFormat");
            objConfig.WriteItemHeader = Configxml.GetValueOfElement<bool>("WriteItemHeader");
            objConfig.WriteLogHeaderEnabled = Configxml.GetValueOfElement<bool>("WriteLogHeaderEnabled");
            objConfig.IsExtendedLogEnabled = Configxml.GetValueOfElement<bool>("IsExtendedLogEnabled");
            objConfig.DataSourceName = Configxml.GetValueOfElement<string>("FileName");
            objConfig.SelectedRange = Configxml.GetValueOfElement<string>("SelectedRange");
            objConfig.HeaderRowsource = Configxml.GetValueOfElement<string>("RowSource");
            // This value can be replaced further down by DataSourcePassword when that element
            // exists.
            objConfig.DbPassword = Configxml.GetValueOfElement<string>("Password");
            objConfig.SheetType = Configxml.GetValueOfElement<string>("SheetType");
            objConfig.StopSAPISRunIfErrorEncountered = Configxml.GetValueOfElement<bool>("StopSAPISRunIfError");
            objConfig.StartRow = Configxml.GetValueOfElement<int>("StartRow");
            objConfig.Backup = Configxml.GetValueOfElement<bool>("BackupSap");
            objConfig.BackupSheet = Configxml.GetValueOfElement<string>("BackupRowSource");
            objConfig.EndRow = Configxml.GetValueOfElement<int>("EndRow");
            objConfig.MappingPattern = Configxml.GetValueOfElement<string>("MappingPattern");
            objConfig.EmptyRowThreshold = Configxml.GetValueOfElement<int>("EmptyRowThreshold");
            objConfig.ErrorRowThreshold = Configxml.GetValueOfElement<int>("ErrorRowThreshold");
            objConfig.ProcessOneRowOnly = Configxml.GetValueOfElement<bool>("ProcessOneRowOnly");
            objConfig.DoNotSave = Configxml.GetValueOfElement<bool>("DoNotSaveDataFile");
            objConfig.SaveInterval = Configxml.GetValueOfElement<int>("SaveDsInterval");
            objConfig.SaveAfterRun = Configxml.GetValueOfElement<bool>("SaveDsAtEnd");
            objConfig.SaveAndCloseDataFile = Configxml.GetValueOfElement<bool>("SaveAndCloseDataFile");
            objConfig.DataReadPreference = Configxml.GetValueOfElement<string>("DataReadPreference");
            // RunType is a nested object that must be created before its six properties are filled
            // from the flat Config children.
            objConfig.RunType = new RunTypeData();
            objConfig.RunType.ObjRunType = Configxml.GetValueOfElement<RunType>("RunOption");
            objConfig.RunType.UseErrPrefix = Configxml.GetValueOfElement<bool>("UseErrPrefix");
            objConfig.RunType.ErrPrefix = Configxml.GetValueOfElement<string>("ErrorPrefixString");
            objConfig.RunType.ErrColor = Configxml.GetValueOfElement<string>("ErrorHighlightColor");
            objConfig.RunType.FixPrefix = Configxml.GetValueOfElement<string>("FixPrefix");
            objConfig.RunType.FixColor = Configxml.GetValueOfElement<string>("FixColor");
            objConfig.Validate = Configxml.GetValueOfElement<bool>("Validate");
            objConfig.StopAfterNTransactionsValue = Configxml.GetValueOfElement<int>("StopAfterNTransactions");
            objConfig.FullDataValidate = Configxml.GetValueOfElement<bool>("FullDataValidate");
            objConfig.CustomizedRunCount = Configxml.GetValueOfElement<int>("CustomizedRunCount");
            objConfig.OfflineValidate = Configxml.GetValueOfElement<bool>("OfflineValidate");
            // LogInfo is optional. Without it the log column settings and CustomLogs are not
            // assigned here.
            var logInfoXml = Configxml.Element("LogInfo");
            if (logInfoXml != null)
            {
                objConfig.LogColumn = logInfoXml.GetValueOfElement<string>("Log");
                objConfig.ValidateLog = logInfoXml.GetValueOfElement<string>("ValidateLog");
                objConfig.ExtendedLog = logInfoXml.GetValueOfElement<string>("ExtendedLog");
                objConfig.WriteExtLogAs = logInfoXml.GetValueOfElement<string>("WriteExtLogAs");
                // CustomLogs is created only when at least one CustomLog element exists, so with
                // none it keeps its default value rather than becoming an empty list. The stored
                // items are the XElement instances from the input document itself.
                if (logInfoXml.Elements("CustomLog").Count() > 0)
                {
                    objConfig.CustomLogs = new List<XElement>();
                    foreach (XElement xellog in logInfoXml.Elements("CustomLog"))
                        objConfig.CustomLogs.Add(xellog);
                }
            }
            // DataSourcePassword takes priority over Password because it is read after it and
            // overwrites DbPassword.
            if (Configxml.Element("DataSourcePassword") != null)
            {
                objConfig.DbPassword = Configxml.GetValueOfElement<string>("DataSourcePassword");
            }
            // SaveAndCloseDataFile overrides the two save flags read earlier. For example,
            // DoNotSaveDataFile=true with SaveAndCloseDataFile=true ends with DoNotSave=false and
            // SaveAfterRun=true. This must stay after those reads to take effect.
            if (objConfig.SaveAndCloseDataFile == true)
            {
                objConfig.DoNotSave = false;
                objConfig.SaveAfterRun = true;
            }
            // IsSplitDocument has to be set before the SolutionType block, because that block
            // checks it.
            if (Configxml.Element("IsSplitDocument") != null)
            {
                objConfig.IsSplitDocument = Configxml.GetValueOfElement<bool>("IsSplitDocument");
            }
            if (Configxml.Element("SolutionType") != null)
            {
                objConfig.SolutionType = Configxml.GetValueOfElement<SolutionType>("SolutionType");
                // A SolutionType from the XML is kept only for split documents. With
                // IsSplitDocument false or absent, any value read here is replaced by Default.
                if (!objConfig.IsSplitDocument)
                    objConfig.SolutionType = SolutionType.Default;
            }
            // The remaining optional elements are each guarded by their own presence check. A
            // missing element leaves the property as DataAdapterConfig initializes it.
            if (Configxml.Element("SplitRows") != null)
            {
                objConfig.SplitRows = Configxml.GetValueOfElement<int>("SplitRows");
            }
            if (Configxml.Element("SkipFieldIndicator1") != null)
            {
                objConfig.SkipFieldIndicator = Configxml.GetValueOfElement<string>("SkipFieldIndicator1");
            }
            if (Configxml.Element("TrimDataBeforeUpload") != null)
            {
                objConfig.TrimDataBeforeUpload = Configxml.GetValueOfElement<string>("TrimDataBeforeUpload");
            }
            if (Configxml.Element("PreserveData") != null)
            {
                objConfig.PreserveData = Configxml.GetValueOfElement<bool>("PreserveData");
            }
            if (Configxml.Element("MultiByteColumnval") != null)
            {
                objConfig.MultiByteColumnval = Configxml.GetValueOfElement<string>("MultiByteColumnval");
            }
            if (Configxml.Element("ScriptType") != null)
            {
                objConfig.ScriptType = Configxml.GetValueOfElement<string>("ScriptType");
            }
            objConfig.CreateCustomCom = Configxml.GetValueOfElement<bool>("CreateCustomExcel");
            TalberenLogger.Instance.LogInformation("Config object created successfully.");
            return objConfig;
        }

        /// <summary>
        /// Evaluates one condition and returns its truth value. Equality and ordered operators
        /// first try decimal arithmetic on the operands, then fall back to case-insensitive ordinal
        /// string rules. strRightOperandValue2 is used only by {BETWEEN} and {FROM_TO}. An operator
        /// that matches no case returns false.
        /// </summary>
        public static bool ProcessIfStructure(string strLeftOperandValue, string strOperator, string strRightOperandValue, string strRightOperandValue2)
        {
            decimal dLeftOperandValue = decimal.Zero;
            decimal dRightOperandValue = decimal.Zero;
            decimal dRightOperandValue2 = decimal.Zero;
            bool bStatus = false;
            bool bIsDoneCalculations = false;

            switch (strOperator)
            {
                case "=":
                case "<>":
                    // The case-insensitive string match comes first, so "abc" equals "ABC" without
                    // any numeric parsing.
                    bStatus = strLeftOperandValue.Equals(strRightOperandValue, StringComparison.OrdinalIgnoreCase);
                    if (bStatus == false)
                    {
                        //if compare with string doen't happen try comparing with decimal
                        decimal.TryParse(strLeftOperandValue, out dLeftOperandValue);
                        decimal.TryParse(strRightOperandValue, out dRightOperandValue);
                        // The numeric fallback applies only when both operands parse to a non-zero
                        // decimal. For example, "10" and "10.00" both give 10 and compare equal.
                        // "0" and "0.0" parse to zero and stay unequal, as do operands that fail
                        // to parse.
                        if (dLeftOperandValue != decimal.Zero && dRightOperandValue != decimal.Zero)
                        {
                            bStatus = (dLeftOperandValue == dRightOperandValue);
                        }
                        else
                        {
                            bStatus = false;
                        }
                    }
                    // "<>" reuses the equality result and negates it, so every rule above applies
                    // in reverse. For example, "10" <> "10.00" is false.
                    if (strOperator.Equals("<>")) //if not equal.
                        bStatus = !bStatus;
                    break;
                // Blank means an empty string only. A value holding just spaces counts as not
                // blank.
                case "{BLANK}":
                    bStatus = (strLeftOperandValue.Length == 0);
                    break;
                case "{NOT_BLANK}":
                    bStatus = (strLeftOperandValue.Length > 0);
                    break;
                // Both tests ignore case, so "ABC123" starts with "abc" and contains "C1".
                case "{STARTS_WITH}":
                    bStatus = strLeftOperandValue.StartsWith(strRightOperandValue, StringComparison.OrdinalIgnoreCase);
                    break;
                case "{CONTAINS}":
                    bStatus = (strLeftOperandValue.IndexOf(strRightOperandValue, StringComparison.OrdinalIgnoreCase) >= 0);
                    break;
                case "{CONTAINS_SPACE}":
                    // This test looks only for the ordinary space character, not for tabs or other
                    // whitespace.
                    bStatus = strLeftOperandValue.Contains(" ");
                    break;
                case ">":
                case ">=":
                case "<":
                case "<=":
                case "{BETWEEN}":
                case "{FROM_TO}":
                    // Only this group runs inside the try. If an exception occurs, bStatus has not
                    // been assigned yet, so the method logs and returns false.
                    try
                    {
                        bIsDoneCalculations = false;
                        //Try to convert left and right operand to decimal if successful do decimal calculations.
                        //if conversion is not successful do alpha numeric sort compare.
                        bIsDoneCalculations = decimal.TryParse(strLeftOperandValue, out dLeftOperandValue);
                        bIsDoneCalculations &= decimal.TryParse(strRightOperandValue, out dRightOperandValue);
                        // Only the range operators need the upper bound. For the plain comparisons
                        // an unparsable strRightOperandValue2 does not force string mode.
                        if (strOperator.Equals("{BETWEEN}") || strOperator.Equals("{FROM_TO}"))
                        {
                            bIsDoneCalculations &= decimal.TryParse(strRightOperandValue2, out dRightOperandValue2);
                        }

                        if (bIsDoneCalculations)
                        {
                            switch (strOperator)
                            {
                                case ">":
                                    bStatus = (dLeftOperandValue > dRightOperandValue);
                                    break;
                                case ">=":
                                    bStatus = (dLeftOperandValue >= dRightOperandValue);
                                    break;
                                case "<":
                                    bStatus = (dLeftOperandValue < dRightOperandValue);
                                    break;
                                case "<=":
                                    bStatus = (dLeftOperandValue <= dRightOperandValue);
                                    break;
                                case "{BETWEEN}":
                                    // {BETWEEN} excludes both bounds while {FROM_TO} includes
                                    // them. With left 5, bounds 1 and 5: BETWEEN gives false (5 <
                                    // 5 fails) and FROM_TO gives true.
                                    bStatus = (dLeftOperandValue > dRightOperandValue) && (dLeftOperandValue < dRightOperandValue2);
                                    break;
                                case "{FROM_TO}":
                                    bStatus = (dLeftOperandValue >= dRightOperandValue) && (dLeftOperandValue <= dRightOperandValue2);
                                    break;
                            }
                        }
                        else
                        {
                            // If any needed operand is not numeric, the comparison is ordinal and
                            // case-insensitive, character by character. For example, "10a" > "9"
                            // is false because '1' sorts before '9'.
                            switch (strOperator)
                            {
                                case ">":
                                    bStatus = (String.Compare(strLeftOperandValue, strRightOperandValue, StringComparison.OrdinalIgnoreCase) > 0);
                                    break;
                                case ">=":
                                    bStatus = (String.Compare(strLeftOperandValue, strRightOperandValue, StringComparison.OrdinalIgnoreCase) >= 0);
                                    break;
                                case "<":
                                    bStatus = (String.Compare(strLeftOperandValue, strRightOperandValue, StringComparison.OrdinalIgnoreCase) < 0);
                                    break;
                                case "<=":
                                    bStatus = (String.Compare(strLeftOperandValue, strRightOperandValue, StringComparison.OrdinalIgnoreCase) <= 0);
                                    break;
                                case "{BETWEEN}":
                                    // In string mode the upper-bound test is written with the
                                    // operands swapped (bound compared to left > 0), which is the
                                    // same as left < bound. Lower bound exclusive, upper exclusive
                                    // for BETWEEN; both inclusive for FROM_TO.
                                    bStatus = (String.Compare(strLeftOperandValue, strRightOperandValue, StringComparison.OrdinalIgnoreCase) > 0) && (String.Compare(strRightOperandValue2, strLeftOperandValue, StringComparison.OrdinalIgnoreCase) > 0);
                                    break;
                                case "{FROM_TO}":
                                    bStatus = (String.Compare(strLeftOperandValue, strRightOperandValue, StringComparison.OrdinalIgnoreCase) >= 0) && (String.Compare(strRightOperandValue2, strLeftOperandValue, StringComparison.OrdinalIgnoreCase) >= 0);
                                    break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception message is appended directly after the text with no
                        // separator.
                        TalberenLogger.Instance.LogError("Exception in processing if condition." + ex.Message);
                    }
                    break;
            }
            return bStatus;
        }

        /// <summary>
        /// Builds the MapperData document in a fixed order: top-level RowSourceField elements, then
        /// LoopData trees, then an optional CustomLogs wrapper, then FirstRun and
        /// CustomLogIdentifier. XmlToAdapterobject expects the fields and loops as direct children
        /// of MapperData.
        /// </summary>
        public static XDocument TxAdapterobjtoXML(TxAdapterData adapterdataObj)
        {
            XDocument xdocAdapterdata = new XDocument();
            xdocAdapterdata.Add(new XElement("MapperData"));
            // Fields must not be null, because FieldsObjtoXml iterates it directly. A null
            // LoopsInfo is tolerated by LoopDataObjtoXml.
            FieldsObjtoXml(adapterdataObj.Fields, xdocAdapterdata.Element("MapperData"));
            LoopDataObjtoXml(adapterdataObj.LoopsInfo, xdocAdapterdata.Element("MapperData"));
            // The CustomLogs wrapper is written only for a non-empty list, so no empty CustomLogs
            // element appears in the output.
            if (adapterdataObj.CustomLogs != null && adapterdataObj.CustomLogs.Count > 0)
            {
                xdocAdapterdata.Element("MapperData").Add(new XElement("CustomLogs"));
                FieldsObjtoXml(adapterdataObj.CustomLogs, xdocAdapterdata.Element("MapperData").Element("CustomLogs"));
            }
            // Root is the MapperData element added above, so these two values become its last
            // children.
            xdocAdapterdata.Root.Add(new XElement("FirstRun", adapterdataObj.FirstRun));
            xdocAdapterdata.Root.Add(new XElement("CustomLogIdentifier", adapterdataObj.CustomLogFilterRunIdentifier));
            return xdocAdapterdata;
        }

        /// <summary>
        /// Writes one RefernceDataList element per input object, keeping the list order.
        /// XmlToRFQAdapterWriterObject reads this same element name back, spelling included.
        /// </summary>
        public static XDocument ReferenceAdapterobjtoXML(List<RFQAdapterData> adapterdataObj)
        {
            XDocument xdocAdapterdata = new XDocument();
            xdocAdapterdata.Add(new XElement("MapperData"));
            foreach (var referencedata in adapterdataObj)
            {
                // Each row gets its own container, so the fields of different input objects stay
                // grouped after serialization.
                XElement xelReferenceDataList = new XElement("RefernceDataList");
                FieldsReferenceObjtoXml(referencedata.Fields, xelReferenceDataList);
                xdocAdapterdata.Element("MapperData").Add(xelReferenceDataList);
            }
            return xdocAdapterdata;
        }

        /// <summary>
        /// Builds a single-row reference document and also records the raw JSON text. The
        /// JsonString element comes before the RefernceDataList element.
        /// </summary>
        public static XDocument ReferenceJsonAdapterobjtoXML(RFQAdapterData adapterdataObj, string jsonString)
        {
            XDocument xdocAdapterdata = new XDocument();
            xdocAdapterdata.Add(new XElement("MapperData"));
            //Store Json Input
            XElement xelJsonString = new XElement("JsonString");
            // The JSON is kept as an attribute value on an element of the same name. XML escaping
            // of quotes and angle brackets happens when the document is serialized.
            xelJsonString.SetAttributeValue("JsonString", jsonString);
            xdocAdapterdata.Element("MapperData").Add(xelJsonString);

            XElement xelReferenceDataList = new XElement("RefernceDataList");
            FieldsReferenceObjtoXml(adapterdataObj.Fields, xelReferenceDataList);
            xdocAdapterdata.Element("MapperData").Add(xelReferenceDataList);
            return xdocAdapterdata;
        }

        /// <summary>
        /// Reverses TxAdapterobjtoXML for fields, loops and custom logs; FirstRun and
        /// CustomLogIdentifier are not read here. The MapperData element must exist, since each
        /// branch dereferences it.
        /// </summary>
        public static TxAdapterData XmlToAdapterobject(XDocument xdocAdapterdata)
        {
            TxAdapterData adpaterdataObj = new TxAdapterData();
            // Fields are taken only from RowSourceField elements directly under MapperData. Those
            // inside LoopData or CustomLogs are handled by their own branches.
            if (xdocAdapterdata.Descendants("RowSourceField") != null)
            {
                adpaterdataObj.Fields = new List<RowSourceField>();
                AddtoRowSourcefields(xdocAdapterdata.Element("MapperData").Elements("RowSourceField"), adpaterdataObj.Fields);
            }
            // GetParallelLoops rebuilds nested LoopData elements recursively into LoopsInfo.
            if (xdocAdapterdata.Element("MapperData").Elements("LoopData") != null)
            {
                adpaterdataObj.LoopsInfo = new List<LoopData>();
                GetParallelLoops(xdocAdapterdata.Element("MapperData").Elements("LoopData"), adpaterdataObj.LoopsInfo);
            }
            // CustomLogs stays unassigned when the wrapper element is missing, matching the
            // writer, which omits the wrapper for an empty list.
            if (xdocAdapterdata.Element("MapperData").Element("CustomLogs") != null)
            {
                adpaterdataObj.CustomLogs = new List<RowSourceField>();
                AddtoRowSourcefields(xdocAdapterdata.Element("MapperData").Element("CustomLogs").Elements("RowSourceField"), adpaterdataObj.CustomLogs);
            }
            TalberenLogger.Instance.LogInformation("Convert XML to adapter object : Success");
            return adpaterdataObj;
        }

        /// <summary>
        /// Reads the element-based reference layout at
        /// Root/ReferenceDataFieldList/ReferenceDataFieldDetail. This differs from the
        /// attribute-based RefernceDataList layout that the writer methods produce.
        /// </summary>
        public static RFQAdapterData XmlToRFQAdapterObject(XDocument xdocAdapterdata)
        {
            RFQAdapterData adpaterdataObj = new RFQAdapterData();
            if (xdocAdapterdata.Descendants("ReferenceDataFieldDetail") != null)
            {
                adpaterdataObj.Fields = new List<ReferenceDataField>();
                // The path starts at Root, so the root element may have any name, but
                // ReferenceDataFieldList must be its direct child.
                AddtoRowSourceRFQfields(xdocAdapterdata.Root.Element("ReferenceDataFieldList").Elements("ReferenceDataFieldDetail"), adpaterdataObj.Fields);
            }
            return adpaterdataObj;
        }

        /// <summary>
        /// Reads the layout written by ReferenceAdapterobjtoXML. Each RefernceDataList becomes one
        /// RFQAdapterWriterData, and its ReferenceDataField attributes fill the fields in document
        /// order.
        /// </summary>
        public static List<RFQAdapterWriterData> XmlToRFQAdapterWriterObject(XDocument xdocAdapterdata)
        {
            List<RFQAdapterWriterData> adpaterdataObj = new List<RFQAdapterWriterData>();
            if (xdocAdapterdata.Descendants("MapperData") != null)
            {
                // MapperData must be the document's root-level element, because Element is called
                // on the document itself.
                var Mapperdata = xdocAdapterdata.Element("MapperData").Elements("RefernceDataList");
                foreach (var rowdata in Mapperdata)
                {
                    RFQAdapterWriterData rowData = new RFQAdapterWriterData();
                    rowData.Fields = new List<ReferenceDataField>();
                    // Only ReferenceDataField children are read. Other children, such as the
                    // JsonString element written by ReferenceJsonAdapterobjtoXML, sit outside the
                    // list elements and are not visited.
                    var xelList = rowdata.Elements("ReferenceDataField");
                    foreach (var xelelement in xelList)
                    {
                        rowData.Fields.Add(RowsourceRFQXWriterElementtoObject(xelelement));
                    }
                    adpaterdataObj.Add(rowData);
                }
            }
            return adpaterdataObj;
        }

        /// <summary>
        /// Turns a query result into one RFQAdapterWriterData per result row. Each row is a
        /// delimited string under NewDataSet, and its parts are paired by position with the
        /// OutputField definitions under DestinationDataInfo/OutputFields.
        /// </summary>
        public static List<RFQAdapterWriterData> QueryXmlToRFQAdapterWriterObject(XDocument xdocAdapterdata)
        {
            // Either of these two characters splits a row, and the two can be mixed within one
            // row.
            char[] delimiters = new char[] { '■', '`' };
            List<RFQAdapterWriterData> adpaterdataObj = new List<RFQAdapterWriterData>();
            if (xdocAdapterdata.Descendants("MapperData") != null)
            {
                // Every child element of NewDataSet is treated as one row, whatever its name. The
                // full chain down to NewDataSet must exist.
                var Mapperdata = xdocAdapterdata.Element("DestinationDataInfo").Element("WriterData").Element("ResultDataFromSAP").Element("NewDataSet").Elements();
                foreach (var rowdata in Mapperdata)
                {
                    var values = rowdata.Value;
                    // Adjacent delimiters produce empty parts, so an empty field keeps its
                    // position instead of shifting later values.
                    var arValues = values.Split(delimiters);
                    int iArrayIndex = 0;
                    RFQAdapterWriterData rowData = new RFQAdapterWriterData();
                    rowData.Fields = new List<ReferenceDataField>();
                    
                    // The OutputField list is read again for each row, so each row gets fresh
                    // ReferenceDataField objects.
                    var xelList = xdocAdapterdata.Element("DestinationDataInfo").Element("OutputFields").Elements("OutputField");
                    foreach (var xelelement in xelList)
                    {
                        // Parts are consumed in order. For example, the row text "1000`ABC" with
                        // two OutputFields gives values "1000" and "ABC". A row with fewer parts
                        // than OutputFields throws IndexOutOfRangeException, and extra parts are
                        // ignored.
                        rowData.Fields.Add(QueryRowsourceRFQXWriterElementtoObject(xelelement, arValues[iArrayIndex++]));
                    }
                    adpaterdataObj.Add(rowData);
                }
            }
            return adpaterdataObj;
        }

        #region Methods

        /// <summary>
        /// Appends one parsed field per element to the caller's list, without clearing it first.
        /// </summary>
        private static void AddtoRowSourceRFQfields(IEnumerable<XElement> objXmlfields, List<ReferenceDataField> fields)
        {
            foreach (XElement xmlFields in objXmlfields)
            {
                fields.Add(RowsourceRFQXElementtoObject(xmlFields));
            }
        }

        /// <summary>
        /// Appends to the caller's list, so it relies on the list having just been created to avoid
        /// mixing in stale entries.
        /// </summary>
        private static void AddtoRowSourcefields(IEnumerable<XElement> objXmlfields, List<RowSourceField> fields)
        {
            foreach (XElement xmlFields in objXmlfields)
            {
                fields.Add(RowsourceXElementtoObject(xmlFields));
            }
        }
        /// <summary>
        /// Adds one RowSourceField element per object to the given parent, in list order.
        /// </summary>
        private static void FieldsObjtoXml(List<RowSourceField> objFields, XElement fieldXelements)
        {
            foreach (RowSourceField rowsourcefield in objFields)
            {
                XElement xelFields = FieldtoXelement(rowsourcefield);
                fieldXelements.Add(xelFields);
            }
        }
        /// <summary>
        /// Adds one ReferenceDataField element per object to the given parent, in list order.
        /// </summary>
        private static void FieldsReferenceObjtoXml(List<ReferenceDataField> objFields, XElement fieldXelements)
        {
            foreach (ReferenceDataField referencefield in objFields)
            {
                XElement xelFields = ReferenceFieldtoXelement(referencefield);
                fieldXelements.Add(xelFields);
            }
        }

        /// <summary>
        /// Writes a row-source field as attributes on one element. The Name property is stored as
        /// Header and ID as Uid, which are the names RowsourceXElementtoObject reads back.
        /// </summary>
        public static XElement FieldtoXelement(RowSourceField fieldobj)
        {
            XElement xelfield = new XElement("RowSourceField");
            // XElement.SetAttributeValue with a null value removes or skips the attribute, so null
            // properties produce no attribute instead of an empty one.
            xelfield.SetAttributeValue("Uid", fieldobj.ID);
            xelfield.SetAttributeValue("MappedValue", fieldobj.MappedValue);
            xelfield.SetAttributeValue("Read", fieldobj.Read);
            xelfield.SetAttributeValue("FieldType", fieldobj.FieldType);
            xelfield.SetAttributeValue("Value", fieldobj.Value);
            xelfield.SetAttributeValue("Header", fieldobj.Name);
            xelfield.SetAttributeValue("FieldSpecialType", fieldobj.FieldSpecialType);
            // WriteValueType is written through ToString, so the enum name is stored and the
            // reader parses it back as WriteValueAs.
            xelfield.SetAttributeValue("WriteValueType", fieldobj.WriteValueType.ToString());
            // Empty or whitespace-only LongTextFmInfo and LogGuid are left out entirely, not
            // written as blank attributes.
            if (!String.IsNullOrWhiteSpace(fieldobj.LongTextFmInfo))
                xelfield.SetAttributeValue("LongTextFmInfo", fieldobj.LongTextFmInfo);
            if (!String.IsNullOrWhiteSpace(fieldobj.LogGuid))
            {
                xelfield.SetAttributeValue("LogGuid", fieldobj.LogGuid);
            }
            if (fieldobj.CellFormatting != null)
            {
                xelfield.SetAttributeValue("CellFormatting", fieldobj.CellFormatting);
            }
            xelfield.SetAttributeValue("FieldNameMapped", fieldobj.FieldNameMapped);
            return xelfield;
        }

        /// <summary>
        /// Writes a reference field as attributes. Three of them come from OutputFieldDetails,
        /// which must therefore be non-null. Description is written as FieldDescription, the name
        /// the writer-side reader checks first.
        /// </summary>
        public static XElement ReferenceFieldtoXelement(ReferenceDataField fieldobj)
        {
            XElement xelfield = new XElement("ReferenceDataField");
            xelfield.SetAttributeValue("MappedValue", fieldobj.OutputFieldDetails.MappedValue);
            xelfield.SetAttributeValue("FieldName", fieldobj.FieldName);
            xelfield.SetAttributeValue("FieldType", fieldobj.FieldType);
            xelfield.SetAttributeValue("Value", fieldobj.Value);
            xelfield.SetAttributeValue("FieldDataType", fieldobj.FieldDataType);
            xelfield.SetAttributeValue("FieldDescription", fieldobj.FieldDescription);
            xelfield.SetAttributeValue("FieldLength", fieldobj.FieldLength);
            xelfield.SetAttributeValue("FieldFormula", fieldobj.FieldFormula);
            xelfield.SetAttributeValue("CalculatedColumn", fieldobj.CalculatedColumn);
            xelfield.SetAttributeValue("IsVisible", fieldobj.IsVisible);
            xelfield.SetAttributeValue("IsReadOnly", fieldobj.IsReadOnly);
            xelfield.SetAttributeValue("MappedToColumn", fieldobj.OutputFieldDetails.MappedToColumn);
            xelfield.SetAttributeValue("IsRequired", fieldobj.OutputFieldDetails.IsRequired);
            return xelfield;
        }



        /// <summary>
        /// Recursively rebuilds a LoopData tree. Every loop gets a non-null Loops list, which is
        /// empty for a leaf, so callers can iterate child loops without null checks.
        /// </summary>
        static void GetParallelLoops(IEnumerable<XElement> loopDataXelement, List<LoopData> list)
        {
            foreach (XElement xloopEle in loopDataXelement)
            {
                LoopData loopObj = LoopXElementtoLoopObj(xloopEle);

                // Only direct LoopData children are nested here. Deeper ones are reached by the
                // recursive call, so a three-level tree comes back as three levels.
                if (xloopEle.Elements("LoopData").Count() > 0)
                {
                    loopObj.Loops = new List<LoopData>();
                    GetParallelLoops(xloopEle.Elements("LoopData"), loopObj.Loops);
                }
                else
                {
                    loopObj.Loops = new List<LoopData>();
                }

                list.Add(loopObj);
            }
        }
        /// <summary>
        /// A null list writes nothing, which lets leaf loops with null Loops end the recursion.
        /// </summary>
        static void LoopDataObjtoXml(List<LoopData> objLoops, XElement xdocAdapterdata)
        {
            if (objLoops != null)
            {
                foreach (LoopData loopDataObj in objLoops)
                {
                    XElement xelLoopdata = LoopDatatoXml(loopDataObj);
                    xdocAdapterdata.Add(xelLoopdata);

                }
            }
        }
        /// <summary>
        /// Writes one loop as attributes plus child elements. Its RowSourceField children come
        /// first, then nested LoopData children, which is the same nesting GetParallelLoops reads.
        /// The properties IdColumn and DownloadTable are stored as Idcol and DownloadBapi.
        /// </summary>
        static XElement LoopDatatoXml(LoopData loopDataobj)
        {
            XElement xelLoopdata = new XElement("LoopData");
            xelLoopdata.SetAttributeValue("Uid", loopDataobj.Uid);
            xelLoopdata.SetAttributeValue("Idcol", loopDataobj.IdColumn);
            xelLoopdata.SetAttributeValue("LoopHeaderSheet", loopDataobj.LoopHeaderSheet);
            xelLoopdata.SetAttributeValue("LineItemIdentifier", loopDataobj.LineItemIdentifier);
            xelLoopdata.SetAttributeValue("LineItemSheet", loopDataobj.LineItemSheet);
            xelLoopdata.SetAttributeValue("HeaderIdentifier", loopDataobj.HeaderIdentifier);
            xelLoopdata.SetAttributeValue("BackupSheet", loopDataobj.BackupSheet);
            xelLoopdata.SetAttributeValue("DownloadBapi", loopDataobj.DownloadTable);
            xelLoopdata.SetAttributeValue("StartRow", loopDataobj.StartRow);
            xelLoopdata.SetAttributeValue("EndRow", loopDataobj.EndRow);
            xelLoopdata.SetAttributeValue("Type", loopDataobj.TypeOfLoop);
            // Fields must be non-null for every loop in the tree, because FieldsObjtoXml iterates
            // it without a check.
            FieldsObjtoXml(loopDataobj.Fields, xelLoopdata);
            // The recursion goes through LoopDataObjtoXml, so the nested loops appear inside this
            // loop's element.
            LoopDataObjtoXml(loopDataobj.Loops, xelLoopdata);
            return xelLoopdata;
        }

        /// <summary>
        /// Reads one loop's attributes and its direct RowSourceField children. Nested LoopData
        /// children are left to GetParallelLoops.
        /// </summary>
        static LoopData LoopXElementtoLoopObj(XElement loopDataXelement)
        {
            LoopData loop = new LoopData();
            loop.Uid = loopDataXelement.GetValueOfAttribute<string>("Uid");
            loop.StartRow = loopDataXelement.GetValueOfAttribute<int>("StartRow");
            loop.EndRow = loopDataXelement.GetValueOfAttribute<int>("EndRow");
            // Both identifiers are trimmed, so leading or trailing spaces in the XML do not affect
            // later matching against them.
            loop.HeaderIdentifier = loopDataXelement.GetValueOfAttribute<string>("HeaderIdentifier").Trim();
            loop.IdColumn = loopDataXelement.GetValueOfAttribute<string>("Idcol");
            loop.LineItemIdentifier = loopDataXelement.GetValueOfAttribute<string>("LineItemIdentifier").Trim();
            loop.LoopHeaderSheet = loopDataXelement.GetValueOfAttribute<string>("LoopHeaderSheet");
            loop.BackupSheet = loopDataXelement.GetValueOfAttribute<string>("BackupSheet");
            loop.LineItemSheet = loopDataXelement.GetValueOfAttribute<string>("LineItemSheet");
            loop.TypeOfLoop = loopDataXelement.GetValueOfAttribute<LoopType>("Type");
            // IsLoopSplittable is read, but LoopDatatoXml does not write it, so after a round trip
            // through this class it holds whatever the reader yields for a missing attribute.
            loop.IsSplittableLoop = loopDataXelement.GetValueOfAttribute<bool>("IsLoopSplittable");
            loop.DownloadTable = loopDataXelement.GetValueOfAttribute<bool>("DownloadBapi");
            loop.Fields = new List<RowSourceField>();
            AddtoRowSourcefields(loopDataXelement.Elements("RowSourceField"), loop.Fields);
            return loop;
        }
        #endregion

        /// <summary>
        /// Reads a reference field from child elements, not attributes. The Description element
        /// fills FieldDescription, and the sort and mapping values go into a newly created
        /// OutputFieldDetails.
        /// </summary>
        private static ReferenceDataField RowsourceRFQXElementtoObject(XElement objField)
        {
            ReferenceDataField rowsourcefield = new ReferenceDataField();
            rowsourcefield.FieldDataType = objField.GetValueOfElement<string>("FieldDataType");
            rowsourcefield.FieldDescription = objField.GetValueOfElement<string>("Description");
            rowsourcefield.FieldLength = objField.GetValueOfElement<int>("FieldLength");
            rowsourcefield.FieldName = objField.GetValueOfElement<string>("FieldName");
            rowsourcefield.FieldType = objField.GetValueOfElement<ReferenceDataFieldTypes>("FieldType");
            rowsourcefield.IsEnabled = objField.GetValueOfElement<bool>("IsEnabled");
            rowsourcefield.IsSelected = objField.GetValueOfElement<bool>("IsSelected");
            rowsourcefield.FieldFormula = objField.GetValueOfElement<string>("FieldFormula");
            rowsourcefield.IsVisible = objField.GetValueOfElement<bool>("IsVisible");
            rowsourcefield.IsReadOnly = objField.GetValueOfElement<bool>("IsReadOnly");
            rowsourcefield.CalculatedColumn = objField.GetValueOfElement<bool>("CalculatedColumn");
            rowsourcefield.Value = objField.GetValueOfElement<string>("Value");
            rowsourcefield.OutputFieldDetails = new ReferenceDataFieldOutputDetail();
            rowsourcefield.OutputFieldDetails.IsSortField = objField.GetValueOfElement<bool>("IsSortField");
            rowsourcefield.OutputFieldDetails.MappedColumnNumber = objField.GetValueOfElement<int>("MappedColumnNumber");
            rowsourcefield.OutputFieldDetails.MappedToColumn = objField.GetValueOfElement<string>("MappedToColumn");
            rowsourcefield.OutputFieldDetails.MappedValue = objField.GetValueOfElement<string>("MappedValue");
            rowsourcefield.OutputFieldDetails.IsRequired = objField.GetValueOfElement<bool>("IsRequired");
            rowsourcefield.OutputFieldDetails.SortType = objField.GetValueOfElement<ReferenceDataSortTypes>("SortType");
            // The field's Uid is parsed as a Guid from the element named Name, not from an element
            // called Uid.
            rowsourcefield.Uid = objField.GetValueOfElement<Guid>("Name");
            return rowsourcefield;
        }

        /// <summary>
        /// Attribute-based counterpart of ReferenceFieldtoXelement. It reads back what that method
        /// writes, plus IsEnabled, IsSelected and MappedColumnNumber when present.
        /// </summary>
        private static ReferenceDataField RowsourceRFQXWriterElementtoObject(XElement objField)
        {
            ReferenceDataField rowsourcefield = new ReferenceDataField();
            rowsourcefield.FieldDataType = objField.GetValueOfAttribute<string>("FieldDataType");
            // FieldDescription is preferred, and Description is used only when FieldDescription is
            // absent. This lets both attribute names be read.
            rowsourcefield.FieldDescription = objField.Attribute("FieldDescription") != null ? objField.GetValueOfAttribute<string>("FieldDescription") : objField.GetValueOfAttribute<string>("Description");
            rowsourcefield.FieldLength = objField.GetValueOfAttribute<int>("FieldLength");
            rowsourcefield.FieldName = objField.GetValueOfAttribute<string>("FieldName");
            rowsourcefield.FieldType = objField.GetValueOfAttribute<ReferenceDataFieldTypes>("FieldType");
            rowsourcefield.IsEnabled = objField.GetValueOfAttribute<bool>("IsEnabled");
            rowsourcefield.IsSelected = objField.GetValueOfAttribute<bool>("IsSelected");
            rowsourcefield.FieldFormula = objField.GetValueOfAttribute<string>("FieldFormula");
            rowsourcefield.IsVisible = objField.GetValueOfAttribute<bool>("IsVisible");
            rowsourcefield.IsReadOnly = objField.GetValueOfAttribute<bool>("IsReadOnly");
            rowsourcefield.CalculatedColumn = objField.GetValueOfAttribute<bool>("CalculatedColumn");
            rowsourcefield.Value = objField.GetValueOfAttribute<string>("Value");
            rowsourcefield.OutputFieldDetails = new ReferenceDataFieldOutputDetail();
            rowsourcefield.OutputFieldDetails.MappedColumnNumber = objField.GetValueOfAttribute<int>("MappedColumnNumber");
            rowsourcefield.OutputFieldDetails.MappedToColumn = objField.GetValueOfAttribute<string>("MappedToColumn");
            rowsourcefield.OutputFieldDetails.MappedValue = objField.GetValueOfAttribute<string>("MappedValue");
            rowsourcefield.OutputFieldDetails.IsRequired = objField.GetValueOfAttribute<bool>("IsRequired");
            return rowsourcefield;
        }

        /// <summary>
        /// Builds a reference field from one OutputField definition plus the value taken from the
        /// row string. Type and size come from the SapFieldDetail child and the target column from
        /// the DataSourceDetail child, so both children must exist.
        /// </summary>
        private static ReferenceDataField QueryRowsourceRFQXWriterElementtoObject(XElement objField, string fieldValue)
        {
            ReferenceDataField rowsourcefield = new ReferenceDataField();
            rowsourcefield.FieldDataType = objField.Element("SapFieldDetail").GetValueOfElement<string>("FieldSapType");
            rowsourcefield.FieldDescription = objField.GetValueOfElement<string>("FieldDesc");
            rowsourcefield.FieldLength = objField.Element("SapFieldDetail").GetValueOfElement<int>("FieldSize");
            // The name combines table and field with an underscore. For example, Tablename "T1"
            // and FieldName "F1" give "T1_F1".
            rowsourcefield.FieldName = objField.GetValueOfElement<string>("Tablename")+"_"+objField.GetValueOfElement<string>("FieldName");
            // Query results are always typed as DataField, whatever the definition says.
            rowsourcefield.FieldType = ReferenceDataFieldTypes.DataField;
            rowsourcefield.IsEnabled = objField.GetValueOfElement<bool>("IsEnabled");
            rowsourcefield.IsSelected = objField.GetValueOfElement<bool>("IsSelected");
            // The value comes from the split row passed in, not from the XML definition.
            rowsourcefield.Value = fieldValue;
            rowsourcefield.OutputFieldDetails = new ReferenceDataFieldOutputDetail();
            rowsourcefield.OutputFieldDetails.MappedToColumn = objField.Element("DataSourceDetail").GetValueOfElement<string>("MappedToColumn");
            rowsourcefield.OutputFieldDetails.IsRequired = objField.GetValueOfElement<bool>("IsRequired");
            return rowsourcefield;
        }


        /// <summary>
        /// Reads a row-source field from attributes, plus optional ExcelTransform, JEFieldInfo and
        /// SourceConnection child elements. It reads more attributes than FieldtoXelement writes,
        /// so values such as FieldID or Description come back only if the incoming XML contains
        /// them.
        /// </summary>
        private static RowSourceField RowsourceXElementtoObject(XElement objField)
        {
            RowSourceField rowsourcefield = new RowSourceField();
            rowsourcefield.Value = objField.GetValueOfAttribute<string>("Value");
            rowsourcefield.ID = objField.GetValueOfAttribute<string>("Uid");
            rowsourcefield.MappedValue = objField.GetValueOfAttribute<string>("MappedValue");
            rowsourcefield.FieldID = objField.GetValueOfAttribute<string>("FieldID");
            rowsourcefield.FieldType = objField.GetValueOfAttribute<string>("FieldType");
            rowsourcefield.Name = objField.GetValueOfAttribute<string>("Header");
            rowsourcefield.Description = objField.GetValueOfAttribute<string>("Description");
            rowsourcefield.Comment = objField.GetValueOfAttribute<string>("Comment");
            rowsourcefield.Read = objField.GetValueOfAttribute<bool>("Read");
            rowsourcefield.FieldSpecialType = objField.GetValueOfAttribute<string>("FieldSpecialType");
            rowsourcefield.WriteValueType = objField.GetValueOfAttribute<WriteValueAs>("WriteValueType");
            rowsourcefield.XmlListofValues = objField.GetValueOfAttribute<string>("XmlListofValues");
            rowsourcefield.LongTextFmInfo = objField.GetValueOfAttribute<string>("LongTextFmInfo");
            rowsourcefield.LogGuid = objField.GetValueOfAttribute<string>("LogGuid");
            rowsourcefield.FieldNameMapped = objField.GetValueOfAttribute<string>("FieldNameMapped");
            // ExcelTransformDetails is created only when the element exists. Otherwise it keeps
            // the RowSourceField default.
            if (objField.Element("ExcelTransform") != null)
            {
                var xelExcelTransform = objField.Element("ExcelTransform");
                rowsourcefield.ExcelTransformDetails = new ExcelTransform();
                rowsourcefield.ExcelTransformDetails.FormulaStartRow = xelExcelTransform.GetValueOfAttribute<int>("FormulaStartRow");
                rowsourcefield.ExcelTransformDetails.FormulaEvaluationColumn = xelExcelTransform.GetValueOfAttribute<string>("FormulaEvaluationColumn");
                rowsourcefield.ExcelTransformDetails.Formula = xelExcelTransform.GetValueOfAttribute<string>("Formula");
                rowsourcefield.ExcelTransformDetails.FormulaStored = xelExcelTransform.GetValueOfAttribute<string>("FormulaStored");
            }

            // DefaultCreditSapValue always starts empty, and only the debit/credit branch below
            // can replace it.
            rowsourcefield.DefaultCreditSapValue = string.Empty;
            // The debit/credit settings apply only when JEFieldInfo exists and its
            // IsDebitCreditApplied attribute is true. Otherwise IsDebitCredit and the indicator
            // values keep their defaults.
            if (objField.Element("JEFieldInfo") != null)
            {
                var jEInfoXEl = objField.Element("JEFieldInfo");
                var isDebitCreditApplied = jEInfoXEl.GetValueOfAttribute<bool>("IsDebitCreditApplied");
                if (isDebitCreditApplied)
                {
                    var debitSapValue = jEInfoXEl.GetValueOfAttribute<string>("DebitIndicatorSapValue");
                    rowsourcefield.CreditValues = jEInfoXEl.GetValueOfAttribute<string>("CreditIndicator");
                    rowsourcefield.DebitValues = jEInfoXEl.GetValueOfAttribute<string>("DebitIndicator");
                    // The literal "[Cell]" means no fixed default is set, so both default SAP
                    // values are left alone. For any other value, for example "S", the debit
                    // default becomes "S" and the credit default is read from
                    // CreditIndicatorSapValue.
                    if (debitSapValue != "[Cell]")
                    {
                        rowsourcefield.DefaultDebitSapValue = debitSapValue;
                        rowsourcefield.DefaultCreditSapValue = jEInfoXEl.GetValueOfAttribute<string>("CreditIndicatorSapValue");
                    }
                    // This branch runs only when the flag is true, so IsDebitCredit is only ever
                    // set to true here.
                    rowsourcefield.IsDebitCredit = isDebitCreditApplied;
                }
            }

            rowsourcefield.IsRequired = objField.GetValueOfAttribute<bool>("IsRequired");
            rowsourcefield.TechnicalName = objField.GetValueOfAttribute<string>("TechnicalName");
            rowsourcefield.TechnicalDesc = objField.GetValueOfAttribute<string>("TechnicalDesc");
            rowsourcefield.SkipTransaction = objField.GetValueOfAttribute<bool>("SkipTransaction");
            rowsourcefield.PaddingType = objField.GetValueOfAttribute<string>("PaddingType");
            rowsourcefield.FieldLength = objField.GetValueOfAttribute<int>("FieldLength");
            rowsourcefield.IsValidateByList = objField.GetValueOfAttribute<bool>("IsValidateByList");
            // The SourceConnection element is stored as-is in ListofValues. It is not parsed here,
            // so it still refers to the input document's element.
            if (objField.Element("SourceConnection") != null)
            {
                var xmlConnection = objField.Element("SourceConnection");
                rowsourcefield.ListofValues = xmlConnection;
            }
            return rowsourcefield;
        }


    }
}
