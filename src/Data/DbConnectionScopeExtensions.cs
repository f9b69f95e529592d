/*
 * Gives the current scope's open SQL Server connection for Constants.CONNECTION_STRING, creating
 * it on first use.
 */
using System.Data.SqlClient;
using DrawLogo.Library;

namespace DrawLogo.Data
{
    public static class DbConnectionScopeExtensions
    {
        public static SqlConnection GetScopedConnection(this DbConnectionScope dbConnScope)
        {
            return (SqlConnection)dbConnScope.GetOpenConnection(SqlClientFactory.Instance, Constants.CONNECTION_STRING);
        }
    }
}
