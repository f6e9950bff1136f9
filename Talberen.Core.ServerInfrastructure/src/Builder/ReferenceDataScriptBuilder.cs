using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talberen.Core.ClientData;
using Talberen.Core.ClientData.Enums;
using Talberen.Core.ClientData.ReferenceData;
using Talberen.Core.FinxServiceProxy.Data;
using Talberen.Core.FinxServiceProxy.Data.ReferenceData;
using Talberen.Core.FinxServiceProxy.Data.UtilityClasses;
using System.Xml.Linq;
using Talberen.Core.ServerInfrastructure.Builder;
using Talberen.Core.ServerInfrastructure.Helpers;
using Talberen.Core.ClientUtility;

namespace Talberen.Core.ServerInfrastructure.Builder
{
    /// <summary>
    /// Builds reference data scripts as a script info object, a byte blob, or a JSON field list.
    /// Header values are kept between calls, so one instance should not be shared across concurrent
    /// builds.
    /// </summary>
    public class ReferenceDataScriptBuilder
    {
        private RFQHeaderModel headers;

        public ReferenceDataScriptBuilder()
        {
            headers = new RFQHeaderModel();
        }
        /// <summary>
        /// Builds the response for the end user in the requested mode.
        /// </summary>
        /// <typeparam name="T">Return type.</typeparam>
        /// <param name="mode">Fields mode.</param>
        /// <param name="buildMode">Build mode.</param>
        /// <param name="scriptInfo">The xDocument created for the script.</param>
        /// <param name="scriptProps">The XDocument for the properties.</param>
        /// <param name="json">Json string for the script.</param>
        /// <returns></returns>
        public T Build<T>(ReferenceDataCreationMode mode, ReferenceDataBuildMode buildMode, XDocument scriptInfo, XDocument scriptProps, string json)
        {
            // Fields are built before headers, but both must be ready before the script is
            // assembled, because the script copies the stored headers.
            var resultFields = BuildResultFields(mode, scriptInfo, json);
            BuildHeaders(scriptProps);
            return BuildScript<T>(buildMode, resultFields);
        }
        /// <summary>
        /// Builds the headers for the request.
        /// </summary>
        /// <param name="scriptProps">The script properties.</param>
        private void BuildHeaders(XDocument scriptProps)
        {
            //Builds the headers for the script.
            headers.DateTimeOfCreation = scriptProps.Root.GetValueOfElement<DateTime>("DateTimeOfCreation");
            headers.Description = scriptProps.Root.GetValueOfElement<string>("Description");
            headers.ScriptCreator = scriptProps.Root.GetValueOfElement<string>("ScriptCreator");
            headers.Title = scriptProps.Root.GetValueOfElement<string>("Title");
            headers.ReasonToCreate = scriptProps.Root.GetValueOfElement<string>("ReasonToCreate");
        }
        /// <summary>
        /// Builds the fields for the request.
        /// </summary>
        /// <param name="mode">The mode for the builder storing the object.</param>
        /// <param name="scriptInfo">The XDocument storing the fields (if Mode.Query).</param>
        /// <param name="json">The json string storing the fields (If Mode.Manual).</param>
        /// <returns></returns>
        private List<ReferenceDataModel> BuildResultFields(ReferenceDataCreationMode mode, XDocument scriptInfo, string json)
        {
            List<ReferenceDataModel> resultFields = new List<ReferenceDataModel>();
            var builder = new ReferenceDataModelBuilder(mode);

            switch (mode)
            {
                case ReferenceDataCreationMode.Manual:
                    // Passing a string makes the model builder's generic cast succeed only in
                    // Manual mode.
                    resultFields = builder.Build(json);
                    break;
                case ReferenceDataCreationMode.Query:
                    // Query mode needs a FieldList element under the root; without it the next
                    // step throws.
                    IEnumerable<XElement> xElements = GetQueryXElements(scriptInfo);
                    resultFields = builder.Build(xElements);
                    break;
                default:
                    break;
            }

            return resultFields;
        }
        /// <summary>
        /// Takes a script info document from the requesting client and creates a list of IEnumerable XElements
        /// to be parsed into a list of fields.
        /// </summary>
        /// <param name="scriptInfo">The xml document containing the field list information.</param>
        /// <returns></returns>
        private IEnumerable<XElement> GetQueryXElements(XDocument scriptInfo)
        {
            XElement fieldListElement = scriptInfo.Root.Element("FieldList");
            // Only direct FieldDetail children are read; a FieldList with none gives an empty
            // field list.
            return fieldListElement.Elements("FieldDetail");
        }
        /// <summary>
        /// Takes the list of result fields created from the user input to create a result of type
        /// specified by the user.
        /// </summary>
        /// <typeparam name="T">The type to return based on the Mode enumeration.</typeparam>
        /// <param name="mode">The ReferenceDataMode enumeration specifying the return information.</param>
        /// <param name="resultFields">List if result fields containing all of the fields to be used in a script.</param>
        /// <returns></returns>
        private T BuildScript<T>(ReferenceDataBuildMode mode, List<ReferenceDataModel> resultFields)
        {
            switch (mode)
            {
                case ReferenceDataBuildMode.ScriptInfo:
                    // Convert.ChangeType needs the value to implement IConvertible, so T must
                    // match the produced type exactly or this throws.
                    return (T)Convert.ChangeType(PopulateScriptInfoFromJsonFields(resultFields), typeof(T));
                case ReferenceDataBuildMode.Blob:
                    // The blob is produced as a byte array, so T is expected to be that byte array
                    // type.
                    return (T)Convert.ChangeType(PopulateByteArrayFromJsonFields(resultFields), typeof(T));
                case ReferenceDataBuildMode.Fields:
                    string resultFieldString = JsonConverter.SerializeObject<List<ReferenceDataModel>>(resultFields);
                    return (T)Convert.ChangeType(resultFieldString, typeof(T));
                default:
                    // Returns the default of T for any unrecognised build mode.
                    return default(T);
            }
        }

