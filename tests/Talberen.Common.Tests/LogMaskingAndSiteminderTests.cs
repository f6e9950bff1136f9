/*
 * Two single cases: masking a password that follows the database name in a SQL connection string,
 * and reading a SiteMinder form field whose value attribute comes before its name attribute.
 */
using Talberen.Common.Siteminder;
using Xunit;
using ZenteVex.SVCore;

namespace Talberen.Common.Tests
{
    /// <summary>
    /// Cases of the SV logging (029) and the SiteMinder sign-in (036).
    /// </summary>
    public class LogMaskingAndSiteminderTests
    {
        [Fact]
        public void APasswordAfterTheDatabaseIsMaskedInTheLog()
        {
            // The password is masked where it stands, and the Timeout key after it is kept.
            Assert.Equal("Server=s;Database=d;Password=******;Timeout=5",
                SVLogUtility.HidePasswordSQLConnection("Server=s;Database=d;Password=secret;Timeout=5"));
        }

        [Fact]
        public void ALoginFormFieldWhoseNameComesLastIsRead()
        {
            // In this input tag, value is written before name and single quotes appear on the form
            // tag.
            var tags = new HttpSiteminder().GetTags("<form method='post'><input type=\"hidden\" value=\"login.example\" name=\"smagentname\"></form>");

            Assert.Equal("login.example", tags["smagentname"]);
        }
    }
}
