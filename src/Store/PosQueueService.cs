using System;
using System.Data.SqlClient;
using System.Drawing;
using CTS.Data;
using CTS.Framework;
using CydeRex.Shared.Dal.DatabaseSpecific;
using CydeRex.Shared.Dal.EntityClasses;
using CydeRex.Shared.Dal.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CydeRex.Store.Biz
{
    /// <summary>
    /// The POS queue (PosQueueHeader and its PosQueueItem rows) and the POS monitor, which is the console.
    /// </summary>
    public class PosQueueService
    {
        public void LogToMonitor(PosMonitorMessage message)
        {
            LogToMonitor(message.Text, message.ForeColor, message.BackColor);
        }

        /// <summary>
        /// Prints a timestamped line in the console colours nearest to the given ones.
        /// </summary>
        public void LogToMonitor(string text, Color foreColor, Color backColor)
        {
            Console.ForegroundColor = ToConsoleColor(foreColor);
            Console.BackgroundColor = ToConsoleColor(backColor);
            Console.Write("{0:HH:mm:ss} {1}", DateTime.Now, text);
            Console.ResetColor();
            Console.WriteLine();
        }

        /// <summary>
        /// The lowest header key not yet processed, or 0 when there is none.
        /// </summary>
        public int GetNextUnprocessedPosQueueHeaderKey()
        {
            using (SqlConnection cn = Utils.NewConnection(ConnectionType.Store))
            using (SqlCommand cmd = cn.CreateCommand())
            {
                cmd.CommandText = "SELECT MIN(HeaderKey) FROM PosQueueHeader WHERE ProcessStopTime IS NULL";
                object key = cmd.ExecuteScalar();
                return key == DBNull.Value ? 0 : Convert.ToInt32(key);
            }
        }

        /// <summary>
        /// The header, new when there is none; withItems also fetches its items, each pointing back at it.
        /// </summary>
        public PosQueueHeaderEntity GetPosQueueHeaderByHeaderKey(int headerKey, bool withItems)
        {
            PosQueueHeaderEntity header = new PosQueueHeaderEntity(headerKey);
            using (DataAccessAdapter adapter = CydeRex.Shared.Biz.Utils.NewAdapter(ConnectionType.Store, CydeRex.Shared.Biz.Utils.ApplicationName))
            {
                adapter.FetchEntity(header);
                if (withItems)
                {
                    adapter.FetchEntityCollection(header.PosQueueItem, new PredicateExpression(PosQueueItemFields.HeaderKey == headerKey));
                    foreach (PosQueueItemEntity item in header.PosQueueItem)
                        item.PosQueueHeader = header;
                }
            }
            return header;
        }

        public void SaveEntity(EntityBase2 entity)
        {
            SaveEntity(entity, false);
        }

        public void SaveEntity(EntityBase2 entity, bool refetch)
        {
            CydeRex.Shared.Biz.Utils.SaveEntity(entity, refetch);
        }

        /// <summary>
        /// Queues a new header with an item for each UPC of the batch, or for the one UPC given.
        /// </summary>
        public ServiceResult CreatePosUpdateBatch(int batchId, string upc, string loginName, string hostName, string source,
            string description, string applicationName)
        {
            ServiceResult result = new ServiceResult();
            using (SqlConnection cn = App.Instance.Connection.NewConnection(null, applicationName))
            using (SqlCommand cmd = cn.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO PosQueueHeader (HeaderKey, Source, LoginName) "
                    + "SELECT COALESCE(MAX(HeaderKey), 0) + 1, @source, @loginName FROM PosQueueHeader; "
                    + "INSERT INTO PosQueueItem (HeaderKey, Upc, Batchid) "
                    + "SELECT (SELECT MAX(HeaderKey) FROM PosQueueHeader), Upc, BatchId FROM ProductBatchDetail "
                    + "WHERE BatchId = @batchId AND (@upc IS NULL OR Upc = @upc)";
                cmd.Parameters.AddWithValue("@source", source);
                cmd.Parameters.AddWithValue("@loginName", loginName);
                cmd.Parameters.AddWithValue("@batchId", batchId);
                cmd.Parameters.AddWithValue("@upc", (object)upc ?? DBNull.Value);
                int rows = cmd.ExecuteNonQuery();
                result.Successful = true;
                result.Messages.Add(String.Format("{0:n0} items queued for batch {1:n0}", rows - 1, batchId));
            }
            return result;
        }

        /// <summary>
        /// Bright when any part is over half, then a bit for each of red, green and blue that is present.
        /// </summary>
        private static ConsoleColor ToConsoleColor(Color color)
        {
            int index = (color.R > 128 || color.G > 128 || color.B > 128) ? 8 : 0;
            index |= (color.R > 64 ? 4 : 0) | (color.G > 64 ? 2 : 0) | (color.B > 64 ? 1 : 0);
            return (ConsoleColor)index;
        }
    }
}