        /// <summary>
        /// Populates the scriptInfo document from the result fields and returns it as a byte array.
        /// </summary>
        /// <param name="resultFields">List of result fields containing all of the field definitions.</param>
        /// <returns></returns>
        private byte[] PopulateByteArrayFromJsonFields(List<ReferenceDataModel> resultFields)
        {

            var scriptInfo = PopulateScriptInfoFromJsonFields(resultFields);
            XDocument scriptInfoDocument = scriptInfo.WriteXml();
            // The XML is encoded as UTF-16, two bytes per character, so readers must decode it
            // with the same encoding.
            byte[] byteArray = Encoding.Unicode.GetBytes(scriptInfoDocument.ToString());
            return byteArray;
        }
        /// <summary>
        /// Populates the script info object based on the result fields inputted.
        /// </summary>
        /// <param name="resultFields">List of result fields containing all of the fields to export.</param>
        /// <returns>Script info object.</returns>
        private ReferenceDataScriptInfo PopulateScriptInfoFromJsonFields(List<ReferenceDataModel> resultFields)
        {
            ReferenceDataScriptInfo scriptInfo = new ReferenceDataScriptInfo();

            scriptInfo.Type = "ReferenceData";
            // Fields go in first because the log columns are appended and the whole list is
            // automapped inside this step.
            PopulateFieldsInfo(scriptInfo, resultFields);
            PopulateHeaderInfo(scriptInfo);
            PopulateDataSourceInfo(scriptInfo);
            PopulateRunOptions(scriptInfo);

            return scriptInfo;
        }
        /// <summary>
        /// Populates the RunOptions section of the ScriptInfo object.
        /// </summary>
        /// <param name="scriptInfo">ScriptInformation containing the desired fields.</param>
        private void PopulateRunOptions(ReferenceDataScriptInfo scriptInfo)
        {
            scriptInfo.RunOptions.EndRow = 0;
            // Data starts on row 2 because row 2 is also used as the header row for mapped values,
            // and an end row of 0 is stored as given.
            scriptInfo.RunOptions.StartRow = 2;
            scriptInfo.RunOptions.StartRowLock = false;
            scriptInfo.RunOptions.RunReason = "";
            scriptInfo.RunOptions.EndRowLock = false;
        }
        /// <summary>
        /// Populates the datasource information for the reference data script info.
        /// </summary>
        /// <param name="scriptInfo">Temp scriptInfo variable.</param>
        private void PopulateDataSourceInfo(ReferenceDataScriptInfo scriptInfo)
        {
            scriptInfo.DataSourceInfo.FileName = "";
            scriptInfo.DataSourceInfo.RowSource = "Sheet1";
            scriptInfo.DataSourceInfo.SheetType = "Native";
            scriptInfo.DataSourceInfo.Type = "Excel";
        }
        /// <summary>
        /// Populates the header information of a ReferencedataScriptInfo.
        /// </summary>
        /// <param name="scriptInfo">TempScriptInfo  variable.</param>
        private void PopulateHeaderInfo(ReferenceDataScriptInfo scriptInfo)
        {
            scriptInfo.Header.DateTimeOfCreation = headers.DateTimeOfCreation;
            scriptInfo.Header.ScriptCreator = headers.ScriptCreator;
            scriptInfo.Header.Title = headers.Title;
            scriptInfo.Header.Description = headers.Description;
            scriptInfo.Header.ReasonToCreate = headers.ReasonToCreate;
        }
        /// <summary>
        /// Converts the fields from JSON into fields inserted into the scriptinfo.
        /// </summary>
        /// <param name="scriptInfo">The script to populate</param>
        /// <param name="resultFields">The result fields to populate into the scriptInfo.</param>
        private void PopulateFieldsInfo(ReferenceDataScriptInfo scriptInfo, List<ReferenceDataModel> resultFields)
        {
            foreach (ReferenceDataModel item in resultFields)
            {
                ReferenceDataField field = new ReferenceDataField();

                field.FieldName = item.FieldName;
                field.FieldDescription = item.FieldDescription;
                field.FieldLength = item.FieldLength;
                field.FieldType = ReferenceDataFieldTypes.DataField;
                field.FieldDataType = item.FieldType;
                field.FieldFormula = item.FieldFormula;
                field.IsVisible = item.IsVisible;
                field.IsReadOnly = item.IsReadOnly;
                field.CalculatedColumn = item.CalculatedColumn;
                field.OutputFieldDetails = new ReferenceDataFieldOutputDetail();
                // A field that allows nulls is stored as not required, and the reverse.
                field.OutputFieldDetails.IsRequired = (!item.AllowNulls);
                field.OutputFieldDetails.IsSortField = false;
                field.OutputFieldDetails.MappedToColumn = item.MappedTo;


                scriptInfo.FieldList.Items.Add(field);
            }
            // The log columns are added after the user fields so that automapping places them
            // after the last user column.
            InsertLogField(scriptInfo);
            AutomapFields(scriptInfo);

        }
        /// <summary>
        /// Inserts the log field for export
        /// </summary>
        /// <param name="scriptInfo">Script info being created.</param>
        private void InsertLogField(ReferenceDataScriptInfo scriptInfo)
        {
            // Output details are created fresh here because the automapping loop reads them on
            // every item.
            scriptInfo.LogDataField.LogCol.OutputFieldDetails = new ReferenceDataFieldOutputDetail();
            scriptInfo.LogDataField.ValidateLogCol.OutputFieldDetails = new ReferenceDataFieldOutputDetail();
            scriptInfo.FieldList.Items.Add(scriptInfo.LogDataField.LogCol);
            scriptInfo.FieldList.Items.Add(scriptInfo.LogDataField.ValidateLogCol);

        }
        /// <summary>
        /// Automapping for the reference data script.
        /// </summary>
        /// <param name="scriptInfo">The Script being created.</param>
        private void AutomapFields(ReferenceDataScriptInfo scriptInfo)
        {
            // maxNum tracks the highest column used so far and currentVal tracks the next
            // candidate column, both as 1-based numbers.
            int maxNum = 0;
            int currentVal = maxNum + 1;
            foreach (var item in scriptInfo.FieldList.Items)
            {
                //MappedValue
                string mappedValue = string.Empty;
                //MappedColumnNumber
                int columnNumber = 0;
                //MappedToColumn
                int headerRow = 0;
                string columnName = string.Empty;

                // An explicit column is kept as given and moves the cursor to that column, even if
                // it is lower than earlier ones.
                if (!string.IsNullOrEmpty(item.OutputFieldDetails.MappedToColumn))
                {
                    columnName = item.OutputFieldDetails.MappedToColumn;
                    columnNumber = SpreadSheetUtilityforServer.GetColumnNumberForSSG(columnName);
                    headerRow = 2;
                    mappedValue = string.Concat(columnName, headerRow);
                    currentVal = columnNumber;
                    if (maxNum < currentVal)
                    {
                        maxNum = currentVal;
                    }
                }
                else
                {
                    // Unmapped fields never go behind the highest used column. For example, fields
                    // mapped to C and then A leave maxNum at 3, so the next unmapped field goes to
                    // D, column 4.
                    if (currentVal <= maxNum)
                    {
                        currentVal = maxNum + 1;
                    }

                    columnName = SpreadSheetUtilityforServer.GetColumnNameForSSG(currentVal);
                    headerRow = 2;
                    // The mapped value is the column name plus the header row, such as "D2".
                    mappedValue = string.Concat(columnName, headerRow);
                    columnNumber = currentVal;
                    if (maxNum < currentVal)
                        maxNum = currentVal;
                }

                item.OutputFieldDetails.MappedColumnNumber = columnNumber;
                item.OutputFieldDetails.MappedToColumn = columnName;
                item.OutputFieldDetails.MappedValue = mappedValue;
                // The cursor advances after every field, so consecutive unmapped fields take
                // consecutive columns.
                currentVal++;
            }
        }
    }
}
