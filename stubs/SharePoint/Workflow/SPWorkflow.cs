// Stand-in for Microsoft SharePoint Server: not that product; only the members this code base calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.SharePoint.Workflow
{
    /// <summary>No workflow engine runs here: workflows exist only as the records below.</summary>
    public class SPWorkflowManager : IDisposable
    {
        public SPWorkflowCollection GetItemActiveWorkflows(SPListItem item)
        {
            return new SPWorkflowCollection(item.Workflows.Cast<SPWorkflow>().Where(w => !w.IsCompleted));
        }

        public SPWorkflowCollection GetItemWorkflows(SPListItem item) { return item.Workflows; }

        public void Dispose() { }
    }

    public class SPWorkflow
    {
        public Guid InstanceId { get; } = Guid.NewGuid();
        public int ItemId { get; set; }
        public bool IsCompleted { get; set; }
        public SPUser AuthorUser { get; set; }
        public SPList HistoryList { get; set; }
        public Guid HistoryListId { get { return HistoryList == null ? Guid.Empty : HistoryList.ID; } }
        public SPList TaskList { get; set; }
        public SPWorkflowTaskCollection Tasks { get; } = new SPWorkflowTaskCollection();

        /// <summary>Appends an entry to the web's "Workflow History" list when it exists.</summary>
        public static void CreateHistoryEvent(SPWeb web, Guid workflowId, int eventId, SPMember user, TimeSpan duration, string outcome, string description, string otherData)
        {
            // The user and duration arguments are ignored and the list is found by this title,
            // while SharePoint records the event, with them, in the workflow's own history list.
            SPList history = web.Lists.TryGetList("Workflow History");
            if (history == null)
                return;
            SPListItem item = history.AddItem();
            item["Title"] = description;
            item["WorkflowInstance"] = workflowId.ToString();
            item["Event"] = eventId;
            item["Outcome"] = outcome;
            item["Description"] = description;
            item["Data"] = otherData;
            item.Update();
        }
    }

    public class SPWorkflowCollection : IEnumerable
    {
        private readonly List<SPWorkflow> workflows;

        public SPWorkflowCollection() { workflows = new List<SPWorkflow>(); }

        internal SPWorkflowCollection(IEnumerable<SPWorkflow> items) { workflows = items.ToList(); }

        public int Count { get { return workflows.Count; } }
        public SPWorkflow this[int index] { get { return workflows[index]; } }

        public void Add(SPWorkflow workflow) { workflows.Add(workflow); }

        public IEnumerator GetEnumerator() { return workflows.GetEnumerator(); }
    }

    public class SPWorkflowTask : SPListItem
    {
        internal SPWorkflowTask(SPList list, int id) : base(list, id, list.RootFolder, null, false) { }

        /// <summary>Writes the given field values onto the task.</summary>
        public static bool AlterTask(SPListItem task, Hashtable htData, bool fSynchronous)
        {
            foreach (DictionaryEntry e in htData)
                task[e.Key.ToString()] = e.Value;
            task.Update();
            // fSynchronous is ignored and the result is always true, while SharePoint's AlterTask
            // can report false when the task cannot be changed.
            return true;
        }

        /// <summary>
        /// Only the ID attribute is written, while SharePoint's task XML carries the task's field
        /// values.
        /// </summary>
        public string Xml { get { return "<z:row ows_ID='" + ID + "' />"; } }
    }

    public class SPWorkflowTaskCollection : IEnumerable
    {
        private readonly List<SPWorkflowTask> tasks = new List<SPWorkflowTask>();

        public int Count { get { return tasks.Count; } }
        public SPWorkflowTask this[int index] { get { return tasks[index]; } }

        public IEnumerator GetEnumerator() { return tasks.GetEnumerator(); }
    }

    public class SPWorkflowTemplate
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
        public bool AutoStartCreate { get; set; }
        public bool AutoStartChange { get; set; }
    }

    public class SPWorkflowTemplateCollection : IEnumerable
    {
        private readonly List<SPWorkflowTemplate> templates = new List<SPWorkflowTemplate>();

        public int Count { get { return templates.Count; } }

        public SPWorkflowTemplate GetTemplateByName(string templateName, CultureInfo culture)
        {
            return templates.FirstOrDefault(t => t.Name == templateName);
        }

        public void Add(SPWorkflowTemplate template) { templates.Add(template); }

        public IEnumerator GetEnumerator() { return templates.GetEnumerator(); }
    }

    public class SPWorkflowAssociation
    {
        private SPWorkflowAssociation() { }

        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
        public SPWorkflowTemplate BaseTemplate { get; private set; }
        public string TaskListTitle { get; set; }
        public string HistoryListTitle { get; set; }
        public bool Enabled { get; set; } = true;
        public bool AllowManual { get; set; }
        public bool AutoStartCreate { get; set; }
        public bool AutoStartChange { get; set; }
        public string AssociationData { get; set; }

        public static SPWorkflowAssociation CreateSiteContentTypeAssociation(SPWorkflowTemplate baseTemplate, string name, string strTaskList, string strHistoryList)
        {
            return new SPWorkflowAssociation { BaseTemplate = baseTemplate, Name = name, TaskListTitle = strTaskList, HistoryListTitle = strHistoryList };
        }
    }

    public class SPWorkflowAssociationCollection : IEnumerable
    {
        private readonly List<SPWorkflowAssociation> associations = new List<SPWorkflowAssociation>();

        public int Count { get { return associations.Count; } }
        public SPWorkflowAssociation this[int index] { get { return associations[index]; } }

        public SPWorkflowAssociation GetAssociationByName(string name, CultureInfo culture)
        {
            return associations.FirstOrDefault(a => a.Name == name);
        }

        public SPWorkflowAssociation Add(SPWorkflowAssociation association)
        {
            associations.Add(association);
            return association;
        }

        public void Remove(SPWorkflowAssociation association) { associations.Remove(association); }

        public IEnumerator GetEnumerator() { return associations.GetEnumerator(); }
    }
}
