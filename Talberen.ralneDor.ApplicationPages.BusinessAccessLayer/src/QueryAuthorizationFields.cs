/*
 * Holds five strings describing a table field and its authorization text. Each property reads and
 * writes only its own private field, with no checks or links between values, so null or empty
 * strings are kept as given.
 */
namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public class QueryAuthorizationFields
    {
        private string f_TableName;
        private string f_ObjectName;
        private string f_FieldName;
        private string f_FieldText;
        /// <summary>
        /// Every field stays null until its setter is called, since no constructor or initializer
        /// assigns one.
        /// </summary>
        private string f_AuthorizationText;

        public string TableName
        {
            get { return f_TableName; }
            set { f_TableName = value; }
        }
        public string ObjectName
        {
            get { return f_ObjectName; }
            set { f_ObjectName = value; }
        }
        public string FieldName
        {
            get { return f_FieldName; }
            set { f_FieldName = value; }
        }
        public string FieldText
        {
            get { return f_FieldText; }
            set { f_FieldText = value; }
        }
        public string AuthorizationText
        {
            get { return f_AuthorizationText; }
            set { f_AuthorizationText = value; }
        }
    }
}
