/*
 * Plain data holders describing a data connection: where to connect, which table and columns to
 * read, how to sort, and how to authenticate. None of these types has any logic, so each value is
 * whatever the caller or a deserializer sets, and each list or dictionary stays null until
 * assigned.
 */
using System.Collections.Generic;

namespace Talberen.Composer
{
    public class DataConnection
    {
        public string name { get; set; }
        public string type { get; set; }
        public string server { get; set; }
        public string database { get; set; }
        public string table { get; set; }
        public List<string> columns { get; set; }
        public List<string> inputs { get; set; }
        public List<OrderByColumn> orderByColumns { get; set;}
        public Dictionary<string, string> typeSchema { get; set; }
        public string authType { get; set; }
        public string domain { get; set; }
        public string username { get; set; }
        public string pw { get; set; }
        public string orderColumn { get; set; }
        public bool retrieveOnLoad { get; set; }
        public string connectionString { get; set; }
        public string dcLib { get; set; }
        public string cached { get; set; }
        public string view { get; set; }
    }
    public class SpSortField
    {
        public string InternalName { get; set; }
        public string DisplayName { get; set; }
        public string Direction { get; set; }
    }
    /// <summary>
    /// Wraps a single SpSortField, so each entry in DataConnection.orderByColumns carries one sort
    /// field with its own direction string.
    /// </summary>
    public class OrderByColumn
    {
        public SpSortField spSortField { get; set; }
    }
}
