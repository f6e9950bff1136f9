/*
 * Calls ShuttleServices' private MinRecordsAllowedtoExtractInAllPolicy through reflection on a
 * RECORDSPERRUN table of 0, 500 and 200, and expects 200: the smallest of the later limits when
 * the first is 0.
 */
using System.Data;
using System.Reflection;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Xunit;

namespace Talberen.ralneDor.Tests
{
    public class PolicyRecordsPerRunTests
    {
        [Fact]
        public void MinRecordsPerRun_FirstPolicyUnlimited_TakesTheOthersSmallestLimit()
        {
            DataTable policies = new DataTable();
            policies.Columns.Add("RECORDSPERRUN", typeof(int));
            policies.Rows.Add(0);
            policies.Rows.Add(500);
            policies.Rows.Add(200);

            MethodInfo method = typeof(ShuttleServices).GetMethod("MinRecordsAllowedtoExtractInAllPolicy", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.Equal(200, (int)method.Invoke(new ShuttleServices(), new object[] { policies }));
        }
    }
}
