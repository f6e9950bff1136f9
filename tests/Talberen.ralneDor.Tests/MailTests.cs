/*
 * Tests that MailTemplate chooses a template by key and locale and fills its ~?Name?~ placeholders
 * from a MailObject. The templates are placed directly in the data layer's private static cache
 * through reflection, and the finally block clears the cache again. An empty template body makes
 * the constructor throw with the localized "not found" text.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Mail;
using Xunit;

namespace Talberen.ralneDor.Tests
{
    public class MailTests
    {
        [Fact]
        public void MailTemplate_FillsPlaceholdersFromTheEntity()
        {
            // The rows of MailConfiguration as GetMailTemplates reads them, put in the table the
            // data layer keeps after its first read (there is no SQL Server here).
            DataTable templates = new DataTable();
            templates.Columns.Add("Key");
            templates.Columns.Add("Value");
            templates.Columns.Add("LocaleID", typeof(int));
            templates.Columns.Add("subject");
            // Reviewer is not set on the mail, so it is replaced with nothing. Unknown matches no
            // property and stays in the body as written: "jdoe" + "" + " ~?Unknown?~".
            templates.Rows.Add("ReviewMail", "<a href='http://~?WebUrl?~'>~?ItemName?~</a> by ~?AuthorName?~~?Reviewer?~ ~?Unknown?~", 1033, "Review ~?FileName?~");
            // Same key under locale 1031, so the locale argument alone chooses between the two
            // rows.
            templates.Rows.Add("ReviewMail", "~?ItemName?~ von ~?AuthorName?~", 1031, "Pruefen");
            templates.Rows.Add("EmptyMail", "", 1033, "x");
            // Looked up as a non-public static field by name.
            FieldInfo cache = typeof(RalneDorConfiguration).GetField("dtbMailConfiguration", BindingFlags.NonPublic | BindingFlags.Static);
            cache.SetValue(null, templates);
            try
            {
                MailObject mail = new MailObject { ItemName = "Q1.txr", FileName = "Q1.txr", AuthorName = "jdoe", WebUrl = "http://localhost/sites/c" };
                MailTemplate template = new MailTemplate(mail, "ReviewMail", 1033);
                Assert.Equal("Review Q1.txr", template.Subject);
                Assert.Equal("<a href='http://localhost/sites/c'>Q1.txr</a> by jdoe ~?Unknown?~", template.Body);
                Assert.Equal("Q1.txr von jdoe", new MailTemplate(mail, "ReviewMail", 1031).Body);

                // The exception's message comes from the resource files, so the resource folder
                // has to be set before the empty template is tried.
                Environment.SetEnvironmentVariable("SHAREPOINT_STUB_RESOURCES", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources"));
                Assert.Equal("Mail Template Not Found", Assert.Throws<Exception>(() => new MailTemplate(mail, "EmptyMail", 1033)).Message);
            }
            finally
            {
                // Setting the cache back to null means other tests are not served these rows.
                cache.SetValue(null, null);
            }
        }
    }
}
