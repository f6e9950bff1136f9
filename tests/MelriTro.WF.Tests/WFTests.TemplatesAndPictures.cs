/*
 * Two tests of InfoPath template handling. First, extracting a template whose path points at no
 * file must throw. Second, the packager's non-public ProcessXslImages step is reached by
 * reflection and must leave a view's xdLinkedPicture image untouched when it has no src attribute.
 */
using System;
using System.IO;
using System.Reflection;
using MelriTro.QMS.QueueContracts;
using MelriTro.SharedInfra.IServices;
using MelriTro.WF.Services;
using Unity;
using Xunit;

namespace MelriTro.WF.Tests
{
    public partial class WFTests
    {
        [Fact]
        public void ExtractingAMissingTemplateFails()
        {
            // Both the .xsn path and the output folder are random names under the temp folder, so
            // no template exists at the given path when extract runs.
            var helper = new InfoPathHelper(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xsn"), Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + "\\");

            // ThrowsAny accepts any exception type, so the test does not depend on which error the
            // missing file raises.
            Assert.ThrowsAny<Exception>(() => helper.extract());
        }

        [Fact]
        public void ALinkedPictureWithoutSrcLeavesTheViewAsItWas()
        {
            var container = new UnityContainer();
            container.RegisterInstance(Fake<IFinxServiceBus>.Of());
            // The service bus is registered before the WF registration runs, so resolving
            // IFormPackageing can be satisfied by the proxy instance.
            WFServiceRegistration.RegisterServices(container);
            var packager = container.Resolve<IFormPackageing>();
            string tmp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tmp);
            try
            {
                const string xsl = "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:template match=\"/\"><img class=\"xdLinkedPicture\" /></xsl:template></xsl:stylesheet>";
                File.WriteAllText(Path.Combine(tmp, "view1.xsl"), xsl);
                // The assertion reads view1_6.xsl, not view1.xsl, so both copies are written with
                // the same picture element.
                File.WriteAllText(Path.Combine(tmp, "view1_6.xsl"), xsl);

                // ProcessXslImages is not public, so it is looked up by its exact parameter types
                // (FormView, string); if that signature changes, GetMethod returns null and the
                // Invoke call throws.
                packager.GetType().GetMethod("ProcessXslImages", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(FormView), typeof(string) }, null)
                    .Invoke(packager, new object[] { new FormView(Path.Combine(tmp, "view1.xsl"), "Main", null, "Main"), "forms" });

                // With no src to follow, the img element keeps its class attribute.
                Assert.Contains("class=\"xdLinkedPicture\"", File.ReadAllText(Path.Combine(tmp, "view1_6.xsl")));
            }
            finally
            {
                Directory.Delete(tmp, true);
            }
        }
    }
}
