using System;
using System.Data;
using System.Data.SqlClient;
using CTS.Data;

namespace CydeRex.Store.Biz
{
    public class ProductService
    {
        /// <summary>
        /// A row for each running batch that holds the UPC, lowest scan price first, then a row with a null
        /// batchid for the store's normal price; no rows when there is neither.
        /// </summary>
        public DataTable FindLowestPriceByUpc(string upc)
        {
            using (SqlConnection cn = Utils.NewConnection(ConnectionType.Store))
            using (SqlCommand cmd = cn.CreateCommand())
            {
                cmd.CommandText = "SELECT d.BatchId AS batchid, d.PriceMethod AS batch_price_method, d.Price AS batch_price, "
                    + "d.Multiple AS batch_multiple, d.DealPrice AS batch_deal_price, d.MultiPriceGroup AS batch_multi_price_group, "
                    + "d.PromoCode AS batch_promo_code, d.CouponUpc AS coupon_upc, d.ScanPrice AS scan_price "
                    + "FROM ProductBatchDetail d JOIN ProductBatchHeader h ON h.BatchId = d.BatchId "
                    + "WHERE d.Upc = @upc AND h.StartDate <= @now AND h.EndDate >= @now "
                    + "UNION ALL "
                    + "SELECT NULL, PriceMethod, Price, DealQty, DealPrice, MultiPriceGroup, NULL, NULL, NULL "
                    + "FROM ProductPrice WHERE Upc = @upc AND PriceType = 'N' AND StoreNumber = @storeNumber "
                    + "ORDER BY scan_price NULLS LAST, batchid NULLS LAST";
                cmd.Parameters.AddWithValue("@upc", upc);
                cmd.Parameters.AddWithValue("@now", DateTime.Now);
                cmd.Parameters.AddWithValue("@storeNumber", Settings.Shared.StoreNumber);
                DataTable dt = new DataTable();
                dt.Load(cmd.ExecuteReader());
                return dt;
            }
        }
    }
}
