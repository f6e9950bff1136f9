using System.Collections.Generic;

namespace MelriTro.SVRemotable
{
    /// <summary>
    /// A web service bound to a workflow, with the mappings between its fields and the form's.
    /// </summary>
    public class TalberenWebServiceData
    {
        public TalberenMappingDataCollection InputMappingItems { get; } = new TalberenMappingDataCollection();
    }

    public class TalberenMappingDataCollection : List<TalberenMappingData>
    {
    }

    /// <summary>
    /// One mapping between a web service field and a form field, with the field's data type.
    /// </summary>
    public class TalberenMappingData
    {
        public string DataType { get; set; }
        public string WebServiceField { get; set; }
    }
}
