/*
 * Tests SPCommonFunctions, which takes a web URL and works on the web that the stub SPSite creates
 * at that URL. Each test builds its own site and current context, fills in parts, list items,
 * versions or workflow history, and checks the result. The results covered are part removal, a
 * field read from an earlier version, a history log, and a task table for an unknown login.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Workflow;
using Talberen.ralneDor.ApplicationPages.Common;
using Xunit;

namespace Talberen.ralneDor.Tests
{
    public class SPCommonFunctionsTests
    {
        /// <summary>
        /// Gives each test a site with a GUID in its URL and makes that site's root web the current
        /// context.
        /// </summary>
        private static SPWeb NewWeb()
        {
            SPWeb web = new SPSite("http://localhost/sites/" + Guid.NewGuid().ToString("N")).RootWeb;
            SPContext.Current = new SPContext(web);
            return web;
        }

        [Fact]
        public void RemoveWebPart_PageWithAnotherKindOfPart_RemovesTheNamedPart()
        {
            SPWeb web = NewWeb();
            SPLimitedWebPartManager manager = web.GetLimitedWebPartManager("default.aspx", System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared);
            manager.AddWebPart(new ErrorWebPart { Title = "Notes" }, "Left", 0);
            // The page holds two parts of different types, and only the second one is titled "My
            // Tasks".
            manager.AddWebPart(new ListViewWebPart { Title = "My Tasks" }, "Left", 1);

            SPCommonFunctions.RemoveWebPart(web.Url, "My Tasks");

            // Exactly one part is left and it is Notes, so the part of the other type was kept.
            Assert.Equal(1, manager.WebParts.Count);
            Assert.Equal("Notes", manager.WebParts[0].Title);
        }

        [Fact]
        public void GetVersionSpecificListItemMetaInfo_ValueClearedLater_ReadsTheVersionsValue()
        {
            SPWeb web = NewWeb();
            SPList docs = web.Lists[web.Lists.Add("Docs", "", SPListTemplateType.DocumentLibrary)];
            docs.Fields.Add("Stage", SPFieldType.Text, false);
            SPListItem item = docs.RootFolder.Files.Add("query.xml", Encoding.UTF8.GetBytes("<q/>")).Item;
            item["Stage"] = "Draft";
            item.Update();
            // The label is taken while Stage is "Draft"; the update after it clears the field in
            // the current item.
            string label = item.Versions[0].VersionLabel;
            item["Stage"] = null;
            item.Update();

            // Asks for Stage as stored in the labelled version, not as it is now.
            Hashtable values = SPCommonFunctions.GetVersionSpecificListItemMetaInfo(web.Url, item.Url, new ArrayList { "Stage" }, label);

            Assert.Equal("Draft", values["Stage"]);
        }

        [Fact]
        public void LogWorkflowHistoryList_OneEntry_IsListed()
        {
            SPWeb web = NewWeb();
            SPList docs = web.Lists[web.Lists.Add("Docs", "", SPListTemplateType.DocumentLibrary)];
            SPList history = web.Lists[web.Lists.Add("Workflow History", "", SPListTemplateType.WorkflowHistory)];
            SPListItem item = docs.RootFolder.Files.Add("data.xml", Encoding.UTF8.GetBytes("<d/>")).Item;
            // The workflow is tied to the item's ID and to the history list that the entry below
            // is written to.
            item.Workflows.Add(new SPWorkflow { ItemId = item.ID, HistoryList = history });
            SPListItem entry = history.AddItem();
            // The history entry points back to the item through its ID.
            entry["Item"] = item.ID;
            entry["Outcome"] = "Approved";
            entry.Update();

            // One entry gives its outcome followed by one newline.
            Assert.Equal("Approved" + Environment.NewLine, SPCommonFunctions.LogWorkflowHistoryList(web.Url, item.Url));
        }

        [Fact]
        public void GetCurrentUserTasks_UserWithoutSiteEntry_ListsNoTasks()
        {
            SPWeb web = NewWeb();
            DataTable tasks = new DataTable();

            // This login has no user entry on the new site, and the table starts with no columns.
            SPCommonFunctions.GetCurrentUserTasks(web.Url, "CONTOSO\\newcomer", tasks);

            Assert.Equal(0, tasks.Rows.Count);
        }
    }
}
