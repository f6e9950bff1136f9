/*
 * Drives form data items, workflow approval tasks, form markup and the SetColumn and AddAttachment
 * actions through a server started by WithUser. StoredItem submits a new item with syncsubmit and
 * then looks up its DataFileID by title, so later calls can address it. The action tests register
 * a plug-in through api/v1/wf/Plugins and deploy the form solution with its Rename action swapped
 * for that plug-in. They then store an item and run the process on it with formprocess before
 * reading the item's row back.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using MelriTro.DAL.Entities;
using Xunit;

namespace MelriTro.Server.Tests
{
    /// <summary>
    /// A data item read by id, a process's approval tasks for its manager, the form markup of a deployed solution and the Set Column
    /// action, on the form solution of the form-process test.
    /// </summary>
    public partial class RepositoryWorkflowJobsTests
    {
        /// <summary>The form solution with a field in its form (the sample data's root then ends its opening tag with '>').</summary>
        private static readonly string SolutionWithField = Solution.Replace("&lt;my:myFields xmlns:my='urn:my'/&gt;", "&lt;my:myFields xmlns:my='urn:my'&gt;&lt;my:Amount/&gt;&lt;/my:myFields&gt;");

        /// <summary>A form item of the solution, stored in the library: its id.</summary>
        private static Guid StoredItem(FinxTestServer finx, Guid library, Guid solution, string title)
        {
            // The syncsubmit answers the literal true, and the item's id is then found by title;
            // Single needs the title to be unique in the test's FinxDB.
            Assert.Equal("true", Call(finx, HttpMethod.Post, "api/v1/fr/library/" + library + "/solutions/" + solution + "/syncsubmit", "{\"FormExcelId\":\"" + solution + "\",\"FormXML\":\"<my:myFields xmlns:my='urn:my'/>\","
                + "\"FormDescription\":\"New\",\"SolutionName\":\"Review\",\"isNewDataItem\":true,\"Title\":\"" + title + "\",\"SupportingFiles\":[]}").Content.ReadAsStringAsync().Result);
            using (var db = finx.Db())
                return db.FR_FileInfo_DataFiles.Single(f => f.Title == title).DataFileID;
        }

        [Fact]
        public void DataItemIsReadByIdInItsLibrary()
        {
            using (var finx = WithUser())
            {
                // The Owner grant on the library's SSID is what lets the read by id answer 200.
                FrLibrary library = AddLibrary(finx, "Vendors", 102);
                finx.Grant(Tenant, User, library.SSID, "Owner");
                Guid solution = Guid.NewGuid(), item = StoredItem(finx, library.id, solution, "Vendor 1000");
                var read = Call(finx, HttpMethod.Get, "api/v1/fr/library/" + library.id + "/solutions/" + solution + "/dataitem/" + item);
                Assert.Equal(HttpStatusCode.OK, read.StatusCode);
                Assert.Contains("\"Title\":\"Vendor 1000\"", read.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void ProcesssApprovalTaskIsListedToItsManager()
        {
            using (var finx = WithUser())
            {
                Guid item = Guid.NewGuid();
                // Single checks that the launched process made exactly one approval task, and its
                // Process and Id drive the OData lookup.
                var task = Launched(finx, Guid.NewGuid(), item).Single();
                string tasks = Call(finx, HttpMethod.Get, "odata/v1/OdataWF/GetManageAssignmentsByProcessId(processId='" + task.Process + "',dataitemid='" + item + "')").Content.ReadAsStringAsync().Result;
                Assert.Contains("\"Id\":\"" + task.Id + "\"", tasks);
            }
        }

        [Fact]
        public void DeployedSolutionsFormMarkupHoldsItsSampleData()
        {
            using (var finx = WithUser())
            {
                Guid library = Guid.NewGuid(), solution = Guid.NewGuid();
                string procDef = Deployed(finx, library, solution, SolutionWithField);
                Guid package;
                // Only one solution is deployed, so there is one composer package row.
                using (var db = finx.Db())
                    package = db.FR_FileInfo_ComposerPkg.Single().ComposerPkgID;
                var markup = Call(finx, HttpMethod.Get, "api/v1/wf/form/" + solution + "/" + package + "/" + procDef + "/markup?viewName=Main");
                Assert.Equal(HttpStatusCode.OK, markup.StatusCode);
                // The markup comes inside a JSON string, so its quotes are escaped. The empty
                // <my:Amount/> of SolutionWithField comes back as <my:Amount></my:Amount>.
                Assert.Contains("<my:myFields xmlns:my=\\\"urn:my\\\"><my:Amount></my:Amount></my:myFields>", markup.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void SetColumnActionSetsTheItemsColumn()
        {
            using (var finx = WithUser())
            {
                Guid library = Guid.NewGuid(), solution = Guid.NewGuid();
                // The plug-in must be registered before the deployed process can name it in
                // PlugInName.
                Assert.Equal(HttpStatusCode.Created, Call(finx, HttpMethod.Post, "api/v1/wf/Plugins", "{\"Name\":\"SetColumn\",\"MetaData\":\"<Plugin Name='SetColumn' Assembly='MelriTro.Plugins' Class='MelriTro.Plugins.SetColumn' />\"}").StatusCode);
                // The Rename action is replaced with a SetColumn action whose PlugInArgs,
                // Description=Checked, names the column and its value.
                string procDef = Deployed(finx, library, solution, Solution.Replace("<Activity Name='Rename' Tag='2' Type='Action' PlugInName='Rename' " + Activity,
                    "<Activity Name='Check' Tag='2' Type='Action' PlugInName='SetColumn' " + Activity.Replace("PlugInArgs=''", "PlugInArgs='Description=Checked'")));
                Guid item = StoredItem(finx, library, solution, "Invoice 1");
                // formprocess runs the deployed process on the item and answers true.
                Assert.Equal("true", Call(finx, HttpMethod.Post, "api/v1/wf/library/" + library + "/solutions/" + solution + "/procdef/" + procDef + "/formprocess", "{\"ItemId\":\"" + item + "\",\"ItemTitle\":\"Invoice 1\"}").Content.ReadAsStringAsync().Result);
                using (var db = finx.Db())
                    Assert.Equal("Checked", db.FR_FileInfo_DataFiles.Single(f => f.DataFileID == item && f.IsLatest).Description);
            }
        }

        [Fact]
        public void FormItemIsStoredWithTheSupportingFileItNames()
        {
            using (var finx = WithUser())
            {
                // The submit names the file; its content is not part of it.
                Guid solution = Guid.NewGuid(), file = Guid.NewGuid();
                // The submit goes to a random library id; the supporting file's FileId becomes the
                // supporting document's id, which the read below looks up.
                Assert.Equal("true", Call(finx, HttpMethod.Post, "api/v1/fr/library/" + Guid.NewGuid() + "/solutions/" + solution + "/syncsubmit", "{\"FormExcelId\":\"" + solution + "\",\"FormXML\":\"<my:myFields xmlns:my='urn:my'/>\","
                    + "\"FormDescription\":\"New\",\"SolutionName\":\"Review\",\"isNewDataItem\":true,\"Title\":\"Invoice 1\",\"SupportingFiles\":[{\"Title\":\"terms.pdf\",\"FileId\":\"" + file + "\"}]}").Content.ReadAsStringAsync().Result);
                using (var db = finx.Db())
                    Assert.Equal("Invoice 1", db.FR_FileInfo_SupportingDocuments.Single(d => d.SupportingDocumentID == file).FR_FileInfo_DataFiles.Single().Title);
            }
        }

        [Fact]
        public void AttachmentAddedByTheAddAttachmentActionReplacesItsNamesakeAndKeepsTheItemsOtherFiles()
        {
            using (var finx = WithUser())
            {
                Guid library = Guid.NewGuid(), solution = Guid.NewGuid();
                // The attached file is written into the test's temporary folder, which is deleted
                // with the server.
                string terms = Path.Combine(finx.Folder, "Terms.pdf");
                File.WriteAllText(terms, "terms");
                Assert.Equal(HttpStatusCode.Created, Call(finx, HttpMethod.Post, "api/v1/wf/Plugins", "{\"Name\":\"AddAttachment\",\"MetaData\":\"<Plugin Name='AddAttachment' Assembly='MelriTro.Plugins' Class='MelriTro.Plugins.AddAttachmentPlugin' />\"}").StatusCode);
                // The action's arguments are the file path to attach and the control binding
                // my:Files, the same binding the seeded attachments use.
                string procDef = Deployed(finx, library, solution, Solution.Replace("<Activity Name='Rename' Tag='2' Type='Action' PlugInName='Rename' " + Activity,
                    "<Activity Name='Attach' Tag='2' Type='Action' PlugInName='AddAttachment' " + Activity.Replace("PlugInArgs=''", "PlugInArgs='file=" + terms + ",controlbinding=my:Files'")));
                Guid item = StoredItem(finx, library, solution, "Invoice 1");
                // The item holds terms.pdf (Terms.pdf but for its case) and notes.pdf; the action adds Terms.pdf.
                using (var db = finx.Db())
                {
                    var stored = db.FR_FileInfo_DataFiles.Single(f => f.DataFileID == item);
                    // Both seeded attachments are bound to my:Files, the binding the action adds
                    // to.
                    stored.AttachmentXml = "<Attachments><Attachment Name='terms.pdf' Binding='my:Files'/><Attachment Name='notes.pdf' Binding='my:Files'/></Attachments>";
                    foreach (string name in new[] { "terms.pdf", "notes.pdf" })
                        stored.FR_FileInfo_SupportingDocuments.Add(new FR_FileInfo_SupportingDocuments { SupportingDocumentID = Guid.NewGuid(), FileName = name, TenantId = Tenant, TeamspaceId = Teamspace, StoreId = library,
                            IsLatest = true, Version = 1, CreatedBy = User, CreatedDate = DateTime.UtcNow, ModifiedBy = User, ModifiedDate = DateTime.UtcNow,
                            FR_FileBlob_SupportingDocuments = new FR_FileBlob_SupportingDocuments { FileID = Guid.NewGuid(), FileContent = new byte[1] } });
                    db.SaveChanges();
                }
                Assert.Equal("true", Call(finx, HttpMethod.Post, "api/v1/wf/library/" + library + "/solutions/" + solution + "/procdef/" + procDef + "/formprocess", "{\"ItemId\":\"" + item + "\",\"ItemTitle\":\"Invoice 1\"}").Content.ReadAsStringAsync().Result);
                using (var db = finx.Db())
                    Assert.Equal(new[] { "notes.pdf", "Terms.pdf" }, db.FR_FileInfo_DataFiles.Single(f => f.DataFileID == item).FR_FileInfo_SupportingDocuments.Select(d => d.FileName).OrderBy(n => n, StringComparer.OrdinalIgnoreCase));
            }
        }

        [Fact]
        public void SetColumnActionWithAnEmptyValueEmptiesTheItemsColumn()
        {
            using (var finx = WithUser())
            {
                Guid library = Guid.NewGuid(), solution = Guid.NewGuid();
                // The registration answer isn't checked here; the SetColumn test above checks it.
                Call(finx, HttpMethod.Post, "api/v1/wf/Plugins", "{\"Name\":\"SetColumn\",\"MetaData\":\"<Plugin Name='SetColumn' Assembly='MelriTro.Plugins' Class='MelriTro.Plugins.SetColumn' />\"}");
                string procDef = Deployed(finx, library, solution, Solution.Replace("<Activity Name='Rename' Tag='2' Type='Action' PlugInName='Rename' " + Activity,
                    "<Activity Name='Check' Tag='2' Type='Action' PlugInName='SetColumn' " + Activity.Replace("PlugInArgs=''", "PlugInArgs='Description='")));
                Guid item = StoredItem(finx, library, solution, "Invoice 1");
                Assert.Equal("true", Call(finx, HttpMethod.Post, "api/v1/wf/library/" + library + "/solutions/" + solution + "/procdef/" + procDef + "/formprocess", "{\"ItemId\":\"" + item + "\",\"ItemTitle\":\"Invoice 1\"}").Content.ReadAsStringAsync().Result);
                using (var db = finx.Db())
                    Assert.Equal("", db.FR_FileInfo_DataFiles.Single(f => f.DataFileID == item && f.IsLatest).Description);
            }
        }
    }
}
