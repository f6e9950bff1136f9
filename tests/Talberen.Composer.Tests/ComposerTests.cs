/*
 * Tests of the composer. BFFormXsnPackagerImpl turns a form's JSON and schema into an .xsn
 * cabinet, and SolutionDeployer and WFUtility build the web service URL. The packaging tests feed
 * a SolutionModel document with the JSON and schema escaped as text. They unpack the cabinet with
 * cabextract, check that $type may name only form model types, and check where an image with a
 * parent part in its name is written. Each file test works in a random temp folder that is deleted
 * afterwards.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Xml;
using Newtonsoft.Json;
using Talberen.Composer;
using Xunit;

namespace Talberen.Composer.Tests
{
    public class ComposerTests
    {
        /// <summary>
        /// The same form as in the WF tests but without SPFieldName; single quotes become double
        /// quotes before use, and here the line breaks are kept.
        /// </summary>
        private const string FormJson = @"{
 'View': [ { 'name': 'Main', 'label': 'Main view', 'Elements': [
   { '$type': 'Talberen.Composer.FormControl_Url, Talberen.Composer', 'binding': '/my:myFields/my:Link',
     'linkxpath': 'my:Link', 'textxpath': 'my:Text', 'newwindow': true } ] } ],
 'Schema': [ { 'Form_Data': [ { 'nodeName': 'my:Link', 'binding': '/my:myFields/my:Link', 'isLeaf': true, 'datatype': 'string' } ] } ],
 'images': { 'images': {} } }";

        [Fact]
        public void ProcessFormPacksTheFormIntoAnXsnCabinetWithDeploymentVariantsApplied()
        {
            string tmp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tmp);
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml("<SolutionModel><Form_JSON>" + SecurityElement.Escape(FormJson.Replace('\'', '"')) + "</Form_JSON><FormSchemaXml>"
                    + SecurityElement.Escape("<my:myFields xmlns:my=\"urn:my\"><my:Link/></my:myFields>") + "</FormSchemaXml></SolutionModel>");
                // The variant key is the binding and the field name joined by >; its value is
                // expected to replace the bound node in the view.
                var profile = new DeploymentProfile
                {
                    DeploymentVariants = new Dictionary<string, DeploymentVariant>
                    {
                        ["/my:myFields/my:Link>Link"] = new DeploymentVariant { Value = "my:ProdLink" }
                    }
                };
                string xsn = Path.Combine(tmp, "Form.xsn");

                // ProcessForm writes the working files into tmp and the cabinet to xsn, applying
                // the profile.
                new BFFormXsnPackagerImpl { SolutionName = "Form" }.ProcessForm(doc, tmp, xsn, profile);

                string outDir = Path.Combine(tmp, "out");
                // cabextract -q -d unpacks quietly into out; an exit code of 0 shows the cabinet
                // could be read.
                using (Process p = Process.Start(new ProcessStartInfo("cabextract", "-q -d \"" + outDir + "\" \"" + xsn + "\"") { UseShellExecute = false }))
                {
                    p.WaitForExit();
                    Assert.Equal(0, p.ExitCode);
                }
                foreach (string f in new[] { "manifest.xsf", "myschema.xsd", "template.xml", "sampledata.xml", "svcustomform.js" })
                    Assert.True(File.Exists(Path.Combine(outDir, f)), f);
                // The view must hold my:ProdLink in place of the >my:Link< text and must contain
                // -1 as element text.
                string view = File.ReadAllText(Path.Combine(outDir, "Main.xsl"));
                Assert.Contains("my:ProdLink", view);
                Assert.DoesNotContain(">my:Link<", view);
                Assert.Contains(">-1<", view);
                Assert.Contains("<xsf:view name=\"Main\" caption=\"Main view\">", File.ReadAllText(Path.Combine(outDir, "manifest.xsf")));
            }
            finally
            {
                Directory.Delete(tmp, true);
            }
        }

        [Fact]
        public void ProcessFormRefusesATypeNameOutsideTheFormModel()
        {
            string tmp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tmp);
            try
            {
                // Wraps the View array in a $type/$values object naming a Collection of
                // ComposerFormView from mscorlib; the second replace closes that object after the
                // array.
                string json = FormJson.Replace("'View': [", "'View': { '$type': 'System.Collections.ObjectModel.Collection`1[[Talberen.Composer.ComposerFormView, Talberen.Composer]], mscorlib', '$values': [")
                    .Replace("true } ] } ],", "true } ] } ] },");
                var doc = new XmlDocument();
                doc.LoadXml("<SolutionModel><Form_JSON>" + SecurityElement.Escape(json.Replace('\'', '"')) + "</Form_JSON><FormSchemaXml>"
                    + SecurityElement.Escape("<my:myFields xmlns:my=\"urn:my\"><my:Link/></my:myFields>") + "</FormSchemaXml></SolutionModel>");

                // A $type outside the form model must make the JSON reader throw
                // JsonSerializationException.
                Assert.Throws<JsonSerializationException>(() =>
                    new BFFormXsnPackagerImpl { SolutionName = "Form" }.ProcessForm(doc, tmp, Path.Combine(tmp, "Form.xsn"), new DeploymentProfile()));
            }
            finally
            {
                Directory.Delete(tmp, true);
            }
        }

        [Fact]
        public void ProcessFormWritesAnImageNamedWithAParentPartInsideTheTempFolder()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string tmp = Path.Combine(root, "work");
            Directory.CreateDirectory(tmp);
            try
            {
                // Adds an image whose name starts with ../ and whose value is a base64 data URI.
                string json = FormJson.Replace("'images': {}", "'images': { '../logo.png': 'data:image/png;base64,iVBORw0KGgo=' }");
                var doc = new XmlDocument();
                doc.LoadXml("<SolutionModel><Form_JSON>" + SecurityElement.Escape(json.Replace('\'', '"')) + "</Form_JSON><FormSchemaXml>"
                    + SecurityElement.Escape("<my:myFields xmlns:my=\"urn:my\"><my:Link/></my:myFields>") + "</FormSchemaXml></SolutionModel>");
                string xsn = Path.Combine(tmp, "Form.xsn");

                new BFFormXsnPackagerImpl { SolutionName = "Form" }.ProcessForm(doc, tmp, xsn, new DeploymentProfile());

                // The image must land inside tmp as logo.png, with no copy in root, which is where
                // ../ would lead from tmp.
                Assert.True(File.Exists(Path.Combine(tmp, "logo.png")));
                Assert.False(File.Exists(Path.Combine(root, "logo.png")));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void ServicesUrlPointsAtTheSiteServiceOrTheAppServiceForTheHost()
        {
            var deployer = new SolutionDeployer();
            Assert.Equal("http://sp.local/sites/a/_vti_bin/WFServices.asmx", deployer.ServicesUrl(null, "sp.local/sites/a/"));
            Assert.StartsWith("https://app.local/WFWebService/WFServices.asmx?SPHostUrl=", deployer.ServicesUrl("https://app.local", "http://sp.local"));
        }

        [Fact]
        public void ServicesUrlThatAlreadyEndsInTheServicePageKeepsItOnce()
        {
            string url = "http://sp.local/sites/a/_vti_bin/WFServices.asmx";
            // A URL that already ends in the service page keeps that page once, lower-cased,
            // through both WFUtility and SolutionDeployer.
            Assert.Equal("http://sp.local/sites/a/_vti_bin/wfservices.asmx", WFUtility.ServicesUrl(url));
            Assert.Equal("http://sp.local/sites/a/_vti_bin/wfservices.asmx", new SolutionDeployer().ServicesUrl(null, url));
        }
    }
}
