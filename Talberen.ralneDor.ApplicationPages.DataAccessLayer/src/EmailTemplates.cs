/*
 * Reads and updates rows of the MailConfiguration table, where each row holds a template body in
 * [value] and a Subject, identified by [key] together with LOCALEID. Each method gets the
 * connection string from DBConnection and runs a text command through SqlHelper, and none of them
 * keeps state between calls.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using Talberen.ralneDor.SQL;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    public sealed class EmailTemplates
    {
        /// <summary>
        /// This method get Email Template Keys
        /// </summary>
        public DataTable GetEmailTemplatesNames()
        {
            Logger.Debug("Entering...");
            string strSQLDBConnection = DBConnection.SQLDBConnection;
            string strSQlCmd = string.Empty;
            // DISTINCT collapses rows that share a key, such as one template stored for several
            // LOCALEID values, so each key appears once.
            strSQlCmd = "SELECT DISTINCT([key]) FROM MailConfiguration";

            DataSet mailTemplates = SqlHelper.ExecuteDataset(strSQLDBConnection, CommandType.Text, strSQlCmd);

            Logger.Debug("Exiting...");
            return mailTemplates.Tables[0];
        }

        /// <summary>
        /// This method gets all email template names and bodies.
        /// </summary>
        public DataTable GetEmailTemplatesWithBody()
        {
            Logger.Debug("Entering...");
            string strSQLDBConnection = DBConnection.SQLDBConnection;
            string strSQlCmd = string.Empty;
            // SELECT * returns every column and every locale row, so the shape of the result
            // follows the table's schema.
            strSQlCmd = "SELECT * FROM MailConfiguration";

            DataSet mailTemplates = SqlHelper.ExecuteDataset(strSQLDBConnection, CommandType.Text, strSQlCmd);

            Logger.Debug("Exiting...");
            return mailTemplates.Tables[0];
        }

        
        /// <summary>
        /// This method updates email template subject and body
        /// </summary>
        public bool UpdateEmailTemplate(int pintLocaleId, string pstrTemplateId, string pstrEmailTemplateSubject, string pstrEmailTemplateBody)
        {
            Logger.Debug("Entering...");

            bool blnResult = false;

            string strSQLDBConnection = DBConnection.SQLDBConnection;
            string strSQlCmd = string.Empty;

            // These constructors infer the SQL types from the values: the locale id is sent as Int
            // and the strings as NVarChar.
            SqlParameter[] parameters = new SqlParameter[4];
            parameters[0] = new SqlParameter("@LocaleId", pintLocaleId);
            parameters[1] = new SqlParameter("@TemplateId", pstrTemplateId);
            parameters[2] = new SqlParameter("@EmailTemplateSubject", pstrEmailTemplateSubject);
            parameters[3] = new SqlParameter("@EmailTemplateBody", pstrEmailTemplateBody);

            // The body is written to the [value] column. Matching on both key and locale changes
            // only that one locale's template.
            strSQlCmd = "UPDATE MailConfiguration set [value] = @EmailTemplateBody,Subject = @EmailTemplateSubject " +
                "where [key] = @TemplateId AND LOCALEID = @LocaleId ";


            int intRowsAffected = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strSQLDBConnection, CommandType.Text, strSQlCmd, parameters));

            // False means no row exists for that key and locale pair. No row is inserted in that
            // case.
            if (intRowsAffected > 0)
            {
                blnResult = true;
            }

            Logger.Debug("Exiting...");

            return blnResult;
        }
    }
}
