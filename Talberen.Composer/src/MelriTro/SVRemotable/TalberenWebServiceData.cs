using System.Collections.Generic;

namespace MelriTro.SVRemotable
{
    /// <summary>
    /// A web service bound to a workflow, with the mappings between its fields and the form's.
    /// </summary>
    public class TalberenWebServiceData
    {
        public TalberenWebServiceData() { }

        public TalberenWebServiceData(string name, string description, string wsdl, string groupName, string username, string password, string domain,
            bool isWindowsAuthentication, bool useSAPCredentials, bool validate, string scriptName, bool isRepeating, bool isBulkUpload,
            string operationName, bool isThirdPartyWSDL, string thirdPartyServiceName, string serverURL)
        {
            Name = name;
            Description = description;
            Wsdl = wsdl;
            GroupName = groupName;
            Username = username;
            Password = password;
            Domain = domain;
            IsWindowsAuthentication = isWindowsAuthentication;
            UseSAPCredentials = useSAPCredentials;
            Validate = validate;
            ScriptName = scriptName;
            IsRepeating = isRepeating;
            IsBulkUpload = isBulkUpload;
            OperationName = operationName;
            IsThirdPartyWSDL = isThirdPartyWSDL;
            ThirdPartyServiceName = thirdPartyServiceName;
            ServerURL = serverURL;
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public string Wsdl { get; set; }
        public string GroupName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public bool IsWindowsAuthentication { get; set; }
        public bool UseSAPCredentials { get; set; }
        public bool Validate { get; set; }
        public string ScriptName { get; set; }
        public bool IsRepeating { get; set; }
        public bool IsBulkUpload { get; set; }
        public string OperationName { get; set; }
        public bool IsThirdPartyWSDL { get; set; }
        public string ThirdPartyServiceName { get; set; }
        public string ServerURL { get; set; }
        public bool IsAsyncService { get; set; }

        public TalberenMappingDataCollection InputMappingItems { get; } = new TalberenMappingDataCollection();
        public TalberenMappingDataCollection OutputMappingItems { get; } = new TalberenMappingDataCollection();
    }

    public class TalberenWebServiceDataCollection : List<TalberenWebServiceData>
    {
        /// <summary>
        /// The first web service with this name, or null.
        /// </summary>
        public TalberenWebServiceData GetDataByName(string name)
        {
            return Find(w => w.Name == name);
        }
    }

    public class TalberenMappingDataCollection : List<TalberenMappingData>
    {
        /// <summary>
        /// The first mapping for the web service field, or null.
        /// </summary>
        public TalberenMappingData GetDataForWebServiceField(string webServiceField)
        {
            return Find(m => m.WebServiceField == webServiceField);
        }
    }

    /// <summary>
    /// One mapping between a web service field and a form field, with the field's data type.
    /// </summary>
    public class TalberenMappingData
    {
        public TalberenMappingData() { }

        public TalberenMappingData(string dataType, string formField, string webServiceField, bool repeating, string formType, int fieldLength)
        {
            DataType = dataType;
            FormField = formField;
            WebServiceField = webServiceField;
            Repeating = repeating;
            FormType = formType;
            FieldLength = fieldLength;
        }

        public string DataType { get; set; }
        public string FormField { get; set; }
        public string WebServiceField { get; set; }
        public bool Repeating { get; set; }
        public string FormType { get; set; }
        public int FieldLength { get; set; }
    }

    /// <summary>
    /// Kinds of items a process runs for, as stored in a process's ProcessDataItemType: scripts (1)
    /// and data files (4), the two kinds ProcessRepository knows.
    /// </summary>
    public enum ProcessItemCategory
    {
        PriceListProcess = 1,
        FeedProcess = 4
    }
}
