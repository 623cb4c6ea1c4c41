/*
 * Serves product batches to the store program. It lists the auto-apply batches due to be sent on
 * or off, reads one batch header or detail row as an entity, and tells whether a running
 * control-discountable batch holds a UPC. It also writes audit rows. Each method opens its own
 * connection and disposes it before returning, so no state is kept between calls.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using CTS.Data;
using CTS.Framework;
using CydeRex.Data.AppDb;
using CydeRex.Shared.Dal.EntityClasses;

namespace CydeRex.Store.Biz
{
    public class ProductBatchService
    {
        /// <summary>
        /// BatchId, Description and direction of the auto-apply batches that are due: 'ON' for those that have
        /// started and were not sent on, 'OFF' for those that ended before today and were not sent off.
        /// </summary>
        public DataSet FindBatchesToAutoApply()
        {
            using (SqlConnection cn = Utils.NewConnection(ConnectionType.Store))
            using (SqlCommand cmd = cn.CreateCommand())
            {
                // The ON half compares StartDate with the current time, but the OFF half needs
                // EndDate strictly before today's midnight, so a batch ending today gets its OFF
                // row only from tomorrow. A batch that has ended with neither sent time set yields
                // two rows, and ORDER BY BatchId leaves their ON and OFF order unset.
                cmd.CommandText = "SELECT BatchId, Description, 'ON' AS direction FROM ProductBatchHeader "
                    + "WHERE AutoApply = 1 AND StartDate <= @now AND AutoApplyOnSentTime IS NULL "
                    + "UNION ALL "
                    + "SELECT BatchId, Description, 'OFF' FROM ProductBatchHeader "
                    + "WHERE AutoApply = 1 AND EndDate < @today AND AutoApplyOffSentTime IS NULL "
                    + "ORDER BY BatchId";
                cmd.Parameters.AddWithValue("@now", DateTime.Now);
                cmd.Parameters.AddWithValue("@today", DateTime.Today);
                DataSet ds = new DataSet();
                DataTable dt = new DataTable("Batches");
                dt.Load(cmd.ExecuteReader());
                ds.Tables.Add(dt);
                return ds;
            }
        }

        public ProductBatchHeaderEntity GetByBatchId(int batchId)
        {
            // When no row has this key the entity comes back with IsNew still true, so callers
            // tell a missing batch by that flag, not by null.
            return CydeRex.Shared.Biz.Utils.FetchEntity(new ProductBatchHeaderEntity(batchId));
        }

        public ProductBatchDetailEntity GetDetailByBatchIdUpc(int batchId, string upc)
        {
            return CydeRex.Shared.Biz.Utils.FetchEntity(new ProductBatchDetailEntity(batchId, upc));
        }

        /// <summary>
        /// True when a running control-discountable batch holds the UPC.
        /// </summary>
        public bool CheckActiveControlDiscountableBatchExists(string upc)
        {
            using (SqlConnection cn = Utils.NewConnection(ConnectionType.Store))
            using (SqlCommand cmd = cn.CreateCommand())
            {
                // Start and end are both inclusive against the current time, and any number of
                // matching rows above zero gives true.
                cmd.CommandText = "SELECT COUNT(*) FROM ProductBatchHeader h JOIN ProductBatchDetail d ON d.BatchId = h.BatchId "
                    + "WHERE d.Upc = @upc AND h.BatchDiscountable IS NOT NULL AND h.ShowInProcessItemUpdates = 1 "
                    + "AND h.StartDate <= @now AND h.EndDate >= @now";
                cmd.Parameters.AddWithValue("@upc", upc);
                cmd.Parameters.AddWithValue("@now", DateTime.Now);
                return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
            }
        }

        public void Audit(int batchId, string action, string description, string appUser, string hostName, string applicationName)
        {
            using (AppDb db = new AppDb(App.Instance.Connection.NewConnection(null, applicationName), applicationName))
            {
                db.Audit.Insert(new Audit
                {
                    AuditType = AuditType.PosQueue,
                    AuditAction = action,
                    Key1 = batchId.ToString(),
                    RowDescr = description,
                    AppUser = appUser,
                    HostName = hostName,
                    StoreId = Settings.Shared.StoreNumber
                });
            }
        }
    }
}
