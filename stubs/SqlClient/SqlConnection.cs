// Stand-in for System.Data.SqlClient's SqlConnection: SQL Server does not run here, so the store database is
// a SQLite file. Only the Data Source of a SQL Server connection string is kept.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlConnection : SqliteConnection
    {
        public SqlConnection(string connectionString)
            : base(DataSourceOf(connectionString))
        {
        }

        public override SqlCommand CreateCommand()
        {
            return new SqlCommand { Connection = this };
        }

        private static string DataSourceOf(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            object dataSource;
            builder.TryGetValue("Data Source", out dataSource);
            return String.Format("Data Source={0}", dataSource);
        }
    }
}
