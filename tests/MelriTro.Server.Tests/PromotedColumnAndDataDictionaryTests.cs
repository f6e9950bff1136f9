/*
 * Runs two repository tests, each on its own server with its user. In the first, a form item's
 * promoted column is carried through a workflow action into a file. Its steps must run in order:
 * register the plug-in, store the solution script, deploy it with its promoted field, submit the
 * item, then launch the process on the item's stored id. The second submits a data dictionary and
 * reads it back through the OData list.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using MelriTro.DAL.Entities;
using Xunit;

namespace MelriTro.Server.Tests
{
    /// <summary>
    /// A form item of a solution with a promoted column, the XslTransformation action on it, and the OData list of the teamspace's data dictionaries.
    /// </summary>
    public partial class RepositoryWorkflowJobsTests
    {
        [Fact]
        public void FormItemOfASolutionWithAPromotedColumnCarriesItsValueWhichTheXslTransformationActionWrites()
        {
            using (var finx = WithUser())
            {
                FrLibrary vendors = AddLibrary(finx, "Vendors", 102);
                finx.Grant(Tenant, User, vendors.SSID, "Creator");
                Guid library = vendors.id, solution = Guid.NewGuid();
                string xsl = Path.Combine(finx.Folder, "order.xsl"), output = Path.Combine(finx.Folder, "order.xml");
                // The stylesheet maps an order document to a vendor element holding the text of
                // its line element, so <order><line>20 bolts</line></order> becomes <vendor>20
                // bolts</vendor>.
                File.WriteAllText(xsl, "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:template match='/order'><vendor><xsl:value-of select='line'/></vendor></xsl:template></xsl:stylesheet>");
                Assert.Equal(HttpStatusCode.Created, Call(finx, HttpMethod.Post, "api/v1/wf/Plugins", "{\"Name\":\"XslTransformation\",\"MetaData\":\"<Plugin Name='XslTransformation' Assembly='MelriTro.Plugins' Class='MelriTro.Plugins.XslTransformationPlugin' />\"}").StatusCode);
                // The promoted column is stored on the solution's script, which the form solution is deployed under.
                Call(finx, HttpMethod.Post, "api/v1/fr/library/" + library + "/solutions/syncsubmit", "{\"ScriptInfo\":[{\"ScriptType\":\"Solution\",\"Title\":\"Review\",\"Version\":1,\"FileId\":\"" + solution
                    + "\",\"StoreRefId\":\"" + library + "\",\"MultipleScriptType\":\"Single\",\"PublishAsWebService\":false,\"ReviewerId\":\"" + User + "\"}],\"ScriptFiles\":[],\"FileContents\":[]}");
                // Only the action activity contains the replaced text, so just that activity
                // becomes an XslTransformation action whose arguments name the column, the
                // stylesheet and the output file. A promoted field Lines is added just before the
                // model's closing tag.
                string procDef = Deployed(finx, library, solution, Solution.Replace("PlugInName='Rename' " + Activity, "PlugInName='XslTransformation' " + Activity.Replace("PlugInArgs=''", "PlugInArgs='xmlcolumn=Lines,xslsite=" + xsl + ",file=" + output + "'"))
                    .Replace("</SolutionModel>", "<SolutionPropertyFields>[{'designId':'" + Guid.NewGuid() + "','type':0,'status':1,'dataType':0,'name':'Lines','maxLength':'50','sync':true}]</SolutionPropertyFields></SolutionModel>"));
                // The Lines element carries the order document escaped as text, so the column's
                // value is that document itself.
                Assert.Equal("true", Call(finx, HttpMethod.Post, "api/v1/fr/library/" + library + "/solutions/" + solution + "/syncsubmit", "{\"FormExcelId\":\"" + solution + "\",\"FormXML\":\"<my:myFields xmlns:my='urn:my'>"
                    + "<my:Lines>&lt;order&gt;&lt;line&gt;20 bolts&lt;/line&gt;&lt;/order&gt;</my:Lines></my:myFields>\",\"FormDescription\":\"New\",\"SolutionName\":\"Review\",\"isNewDataItem\":true,\"Title\":\"Invoice 1\",\"SupportingFiles\":[]}").Content.ReadAsStringAsync().Result);
                Guid item;
                using (var db = finx.Db())
                {
                    FR_FileInfo_DataFiles stored = db.FR_FileInfo_DataFiles.Single(f => f.Title == "Invoice 1");
                    // The promoted value is keyed by the field name followed by five letters or
                    // digits and is stored unescaped.
                    Assert.Matches("^\\{\"Lines[A-Za-z0-9]{5}\":\"<order><line>20 bolts</line></order>\"\\}$", stored.PropPromotionValues);
                    item = stored.DataFileID;
                }
                // The output file is read as soon as the launch returns, with no scheduler pass
                // between, so the test expects the action to have written it during the launch.
                Assert.Equal("true", Call(finx, HttpMethod.Post, "api/v1/wf/library/" + library + "/solutions/" + solution + "/procdef/" + procDef + "/formprocess", "{\"ItemId\":\"" + item + "\",\"ItemTitle\":\"Invoice 1\"}").Content.ReadAsStringAsync().Result);
                Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\"?><vendor>20 bolts</vendor>", File.ReadAllText(output));
            }
        }

        [Fact]
        public void StoredDataDictionaryIsListedThroughOData()
        {
            using (var finx = WithUser())
            {
                AddLibrary(finx, "Dictionaries", 9);
                Guid dictionary = Guid.NewGuid();
                // The content goes base64 encoded under the same FileId as its info entry, which
                // ties the two together.
                Assert.Equal("true", Call(finx, HttpMethod.Post, "api/v1/fr/DataDictionary/syncsubmit", "{\"DataDictionary\":[{\"Title\":\"Vendor fields\",\"SAPClient\":\"100\",\"SAPSystemID\":\"DEV\",\"ConnectionName\":\"DEV\",\"Version\":1,\"FileId\":\""
                    + dictionary + "\",\"DictionaryType\":1}],\"FileContents\":[{\"FileId\":\"" + dictionary + "\",\"FileBlob\":\"" + Convert.ToBase64String(Encoding.UTF8.GetBytes("<Dictionary/>")) + "\"}]}").Content.ReadAsStringAsync().Result);
                // The StoreID names no library, yet the dictionary is expected in the answer; the
                // percent-encoded $filter on its title narrows the list.
                var list = Call(finx, HttpMethod.Get, "odata/v1/LibraryOdata/GetDataDictionaryFiles(StoreID='" + Guid.NewGuid() + "')?$filter=Title%20eq%20'Vendor%20fields'");
                Assert.Equal(HttpStatusCode.OK, list.StatusCode);
                Assert.Matches("^\\[\\{.*\"FileId\":\"" + dictionary + "\".*\"Title\":\"Vendor fields\".*\\}\\]$", list.Content.ReadAsStringAsync().Result);
            }
        }
    }
}
