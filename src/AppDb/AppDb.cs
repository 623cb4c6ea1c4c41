/*
 * Runs hand-written SQL against the store database through one shared SqlConnection. AppDb holds
 * that connection and builds one repository per table, each keeping a reference back to it. Every
 * repository method asks AppDb.NewCommand for a parameterized command, runs it at once and
 * disposes it. No method here opens the connection, so it must arrive open, and disposing AppDb
 * closes it for all three repositories together. Audit, ProductBatchDetail and
 * ProductBatchDetailStore are plain row classes that the repositories read and write.
 */
using System;
using System.Data.SqlClient;
using CTS.Framework;

namespace CydeRex.Data.AppDb
{
    /// <summary>
    /// Plain SQL access to the store database over one connection, which it closes when disposed.
    /// </summary>
    public class AppDb : IDisposable
    {
        /// <summary>
        /// Shared by every repository. ConnectionFactory.NewConnection returns it already open,
        /// which is the form AppDb needs.
        /// </summary>
        private readonly SqlConnection _connection;

        public AppDb(SqlConnection connection, string applicationName)
        {
            _connection = connection;
            // Kept only for AuditRepository.Insert, which writes it when an audit has no AppUser.
            // It is not added to the connection string here.
            ApplicationName = applicationName;
            // The repositories are built after the fields are set, and all of them share one
            // connection. Unless the connection string allows multiple active result sets, a
            // reader left open by one would block commands from the others, so each Get method
            // disposes its reader before it returns.
            Audit = new AuditRepository(this);
            ProductBatchDetail = new ProductBatchDetailRepository(this);
            ProductBatchDetailStore = new ProductBatchDetailStoreRepository(this);
        }

        public string ApplicationName { get; }

        public AuditRepository Audit { get; }

        public ProductBatchDetailRepository ProductBatchDetail { get; }

        public ProductBatchDetailStoreRepository ProductBatchDetailStore { get; }

        public void Dispose()
        {
            // Closes the shared connection. The repository properties stay reachable, but any
            // later command through them fails because the connection is closed.
            _connection.Dispose();
        }

        /// <summary>
        /// A command with its parameters given as name, value pairs; a null value is sent as NULL.
        /// </summary>
        internal SqlCommand NewCommand(string sql, params object[] parameters)
        {
            SqlCommand cmd = _connection.CreateCommand();
            cmd.CommandText = sql;
            // The arguments must alternate between name and value: index i is cast to string as
            // the name, and i + 1 is its value. For "@id", 5, "@upc", null the loop runs for i = 0
            // and i = 2, adding @id = 5 and @upc = DBNull. With an odd count, parameters[i + 1]
            // runs past the end and throws.
            for (int i = 0; i < parameters.Length; i += 2)
                cmd.Parameters.AddWithValue((string)parameters[i], parameters[i + 1] ?? DBNull.Value);
            return cmd;
        }
    }

    /// <summary>
    /// Insert stores the member's name, not its number, so PosProtocol is written as the text
    /// "PosProtocol". Renaming a member changes what new rows hold.
    /// </summary>
    public enum AuditType
    {
        PosQueue,
        PosProtocol
    }

    /// <summary>
    /// There is no time property, because Insert always stamps the row with the current time
    /// itself.
    /// </summary>
    public class Audit
    {
        public AuditType AuditType { get; set; }
        public string AuditAction { get; set; }
        public string Key1 { get; set; }
        public string ColName { get; set; }
        public string OldVal { get; set; }
        public string NewVal { get; set; }
        public string RowDescr { get; set; }
        public string AppUser { get; set; }
        public string HostName { get; set; }
        public int StoreId { get; set; }
    }

    public class ProductBatchDetail
    {
        public int BatchId { get; set; }
        public string Upc { get; set; }
        /// <summary>
        /// Null until MarkSent sets it. Get maps a database NULL to null here.
        /// </summary>
        public DateTime? SentTime { get; set; }
    }

    /// <summary>
    /// Get and Delete find a row by BatchId, StoreId and Upc together.
    /// </summary>
    public class ProductBatchDetailStore
    {
        public int BatchId { get; set; }
        public int StoreId { get; set; }
        public string Upc { get; set; }
        public bool EnableDiscountableAtBatchEnd { get; set; }
    }

    public class AuditRepository
    {
        private readonly AppDb _db;

        internal AuditRepository(AppDb db)
        {
            _db = db;
        }

