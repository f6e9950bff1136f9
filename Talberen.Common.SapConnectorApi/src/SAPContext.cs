/*
 * Runs SAP remote function calls over an ERPConnect R3Connection. Each call method pings the
 * connection and opens it when the ping fails, then creates the function by name, fills its export
 * parameters and executes it. It closes the connection again only when this object created it from
 * a connection string. Connections passed in directly or taken from a SapConnector stay open for
 * their owner.
 */
using ERPConnect;


namespace Talberen.Common.SapConnectorApi
{
    internal class SAPContext
    {
        private R3Connection Connection = null;
        /// <summary>
        /// Set only by the connection-string constructor. It tells the call methods to close the
        /// connection after each call, so a connection owned elsewhere is left open.
        /// </summary>
        private bool OwnsConnection = false;
         
        public SAPContext(string username, string password)
        {

        }

        /// <summary>
        /// Builds and owns its connection; each call opens it on demand and closes it afterwards,
        /// so it does not stay open between calls.
        /// </summary>
        public SAPContext(string connectionString)
        {
            this.Connection = new R3Connection(connectionString);
            this.OwnsConnection = true;
        }

        /// <summary>
        /// Borrows the connector's existing connection without taking ownership.
        /// </summary>
        public SAPContext(ref SapConnector objSapConnector)
        {
            this.Connection = objSapConnector.SapConnectionObj;
        }

        public SAPContext(R3Connection pobjConnection)
        {
            this.Connection = pobjConnection;
        }

        public SAPContext(string host, int system, string username, string password, string language, string client)
        {

        }

        public SAPContext(string httpUrl, string username, string password, string language, string client)
        {

        }


        public SAPContext(string messageServer, string SID, string logonGroup, string username, string password, string language, string client)
        {
        }

        /// <summary>
        /// Sends the client version as APPVERSION and returns the EXPAPPVER import cast to int; the
        /// cast requires the returned value to be boxed as an int.
        /// </summary>
        public int _ELVITRO_QRE_RFC_GETVER(int pintExpectedClientVersion)
        {
            if (this.Connection.Ping() == false) { this.Connection.Open(); }
            RFCFunction rfcfELVITROVER = this.Connection.CreateFunction("/ELVITRO/QRE_RFC_GETVER");
            rfcfELVITROVER.Exports["APPVERSION"].ParamValue = pintExpectedClientVersion;
            rfcfELVITROVER.Execute();
            int intExpAppVer = (int)rfcfELVITROVER.Imports["EXPAPPVER"].ParamValue;
            if (this.OwnsConnection) { this.Connection.Close(); }
            return intExpAppVer;
        }

        /// <summary>
        /// Executes RFC_GET_FUNCTION_INTERFACE for the given module name and language; the method
        /// returns no result to its caller.
        /// </summary>
        public void RFC_GET_FUNCTION_INTERFACE(string FUNCNAME, // 1. Name of a function module
                                                string LANGUAGE, string NONE_UNICODE_LENGTH)
        {
            if (this.Connection.Ping() == false) { this.Connection.Open(); }
            RFCFunction rfcfGetFuncInterface = this.Connection.CreateFunction("RFC_GET_FUNCTION_INTERFACE");
            rfcfGetFuncInterface.Exports["FUNCNAME"].ParamValue = FUNCNAME;
            rfcfGetFuncInterface.Exports["LANGUAGE"].ParamValue = LANGUAGE;
            rfcfGetFuncInterface.Execute();
            if (this.OwnsConnection) { this.Connection.Close(); }
        }

        /// <summary>
        /// OBJECT1 is sent as the OBJECT export, and each FIELDn is paired with VALUEn by its
        /// index.
        /// </summary>
        public void AUTHORITY_CHECK(string FIELD1, string FIELD2, string FIELD3, string FIELD4, string FIELD5, string FIELD6, string FIELD7, string FIELD8, string FIELD9, string FIELD10, string OBJECT1,
                                     string USER, string VALUE1, string VALUE2, string VALUE3, string VALUE4, string VALUE5, string VALUE6, string VALUE7, string VALUE8, string VALUE9, string VALUE10)
        {
            if (!this.Connection.Ping() )
            {
                this.Connection.Open();
            }

            RFCFunction rfcfAuthCheck = this.Connection.CreateFunction("AUTHORITY_CHECK");

            rfcfAuthCheck.Exports["FIELD1"].ParamValue = FIELD1;
            rfcfAuthCheck.Exports["FIELD2"].ParamValue = FIELD2;
            rfcfAuthCheck.Exports["FIELD3"].ParamValue = FIELD3;
            rfcfAuthCheck.Exports["FIELD4"].ParamValue = FIELD4;
            rfcfAuthCheck.Exports["FIELD5"].ParamValue = FIELD5;
            rfcfAuthCheck.Exports["FIELD6"].ParamValue = FIELD6;
            rfcfAuthCheck.Exports["FIELD7"].ParamValue = FIELD7;
            rfcfAuthCheck.Exports["FIELD8"].ParamValue = FIELD8;
            rfcfAuthCheck.Exports["FIELD9"].ParamValue = FIELD9;
            rfcfAuthCheck.Exports["FIELD10"].ParamValue = FIELD10;

            rfcfAuthCheck.Exports["OBJECT"].ParamValue = OBJECT1;
            rfcfAuthCheck.Exports["USER"].ParamValue = USER;

            rfcfAuthCheck.Exports["VALUE1"].ParamValue = VALUE1;
            rfcfAuthCheck.Exports["VALUE2"].ParamValue = VALUE2;
            rfcfAuthCheck.Exports["VALUE3"].ParamValue = VALUE3;
            rfcfAuthCheck.Exports["VALUE4"].ParamValue = VALUE4;

            rfcfAuthCheck.Exports["VALUE5"].ParamValue = VALUE5;
            rfcfAuthCheck.Exports["VALUE6"].ParamValue = VALUE6;
            rfcfAuthCheck.Exports["VALUE7"].ParamValue = VALUE7;
            rfcfAuthCheck.Exports["VALUE8"].ParamValue = VALUE8;

            rfcfAuthCheck.Exports["VALUE9"].ParamValue = VALUE9;
            rfcfAuthCheck.Exports["VALUE10"].ParamValue = VALUE10;

            rfcfAuthCheck.Execute();
            if (this.OwnsConnection) { this.Connection.Close(); }
        }

    }
}
