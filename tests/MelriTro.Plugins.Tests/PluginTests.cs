/*
 * Runs plug-ins end to end through WFPluginFactory.EventRaised. Every service the factory calls is
 * built from a lambda by Fake, and the rest are passed as null. Run lists the plug-in names as
 * configured plug-ins, hands the factory the data and job services a test supplies, and returns
 * what the plug-in reports. FormXml builds a data service that returns one form's XML. Tests then
 * check the CSV files, copied files, queued jobs or error each plug-in produces, using paths under
 * the temp folder that they delete at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.WF;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Models;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace MelriTro.Plugins.Tests
{
    /// <summary>
    /// Each plug-in is created by name through WFPluginFactory, the way the workflow engine runs it;
    /// the services it calls are answered in memory.
    /// </summary>
    public partial class PluginTests
    {
        /// <summary>Any interface, answered by method name; an unanswered Task&lt;T&gt; call gets an empty T.</summary>
        private class Fake<T> : RealProxy
        {
            private readonly Func<string, object[], object> answer;
            private Fake(Func<string, object[], object> answer) : base(typeof(T)) { this.answer = answer; }
            /// <summary>
            /// With no lambda, no call is answered, so Task&lt;T&gt; methods get an empty T and all
            /// other methods get null.
            /// </summary>
            public static T Of(Func<string, object[], object> answer = null) => (T)new Fake<T>(answer ?? ((m, a) => null)).GetTransparentProxy();
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                // The declared return type decides how the answer is adjusted below.
                var type = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                var result = answer(call.MethodName, call.Args);
                // An unanswered Task<T> call gets a new T from its parameterless constructor, and
                // Activator throws for a T without one.
                if (result == null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
                    result = Activator.CreateInstance(type.GetGenericArguments()[0]);
                // A plain answer to a Task<T> method is wrapped with Task.FromResult<T>, so a
                // lambda can return the value itself; an answer that is already a Task passes
                // through unchanged. For example, true answered to a Task<bool> method becomes a
                // completed Task<bool>.
                if (result != null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>) && !(result is Task))
                    result = typeof(Task).GetMethod("FromResult").MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(null, new[] { result });
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// These are the names GetPlugins reports as configured, and each one is given the class of
        /// the same name in the MelriTro.Plugins namespace.
        /// </summary>
        private static readonly string[] Plugins = { "DeferredColumnUpdate", "ExportRepeatingGroupToFilePlugin", "CopyDocumentPlugin", "ExportFormDataToODBC" };

        /// <summary>
        /// Raises one workflow event for one plug-in through a newly built factory. The data
        /// service defaults to one that answers nothing, and the job manager defaults to null.
        /// </summary>
        private static bool Run(string plugin, string arguments, IJobManager jobs = null, INewDataItemService data = null)
        {
            var workflow = Fake<IWorkflowService>.Of((m, a) => m == "GetPlugins" ? new ServiceResponse<List<ServerConfigurationModel>>
            { Result = Plugins.Select(n => new ServerConfigurationModel { Name = n, Class = "MelriTro.Plugins." + n }).ToList() } : null);
            var factory = new WFPluginFactory(null, new FinxContext { LoggedInUserId = Guid.NewGuid() }, NullLoggerFactory.Instance, NullLogger<WFPluginFactory>.Instance,
                workflow, null, null, null, null, data ?? Fake<INewDataItemService>.Of(), null, null, Fake<IUserService>.Of(), jobs,
                null, null, null, null, null, null, null, null, null, null);
            // The second array carries the plug-in arguments at index 2 and the integer 7 at index
            // 5. ItemId and StoreId are new on every run.
            return factory.EventRaised(plugin, new object[] { "/site", "web", "list", null, "host" },
                new object[] { Guid.NewGuid(), Guid.NewGuid(), arguments, null, null, 7, Guid.NewGuid(), false, "node", 0 }, null,
                new WFPluginFactoryVariableModel { ItemId = Guid.NewGuid(), StoreId = Guid.NewGuid() });
        }

        /// <summary>
        /// The XML is returned as the FormXml property of an anonymous object inside the response.
        /// </summary>
        private static INewDataItemService FormXml(string xml) =>
            Fake<INewDataItemService>.Of((m, a) => m == "GetFormItemDbObject" ? new ServiceResponse<object> { Result = new { FormXml = xml } } : null);

        [Fact]
        public void DeferredPluginQueuesItsExecutorJob()
        {
            var queued = new List<JobModel>();
            // AddJob calls are collected and answered true, and every other call is left to Fake's
            // defaults.
            var jobs = Fake<IJobManager>.Of((m, a) => { if (m == "AddJob") queued.Add((JobModel)a[0]); return m == "AddJob" ? (object)true : null; });

            Assert.True(Run("DeferredColumnUpdate", "column=Status,value=Done", jobs));

            var job = Assert.Single(queued);
            Assert.Equal(Constants.DeferredColumnUpdateExecutor, job.ClassName);
            var commands = (Dictionary<object, object>)job.JobData[Constants.WFDeferredColumnUpdateData];
            Assert.Equal("column=Status,value=Done", commands["Arguments"]);
            // The tag arrives as the string "7", from the integer 7 that Run passes at index 5 of
            // the event arguments.
            Assert.Equal("7", commands["Tag"]);
        }

        [Fact]
        public void RepeatingGroupIsExportedToCsv()
        {
            var file = Path.Combine(Path.GetTempPath(), "plug-" + Guid.NewGuid() + ".csv");
            // Two my:Line groups in a prefixed namespace; the second item holds double quotes to
            // test escaping.
            var xml = "<my:Form xmlns:my='urn:f'><my:Line><my:Item>Bolt</my:Item><my:Qty>4</my:Qty></my:Line><my:Line><my:Item>Nut \"M6\"</my:Item><my:Qty>9</my:Qty></my:Line></my:Form>";

            // The repeating element is given with the form's my prefix, so the plug-in has to
            // resolve that prefix against the form's namespaces.
            Assert.True(Run("ExportRepeatingGroupToFilePlugin", "filepath=" + file + ",repeatingelement=//my:Line", data: FormXml(xml)));

            // The header comes from the child names without prefix. Every field is quoted and
            // inner quotes are doubled, so Nut "M6" becomes "Nut ""M6""".
            Assert.Equal(new[] { "\"Item\",\"Qty\"", "\"Bolt\",\"4\"", "\"Nut \"\"M6\"\"\",\"9\"" }, File.ReadAllLines(file));
            File.Delete(file);
        }

        [Fact]
        public void MappedColumnWithoutANodeIsExportedEmptyBesideMixedMergeFields()
        {
            var file = Path.Combine(Path.GetTempPath(), "plug-" + Guid.NewGuid() + ".csv");
            var xml = "<my:Form xmlns:my='urn:f'><my:Vendor>Acme</my:Vendor><my:Line><my:Item>Bolt</my:Item></my:Line><my:Line><my:Item>Nut</my:Item></my:Line></my:Form>";

            // columnmap names Item and Price, and Price has no node in the form; merge lists the
            // vendor path once unnamed and once as Supplier.
            Assert.True(Run("ExportRepeatingGroupToFilePlugin", "filepath=" + file + ",repeatingelement=//my:Line,\"columnmap=Item=my:Item,Price=my:Price\",\"merge=/my:Form/my:Vendor,Supplier=/my:Form/my:Vendor\"", data: FormXml(xml)));

            // Skip(1) drops the header. Each row holds the item, an empty quoted Price, then the
            // vendor Acme once for each of the two merge fields.
            Assert.Equal(new[] { "\"Bolt\",\"\",\"Acme\",\"Acme\"", "\"Nut\",\"\",\"Acme\",\"Acme\"" }, File.ReadAllLines(file).Skip(1));
            File.Delete(file);
        }

        [Fact]
        public void DataFileIsCopiedUnderTheGivenName()
        {
            // The target directory is not created here, so the plug-in has to create it.
            var dir = Path.Combine(Path.GetTempPath(), "plug-" + Guid.NewGuid());
            var data = Fake<INewDataItemService>.Of((m, a) =>
                m == "GetDataFileByIdAsync" ? new ServiceResponse<object> { Result = new DataFileProjectionEnt
                { DataFile = new[] { new DataFileWithFileEnt { Title = "Report.xlsx", FileContent = new byte[] { 1, 2, 3 } } }, SupportingFiles = new SupportingDocumentEnt[0] } }
                : m == "GetDataFileSupportingDoc" ? new ServiceResponse<object> { Result = new List<SupportingDocumentWithFileEnt>() } : null);

            // datafilename gives only the base name, and the extension comes from the title
            // Report.xlsx, which gives Copy.xlsx.
            Assert.True(Run("CopyDocumentPlugin", "directory=" + dir + ",includeitem=DataFile,datafilename=Copy", data: data));

            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(dir, "Copy.xlsx")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SupportingFileWithoutExtensionIsCopiedBesideAnExistingOneUnderANewName()
        {
            var dir = Path.Combine(Path.GetTempPath(), "plug-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            // An existing file named Notes, with no extension, already takes the name the
            // supporting file would get.
            File.WriteAllBytes(Path.Combine(dir, "Notes"), new byte[] { 9 });
            var data = Fake<INewDataItemService>.Of((m, a) =>
                m == "GetDataFileByIdAsync" ? new ServiceResponse<object> { Result = new DataFileProjectionEnt
                { DataFile = new[] { new DataFileWithFileEnt { Title = "Report.xlsx", FileContent = new byte[] { 1 } } }, SupportingFiles = new SupportingDocumentEnt[0] } }
                : m == "GetDataFileSupportingDoc" ? new ServiceResponse<object> { Result = new List<SupportingDocumentWithFileEnt> { new SupportingDocumentWithFileEnt { FileName = "Notes", FileContent = new byte[] { 2 } } } } : null);

            Assert.True(Run("CopyDocumentPlugin", "directory=" + dir + ",includeitem=SupportingDocument", data: data));

            Assert.Equal(new byte[] { 9 }, File.ReadAllBytes(Path.Combine(dir, "Notes")));
            // The existing file keeps its byte, and the copy goes to Notes_1, with the suffix
            // added straight to the extensionless name.
            Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Path.Combine(dir, "Notes_1")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ArgumentWithoutValueIsReportedFromThePluginResources()
        {
            // The second argument, table, has no value. Assert.Throws matches only the exact type
            // Exception, not a subclass, and the message has to repeat the whole argument string.
            var ex = Assert.Throws<Exception>(() => Run("ExportFormDataToODBC", "connectionname=Sales,table", data: FormXml("<a/>")));
            Assert.Contains("connectionname=Sales,table", ex.Message);
        }
    }
}
