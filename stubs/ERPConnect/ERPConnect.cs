// Stand-in for ERPConnect (SAP RFC library): not that product; only the members this code base calls.
// No SAP system can be reached from here: opening a connection fails with an ERPException.
using System;
using ERPConnect.RFC;

namespace ERPConnect
{
    public static class LIC
    {
        // Accepts the call; licenses nothing.
        public static void SetLic(string key) { }
    }

    public enum ClientProtocol { DCOM, NW }

    public class ERPException : Exception
    {
        public ERPException(string message) : base(message) { }

        public string ABAPException { get; set; } = string.Empty;
    }

    public class R3Connection
    {
        public R3Connection(string connectionString) { ConnectionString = connectionString; }

        public string ConnectionString { get; }
        public ClientProtocol Protocol { get; set; }
        public bool MultithreadingEnvironment { get; set; }
        public bool CacheMetadata { get; set; }
        public string KernelRelease { get; } = string.Empty;
        public string SID { get; } = string.Empty;
        public string UserName { get; set; } = string.Empty;

        public void Open()
        {
            throw new ERPException("No SAP system is reachable: this build has no SAP RFC library (ERPConnect stand-in).");
        }

        public void Close() { }

        // Never connected: Open always fails.
        public bool Ping() { return false; }

        public RFCFunction CreateFunction(string name)
        {
            throw new ERPException("Connection is not open.");
        }
    }

    public class RFCFunction
    {
        public RFCParameterCollection Exports { get; } = new RFCParameterCollection();
        public RFCParameterCollection Imports { get; } = new RFCParameterCollection();

        public void Execute()
        {
            throw new ERPException("No SAP system is reachable.");
        }
    }
}
