using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNet.OData.Builder;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.OData.Edm;
using MelriTro.DAL.Entities;
using MelriTro.FR.Services;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.FR;
using Xunit;

namespace MelriTro.FR.Tests
{
    /// <summary>
    /// Runs without the FinX database: the OData model, the mappings and what the reference data
    /// service answers before it queries anything.
    /// </summary>
    public class FRTests
    {
        [Fact]
        public void ODataModelHasLibrarySetAndItsFunctions()
        {
            var builder = new ODataConventionModelBuilder();
            FRServiceRegistration.RegisterOdata(builder);
            var model = builder.GetEdmModel();

            Assert.NotNull(model.EntityContainer.FindEntitySet("LibraryOdata"));
            var dataItems = model.SchemaElements.OfType<IEdmFunction>().Single(f => f.Name == "getsolutiondataitems");
            // The first parameter is the binding parameter the builder adds for a bound function.
            // The order and the lower-case "solutionid" must match the registration.
            Assert.Equal(new[] { "bindingParameter", "libraryId", "solutionid" }, dataItems.Parameters.Select(p => p.Name));
        }

        [Fact]
        public void TemplatesAndLibrariesMapToTheirApiModels()
        {
            var template = FRMap.mapper.Map<AppTemplate, UpdateAppTemplate>(new AppTemplate { Subject = "Hello", Value = "Body" });
            // The test expects Type 12 to come out as LibraryType.ReferenceData.
            var library = FRMap.mapper.Map<FrLibrary, LibraryWithPropertyDetails>(new FrLibrary { Name = "Rates", Type = 12, State = 0, WorkflowType = 0, PropPromotionMetadata = "[]" });

            Assert.Equal("Hello", template.Subject);
            Assert.Equal(LibraryType.ReferenceData, library.Type);
            Assert.Equal("[]", library.PropPromotionMetadata);
        }

        [Fact]
        public async Task ReferenceDataDeleteWithoutIdsIsRefused()
        {
            // Every null dependency shows that a delete with no ids is refused before any of them
            // is used.
            var service = new DataStoreService(null, null, new FinxContext(), NullLogger<DataStoreService>.Instance, null, null, null, null, null, null, null, null, null, null);

            var response = await service.DeleteSolutionById();

            Assert.Equal(ResponseStatus.BadRequest, response.ResponseStatus);
            Assert.Equal("ITEMID_COLLECTION_EMPTY", response.Errors.Single().ErrorCode);
        }

        [Fact]
        public void FieldNamesOfAnEmptyArrayAreNoneAndTheCallEnds()
        {
            // The call runs on a pool thread so that a call that never returns fails the test
            // after 10 seconds instead of hanging the run.
            var names = Task.Run(() => DataStoreService.GetFieldNames("{\"Rate\":1.5,\"Rows\":[]}"));

            Assert.True(names.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(new[] { "Rate" }, names.Result);
        }

        [Fact]
        public void ExcelColumnListRunsFromAToXfd()
        {
            var service = new DataStoreService(null, null, new FinxContext(), NullLogger<DataStoreService>.Instance, null, null, null, null, null, null, null, null, null, null);

            var columns = service.GetColumnList().Result.ToList();

            // A is index 0, Z is 25 and AA is 26. XFD is column 16,384, Excel's last.
            Assert.Equal(new[] { "A", "Z", "AA", "XFD" }, new[] { columns[0], columns[25], columns[26], columns.Last() });
        }
    }
}
