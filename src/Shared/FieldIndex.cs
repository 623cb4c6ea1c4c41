/*
 * Lists each mapped table's columns as enums, which the entity classes pass to GetFieldValue and
 * SetFieldValue. Members take values by position from 0, so moving or inserting one shifts the
 * number of every later member. Key columns come first, and their count is the number each entity
 * passes to its base constructor.
 */
namespace CydeRex.Shared.Dal
{
    // The columns of each table, key columns first.

    public enum ProductFieldIndex
    {
        Upc, ProductType, DepartmentId, BrandItemDescription
    }

    public enum ProductPriceFieldIndex
    {
        /// <summary>
        /// The first three members form the key: PriceType, StoreNumber, Upc.
        /// </summary>
        PriceType, StoreNumber, Upc, PriceMethod, Price, DealQty, DealPrice, MultiPriceGroup, AuditSource
    }

    public enum ProductStoreFieldIndex
    {
        Upc, StoreNumber, Posvalid, Wic, WicCvv, TaxA, TaxB, TaxC, TaxD, FoodStamp, QhpQualifiedHealthcareItem,
        RxPrescriptionItem, CouponUpc, QtyOnOrder, AuditSource
    }

    public enum Register4680FieldIndex
    {
        Upc, StoreNumber, Posdescription, LinkCode, UserData1, UserData2, ItemLinkToDeposit, CouponFamilyPrevious,
        CouponFamilyCurrent, WeightPriceRequired, KeepItemMovement, PriceRequired, TerminalItemRecord, ApplyPoints,
        Discountable, CouponMultiple, User1, User2, User3, User4, ExceptLogItemSale, Advertized, QtyAllowed,
        QtyRequired, AuthSale, RestrictSaleHours, AllowPrint, AuditSource
    }

    public enum PosQueueHeaderFieldIndex
    {
        HeaderKey, Source, LoginName, ProcessStartTime, ProcessStopTime
    }

    public enum PosQueueItemFieldIndex
    {
        /// <summary>
        /// HeaderKey and Upc are the two key columns, though PosQueueItemEntity has no HeaderKey
        /// property.
        /// </summary>
        HeaderKey, Upc, Batchid, ProcessStartTime, ProcessStopTime, ProcessStatus, Successful
    }

    public enum ProductBatchHeaderFieldIndex
    {
        BatchId, Description, StartDate, EndDate, AutoApply, AutoApplyOnSentTime, AutoApplyOffSentTime,
        BatchDiscountable, ShowInProcessItemUpdates
    }

    public enum ProductBatchDetailFieldIndex
    {
        /// <summary>
        /// SentTime is the column that ProductBatchDetailRepository.MarkSent writes with plain SQL.
        /// </summary>
        BatchId, Upc, PriceMethod, Price, Multiple, DealPrice, MultiPriceGroup, PromoCode, CouponUpc, ScanPrice, SentTime
    }
}
