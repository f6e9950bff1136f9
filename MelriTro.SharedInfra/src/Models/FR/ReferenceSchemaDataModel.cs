/*
 * Reference-data models: a request naming teamspace, library, solution and properties; an update
 * carrying a JSON payload with a filter; a result holding rows in a DataTable; and a query request
 * with columns and query text.
 */
using System;
using System.Collections.Generic;
using MelriTro.DAL;

namespace MelriTro.SharedInfra.Models.FR
{
    public class ReferenceSchemaDataModel
	{
        public string TeamspaceName { get; set; }
        public string LibraryName { get; set; }
        public string SolutionName { get; set; }
        public List<string> Properties { get; set; }
        public string  UniqueName { get; set; }
    }

    public class UpdateDatasetDataModel
    {
        /// <summary>
        /// Data is a raw JSON object and FilterQuery is plain text.
        /// </summary>
        public Newtonsoft.Json.Linq.JObject Data { get; set; }
        public string FilterQuery { get; set; }
    }

    public class OutputReferenceDataModel
	{
        public string TeamspaceName { get; set; }
        public string LibraryName { get; set; }
        public string SolutionName { get; set; }
        /// <summary>
        /// Solution rows are returned as a DataTable.
        /// </summary>
        public System.Data.DataTable SolutionData { get; set; }
        public string UniqueName { get; set; }
    }


    public class ReferenceSchemaQueryModel
    {
        public List<string> ColumnName { get; set; }
        public string Query { get; set; }

        public Guid TeamspaceId { get; set; }
        public string AppName { get; set; }
        public string LibraryName { get; set; }
        public string SolutionName { get; set; }
    }

}
