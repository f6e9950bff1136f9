/*
 * A plain data holder describing one data connection: source location, table, columns and inputs,
 * credentials, connection details, and the owning app, solution and library names. Every property
 * is an auto-property with no checks, so the reference-typed ones stay null and retrieveOnLoad
 * stays false until set. The lower-case names are kept as they stand.
 */
using System.Collections.Generic;
using System.Web;

namespace MelriTro.Workflow.Shared
{
    public class DataConnection
    {

        public string name
        {
            get;
            set;
        }

        public string type
        {
            get;
            set;
        }

        public string server
        {
            get;
            set;
        }

        public string database
        {
            get;
            set;
        }

        public string table
        {
            get;
            set;
        }

        public List<string> columns
        {
            get;
            set;
        }

        public List<string> inputs
        {
            get;
            set;
        }

        /// <summary>
        /// A string-to-string map that, like columns and inputs, is null until assigned.
        /// </summary>
        public Dictionary<string, string> typeSchema
        {
            get;
            set;
        }

        public string authType
        {
            get;
            set;
        }

        public string domain
        {
            get;
            set;
        }

        public string username
        {
            get;
            set;
        }

        public string pw
        {
            get;
            set;
        }

        public string orderColumn
        {
            get;
            set;
        }

        public bool retrieveOnLoad
        {
            get;
            set;
        }

        /// <summary>
        /// Stored independently of server, database and the credential properties; nothing here
        /// keeps them in step.
        /// </summary>
        public string connectionString
        {
            get;
            set;
        }

        public string dcLib
        {
            get;
            set;
        }

        /// <summary>
        /// A string, not a bool like retrieveOnLoad.
        /// </summary>
        public string cached
        {
            get;
            set;
        }

        public string view
        {
            get;
            set;
        }

        public string connectionName
        {
            get;
            set;
        }

        public string appName
        {
            get;
            set;
        }

        public string solutionName
        {
            get;
            set;
        }

        public string libraryName
        {
            get;
            set;
        }

    }
}
