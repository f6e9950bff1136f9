/*
 * Checks that the export-process-state plug-in clears the mapped date property and saves the
 * properties when its XPath finds no node in the form. The property service builds FileProperties
 * from the Doc and DocRow types and keeps whatever is passed back to it.
 */
using System;
using System.Threading.Tasks;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Models.UG;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace MelriTro.Plugins.Tests
{
    public partial class PluginTests
    {
        /// <summary>
        /// The FileProperty attribute maps DueDate to the internal name Due, which is the column
        /// DocRow holds.
        /// </summary>
        private class Doc { [MelriTro.DAL.FileProperty(InternalName = "Due")] public DateTime? DueDate { get; set; } }
        /// <summary>
        /// The row starts with a date, so a null after the run shows that the plug-in cleared it.
        /// </summary>
        private class DocRow { public DateTime? Due { get; set; } = new DateTime(2020, 1, 2); }

        [Fact]
        public void ExportedStateWithoutANodeClearsADateProperty()
        {
            var context = new FinxContext { TenantId = Guid.NewGuid(), TeamspaceId = Guid.NewGuid(), LoggedInUserId = Guid.NewGuid() };
            FileProperties updated = null;
            var files = Fake<IFilePropertiesService>.Of((m, a) => m == "GetFileProperties"
                ? (object)Task.FromResult(new FileProperties(context, Guid.NewGuid(), LibraryType.DataFile, Guid.NewGuid(), new DocRow(), null, typeof(Doc), typeof(DocRow)))
                : Task.FromResult((updated = (FileProperties)a[0]) != null));
            var plugin = new ExportProcessStatePlugin(NullLoggerFactory.Instance, context) { arguments = "xpath=//Due,column=DueDate", filePropertiesService = files };

            Assert.True(plugin.OnWorkFlowEvent("<Form/>"));

            Assert.Null(updated["DueDate"].Value);
        }
    }
}
