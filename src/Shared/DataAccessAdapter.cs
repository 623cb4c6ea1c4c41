using System.Data.SqlClient;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CydeRex.Shared.Dal.DatabaseSpecific
{
    /// <summary>
    /// Fetches and saves the store database's entities over a connection, which it closes when disposed.
    /// </summary>
    public class DataAccessAdapter : DataAccessAdapterBase
    {
        public DataAccessAdapter(SqlConnection connection)
            : base(connection)
        {
        }
    }
}
