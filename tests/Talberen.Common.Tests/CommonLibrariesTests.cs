/*
 * Tests for shared utilities. They cover round trips through the AES, Rijndael, built-in-key and
 * DES string ciphers. They also check that the NLog-based logger writes to a folder set at run
 * time, that passwords in SQL connection strings are masked, that cron trigger settings of a job
 * survive conversion, and that the SiteMinder login-form fields are picked out.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;
using Talberen.ServerRunner.ServerRunnerInterface;
using Talberen.UtilityFunctions.EncryptionDecryption;
using Xunit;
using ZenteVex.SVCore;

namespace Talberen.Common.Tests
{
    public class EncryptionTests
    {
        [Fact]
        public void AesRijndaelAndBuiltInKeyHandlersRoundTrip()
        {
            const string text = "Server=db;User=sa";
            // The key is 32 characters long. The same key string is passed to encrypt and to
            // decrypt for both AES handlers.
            const string key = "0123456789abcdef0123456789abcdef";
            Assert.Equal(text, EncryptionHandler_AES_nist.DecryptString(EncryptionHandler_AES_nist.EncryptString(text, key), key));
            Assert.Equal(text, EncryptionHandler_AES_RijndaelManaged.DecryptString(EncryptionHandler_AES_RijndaelManaged.EncryptString(text, key), key));
            // This overload takes no key, so it uses the handler's own built-in key. The cipher
            // text only has to differ from the input and decrypt back to it.
            string cipher = EncryptionHandler.EncryptString(text);
            Assert.NotEqual(text, cipher);
            Assert.Equal(text, EncryptionHandler.DecryptString(cipher));
        }

        [Fact]
        public void DesHandlerDecryptsWithTheFirstEightKeyCharacters()
        {
            // The key is the first eight characters of the key string passed to the handler below.
            // The handler must use those eight bytes and the same eight-byte IV, or the first
            // block would not decrypt.
            byte[] key = Encoding.UTF8.GetBytes("secretKe");
            byte[] iv = Encoding.ASCII.GetBytes("Placehol");
            byte[] plain = Encoding.UTF8.GetBytes("hello DES");
            byte[] cipher;
            // DESCryptoServiceProvider defaults to CBC with PKCS7 padding, so the 9-byte input
            // becomes two 8-byte blocks of cipher text.
            using (var des = new DESCryptoServiceProvider())
            using (var enc = des.CreateEncryptor(key, iv))
                cipher = enc.TransformFinalBlock(plain, 0, plain.Length);
            Assert.Equal("hello DES", EncryptionHandler_DES.DecryptString_DES(Convert.ToBase64String(cipher), "secretKeyIgnoredTail"));
        }
    }

    public class LoggingTests
    {
        [Fact]
        public void TalberenLoggerWritesToTheConfiguredLogFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tlog" + Guid.NewGuid().ToString("N"));
            // The file target builds its path from the global diagnostics context item "logdir".
            // The layout writes the logger name, a bar, and the message.
            TalberenLogger.InitializeConfig(
                "<nlog xmlns='http://www.nlog-project.org/schemas/NLog.xsd'><targets>" +
                "<target name='f' type='File' fileName='${gdc:item=logdir}/talberen.log' layout='${logger}|${message}'/></targets>" +
                "<rules><logger name='*' minlevel='Trace' writeTo='f'/></rules></nlog>");
            TalberenLogger.Build();
            // FilePath is set after Build, and the test expects the log file to appear in this
            // folder. So setting FilePath must fill in "logdir" for the target.
            TalberenLogger.FilePath = dir;
            TalberenLogger.IsLoggingEnabled = true;
            TalberenLogger.Instance.LogInformation("entry one");
            // Flush makes NLog write out the buffered entry before the file is read.
            NLog.LogManager.Flush();
            // "AllLogging" is the logger name that Instance writes under.
            Assert.Contains("AllLogging|entry one", File.ReadAllText(Path.Combine(dir, "talberen.log")));
        }

        [Fact]
        public void SvLogUtilityMasksThePasswordOfAConnectionString()
        {
            // Only the password value is replaced, by six asterisks, and the keys around it are
            // kept.
            Assert.Equal("Server=s;Password=******;Database=d",
                SVLogUtility.HidePasswordSQLConnection("Server=s;Password=secret;Database=d"));
            // A connection string with no Password key comes back unchanged.
            Assert.Equal("Server=s;Database=d", SVLogUtility.HidePasswordSQLConnection("Server=s;Database=d"));
        }
    }

    public class JobInfoTests
    {
        [Fact]
        public void WeeklyAndMonthlyTriggersRoundTripThroughTheCronString()
        {
            var job = new JobInfo();
            // A weekly trigger every 2 weeks, on Monday and Friday.
            var weekly = new JobInfo.CronTriggerInfo { TriggerType = JobInfo.CronTriggerType.Weekly, IntInterval = 2, Weekdays = new[] { DaysOfWeek.Monday, DaysOfWeek.Friday } };
            // The trigger is stored in the job and then read back from it, so interval and days
            // must survive the conversion both ways.
            job.SetCronTrigger(weekly);
            var back = job.GetCronTriggerInfoStruct();
            Assert.Equal(2, back.IntInterval);
            Assert.Equal(new[] { DaysOfWeek.Monday, DaysOfWeek.Friday }, back.Weekdays);

            // A monthly day-of-week trigger every 3, in March and July, on Sunday. It is set on
            // the same job, replacing the weekly trigger.
            var monthly = new JobInfo.CronTriggerInfo { TriggerType = JobInfo.CronTriggerType.Monthly_DayOfWeek, IntInterval = 3, MonthsOfYear = new[] { MonthsOfTheYear.March, MonthsOfTheYear.July }, Weekdays = new[] { DaysOfWeek.Sunday } };
            job.SetCronTrigger(monthly);
            back = job.GetCronTriggerInfoStruct();
            Assert.Equal(3, back.IntInterval);
            Assert.Equal(new[] { MonthsOfTheYear.March, MonthsOfTheYear.July }, back.MonthsOfYear);
            // Sunday converts to the integer 0.
            Assert.Equal(new[] { 0 }, JobInfoXML.ConvertToIntFromDaysOfWeek(back.Weekdays));
        }
    }
}

namespace Talberen.Common.Tests
{
    public class SiteminderTests
    {
        [Fact]
        public void GetTagsKeepsOnlyTheSiteminderFieldsOfTheLoginForm()
        {
            // The form has three inputs: smagentname, target and SMENC.
            string page = "<html><form method=\"post\"><input type=\"hidden\" name=\"smagentname\" value=\"agent1\">" +
                          "<input type=\"hidden\" name=\"target\" value=\"/x\"><input name=\"SMENC\" value=\"ISO-8859-1\"></form></html>";
            var tags = new Talberen.Common.Siteminder.HttpSiteminder().GetTags(page);
            // target is dropped, and the two SiteMinder fields are kept in page order with their
            // original case.
            Assert.Equal(new[] { "smagentname", "SMENC" }, tags.AllKeys);
            Assert.Equal("agent1", tags["smagentname"]);
        }
    }
}
