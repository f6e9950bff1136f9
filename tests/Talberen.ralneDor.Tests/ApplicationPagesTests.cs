/*
 * Tests ApplicationPages code against a SharePoint object model in which each test builds its own
 * site and makes it the current context. The tests cover a folder lookup by URL, the groups and
 * list that a roles feature creates, a task-list receiver that cancels edits to another user's
 * open task, and a daily schedule control that turns a schedule into text boxes and back.
 */
using System;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Talberen.ralneDor.ApplicationPages;
using Talberen.ralneDor.ApplicationPages.Features.Roles;
using Xunit;

namespace Talberen.ralneDor.Tests
{
    public class ApplicationPagesTests
    {
        /// <summary>
        /// Each call builds a site at a URL made unique by a GUID and sets SPContext.Current to its
        /// root web. Code that reads the current context therefore works on this test's web.
        /// </summary>
        private static SPWeb NewWeb()
        {
            SPWeb web = new SPSite("http://localhost/sites/" + Guid.NewGuid().ToString("N")).RootWeb;
            SPContext.Current = new SPContext(web);
            return web;
        }

        [Fact]
        public void WSLicense_UrlOrFolderExist_LooksInTheCurrentWeb()
        {
            SPWeb web = NewWeb();
            // The list's title is "Data Files" but its URL is "DataFiles"; the check below passes
            // the URL form.
            web.Lists.Add("Data Files", "", "DataFiles", "0821EAA3-5270-4b1b-BC68-EB172C26E47E", 88103, "100", SPListTemplate.QuickLaunchOptions.On);
            WSLicense service = new WSLicense();
            Assert.True(service.UrlOrFolderExist("DataFiles"));
            Assert.False(service.UrlOrFolderExist("NoSuchLibrary"));
        }

        [Fact]
        public void RolesFeature_Activation_CreatesTheCentralGroups()
        {
            SPWeb web = NewWeb();
            // The feature is added to the web first, so the receiver gets properties that point
            // back to this web.
            new RolesEventReceiver().FeatureActivated(new SPFeatureReceiverProperties(web.Features.Add(Guid.NewGuid())));
            Assert.NotEmpty(web.SiteGroups);
            Assert.NotNull(web.Lists.TryGetList("QUERY Developer Metadata"));
        }

        [Fact]
        public void TaskListReceiver_RefusesUpdateOfAnotherUsersOpenTask()
        {
            SPWeb web = NewWeb();
            // The task is saved with status In Progress and assigned, in "ID;#login" form, to a
            // login other than the current user.
            SPList tasks = web.Lists[web.Lists.Add("Tasks", "", SPListTemplateType.Tasks)];
            SPListItem task = tasks.AddItem();
            task["Status"] = "In Progress";
            task["AssignedTo"] = "7;#OTHER\\someone";
            task.Update();

            SPItemEventProperties properties = new SPItemEventProperties(task);
            new TaskListEventHandler().ItemUpdating(properties);
            Assert.True(properties.Cancel);

            // The task is reassigned to the current user in the same "ID;#login" form, so the same
            // status no longer cancels the update.
            task["AssignedTo"] = web.CurrentUser.ID + ";#" + web.CurrentUser.LoginName;
            properties = new SPItemEventProperties(task);
            new TaskListEventHandler().ItemUpdating(properties);
            Assert.False(properties.Cancel);
        }

        /// <summary>
        /// Assigns the six begin and end text boxes, since no page creates them here, so Schedule
        /// can be set and read back on its own.
        /// </summary>
        private sealed class DailyControl : SPDailyScheduleControl
        {
            public DailyControl()
            {
                beginHourTextBox = new TextBox(); beginMinuteTextBox = new TextBox(); beginSecondTextBox = new TextBox();
                endHourTextBox = new TextBox(); endMinuteTextBox = new TextBox(); endSecondTextBox = new TextBox();
            }
        }

        [Fact]
        public void DailyScheduleControl_ShowsAndReadsBackTheSchedule()
        {
            DailyControl control = new DailyControl();
            control.Schedule = new SPDailySchedule { BeginHour = 7, BeginMinute = 5, EndHour = 8 };
            SPSchedule read = control.Schedule;
            // The two schedules are compared as text. The round trip must therefore keep BeginHour
            // 7, BeginMinute 5 and EndHour 8, and leave every other field at its default.
            Assert.Equal(new SPDailySchedule { BeginHour = 7, BeginMinute = 5, EndHour = 8 }.ToString(), read.ToString());
        }
    }
}
