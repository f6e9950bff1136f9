using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace Talberen.Core.FinxServiceProxy.LicenseHelper
{
    /// <summary>
    /// Signature of this machine: a hash of the machine name and the physical network addresses
    /// </summary>
    internal static class ClientSignature
    {
        internal static string Value()
        {
            var addresses = NetworkInterface.GetAllNetworkInterfaces().Select(n => n.GetPhysicalAddress().ToString()).OrderBy(a => a);
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + string.Join(",", addresses)))).Replace("-", "");
        }
    }
}
