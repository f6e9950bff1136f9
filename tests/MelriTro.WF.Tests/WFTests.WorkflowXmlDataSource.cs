/*
 * One test builds WorkflowXmlDataSourceWFImpl over interface proxies that answer only the query
 * and process lookups it needs. It renders the process XML for a data file and checks the date
 * fields of a process with no due or completion date. GetAllProcesses yields one OData row
 * pointing at the file. GetProcess then returns the full model for that ID, and GetChildProcess
 * returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.WF.Impl;
using MelriTro.WF.Interfaces;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace MelriTro.WF.Tests
{
    public partial class WFTests
    {
        [Fact]
        public async Task ProcessXmlOfAnOpenProcessLeavesItsDueAndCompletedDatesEmpty()
        {
            var fileId = Guid.NewGuid();
            // Only CreationDate is set, and the performer and assignment lists are empty, so the
            // rendered Process element should carry created ticks but no due or completed date.
            var process = new WFProcessModel
            {
                ID = Guid.NewGuid(), Name = "Review", DataFileId = fileId, CreationDate = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc),
                WFProcDefModel = new WFProcDefModel { Name = "Review", WFPerformerDef = new List<WFPerformerDefModel>() },
                WFPerformer = new List<WFPerformerModel>(), _WFAssignment = new List<WFAssignmentModel>()
            };
            // Any other method name gets null; the OData row carries only the ID and file ID, so
            // the process details must come from GetProcess.
            var queries = Fake<IProcessQueryService>.Of((m, a) => m == "GetAllProcesses"
                ? new ServiceResponse<IQueryable<ProcessModelOData>> { Result = new[] { new ProcessModelOData { ID = process.ID, DataFileId = fileId } }.AsQueryable() } : null);
            // Both answers are Tasks because the service awaits these calls; GetChildProcess
            // returning an empty list keeps the output to a single Process element.
            var processes = Fake<IProcessService>.Of((m, a) => m == "GetProcess" ? Task.FromResult(process) : m == "GetChildProcess" ? Task.FromResult(new List<WFProcessModel>()) : null);
            // Only the user service, assignment service and definition service are answered
            // entirely with null; the configuration factory gives every key its default value.
            var source = new WorkflowXmlDataSourceWFImpl(Fake<IUserService>.Of(), new FinxContext { TenantId = Guid.NewGuid(), TeamspaceId = Guid.NewGuid() }, processes, queries, Fake<IAssignmentService>.Of(),
                NullLogger<WorkflowXmlDataSourceWFImpl>.Instance, NullLoggerFactory.Instance, new DefaultsConfigurationFactory(), Fake<IProcDefService>.Of());

            var doc = new XmlDocument();
            // The All return type with null filters asks for the full list; the string is loaded
            // into an XmlDocument so that each field can be checked by XPath.
            doc.LoadXml(await source.GetXml(fileId, new WFContext(), null, null, WorkflowXmlDataSourceReturnType.All, null));

            // The creation ticks must be non-zero, while an open process shows an empty DueDate
            // string and CompletedDateTicks of 0, two different empty forms for the two dates.
            Assert.NotEqual("0", doc.SelectSingleNode("/ProcessList/Process/CreatedDateTicks").InnerText);
            Assert.Equal("", doc.SelectSingleNode("/ProcessList/Process/DueDate").InnerText);
            Assert.Equal("0", doc.SelectSingleNode("/ProcessList/Process/CompletedDateTicks").InnerText);
        }
    }
}
