/*
 * Shared helpers and tests for the WF services. A static constructor puts stubs/CabTools at the
 * front of PATH before any test in the class runs. Fake<T> turns any interface into a transparent
 * proxy whose calls a lambda answers by method name, and DefaultsConfigurationFactory hands out a
 * configuration that echoes each key's default. The tests cover a validator plug-in loaded by
 * name, packaging a form JSON through the Unity registration, reading a packaged .fz file back
 * through FormService while another serialized type is refused, and extracting a cabinet built
 * with gcab.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;
using System.Threading.Tasks;
using System.Xml;
using MelriTro.QMS.QueueContracts;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.WF;
using MelriTro.WF.Models;
using MelriTro.WF.Services;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Models.Forms;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Unity;
using Xunit;

namespace MelriTro.WF.Tests
{
    public partial class WFTests
    {
        // InfoPath templates are unpacked with extrac32, which stubs/CabTools stands in for.
        static WFTests() => Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(SourceDir(), "../../stubs/CabTools")) + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        /// <summary>
        /// CallerFilePath fills in this source file's path at compile time, so the tool folder is
        /// found relative to the source tree rather than to the test output folder.
        /// </summary>
        static string SourceDir([System.Runtime.CompilerServices.CallerFilePath] string file = "") => Path.GetDirectoryName(file);

        /// <summary>Any interface, answered by method name (null when not answered).</summary>
        private class Fake<T> : RealProxy
        {
            /// <summary>
            /// Receives the called member's name and its arguments; its result becomes the call's
            /// return value, so async members must be answered with a Task, as the tests do.
            /// </summary>
            private readonly Func<string, object[], object> answer;
            private Fake(Func<string, object[], object> answer) : base(typeof(T)) { this.answer = answer; }
            /// <summary>
            /// With no answer given, every call returns null; GetTransparentProxy yields an object
            /// typed as T that routes each call to Invoke.
            /// </summary>
            public static T Of(Func<string, object[], object> answer = null) => (T)new Fake<T>(answer ?? ((m, a) => null)).GetTransparentProxy();
            public override IMessage Invoke(IMessage msg)
            {
                // Property getters arrive under their accessor names, such as get_OwnTransaction;
                // the answer is returned with no out arguments and no exception.
                var call = (IMethodCallMessage)msg;
                return new ReturnMessage(answer(call.MethodName, call.Args), null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>The workflow configuration without its database: every key has its default value.</summary>
        private class DefaultsConfigurationFactory : ConfigurationFactoryDefaultImpl
        {
            /// <summary>
            /// Only GetConfiguration is overridden, and the second base argument is passed as null.
            /// </summary>
            public DefaultsConfigurationFactory() : base(NullLoggerFactory.Instance, null) { }
            /// <summary>
            /// GetValue is answered with its second argument, so GetValue(key, default) yields its
            /// default; any other member, or a call with fewer than two arguments, gives null.
            /// </summary>
            public override IConfiguration GetConfiguration(SVConfigurationContext theConfigurationContext)
                => Fake<IConfiguration>.Of((m, a) => m == "GetValue" && a.Length > 1 ? a[1] : null);
        }

        /// <summary>
        /// Builds a FormRenderingService with only a context, loggers and the defaults factory. It
        /// then validates a one-field form whose my:mytoken holds the given text against two
        /// plug-ins named by assembly and class.
        /// </summary>
        private static ServiceResponse<List<FormValidatorResult>> Validate(string token)
        {
            var context = new FinxContext { TenantId = Guid.NewGuid(), TeamspaceId = Guid.NewGuid(), LoggedInUserId = Guid.NewGuid() };
            var service = new FormRenderingService(context, null, null, null, null, null, null, null, NullLogger<FormRenderingService>.Instance,
                NullLoggerFactory.Instance, new DefaultsConfigurationFactory(), null, null, null, null, null, null, null, null, null, null, null, null);
            return service.ValidateForm(new FormValidationModel
            {
                FormXml = "<my:myFields xmlns:my=\"urn:my\"><my:mytoken>" + token + "</my:mytoken></my:myFields>",
                AssemblyNames = new List<string> { "ClassLibrary1", "NoSuchValidator" },
                ClassNames = new List<string> { "ClassLibrary1.ValidateFormTest", "NoSuchValidator.Validator" }
            });
        }

        [Fact]
        public void FormValidatorPlugInIsLoadedByNameAndChecksTheForm()
        {
            // The test expects a single result although two validators are named, so the
            // NoSuchValidator entry must add none; the token passes even with surrounding spaces.
            var ok = Validate(" $abcd1234 ");
            Assert.Equal(FormValidatorStatus.Success, Assert.Single(ok.Result).Status);

            // A wrong token yields ValidatorError, carrying the plug-in's own message and the
            // XPath of the field it blames.
            var failed = Assert.Single(Validate("wrong").Result);
            Assert.Equal(FormValidatorStatus.ValidatorError, failed.Status);
            Assert.Equal("Something terrible happened.", failed.Message);
            Assert.Equal(new[] { "/Details/Surname/my:field3" }, failed.ErrorFieldXPaths);
        }

        /// <summary>
        /// Single quotes keep the JSON readable and are swapped for double quotes before use. The
        /// $type names the composer's URL control, and SPFieldName Link is what the manifest field
        /// check looks for.
        /// </summary>
        private const string FormJson = @"{
 'View': [ { 'name': 'Main', 'label': 'Main view', 'Elements': [
   { '$type': 'Talberen.Composer.FormControl_Url, Talberen.Composer', 'binding': '/my:myFields/my:Link',
     'linkxpath': 'my:Link', 'textxpath': 'my:Text', 'newwindow': true } ] } ],
 'Schema': [ { 'Form_Data': [ { 'nodeName': 'my:Link', 'binding': '/my:myFields/my:Link', 'isLeaf': true, 'datatype': 'string', 'SPFieldName': 'Link' } ] } ],
 'images': { 'images': {} } }";

        [Fact]
        public void RegisteredFormPackagerWritesTheInfoPathFilesOfAForm()
        {
            var container = new UnityContainer();
            container.RegisterInstance(Fake<IFinxServiceBus>.Of());
            WFServiceRegistration.RegisterServices(container);

            string tmp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tmp);
            try
            {
                var doc = new XmlDocument();
                // The JSON is flattened to one line and, like the schema XML, escaped as element
                // text, so both travel as strings inside the SolutionModel document.
                doc.LoadXml("<SolutionModel><Form_JSON>" + SecurityElement.Escape(FormJson.Replace('\'', '"').Replace("\r", "").Replace("\n", "")) + "</Form_JSON><FormSchemaXml>"
                    + SecurityElement.Escape("<my:myFields xmlns:my=\"urn:my\"><my:Link/></my:myFields>") + "</FormSchemaXml></SolutionModel>");

                // ProcessForm writes the InfoPath files into tmp and returns the view set, whose
                // default view is expected to be Main.
                var views = container.Resolve<IFormPackageing>().ProcessForm(doc, tmp, new SolutionModel { SolutionName = "Form" });

                Assert.Equal("Main", views.DefaultViewName);
                foreach (string f in new[] { "myschema.xsd", "template.xml", "sampledata.xml", "svcustomform.js", "Main.xsl" })
                    Assert.True(File.Exists(Path.Combine(tmp, f)), f);
                // The manifest must use the view label as caption and declare a field named after
                // SPFieldName and bound to the schema node.
                string manifest = File.ReadAllText(Path.Combine(tmp, "manifest.xsf"));
                Assert.Contains("<xsf:view name=\"Main\" caption=\"Main view\">", manifest);
                Assert.Contains("<xsf:field name=\"Link\" type=\"xsd:string\" node=\"/my:myFields/my:Link\"", manifest);
            }
            finally
            {
                Directory.Delete(tmp, true);
            }
        }
    
        /// <summary>A serializable type that notes when a formatter makes one.</summary>
        [Serializable]
        private class Noted : ISerializable
        {
            /// <summary>
            /// This is static, so it would stay set across tests; only the deserialization
            /// constructor sets it.
            /// </summary>
            public static bool Made;
            public Noted() { }
            /// <summary>
            /// BinaryFormatter calls this constructor when it rebuilds a Noted, so Made records
            /// whether one was ever made.
            /// </summary>
            protected Noted(SerializationInfo info, StreamingContext context) { Made = true; }
            public void GetObjectData(SerializationInfo info, StreamingContext context) { }
        }

        /// <summary>
        /// Compresses raw bytes with DeflateStream; the inner using disposes the deflate stream
        /// before ToArray, so its final block is flushed into output.
        /// </summary>
        private static byte[] Deflate(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                using (var deflate = new DeflateStream(output, CompressionMode.Compress))
                    deflate.Write(data, 0, data.Length);
                return output.ToArray();
            }
        }

        [Fact]
        public void AFormsZombieFileIsReadBackAndNoOtherTypeIsMadeFromOne()
        {
            var container = new UnityContainer();
            container.RegisterInstance(Fake<IFinxServiceBus>.Of());
            WFServiceRegistration.RegisterServices(container);

            string tmp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tmp);
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml("<SolutionModel><Form_JSON>" + SecurityElement.Escape(FormJson.Replace('\'', '"').Replace("\r", "").Replace("\n", "")) + "</Form_JSON><FormSchemaXml>"
                    + SecurityElement.Escape("<my:myFields xmlns:my=\"urn:my\"><my:Link/></my:myFields>") + "</FormSchemaXml></SolutionModel>");
                // Packaging the form first produces the Main.fz file that is read back below.
                container.Resolve<IFormPackageing>().ProcessForm(doc, tmp, new SolutionModel { SolutionName = "Form" });

                var other = new MemoryStream();
                // A BinaryFormatter payload of another type, stored beside the real Main.fz under
                // the name Other.
                new BinaryFormatter().Serialize(other, new Noted());
                var stored = new Dictionary<string, byte[]>
                {
                    { "Main", Deflate(File.ReadAllBytes(Path.Combine(tmp, "Main.fz"))) },
                    { "Other", Deflate(other.ToArray()) }
                };
                // Every IFormFileService call returns the entry keyed by its third argument, so
                // the view name passed to FormService picks which deflated bytes come back.
                var formFiles = Fake<IFormFileService>.Of((m, a) => Task.FromResult(new ServiceResponse<FormFile> { Result = new FormFile { Type = "fz", FileContent = stored[(string)a[2]] } }));
                var forms = new FormService(formFiles, NullLogger<FormService>.Instance);

                // The Main.fz written by ProcessForm reads back into a form zombie whose prefix is
                // my, the schema's namespace prefix.
                Assert.Equal("my", forms.GetFormZombiebyProcDefIDAsync(Guid.NewGuid(), "fz", "Main").Result.Result.FormContentZombie.MyPrefix);
                // Reading Other must fail with a SerializationException, wrapped in
                // AggregateException by Result, and Made staying false shows that Noted's
                // constructor never ran.
                var refused = Assert.Throws<AggregateException>(() => forms.GetFormZombiebyProcDefIDAsync(Guid.NewGuid(), "fz", "Other").Result);
                Assert.IsType<SerializationException>(refused.InnerException);
                Assert.False(Noted.Made);
            }
            finally
            {
                Directory.Delete(tmp, true);
            }
        }

        [Fact]
        public void InfoPathTemplateIsExtractedAndItsViewsRead()
        {
            string tmp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string form = Path.Combine(tmp, "form");
            Directory.CreateDirectory(form);
            try
            {
                // A minimal manifest with one view whose main pane uses the transform view1.xsl.
                File.WriteAllText(Path.Combine(form, "manifest.xsf"),
                    "<xsf:xDocumentClass xmlns:xsf=\"http://schemas.microsoft.com/office/infopath/2003/solutionDefinition\">" +
                    "<xsf:views><xsf:view name=\"Main\"><xsf:mainpane transform=\"view1.xsl\"/></xsf:view></xsf:views></xsf:xDocumentClass>");
                string xsn = Path.Combine(tmp, "form.xsn");
                // gcab -c -n builds a cabinet holding manifest.xsf without its folder path; the
                // test waits for it to exit before extracting.
                using (var gcab = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("gcab", "-c -n \"" + xsn + "\" \"" + Path.Combine(form, "manifest.xsf") + "\"") { UseShellExecute = false }))
                    gcab.WaitForExit();

                // The output path ends in a backslash, as in the missing-template test.
                var helper = new InfoPathHelper(xsn, Path.Combine(tmp, "out") + "\\");
                helper.extract();

                // Views lists each view's mainpane transform, here only view1.xsl.
                Assert.Equal(new[] { "view1.xsl" }, helper.Views);
            }
            finally
            {
                Directory.Delete(tmp, true);
            }
        }
    }
}
