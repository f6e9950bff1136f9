/*
 * Converts field definitions into a list of ReferenceDataModel objects. The constructor fixes the
 * creation mode, and Build uses it to read either a JSON string or a sequence of XML field
 * elements. Build casts its generic argument to the input type that mode expects, while the two
 * Create methods can also be called directly in any mode.
 */
using System.Collections.Generic;
using Talberen.Core.ServerInfrastructure.Builder;
using Talberen.UtilityFunctions;
using Talberen.Core.FinxServiceProxy.Data;
using Talberen.Core.FinxServiceProxy.Data.ReferenceData;
using Talberen.Core.FinxServiceProxy.Data.UtilityClasses;
using System.Xml.Linq;
using Talberen.Core.ClientData;
using Talberen.Core.ServerInfrastructure.Helpers;

namespace Talberen.Core.ServerInfrastructure.Builder
{
    public class ReferenceDataModelBuilder
    {
        /// <summary>
        /// The constructor always replaces this initial value, so the mode is whatever the caller
        /// passed.
        /// </summary>
        ReferenceDataCreationMode applicationMode = ReferenceDataCreationMode.Manual;
        public ReferenceDataModelBuilder(ReferenceDataCreationMode mode)
        {
            applicationMode = mode;
        }
        /// <summary>
        /// Manual casts the argument to string and Query to IEnumerable&lt;XElement&gt;. An
        /// argument of the wrong type becomes null through the as cast, and in Query mode a null
        /// sequence throws NullReferenceException in the foreach.
        /// </summary>
        public List<ReferenceDataModel> Build<T>(T type)
        {
            List<ReferenceDataModel> resultFields = null;

            switch (applicationMode)
            {
                case ReferenceDataCreationMode.Manual:
                    resultFields = CreateFromJson(type as string);
                    break;
                case ReferenceDataCreationMode.Query:
                    resultFields = CreateFromXElement(type as IEnumerable<XElement>);
                    break;
                // An undefined mode value leaves the result null rather than an empty list.
                default:
                    break;
            }

            return resultFields;
        }
        /// <summary>
        /// Takes the xml element and converts the data into a list of reference data models
        /// to be returned to the users.
        /// </summary>
        /// <param name="elements">Table catalog field list elements.</param>
        /// <returns></returns>
        public List<ReferenceDataModel> CreateFromXElement(IEnumerable<XElement> elements)
        {
            List<ReferenceDataModel> fieldInfo = new List<ReferenceDataModel>();

            foreach (XElement item in elements)
            {
                string tableName = item.GetValueOfElement<string>("TableDisplayName");
                string fieldName = item.GetValueOfElement<string>("FieldName");

                // For example, TableDisplayName Orders and FieldName Amount give the field name
                // Orders_Amount.
                string displayFieldName = tableName + "_" + fieldName;
                string fieldDescription = item.GetValueOfElement<string>("FieldDesc");
                int fieldSize = item.GetValueOfElement<int>("FieldSize");
                string fieldType = item.GetValueOfElement<string>("FieldType");
                string mappedTo = item.GetValueOfElement<string>("MappedToColumn");
                // A null or empty mapping falls back to column A.
                if (string.IsNullOrEmpty(mappedTo)) mappedTo = "A";

                // The flags and the trailing empty string are the same for every element; only the
                // values read from the element differ.
                ReferenceDataModel dataModel = new ReferenceDataModel(displayFieldName, fieldDescription, fieldType, fieldSize, true, mappedTo, true, false, false, "");
                fieldInfo.Add(dataModel);
            }

            return fieldInfo;
        }
        /// <summary>
        /// Takes the json string and converts it to a list of reference data models.
        /// </summary>
        /// <param name="jsonFields">Json fields.</param>
        /// <returns></returns>
        public List<ReferenceDataModel> CreateFromJson(string jsonFields)
        {
            return FinxServiceProxy.Data.UtilityClasses.JsonConverter.DeserializeObject<List<ReferenceDataModel>>(jsonFields);
        }
    }
}
