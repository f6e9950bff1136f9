using System;
using System.Net;
using System.Net.Http;
using System.Text;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using Xunit;

namespace MelriTro.Server.Tests
{
    /// <summary>The workflow import (issue 24): a multipart upload to <c>api/v1/wf/import/importfile</c>, read through HttpContext.Current.Request.</summary>
    public class ImportJobsTests
    {
        private static readonly Guid Tenant = Guid.NewGuid(), Teamspace = Guid.NewGuid(), User = Guid.NewGuid();

        private static string Upload(FinxTestServer finx, string fileName)
        {
            var form = new MultipartFormDataContent { { new StringContent("uploadFile"), "action" }, { new ByteArrayContent(Encoding.UTF8.GetBytes("<transaction/>")), "file", fileName } };
            var answer = finx.SignedCall(HttpMethod.Post, "api/v1/wf/import/importfile", Tenant, Teamspace, User, null, form);
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            return answer.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void UploadedTransactionIsAnsweredAsItsItemAndAnotherExtensionAsNone()
        {
            using (var finx = new FinxTestServer())
            {
                using (var db = finx.Db())
                {
                    db.Tenant.Add(new Tenant { TenantId = Tenant, Name = "Contoso", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.User.Add(new User { UserId = User, TenantId = Tenant, UserName = "CORP\\alice", DisplayName = "Alice", Email = "alice@corp.example", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.UserProfile.Add(new UserProfile { UserProfileId = Guid.NewGuid(), UserId = User, TenantId = Tenant });
                    db.SaveChanges();
                }
                Assert.Equal("{\"name\":\"Vendors.txr\",\"status\":\"OK\",\"items\":[{\"type\":\"wstransaction\",\"name\":\"Vendors.txr\"}]}", Upload(finx, "Vendors.txr"));
                // Only .txr and .qsq files are items.
                Assert.Equal("null", Upload(finx, "Vendors.txt"));
            }
        }
    }
}
