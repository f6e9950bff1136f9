/*
 * Runs workflow database actions against a real PostgreSQL through ODBC. Each test creates a table
 * with a random name through Rows, registers a server connection named Vendors with the same
 * connection string, submits a form item holding a vendor number and a name, deploys a process
 * whose action plug-ins write into that table, launches it, and reads the rows back with Rows. The
 * table is dropped in a finally block, so it goes even when an assertion or a call fails.
 * ActionRows packages this for one plug-in and its argument string, in which TABLE is replaced by
 * the generated table name.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace MelriTro.Server.Tests
{
    /// <summary>
    /// The workflow's database actions through ODBC (group 8): a PostgreSQL reached through Debian's unixODBC and its
    /// PostgreSQL driver (.ci/run installs and starts them, with the role and database finx), in a table the test makes.
    /// </summary>
    public partial class RepositoryWorkflowJobsTests
    {
        /// <summary>
        /// Used both for the test's own statements and, posted as the Vendors connection's
        /// ConnectionString, by the server, so both sides work on the same database.
        /// </summary>
        private const string Odbc = "Driver={PostgreSQL Unicode};Server=localhost;Port=5432;Database=finx;Uid=finx;Pwd=finx";

        /// <summary>A statement run through ODBC: the first two columns of its rows ("vendor|name"), none for a statement without rows.</summary>
        private static List<string> Rows(string sql)
        {
            // Each call opens its own connection, so statements share no transaction; CREATE and
            // DROP read no rows and give an empty list.
            var rows = new List<string>();
            using (var connection = new OdbcConnection(Odbc))
            using (var command = new OdbcCommand(sql, connection))
            {
                connection.Open();
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        rows.Add(reader[0] + "|" + reader[1]);
            }
            return rows;
        }

        [Fact]
        public void DatabaseActionsWriteTheFormIntoATableThroughOdbc()
        {
            // The first 8 hex characters of a new Guid keep parallel or repeated runs from sharing
            // a table, and the letter prefix keeps the name a valid identifier.
            string table = "vendors_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Created before the try, so if creation fails no DROP is attempted.
            Rows("CREATE TABLE " + table + " (vendor int, name varchar(40))");
            try
            {
                using (var finx = WithUser())
                {
                    Assert.Equal(HttpStatusCode.Created, Call(finx, HttpMethod.Post, "api/v1/ug/ConnectionDatabase", "{\"ConnectionName\":\"Vendors\",\"ConnectionType\":2,\"ConnectionString\":\"" + Odbc + "\"}").StatusCode);
                    Guid library = Guid.NewGuid(), form = Guid.NewGuid(), item;
                    Call(finx, HttpMethod.Post, "api/v1/fr/library/" + library + "/solutions/" + form + "/syncsubmit", "{\"FormExcelId\":\"" + form + "\",\"FormXML\":\"<my:myFields xmlns:my='urn:my'>"
                        + "<my:Vendor>1000</my:Vendor><my:Name>Acme</my:Name></my:myFields>\",\"FormDescription\":\"Acme\",\"SolutionName\":\"Vendors\",\"isNewDataItem\":true,\"Title\":\"Vendor 1000\",\"SupportingFiles\":[]}");
                    using (var db = finx.Db())
                        item = db.FR_FileInfo_DataFiles.Single().DataFileID;
                    // The registered name drops "Plugin", so DatabaseQueryPlugin is registered as
                    // DatabaseQuery and ExportFormDataToDatabase keeps its name, matching the
                    // PlugInName values below, while the class name keeps the full text.
                    foreach (string plugin in new[] { "DatabaseQueryPlugin", "ExportFormDataToDatabase" })
                        Assert.Equal(HttpStatusCode.Created, Call(finx, HttpMethod.Post, "api/v1/wf/Plugins", "{\"Name\":\"" + plugin.Replace("Plugin", "") + "\",\"MetaData\":\"<Plugin Name='" + plugin.Replace("Plugin", "")
                            + "' Assembly='MelriTro.Plugins' Class='MelriTro.Plugins." + plugin + "' />\"}").StatusCode);
                    // The form solution's process: Start -> DatabaseQuery -> ExportFormDataToDatabase -> End, on the connection Vendors.
                    string actions = "<Activity Name='Query' Tag='2' Type='Action' PlugInName='DatabaseQuery' " + Activity.Replace("PlugInArgs=''", "PlugInArgs='connectionname=Vendors,query=insert into "
                        + table + " (vendor) values (?),parameters=@vendor,parametertypes=Int32,values=[/my:myFields/my:Vendor]'") + "/><Activity Name='Export' Tag='4' Type='Action' PlugInName='ExportFormDataToDatabase' "
                        + Activity.Replace("PlugInArgs=''", "PlugInArgs='connectionname=Vendors,table=" + table + ",&quot;column=vendor=[/my:myFields/my:Vendor],name=[/my:myFields/my:Name]&quot;'") + "/>";
                    Guid solution = Guid.NewGuid();
                    // The Rename activity is replaced by the two actions, and the 2-to-3
                    // transition is split into 2-to-4 plus a 4-to-3 that keeps the original
                    // transition's remaining attributes.
                    string procDef = Deployed(finx, library, solution, Solution.Replace("<Activity Name='Rename' Tag='2' Type='Action' PlugInName='Rename' " + Activity + "/>", actions)
                        .Replace("<Transition FromTag='2' ToTag='3'", "<Transition FromTag='2' ToTag='4' Condition=''/><Transition FromTag='4' ToTag='3'"));
                    Assert.Equal("true", Call(finx, HttpMethod.Post, "api/v1/wf/library/" + library + "/solutions/" + solution + "/procdef/" + procDef + "/formprocess", "{\"ItemId\":\"" + item + "\",\"ItemTitle\":\"Vendor 1000\"}").Content.ReadAsStringAsync().Result);
                    // DatabaseQuery wrote the form's vendor, ExportFormDataToDatabase the vendor and its name.
                    Assert.Equal(new[] { "1000|", "1000|Acme" }, Rows("SELECT vendor, name FROM " + table + " ORDER BY name NULLS FIRST"));
                }
            }
            finally
            {
                // Runs even when the server call or an assertion throws.
                Rows("DROP TABLE " + table);
            }
        }

        /// <summary>One action of the plug-in, its arguments naming the table TABLE, on a form item of vendor 1000 named <paramref name="name"/>: the table's rows.</summary>
        private static List<string> ActionRows(string plugin, string arguments, string name)
        {
            // Same random table naming and creation as in the test above.
            string table = "vendors_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Rows("CREATE TABLE " + table + " (vendor int, name varchar(40))");
            try
            {
                using (var finx = WithUser())
                {
                    Call(finx, HttpMethod.Post, "api/v1/ug/ConnectionDatabase", "{\"ConnectionName\":\"Vendors\",\"ConnectionType\":2,\"ConnectionString\":\"" + Odbc + "\"}");
                    Guid library = Guid.NewGuid(), form = Guid.NewGuid(), solution = Guid.NewGuid(), item;
                    Call(finx, HttpMethod.Post, "api/v1/fr/library/" + library + "/solutions/" + form + "/syncsubmit", "{\"FormExcelId\":\"" + form + "\",\"FormXML\":\"<my:myFields xmlns:my='urn:my'>"
                        + "<my:Vendor>1000</my:Vendor><my:Name>" + name + "</my:Name></my:myFields>\",\"FormDescription\":\"Acme\",\"SolutionName\":\"Vendors\",\"isNewDataItem\":true,\"Title\":\"Vendor 1000\",\"SupportingFiles\":[]}");
                    using (var db = finx.Db())
                        item = db.FR_FileInfo_DataFiles.Single().DataFileID;
                    // The plug-in class is registered under the fixed name Db, which the rewritten
                    // activity names below.
                    Call(finx, HttpMethod.Post, "api/v1/wf/Plugins", "{\"Name\":\"Db\",\"MetaData\":\"<Plugin Name='Db' Assembly='MelriTro.Plugins' Class='MelriTro.Plugins." + plugin + "' />\"}");
                    // Only the literal uppercase TABLE in the arguments is replaced, so "insert
                    // into TABLE (name)" becomes "insert into vendors_xxxxxxxx (name)".
                    string procDef = Deployed(finx, library, solution, Solution.Replace("PlugInName='Rename' " + Activity, "PlugInName='Db' " + Activity.Replace("PlugInArgs=''", "PlugInArgs='" + arguments.Replace("TABLE", table) + "'")));
                    Call(finx, HttpMethod.Post, "api/v1/wf/library/" + library + "/solutions/" + solution + "/procdef/" + procDef + "/formprocess", "{\"ItemId\":\"" + item + "\",\"ItemTitle\":\"Vendor 1000\"}");
                    // The SELECT runs before the finally block drops the table, so the rows are
                    // already read when the method returns.
                    return Rows("SELECT vendor, name FROM " + table);
                }
            }
            finally
            {
                Rows("DROP TABLE " + table);
            }
        }

        [Fact]
        public void DatabaseQueryRunsAStatementWhoseFormValueHoldsASemicolon()
        {
            // The &apos; entities put quotes around the form value in the SQL, and the name "Acme;
            // Ltd" has to be stored whole, with no vendor, in a single row.
            Assert.Equal(new[] { "|Acme; Ltd" }, ActionRows("DatabaseQueryPlugin", "connectionname=Vendors,query=insert into TABLE (name) values (&apos;[/my:myFields/my:Name]&apos;)", "Acme; Ltd"));
        }

        [Fact]
        public void ProcessFormDataBindsItsValuesInTheOrderOfTheirPlaceholders()
        {
            // Assert.Single requires one row; the form's vendor fills the first placeholder and
            // the name column starts with a lowercase Guid, the process id bound to @svprocessid.
            Assert.Matches("^1000\\|[0-9a-f]{8}-[0-9a-f]{4}-", Assert.Single(ActionRows("ProcessFormData",
                "xpath=/my:myFields/my:Vendor,type=long,connectionname=Vendors,&quot;query=insert into TABLE (vendor, name) values (@svformvalue, @svprocessid)&quot;", "Acme")));
        }
    }
}
