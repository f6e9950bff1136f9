using System.Data;
using System.Data.SqlClient;
using Talberen.ralneDor.SQL;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    public sealed class Products
    {
        /// <summary>
        /// Determines whether the specified product name is still free, i.e. no product carries it.
        /// </summary>
        /// <param name="pstrProductName">Name of the pstr product.</param>
        /// <returns>true if no product with that name exists.</returns>
        public bool ProductExists(string pstrProductName)
        {
            Logger.Debug("Parameters:  pstrProductName: " + pstrProductName);
            bool boolNotExist = false;
            string strConnection = DBConnection.SQLDBConnection;

            SqlParameter[] arrParams = new SqlParameter[1];
            //Passing arguments to the query using SQL Parameters in array.
            arrParams[0] = new SqlParameter("@pstrProductName", pstrProductName);

            string strSQLString = "SELECT COUNT(PID) FROM PRODUCTS "
                                             + " WHERE NAME = @pstrProductName ";

            //Counting ralneDor Products with this name in the database passing DB command values in array
            int intCount = (int)SqlHelper.ExecuteScalar(strConnection, CommandType.Text,
                                                                      strSQLString, arrParams);
            if (intCount == 0)
            {
                boolNotExist = true;
            }

            return boolNotExist;
        }

        /// <summary>
        /// Gets the product list.
        /// </summary>
        /// <returns></returns>
        public DataTable GetProductList()
        {
            string strConnection = DBConnection.SQLDBConnection;
            string strSqlquery = " OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert"
                                         + " SELECT CONVERT(VARCHAR(50),DECRYPTBYKEY(Pid)) AS PID , NAME"
                                         + " FROM PRODUCTS ";

            //Pulling ralneDor Products list contents  form the database
            DataSet dsRalneDorProducts = SqlHelper.ExecuteDataset(strConnection, CommandType.Text,
                                                                  strSqlquery);

            return dsRalneDorProducts.Tables[0];
        }

        /// <summary>
        /// Gets the web service product list.
        /// </summary>
        /// <returns></returns>
        public DataTable GetWebServiceProductList()
        {
            string strConnection = DBConnection.SQLDBConnection;
            string strSqlquery = " OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert"
                                 + " SELECT CONVERT(VARCHAR(50),DECRYPTBYKEY(Pid)) AS PID , NAME, ASWEBSERVICE"
                                 + " FROM PRODUCTS WHERE ASWEBSERVICE = 'True' ";

            //Pulling ralneDor Products list contents  form the database
            DataSet dsRalneDorProducts = SqlHelper.ExecuteDataset(strConnection, CommandType.Text,
                                                                  strSqlquery);

            return dsRalneDorProducts.Tables[0];
        }

        /// <summary>
        /// Gets the product name by id.
        /// </summary>
        /// <param name="pintPId">The pint p id.</param>
        /// <returns></returns>
        public string GetProductNameById(int pintPId)
        {
            string strConnection = DBConnection.SQLDBConnection;

            SqlParameter[] arrParams = new SqlParameter[1];
            //Passing arguments to the query using SQL Parameters in array.
            arrParams[0] = new SqlParameter("@pintPId", pintPId);

            string strSqlqurey = " OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert"
                                 + " SELECT NAME FROM PRODUCTS "
                                 + " WHERE CONVERT(VARCHAR(50),DECRYPTBYKEY(PID)) = @pintPId ";

            //Pulling Product Name form the database using ralneDor Products db table
            string strName = (string)SqlHelper.ExecuteScalar(strConnection, CommandType.Text,
                                                                  strSqlqurey, arrParams);
            return strName;
        }

        /// <summary>
        /// Gets the P id by product name.
        /// </summary>
        /// <param name="pstrProductName">Name of the pstr product.</param>
        /// <returns></returns>
        public string GetPIdByProductName(string pstrProductName)
        {
            Logger.Debug("Parameters:  pstrProductName: " + pstrProductName);
            string strConnection = DBConnection.SQLDBConnection;

            SqlParameter[] arrParams = new SqlParameter[1];
            //Passing arguments to the query using SQL Parameters in array.
            arrParams[0] = new SqlParameter("@pstrProductName", pstrProductName);

            string strSqlqurey = " OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert"
                                 + " SELECT CONVERT(VARCHAR(50),DECRYPTBYKEY(PID)) AS PID FROM PRODUCTS "
                                 + " WHERE Name = @pstrProductName ";

            //Pulling Product  Id form the database using ralneDor Products db table
            string strpId = (string)SqlHelper.ExecuteScalar(strConnection, CommandType.Text,
                                                                  strSqlqurey, arrParams);
            return strpId;
        }

        /// <summary>
        /// Adds the specified pstr product name.
        /// </summary>
        /// <param name="pstrProductName">Name of the pstr product.</param>
        /// <param name="pstrTotalCount">The pstr total count.</param>
        /// <param name="pstrAvailableCount">The pstr available count.</param>
        public void Add(string pstrProductName, string pstrTotalCount, string pstrAvailableCount)
        {
            string strConnection = DBConnection.SQLDBConnection;

            //Collecting the maximum of products form the table and adding 1 to it for new product id.
            string strSqlQuery = " OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert"
                                  + " SELECT ISNULL(MAX(CONVERT(INT, CONVERT(VARCHAR(50),DECRYPTBYKEY(PID)))), 0) FROM PRODUCTS";
            int intMaxId = (System.Convert.ToInt32(SqlHelper.ExecuteScalar(
                                          strConnection, CommandType.Text, strSqlQuery))) + 1;

            SqlParameter[] arrProductParams = new SqlParameter[2];
            arrProductParams[0] = new SqlParameter("@pstrProductName", pstrProductName);
            arrProductParams[1] = new SqlParameter("@intMaxID", intMaxId);

            //Adding new product id and product name to the Products table
            strSqlQuery = " OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert"
                                   + " INSERT INTO PRODUCTS(PID,NAME) "
                                   + " VALUES(ENCRYPTBYKEY(KEY_GUID('ProductKey'), @intMaxID), @pstrProductName )";

            SqlHelper.ExecuteNonQuery(strConnection, CommandType.Text,
                                      strSqlQuery, arrProductParams);
            //Adding new product license values to the LicensesActivated table
            arrProductParams = new SqlParameter[3];
            arrProductParams[0] = new SqlParameter("@intMaxID", intMaxId);
            arrProductParams[1] = new SqlParameter("@pstrTotalCount", pstrTotalCount);
            arrProductParams[2] = new SqlParameter("@pstrAvailableCount", pstrAvailableCount);
            strSqlQuery = " OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert"
                                + " INSERT INTO LICENSESACTIVATED(PID,TOTALCOUNT,AVAILABLECOUNT) "
                                + " VALUES( ENCRYPTBYKEY(KEY_GUID('ProductKey'), @intMaxID ), ENCRYPTBYKEY(KEY_GUID('ProductKey'), @pstrTotalCount ),"
                                + " ENCRYPTBYKEY(KEY_GUID('ProductKey'), @pstrAvailableCount )) ";

            //Inserting values into ralneDor Licencesactivated db table
            SqlHelper.ExecuteNonQuery(strConnection, CommandType.Text,
                                      strSqlQuery, arrProductParams);
        }
    }
}
