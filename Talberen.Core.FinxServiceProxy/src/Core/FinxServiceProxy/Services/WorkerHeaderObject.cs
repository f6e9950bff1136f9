/*
 * Static worker identity values shared across the process, plus an instance-level AES key and IV
 * pair.
 */
namespace Talberen.Core.FinxServiceProxy.Services
{
    public class WorkerHeaderObject
    {
        public static string ServiceId { get; set; }

        public static string PublickKeyId { get; set; }

        public static string WorkerServiceToken { get; set; }
    }

    public class AESKeyIvModel
    {
        public string Key { get; set; }

        public string IV { get; set; }
    }
}
