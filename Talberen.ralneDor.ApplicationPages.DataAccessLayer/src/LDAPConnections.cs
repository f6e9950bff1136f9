#region Using Directives
using System;
using System.Linq;
using Talberen.ralneDor.SQL;
using System.Data;
using System.Data.SqlClient;
using Talberen.ralneDor.Logging;
#endregion
namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>
    /// LDAP Connections DataAccessLayer
    /// </summary>
    public sealed class LDAPConnections
    {
        /// <summary>
        /// Method used to Add the LDAP Connections
        /// </summary>
        /// <param name="pstrLDAPName"></param>
        /// <param name="pstrUserName"></param>
        /// <param name="pstrPassword"></param>
        /// <param name="pstrDomainName"></param>
        /// <param name="pstrOU"></param>
        /// <param name="pstrCreatedBy"></param>
        /// <param name="pstrCreatedOn"></param>
        /// <returns></returns>
        public bool AddLDAPConnection(string pstrLDAPName, string pstrUserName, string pstrPassword, string pstrDomainName, string pstrOU, string pstrCreatedBy, string pstrCreatedOn)
        {
        #region Method Signature

            //Param Desc:
            //pstrLDAPName - LDAP Server Name
            //pstrUserName - LDAP User Name
            //pstrPassword - LDAP Password
            //pstrDomainName - Domain Name

        #endregion

            string strConn = DBConnection.SQLDBConnection;

            //Preparing the Parameters for INSERT Query
            SqlParameter[] arrParam = new SqlParameter[7];
            // These values are sent as given. A null string here leaves the parameter without a
            // value, and the statement then fails for lack of that parameter.
            arrParam[0] = new SqlParameter("@pstrLDAPName", pstrLDAPName);
            arrParam[1] = new SqlParameter("@pstrUserName", pstrUserName);
            arrParam[2] = new SqlParameter("@pstrDomainName", pstrDomainName);
            arrParam[3] = new SqlParameter("@pstrOU", pstrOU);
            arrParam[4] = new SqlParameter("@pstrCreatedBy", pstrCreatedBy);
            arrParam[5] = new SqlParameter("@pstrCreatedOn", pstrCreatedOn);
            arrParam[6] = new SqlParameter("@pstrPassword", SqlDbType.VarChar);
            // A null password is stored as an encrypted empty string rather than failing. VarChar
            // matters: GetLDAPConnection decrypts back to VARCHAR, and NVarChar input would read
            // back as different characters.
            arrParam[6].Value = (object)pstrPassword ?? string.Empty;

            // The symmetric key has to be opened in the same batch before ENCRYPTBYKEY, which
            // returns NULL when the key is not open. The key and certificate names must match
            // those used by the update and read queries.
            string strSql = "OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert " +
            "INSERT INTO LDAPCONNECTIONS(SERVERNAME,USERNAME,PASSWORD,DOMAINNAME,TARGETOU,CREATEDBY,CREATEDON) " +
            " VALUES( @pstrLDAPName, @pstrUserName,(ENCRYPTBYKEY(KEY_GUID('ProductKey'), @pstrPassword)), " +
            "@pstrDomainName, @pstrOU, @pstrCreatedBy, @pstrCreatedOn)";
            bool IsDone = false;
            int intNoOfRows = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strConn, CommandType.Text, strSql, arrParam));

            //If the return value from insert query is greater than zero it means 
            //that the input is sent to database then return true else false
            if (intNoOfRows > 0)
            {
                IsDone = true;
            }

            return IsDone;
        }

        /// <summary>
        /// Method used to Update the LDAP Connections
        /// </summary>
        /// <param name="pstrLDAPName"></param>
        /// <param name="pstrUserName"></param>
        /// <param name="pstrPassword"></param>
        /// <param name="pstrDomainName"></param>
        /// <param name="pstrOU"></param>
        /// <returns></returns>
        public bool UpdateLDAPConnection(string pstrLDAPName, string pstrUserName, string pstrPassword, string pstrDomainName,
                                           string pstrOU, string pstrModifiedBy,string pstrModifiedOn)
        {
        #region Method Signature

            //Param Desc:
            //pstrLDAPName - LDAP Server Name
            //pstrUserName - LDAP User Name
            //pstrPassword - LDAP Password
            //pstrDomainName - Domain Name

        #endregion

            string strConn = DBConnection.SQLDBConnection;

            //Preparing the Parameters for UPDATE Query
            SqlParameter[] arrParam = new SqlParameter[7];
            // As in AddLDAPConnection, a null value in any parameter but the password leaves that
            // parameter unsent.
            arrParam[0] = new SqlParameter("@pstrLDAPName", pstrLDAPName);
            arrParam[1] = new SqlParameter("@pstrUserName", pstrUserName);
            arrParam[2] = new SqlParameter("@pstrDomainName", pstrDomainName);
            arrParam[3] = new SqlParameter("@pstrOU", pstrOU);
            arrParam[4] = new SqlParameter("@pstrModifiedBy", pstrModifiedBy);
            arrParam[5] = new SqlParameter("@pstrModifiedOn", pstrModifiedOn);
            arrParam[6] = new SqlParameter("@pstrPassword", SqlDbType.VarChar);
            arrParam[6].Value = (object)pstrPassword ?? string.Empty;


            // The key is opened first for the same reason as in AddLDAPConnection, so a row
            // written here can be decrypted by GetLDAPConnection.
            string strSql = "OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert " +
                            "UPDATE LDAPCONNECTIONS SET SERVERNAME =@pstrLDAPName,USERNAME = @pstrUserName," +
                            "PASSWORD = (ENCRYPTBYKEY(KEY_GUID('ProductKey'), @pstrPassword))," +
                            "DOMAINNAME = @pstrDomainName,TARGETOU = @pstrOU, MODIFIEDBY = @pstrModifiedBy, MODIFIEDON = @pstrModifiedOn";

            bool IsDone = false;
            // True when at least one row was changed.
            int intNoOfRows = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strConn, CommandType.Text, strSql, arrParam));

            //If the return value from update query is greater than zero it means 
            //that the input is sent to database then return true else false
            if (intNoOfRows > 0)
            {
                IsDone = true;
            }

            return IsDone;
        }

        /// <summary>
        /// Method used to Delete the LDAP Connections
        /// </summary>
        /// <returns></returns>
        public bool DeleteLDAPConnection(string pstrUserName)
        {
        #region Method Signature

            //Param Desc:
            //pstrUserName - User Name

        #endregion

            string strConn = DBConnection.SQLDBConnection;
            bool IsDone = false;

            //Preparing the Parameters for SP with Delete Query
            SqlParameter[] arrParam = new SqlParameter[2];
            // The procedure matches on user name, not server name.
            arrParam[0] = new SqlParameter("@username", pstrUserName);
            arrParam[1] = new SqlParameter("@returnvalue", SqlDbType.BigInt);
            // The procedure reports success through this output value rather than through a row
            // count.
            arrParam[1].Direction = ParameterDirection.Output;

            string strSql = "DeleteLDAPConnectionConfig";
            SqlHelper.ExecuteNonQuery(strConn, CommandType.StoredProcedure, strSql, arrParam);

            // Any nonzero output counts as success. If the procedure leaves the output unset, the
            // value is DBNull and Convert.ToBoolean throws.
            IsDone = Convert.ToBoolean(arrParam[1].Value);

            //If the return value from delete query is greater than zero it means 
            //that the connection is successfull then return true else false
            return IsDone;
        }

        /// <summary>
        /// Method used to Retrieve the Stored LDAP Connections
        /// </summary>
        /// <returns></returns>
        public DataTable GetLDAPConnection()
        {
            string strConn = DBConnection.SQLDBConnection;

            // DECRYPTBYKEY yields NULL when the key is not open or the row was encrypted under
            // another key. CONVERT to VARCHAR(50) cuts longer passwords to their first 50
            // characters.
            string strSql = "OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert " +
            "SELECT SERVERNAME,USERNAME,CONVERT(VARCHAR(50),DECRYPTBYKEY(PASSWORD)) AS PASSWORD,DOMAINNAME,TARGETOU " +
            "FROM LDAPCONNECTIONS ";

            //Creating a Dataset to store the LDAP Connection Settings
            DataSet ds = SqlHelper.ExecuteDataset(strConn, CommandType.Text, strSql);
            return ds.Tables[0];
        }
    }
}
