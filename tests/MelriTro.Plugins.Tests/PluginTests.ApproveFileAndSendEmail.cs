/*
 * Runs two workflow plug-ins directly by calling OnWorkFlowEvent, with their services built by
 * Fake from lambdas keyed by method name. The approval plug-in has to surface the error that its
 * metadata update reports. The e-mail plug-in has to get as far as its database query when no
 * query arguments are given.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace MelriTro.Plugins.Tests
{
    public partial class PluginTests
    {
        [Fact]
        public void ApprovalWhoseMetadataUpdateFailsIsNotReportedDone()
        {
            // AddError returns the response it is called on, so UpdateFileMetadata answers a
            // NotFound response carrying one error, and every other call answers null.
            var files = Fake<IFileProcessingService>.Of((m, a) => m == "UpdateFileMetadata"
                ? new ServiceResponse<bool> { ResponseStatus = ResponseStatus.NotFound }.AddError("DataFile_NOT_FOUND", "Data file not found") : null);
            var plugin = new ApproveFile(NullLoggerFactory.Instance, new FinxContext()) { arguments = "FileType=DataFile,[Status]=Approved", fileProcessingService = files };

            var ex = Assert.Throws<FinxException>(() => plugin.OnWorkFlowEvent());
            // Assert.Single requires the exception to carry exactly the one error that the service
            // reported.
            Assert.Equal("DataFile_NOT_FOUND", Assert.Single(ex.Errors).ErrorCode);
        }

        [Fact]
        public void SendEmailQueryWithoutArgumentsGoesToTheDatabase()
        {
            // Get on the user service returns an empty list, and other calls are left to Fake's
            // defaults.
            var users = Fake<IUserService>.Of((m, a) => m == "Get" ? new ServiceResponse<List<object>> { Result = new List<object>() } : null);
            var plugin = new SendEmailPlugin(NullLoggerFactory.Instance, new FinxContext { TenantId = Guid.NewGuid() })
            {
                // The connection string is quoted as a whole, like the other comma-bearing
                // arguments in these tests, so its commas stay inside the value.
                arguments = "\"connectionstring=Data Source=127.0.0.1,1;Connect Timeout=2\",query=SELECT Email FROM Approvers",
                userService = users,
                dataFileService = FormXml("<Form/>")
            };

            // No SQL Server listens here: the plug-in gets as far as opening the connection.
            Assert.Throws<SqlException>(() => plugin.OnWorkFlowEvent("<Form/>"));
        }
    }
}