        /// <summary>
        /// Stamps the row with the current time; a missing AppUser becomes the application's name.
        /// </summary>
        public void Insert(Audit audit)
        {
            // AuditType goes in as its name through ToString. StoreId is an int, so it is never
            // sent as NULL, while each null string becomes NULL except AppUser. An empty AppUser
            // is kept as it is. DateTime.Now is the local time of the machine running this.
            using (SqlCommand cmd = _db.NewCommand(
                "INSERT INTO Audit (AuditTime, AuditType, AuditAction, Key1, ColName, OldVal, NewVal, RowDescr, AppUser, HostName, StoreId) "
                + "VALUES (@time, @type, @action, @key1, @colName, @oldVal, @newVal, @rowDescr, @appUser, @hostName, @storeId)",
                "@time", DateTime.Now, "@type", audit.AuditType.ToString(), "@action", audit.AuditAction, "@key1", audit.Key1,
                "@colName", audit.ColName, "@oldVal", audit.OldVal, "@newVal", audit.NewVal, "@rowDescr", audit.RowDescr,
                "@appUser", audit.AppUser ?? _db.ApplicationName, "@hostName", audit.HostName, "@storeId", audit.StoreId))
            {
                cmd.ExecuteNonQuery();
            }
        }
    }

    public class ProductBatchDetailRepository
    {
        private readonly AppDb _db;

        internal ProductBatchDetailRepository(AppDb db)
        {
            _db = db;
        }

        /// <summary>
        /// The batch's detail row for the UPC, or null.
        /// </summary>
        public ProductBatchDetail Get(int batchId, string upc)
        {
            using (SqlCommand cmd = _db.NewCommand("SELECT BatchId, Upc, SentTime FROM ProductBatchDetail WHERE BatchId = @batchId AND Upc = @upc",
                "@batchId", batchId, "@upc", upc))
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                // Only the first matching row is read. Any further rows are ignored.
                if (!reader.Read())
                    return null;
                // Upc is read with GetString, which throws if that column is NULL. Only SentTime
                // is checked for NULL.
                return new ProductBatchDetail
                {
                    BatchId = reader.GetInt32(0),
                    Upc = reader.GetString(1),
                    SentTime = reader.IsDBNull(2) ? (DateTime?)null : reader.GetDateTime(2)
                };
            }
        }

        /// <summary>
        /// Sets the detail's SentTime; unsuccessful when there is no such detail.
        /// </summary>
        public ServiceResult MarkSent(int batchId, string upc)
        {
            ServiceResult result = new ServiceResult();
            using (SqlCommand cmd = _db.NewCommand("UPDATE ProductBatchDetail SET SentTime = @now WHERE BatchId = @batchId AND Upc = @upc",
                "@now", DateTime.Now, "@batchId", batchId, "@upc", upc))
            {
                // ExecuteNonQuery returns the number of rows changed. 0 means no detail matched,
                // so Successful stays false.
                result.Successful = cmd.ExecuteNonQuery() > 0;
            }
            if (!result.Successful)
                result.Messages.Add(String.Format("Batch {0:n0} has no detail for {1}", batchId, upc));
            return result;
        }
    }

    public class ProductBatchDetailStoreRepository
    {
        private readonly AppDb _db;

        internal ProductBatchDetailStoreRepository(AppDb db)
        {
            _db = db;
        }

        /// <summary>
        /// The row for the batch, store and UPC, or null.
        /// </summary>
        public ProductBatchDetailStore Get(int batchId, int storeId, string upc)
        {
            // Only the flag is selected. The key values in the returned object are copied from the
            // arguments, which matched the row by equality.
            using (SqlCommand cmd = _db.NewCommand("SELECT EnableDiscountableAtBatchEnd FROM ProductBatchDetailStore "
                + "WHERE BatchId = @batchId AND StoreId = @storeId AND Upc = @upc",
                "@batchId", batchId, "@storeId", storeId, "@upc", upc))
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                if (!reader.Read())
                    return null;
                return new ProductBatchDetailStore
                {
                    BatchId = batchId,
                    StoreId = storeId,
                    Upc = upc,
                    EnableDiscountableAtBatchEnd = reader.GetBoolean(0)
                };
            }
        }

        /// <summary>
        /// Writes all four fields as given and does not check for an existing row. Whether a repeat
        /// insert fails depends on the table's constraints.
        /// </summary>
        public void Insert(ProductBatchDetailStore row)
        {
            using (SqlCommand cmd = _db.NewCommand("INSERT INTO ProductBatchDetailStore (BatchId, StoreId, Upc, EnableDiscountableAtBatchEnd) "
                + "VALUES (@batchId, @storeId, @upc, @enable)",
                "@batchId", row.BatchId, "@storeId", row.StoreId, "@upc", row.Upc, "@enable", row.EnableDiscountableAtBatchEnd))
            {
                cmd.ExecuteNonQuery();
            }
        }

        public void Delete(ProductBatchDetailStore row)
        {
            // Matches on the three key fields only, so EnableDiscountableAtBatchEnd on row is
            // ignored. When no row matches, nothing is deleted and no error is raised.
            using (SqlCommand cmd = _db.NewCommand("DELETE FROM ProductBatchDetailStore WHERE BatchId = @batchId AND StoreId = @storeId AND Upc = @upc",
                "@batchId", row.BatchId, "@storeId", row.StoreId, "@upc", row.Upc))
            {
                cmd.ExecuteNonQuery();
            }
        }
    }
}
