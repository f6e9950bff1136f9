using System;



namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    /// <summary>
    /// Class used to define the attributes and characteristics of a connection
    /// </summary>
    public class SqlDatabaseConnection
    {
        /// <summary>
        /// The Connection Name
        /// </summary>
        public string ConnectionName { get; set; }

        /// <summary>
        /// Informs the Connection Type 
        /// </summary>
        public int ConnectionType { get; set; }

        /// <summary>
        /// The Server Name
        /// </summary>
        public string ServerName { get; set; }
       
        /// <summary>
        /// Authentication type of the connection
        /// </summary>
        public SQLAuthenticationTypeEnum AuthenticationType { get; set; }

        /// <summary>
        /// Name of the database
        /// </summary>
        public string DatabaseName { get; set; }
 
        /// <summary>
        /// Connection Domain
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Connection User Name
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Connection Password
        /// </summary>
        public string Password { get; set; }
       
        /// <summary>
        /// The complete informaiton about the connection
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Defines if the Connection can be used in Excel
        /// </summary>
        public bool AppliesToSQL { get; set; }

        /// <summary>
        /// Defines if the Connection can be used in Composer
        /// </summary>
        public bool AppliesToComposer { get; set; }

        /// <summary>
        /// Owning tenant. It is Guid.Empty until assigned.
        /// </summary>
        public Guid TenantId { get; set; }

        /// <summary>
        /// created by
        /// </summary>
        public Guid CreatedBy { get; set; }

        /// <summary>
        /// Created Date
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// modified by
        /// </summary>
        public Guid ModifiedBy { get; set; }

        /// <summary>
        /// modified date
        /// </summary>
        public DateTime ModifiedDate { get; set; }
        
     
    }
}
