/*
 * Declares what a connection to a Pos system must offer: connection state, connecting, resetting
 * and testing, opening and closing item files, and updating or deleting items, mostly reporting
 * through ServiceResult.
 */
using CydeRex.Shared.Dal.EntityClasses;

namespace CydeRex.Store
{
    public interface IPosInterface
    {
        bool IsConnected { get; }

        bool IsItemFileOpen { get; }

        void Connect();

        CTS.Framework.ServiceResult DeleteItem(string upc);

        void OpenItemFiles();

        CTS.Framework.ServiceResult CloseItemFiles();

        void ResetConnection();

        CTS.Framework.ServiceResult TestConnection();

        CTS.Framework.ServiceResult UpdateItem(ProductEntity product, 
            Biz.PosQueueService posQueueService, CydeRex.Data.AppDb.AppDb db);
    }
}
