/*
 * Defines one task record as passed through this layer: file identity and bytes, audit fields,
 * review and workflow state, scheduling and publishing switches, free-form document properties and
 * custom columns. Most fields are strings, including the dates, percent complete and priority, so
 * any parsing is left to whoever fills or reads them. Only ScheduleDateTime is a real DateTime.
 */
using System;
using System.Collections.Generic;
using Talberen.Core.FinxServiceProxy.Data.Models;

namespace Talberen.Core.FinxServiceProxy.Data.Interfaces
{
    public interface ICentralTaskData
    {

        string Comments { get; set; }

        string CreatedBy { get; set; }
        string CreatedDate { get; set; }

        string FileId { get; set; }

        string FileName { get; set; }

        string Id { get; set; }

        string ListId { get; set; }

        string ModifiedBy { get; set; }

        string ModifiedOn { get; set; }

        string PercentComplete { get; set; }

        string Priority { get; set; }

        string Reviewer { get; set; }



        /// <summary>
        /// Three separate state fields exist: Status uses TaskStatusType, TaskStatus uses TStatus
        /// and TaskAction uses TAction, and nothing here keeps them in step.
        /// </summary>
        TaskStatusType Status { get; set; }

        string SystemUsageLevel { get; set; }

        TAction TaskAction { get; set; }

        TStatus TaskStatus { get; set; }

        string Title { get; set; }

        string UniqueId { get; set; }

        string WorkflowLink { get; set; }

        string DataReviewProcess { get; set; }

        string DataReviewProcessId { get; set; }
        string filePath { get; set; }

        string TaskContentType { get; set; }


        string SystemID { get; set; }
        string Client { get; set; }
        bool AutoRunReviewCreator { get; set; }
        bool AutoRunSystemPost { get; set; }
        bool FileAsAttachment { get; set; }
        DateTime ScheduleDateTime { get; set; }

        WorkflowTaskType TaskType { get; set; }
        bool PublishAsWebService { get; set; }
        string Description { get; set; }

        /// <summary>
        /// This is a string here, whereas IPublishInfo.FileInfo, which has the same name, is a byte
        /// array.
        /// </summary>
        string FileInfo { get; set; }

        string ScriptName { get; set; }
        bool IsDelegationbreach { get; set; }

        /// <summary>
        /// Values are typed as object, so readers must cast each one to its stored type.
        /// </summary>
        Dictionary<string, object> DocumentProperties { get; set; }
        string ContentType { get; set; }

        int LibraryType { get; set; }
        bool WorkflowInProgress { get; set; }

        string ConnectionName { get; set; }

        Guid ReviewerId { get; set; }

        byte[] FileBlob{ get; set; }

        string Version { get; set; }

        string LibraryId { get; set; }

        List<CustomColumnProperties> CustomColumnProperties { get; set; }
    }
}
