/*
 * Checks the task-list and left-navigation receivers against a new web created for each test.
 * NewWeb makes that web the current context, and each test calls the receivers directly with event
 * or feature properties built from it. The tests then assert on Cancel, ErrorMessage or the Quick
 * Launch nodes.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Navigation;
using Talberen.ralneDor.ApplicationPages;
using Talberen.ralneDor.ApplicationPages.Features.LeftNavigation;
using Xunit;

namespace Talberen.ralneDor.Tests
{
    /// <summary>Cases for 038's application pages, receivers and features.</summary>
    public class TaskListAndLeftNavigationReceiverTests
    {
        private static SPWeb NewWeb()
        {
            // The GUID in "N" format gives each test its own site path.
            SPWeb web = new SPSite("http://localhost/sites/" + Guid.NewGuid().ToString("N")).RootWeb;
            // Code that reads SPContext.Current gets this web.
            SPContext.Current = new SPContext(web);
            return web;
        }

        [Fact]
        public void TaskListReceiver_SiteAdminMayUpdateAndDeleteATaskWithNoStatus()
        {
            SPWeb web = NewWeb();
            web.CurrentUser.IsSiteAdmin = true;
            SPList tasks = web.Lists[web.Lists.Add("Tasks", "", SPListTemplateType.Tasks)];
            SPListItem task = tasks.AddItem();
            // The null Status and AssignedTo are the case under test.
            task["Status"] = null;
            task["AssignedTo"] = null;
            task.Update();

            SPItemEventProperties properties = new SPItemEventProperties(task);
            new TaskListEventHandler().ItemUpdating(properties);
            Assert.False(properties.Cancel, properties.ErrorMessage);

            // A fresh properties object keeps the update's Cancel from carrying into the delete
            // check.
            properties = new SPItemEventProperties(task);
            new TaskListEventHandler().ItemDeleting(properties);
            Assert.False(properties.Cancel, properties.ErrorMessage);
        }

        [Fact]
        public void LeftNavigationFeature_DeactivationRemovesEveryAdministrationLink()
        {
            SPWeb web = NewWeb();
            web.Navigation.QuickLaunch.AddAsLast(new SPNavigationNode("Home", "./default.aspx", true));
            SPFeatureReceiverProperties properties = new SPFeatureReceiverProperties(web.Features.Add(Guid.NewGuid()));
            LeftNavigationEventReceiver receiver = new LeftNavigationEventReceiver();
            receiver.FeatureActivated(properties);
            // Activating twice checks a repeat; three means Home plus the added links.
            receiver.FeatureActivated(properties);
            Assert.Equal(3, web.Navigation.QuickLaunch.Count);

            receiver.FeatureDeactivating(properties);
            // Deactivation must remove the added links but keep the Home node that was there
            // first.
            Assert.Equal(new[] { "Home" }, web.Navigation.QuickLaunch.Select(n => n.Title).ToArray());
        }
    }
}
