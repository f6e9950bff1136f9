using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using MelriTro.DAL.Entities;
using Xunit;

namespace MelriTro.Server.Tests
{
    /// <summary>
    /// A form item of a solution with a promoted column, and the OData list of the teamspace's data dictionaries (issue 45).
    /// </summary>
    public partial class RepositoryWorkflowJobsTests
    {
        [Fact]
        public void FormItemOfASolutionWithAPromotedColumnCarriesTheColumnsValue()
        {
            using (var finx = WithUser())
            {
                FrLibrary vendors = AddLibrary(finx, "Vendors", 102);
                finx.Grant(Tenant, User, vendors.SSID, "Creator");
                Guid library = vendors.id, solution = Guid.NewGuid();
                // The promoted column is stored on the solution's script, which the form solution is deployed under.
                Call(finx, HttpMethod.Post, "api/v1/fr/library/" + library + "/solutions/syncsubmit", "{\"ScriptInfo\":[{\"ScriptType\":\"Solution\",\"Title\":\"Review\",\"Version\":1,\"FileId\":\"" + solution
                    + "\",\"StoreRefId\":\"" + library + "\",\"MultipleScriptType\":\"Single\",\"PublishAsWebService\":false,\"ReviewerId\":\"" + User + "\"}],\"ScriptFiles\":[],\"FileContents\":[]}");
                Deployed(finx, library, solution, Solution.Replace("</SolutionModel>", "<SolutionPropertyFields>[{'designId':'" + Guid.NewGuid()
                    + "','type':0,'status':1,'dataType':0,'name':'Lines','maxLength':'50','sync':true}]</SolutionPropertyFields></SolutionModel>"));
                Assert.Equal("true", Call(finx, HttpMethod.Post, "api/v1/fr/library/" + library + "/solutions/" + solution + "/syncsubmit", "{\"FormExcelId\":\"" + solution
                    + "\",\"FormXML\":\"<my:myFields xmlns:my='urn:my'><my:Lines>3</my:Lines></my:myFields>\",\"FormDescription\":\"New\",\"SolutionName\":\"Review\",\"isNewDataItem\":true,\"Title\":\"Invoice 1\",\"SupportingFiles\":[]}").Content.ReadAsStringAsync().Result);
                using (var db = finx.Db())
                    Assert.Matches("^\\{\"Lines[A-Za-z0-9]{5}\":\"3\"\\}$", db.FR_FileInfo_DataFiles.Single(f => f.Title == "Invoice 1").PropPromotionValues);
            }
        }

        [Fact]
        public void StoredDataDictionaryIsListedThroughOData()
        {
            using (var finx = WithUser())
            {
                AddLibrary(finx, "Dictionaries", 9);
                Guid dictionary = Guid.NewGuid();
                Assert.Equal("true", Call(finx, HttpMethod.Post, "api/v1/fr/DataDictionary/syncsubmit", "{\"DataDictionary\":[{\"Title\":\"Vendor fields\",\"SAPClient\":\"100\",\"SAPSystemID\":\"DEV\",\"ConnectionName\":\"DEV\",\"Version\":1,\"FileId\":\""
                    + dictionary + "\",\"DictionaryType\":1}],\"FileContents\":[{\"FileId\":\"" + dictionary + "\",\"FileBlob\":\"" + Convert.ToBase64String(Encoding.UTF8.GetBytes("<Dictionary/>")) + "\"}]}").Content.ReadAsStringAsync().Result);
                var list = Call(finx, HttpMethod.Get, "odata/v1/LibraryOdata/GetDataDictionaryFiles(StoreID='" + Guid.NewGuid() + "')?$filter=Title%20eq%20'Vendor%20fields'");
                Assert.Equal(HttpStatusCode.OK, list.StatusCode);
                Assert.Matches("^\\[\\{.*\"FileId\":\"" + dictionary + "\".*\"Title\":\"Vendor fields\".*\\}\\]$", list.Content.ReadAsStringAsync().Result);
            }
        }
    }
}
