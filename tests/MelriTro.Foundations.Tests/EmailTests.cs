/*
 * Sends mail through EmailService.SendEmail over a real SMTP exchange on loopback. A TcpListener
 * on a port the OS picks plays the server, and a stub settings store points the service at that
 * port. The test then checks what the client sent, as the transcript the listener recorded. The
 * failure cases cover a 550 reply to RCPT TO, and a store with no settings, where no server is
 * started at all. Both must come back as a Failed response with a false result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MelriTro.EmailService;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using Microsoft.Extensions.Logging;
using Xunit;

namespace MelriTro.Foundations.Tests
{
    public class EmailTests
    {
        /// <summary>
        /// Supplies only outgoing settings. Setting None makes it return a null response in place
        /// of settings, which is the case the no-settings test relies on.
        /// </summary>
        private class SettingStore : IEmailSettingStore
        {
            /// <summary>
            /// Filled from the listener's chosen port before the service is called, so the settings
            /// point at the test server.
            /// </summary>
            public int Port;
            public bool None;
            /// <summary>
            /// Sending should not need incoming settings, so this throws rather than returning any.
            /// </summary>
            public Task<ServiceResponse<IncomingMailConfigurations>> GetIncomingEmailSettings(Guid TenantId) => throw new NotSupportedException();
            public Task<ServiceResponse<OutgoingMailConfigurations>> GetOutgoingEmailSettings(Guid TenantId) => None ? Task.FromResult<ServiceResponse<OutgoingMailConfigurations>>(null) :
                Task.FromResult(new ServiceResponse<OutgoingMailConfigurations>
                {
                    Result = new OutgoingMailConfigurations
                    {
                        ServerType = "smtp",
                        fromAddress = "finx@example.test",
                        EmailSettings = new Dictionary<string, string> { { "Host", "127.0.0.1" }, { "Port", Port.ToString() },
                            { "UseDefaultCredentials", "false" }, { "Username", "finx" }, { "Password", "secret" }, { "EnableSSL", "false" } }
                    }
                });
        }

        /// <summary>A one-message SMTP listener on 127.0.0.1; answers rcptReply to RCPT TO and returns what it was sent.</summary>
        private static Task<string> SmtpListener(TcpListener listener, string rcptReply)
        {
            // Runs on a pool thread because AcceptTcpClient blocks until the service connects, and
            // Send must call the service meanwhile.
            return Task.Run(() =>
            {
                var transcript = new StringBuilder();
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                using (var reader = new StreamReader(stream, Encoding.ASCII))
                using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
                {
                    // The greeting goes first: an SMTP client waits for the 220 before it sends
                    // EHLO.
                    writer.WriteLine("220 localhost");
                    bool data = false;
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        transcript.AppendLine(line);
                        // Inside DATA every line is recorded with no reply, headers and attachment
                        // parts included. Only the lone "." that ends the message gets the 250.
                        if (data) { if (line == ".") { data = false; writer.WriteLine("250 queued"); } continue; }
                        // Commands are matched on their first four letters, ignoring case, so
                        // "rcpt TO:<a>" gives RCPT. A shorter line is compared whole and falls
                        // through to the 250 answer, as do EHLO and MAIL.
                        string cmd = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line;
                        if (cmd == "DATA") { data = true; writer.WriteLine("354 go on"); }
                        else if (cmd == "RCPT") writer.WriteLine(rcptReply);
                        else if (cmd == "QUIT") { writer.WriteLine("221 bye"); break; }
                        else writer.WriteLine("250 ok");
                    }
                }
                // Only one connection is served; the listener stops once that client has gone.
                listener.Stop();
                return transcript.ToString();
            });
        }

        private static async Task<(ServiceResponse<bool>, string)> Send(string rcptReply)
        {
            // Port 0 lets the OS pick a free port. LocalEndpoint carries that port only after
            // Start, which must also come before the service connects.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var smtp = SmtpListener(listener, rcptReply);
            var store = new SettingStore { Port = ((IPEndPoint)listener.LocalEndpoint).Port };
            var service = new MelriTro.EmailService.EmailService(new LoggerFactory().CreateLogger<MelriTro.EmailService.EmailService>(), null, null, null, null, null, null, store);
            // The attachment's file name is checked in the transcript because the MIME part
            // travels inside DATA.
            var mail = new EmailModel
            {
                Subject = "Approval needed",
                Body = "Please approve.",
                ToAddresses = new[] { "user@example.test" },
                EmailType = EmailType.Text,
                Attachments = new[] { new MailAttachment { FileName = "note.txt", AttachmentContent = Encoding.ASCII.GetBytes("hello") } }
            };
            var response = await service.SendEmail(mail, Guid.NewGuid(), Guid.NewGuid());
            // Stops the listener even if the service never connected. A blocked AcceptTcpClient
            // then ends with an exception instead of hanging.
            listener.Stop();
            // Waits up to 5 seconds for the listener task. A timeout or a faulted task gives an
            // empty transcript, so the Contains asserts fail instead of the run hanging.
            return (response, await Task.WhenAny(smtp, Task.Delay(5000)) == smtp && smtp.Status == TaskStatus.RanToCompletion ? smtp.Result : "");
        }

        [Fact]
        public async Task SendEmail_DeliversThroughSmtp()
        {
            var (response, transcript) = await Send("250 ok");
            Assert.Equal(ResponseStatus.Success, response.ResponseStatus);
            Assert.True(response.Result);
            // The sender comes from the store's fromAddress and the recipient from the model's
            // ToAddresses.
            Assert.Contains("MAIL FROM:<finx@example.test>", transcript);
            Assert.Contains("RCPT TO:<user@example.test>", transcript);
            Assert.Contains("Subject: Approval needed", transcript);
            Assert.Contains("note.txt", transcript);
        }

        [Fact]
        public async Task SendEmail_RejectedRecipient_ReportsFailed()
        {
            // Only the RCPT reply differs from the success case; the rejection must surface in the
            // response rather than as an exception.
            var (response, _) = await Send("550 no such user");
            Assert.Equal(ResponseStatus.Failed, response.ResponseStatus);
            Assert.False(response.Result);
        }

        [Fact]
        public async Task SendEmail_NoOutgoingSettings_ReportsFailed()
        {
            // No listener is started here, so the test passes only if the missing settings end the
            // send with a Failed response.
            var service = new MelriTro.EmailService.EmailService(new LoggerFactory().CreateLogger<MelriTro.EmailService.EmailService>(), null, null, null, null, null, null, new SettingStore { None = true });
            var response = await service.SendEmail(new EmailModel { Subject = "Approval needed", Body = "Please approve.", ToAddresses = new[] { "user@example.test" } }, Guid.NewGuid(), Guid.NewGuid());
            Assert.Equal(ResponseStatus.Failed, response.ResponseStatus);
            Assert.False(response.Result);
        }
    }
}
