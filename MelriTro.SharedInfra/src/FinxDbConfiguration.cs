/*
 * Registers SQL Server provider services for the System.Data.SqlClient invariant name and makes
 * SQL Server connections the default for Entity Framework.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.SqlServer;

namespace MelriTro.SharedInfra
{
    public class FinxDbConfiguration : DbConfiguration
    {
        #region ---------- Constructors ----------

        public FinxDbConfiguration()
        {
            SetProviderServices("System.Data.SqlClient", SqlProviderServices.Instance);
            SetDefaultConnectionFactory(new SqlConnectionFactory());
        }

        #endregion
    }
}
