// Stand-in for ERPConnect (SAP RFC library): not that product; only the members this code base calls.
using System.Collections.Generic;
using System.Data;

namespace ERPConnect.Utils
{
    public class ReadTable
    {
        private readonly R3Connection connection;
        private readonly List<string> fields = new List<string>();

        public ReadTable(R3Connection connection) { this.connection = connection; }

        public string TableName { get; set; }
        public string WhereClause { get; set; }
        public int RowCount { get; set; }
        public DataTable Result { get; private set; }

        public void AddField(string name) { fields.Add(name); }

        public void RetrieveAllFieldsOfTable() { fields.Clear(); }

        public void Run()
        {
            if (!connection.Ping()) throw new ERPException("Connection is not open.");
        }
    }
}
