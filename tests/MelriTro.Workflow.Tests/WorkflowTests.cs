/*
 * Unit tests of the workflow engine. AmountVariables is a fixed IWFVariables that gives Amount as
 * 1500 and neutral answers otherwise. EvaluatorForApprovedReview builds a two-activity definition
 * and a process whose Review assignment is Approved, then gets an evaluator from
 * WFEvaluatorFactory. The tests check expression results and rejected expressions, ProcDefService
 * reading web service mappings from design XML, and XDocToXmlComposer writing a response into form
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using MelriTro.DAL;
using MelriTro.SVRemotable;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Exceptions;
using MelriTro.Workflow.Shared.SapPosting;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace MelriTro.Workflow.Tests
{
    public class WorkflowTests
    {
        /// <summary>
        /// Process variables of the test process: a fixed amount, nothing else.
        /// </summary>
        private class AmountVariables : IWFVariables
        {
            /// <summary>
            /// Amount is a double, so the comparisons below compare doubles; any other name gives
            /// null.
            /// </summary>
            public object getVariable(string varName) => varName == "Amount" ? (object)1500d : null;
            public object getVariable(Guid referenceID, Guid itemId, string varName) => null;
            public object GetNativeVariable(string varName) => null;
            public object GetNativeVariable(Guid referenceID, Guid itemId, string varName) => null;
            public object[] getVariables(string varName) => new object[0];
            public void setVariable(string varName, object val) { }
            public void setVariable(string referenceID, string varName, object val) { }
            public bool isApproved(string activityName) => false;
            public bool isExplicitlyApproved(string activityname) => false;
            public bool isAutoApproved(string activityname) => false;
            public bool isRejected(string activityName) => false;
            public bool inRole(string swimLane, string roleName) => false;
            public bool IsAssignmentValid(string theSwimLane) => false;
            public string SwimlaneParticipants(string theSwimlane) => "";
            public int getApprovedVotes(string activityName) => 0;
            public int getRejectedVotes(string activityName) => 0;
            public IWFVariables getSubVariableInt() => null;
        }

        private static WFEvaluator EvaluatorForApprovedReview()
        {
            var svDT = new SVDateTime(NullLoggerFactory.Instance);
            var definition = new WFProcDefModel
            {
                Name = "Purchase",
                WFActivityDef = new List<WFActivityDefModel>
                {
                    new WFActivityDefModel { Name = "Start", InternalTag = 1, Type = WFActivityType.Start },
                    new WFActivityDefModel { Name = "Review", InternalTag = 2, Type = WFActivityType.Approval, Performer = "Managers" },
                }
            };
            // InternalTag 2 ties this assignment to the Review activity, which also has
            // InternalTag 2.
            var process = new WF_Process
            {
                Name = "PO-1",
                WFAssignment = new List<WF_Assignment> { new WF_Assignment { InternalTag = 2, Status = (int)WFAssignmentState.Approved } }
            };
            // The same SVDateTime goes into the context and to the factory.
            var context = new WFContext { ConfigurationContext = new SVConfigurationContext { _svDT = svDT } };
            return new WFEvaluatorFactory(null, NullLoggerFactory.Instance).GetEvaluator(process, new AmountVariables(), definition, context, svDT);
        }

        [Fact]
        public void EvaluatorDecidesTransitionConditionsOfAWorkflow()
        {
            WFEvaluator evaluator = EvaluatorForApprovedReview();

            // Review is Approved and 1500 > 1000, so both sides are true.
            Assert.True(evaluator.EvaluateLogicalExp("activityinfo(\"Review\", \"status\") == \"Approved\" && [Amount] > 1000"));
            // 1000 * 2 = 2000 and 1500 > 2000 is false; the name is PO-1, so != is false too, and
            // the whole expression is false.
            Assert.False(evaluator.EvaluateLogicalExp("[Amount] > 1000 * 2 || processinfo(\"name\") != \"PO-1\""));
            // The swimlane comes from the activity's Performer.
            Assert.Equal("Managers", evaluator.EvaluateExp("activityinfo(\"Review\", \"swimlane\")"));
            // Multiplication comes first, 2 * 3 = 6 then 1 + 6 = 7, and the result is a double.
            Assert.Equal(7d, evaluator.EvaluateExp("1 + 2 * 3"));
        }

        [Fact]
        public void ConditionsThatAreNotLogicalOrUseUnknownValuesAreRejected()
        {
            WFEvaluator evaluator = EvaluatorForApprovedReview();

            // Each of these throws WorkflowException. The first gives a string rather than a
            // boolean, Missing resolves to null, a single = is not a comparison, and Nope is not
            // an activity.
            Assert.Throws<WorkflowException>(() => evaluator.EvaluateLogicalExp("processinfo(\"name\")"));
            Assert.Throws<WorkflowException>(() => evaluator.EvaluateLogicalExp("[Missing] > 1"));
            Assert.Throws<WorkflowException>(() => evaluator.EvaluateLogicalExp("[Amount] = 1"));
            Assert.Throws<WorkflowException>(() => evaluator.EvaluateExp("activityinfo(\"Nope\", \"name\")"));
        }

        [Fact]
        public void WorkflowDesignGivesItsWebServicesWithFieldMappings()
        {
            const string design =
                "<HomeNet><Process><TalberenWebServices>" +
                "<WebService Name=\"CreateOrder\" Wsdl=\"7a1f4a1e-0000-0000-0000-000000000001\" ScriptName=\"sap.order\" SAPAuthentication=\"true\" Repeating=\"false\">" +
                "<InputFieldMappings><InputFieldMapping DataType=\"string\" FormField=\"my:Customer\" WebServiceField=\"RunParameter.KUNNR\" Repeating=\"false\" FieldLength=\"10\" /></InputFieldMappings>" +
                "<OutputFieldMappings><OutputFieldMapping FormField=\"my:OrderNo\" WebServiceField=\"VBELN\" /></OutputFieldMappings>" +
                "</WebService></TalberenWebServices></Process></HomeNet>";
            // Only the design string is used here, so every dependency is null apart from the
            // logger.
            var service = new ProcDefService(null, null, null, NullLogger<ProcDefService>.Instance, null, null);

            // Single requires the design to define exactly one web service.
            var webService = service.GetTalberenWebServices(design).Single();

            Assert.Equal("CreateOrder", webService.Name);
            // The SAPAuthentication attribute sets UseSAPCredentials.
            Assert.True(webService.UseSAPCredentials);
            Assert.Equal("my:Customer", webService.InputMappingItems.GetDataForWebServiceField("RunParameter.KUNNR").FormField);
            Assert.Equal(10, webService.InputMappingItems[0].FieldLength);
            Assert.False(webService.OutputMappingItems[0].Repeating);
            // The output mapping has no FieldLength or Repeating attributes, so it gets the
            // defaults 512 and false.
            Assert.Equal(512, webService.OutputMappingItems[0].FieldLength);
            // An empty design gives an empty collection rather than an exception.
            Assert.Empty(service.GetTalberenWebServices(""));
        }

        [Fact]
        public void SapResponseIsWrittenIntoTheMappedFormFields()
        {
            var form = new XmlDocument();
            // OrderNo starts empty and Status starts as "open", so both a write and a clear can be
            // seen.
            form.LoadXml("<my:myFields xmlns:my=\"urn:form\"><my:OrderNo /><my:Status>open</my:Status></my:myFields>");
            var mappings = new TalberenMappingDataCollection
            {
                new TalberenMappingData("string", "OrderNo", "VBELN", false, "", 10),
                new TalberenMappingData("string", "Status", "STATUS", false, "", 10),
            };
            // The response has VBELN but no STATUS element.
            var composer = new XDocToXmlComposer(XDocument.Parse("<Response><Order><VBELN>4711</VBELN></Order></Response>"), form, mappings, null);

            composer.Compose();

            // VBELN's 4711 is written into OrderNo.
            Assert.Equal("4711", form.DocumentElement.FirstChild.InnerText);
            // STATUS is missing from the response, so Status is cleared to "" rather than left as
            // "open".
            Assert.Equal("", form.DocumentElement.LastChild.InnerText);
            Assert.Equal(2, composer.ChangedNodes.Count);
            // Both fields count as changed, and their XPaths come out in mapping order.
            Assert.Equal(new[] { "//my:OrderNo", "//my:Status" }, composer.UpdatedXPaths);
        }
    }
}
