/*
 * Maps the store database's product, POS queue and product batch tables to entity classes for the
 * LLBLGen adapter. Each class passes its table name, its field-index enum and a count to
 * EntityBase2. That count equals the number of leading key columns in the enum, and the keyed
 * constructor sets exactly those columns, so a fetch can locate the row. Properties read and write
 * fields by enum member through GetFieldValue and SetFieldValue; a property with only a getter
 * can't be changed through the class. The collections on ProductEntity and PosQueueHeaderEntity
 * start empty and are filled only by separate fetches.
 */
using System;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CydeRex.Shared.Dal.EntityClasses
{
    /// <summary>
    /// Keyed by Upc alone. ProductService builds it through the Upc constructor and then fetches by
    /// that key.
    /// </summary>
    public class ProductEntity : EntityBase2
    {
        public ProductEntity()
            : base("Product", typeof(ProductFieldIndex), 1)
        {
        }

        public ProductEntity(string upc)
            : this()
        {
            // The string is stored exactly as given, with no zero padding, so it matches only rows
            // whose Upc has the same form.
            SetFieldValue(ProductFieldIndex.Upc, upc);
        }

        public string Upc
        {
            get { return GetFieldValue<string>(ProductFieldIndex.Upc); }
        }

        public string ProductType
        {
            get { return GetFieldValue<string>(ProductFieldIndex.ProductType); }
        }

        public short DepartmentId
        {
            get { return GetFieldValue<short>(ProductFieldIndex.DepartmentId); }
        }

        public string BrandItemDescription
        {
            get { return GetFieldValue<string>(ProductFieldIndex.BrandItemDescription); }
        }

        /// <summary>
        /// Not filled when the product itself is fetched.
        /// ProductService.GetProductByUpcWithAllDetails loads only the current store's rows into
        /// it, so what it holds depends on which fetch the caller used.
        /// </summary>
        public EntityCollection<ProductPriceEntity> ProductPrice { get; } = new EntityCollection<ProductPriceEntity>();

        /// <summary>
        /// Like ProductPrice, this is empty unless a separate fetch fills it, and that fetch is
        /// filtered to one store number.
        /// </summary>
        public EntityCollection<Register4680Entity> Register4680 { get; } = new EntityCollection<Register4680Entity>();

        /// <summary>
        /// Filled the same way, with only this store's ProductStore rows.
        /// </summary>
        public EntityCollection<ProductStoreEntity> ProductStore { get; } = new EntityCollection<ProductStoreEntity>();
    }

    /// <summary>
    /// Keyed by price type, store number and Upc in that order, matching the first three
    /// ProductPriceFieldIndex members and the constructor's argument order.
    /// </summary>
    public class ProductPriceEntity : EntityBase2
    {
        public ProductPriceEntity()
            : base("ProductPrice", typeof(ProductPriceFieldIndex), 3)
        {
        }

        /// <summary>
        /// ProductService.GetProductPriceEntity calls this with priceType, storeNumber and then
        /// upc. Swapping the two strings would compile but would look up the wrong key.
        /// </summary>
        public ProductPriceEntity(string priceType, short storeNumber, string upc)
            : this()
        {
            SetFieldValue(ProductPriceFieldIndex.PriceType, priceType);
            SetFieldValue(ProductPriceFieldIndex.StoreNumber, storeNumber);
            SetFieldValue(ProductPriceFieldIndex.Upc, upc);
        }

        public string Upc
        {
            get { return GetFieldValue<string>(ProductPriceFieldIndex.Upc); }
        }

        /// <summary>
        /// PriceMethod through MultiPriceGroup are the fields CopyProductPriceRecord copies from
        /// one price type to another. A new price field added here is not copied unless it is added
        /// there too.
        /// </summary>
        public string PriceMethod
        {
            get { return GetFieldValue<string>(ProductPriceFieldIndex.PriceMethod); }
            set { SetFieldValue(ProductPriceFieldIndex.PriceMethod, value); }
        }

        public decimal Price
        {
            get { return GetFieldValue<decimal>(ProductPriceFieldIndex.Price); }
            set { SetFieldValue(ProductPriceFieldIndex.Price, value); }
        }

        public short DealQty
        {
            get { return GetFieldValue<short>(ProductPriceFieldIndex.DealQty); }
            set { SetFieldValue(ProductPriceFieldIndex.DealQty, value); }
        }

        public decimal DealPrice
        {
            get { return GetFieldValue<decimal>(ProductPriceFieldIndex.DealPrice); }
            set { SetFieldValue(ProductPriceFieldIndex.DealPrice, value); }
        }

        public byte MultiPriceGroup
        {
            get { return GetFieldValue<byte>(ProductPriceFieldIndex.MultiPriceGroup); }
            set { SetFieldValue(ProductPriceFieldIndex.MultiPriceGroup, value); }
        }

        /// <summary>
        /// Set to the application name by CopyProductPriceRecord before it saves.
        /// </summary>
        public string AuditSource
        {
            get { return GetFieldValue<string>(ProductPriceFieldIndex.AuditSource); }
            set { SetFieldValue(ProductPriceFieldIndex.AuditSource, value); }
        }
    }

    /// <summary>
    /// Keyed by Upc and store number. Apart from the key, CouponUpc and AuditSource are its only
    /// settable fields; the tax, WIC and other flags are read-only here.
    /// </summary>
    public class ProductStoreEntity : EntityBase2
    {
        public ProductStoreEntity()
            : base("ProductStore", typeof(ProductStoreFieldIndex), 2)
        {
        }

        /// <summary>
        /// Arguments are in key order, Upc then store number, matching ProductStoreFieldIndex.
        /// </summary>
        public ProductStoreEntity(string upc, short storeNumber)
            : this()
        {
            SetFieldValue(ProductStoreFieldIndex.Upc, upc);
            SetFieldValue(ProductStoreFieldIndex.StoreNumber, storeNumber);
        }

        public bool Posvalid
        {
            get { return GetFieldValue<bool>(ProductStoreFieldIndex.Posvalid); }
        }

        public bool Wic
        {
            get { return GetFieldValue<bool>(ProductStoreFieldIndex.Wic); }
        }

        public bool WicCvv
        {
            get { return GetFieldValue<bool>(ProductStoreFieldIndex.WicCvv); }
        }

        public bool TaxA
        {
            get { return GetFieldValue<bool>(ProductStoreFieldIndex.TaxA); }
        }

        public bool TaxB
        {
            get { return GetFieldValue<bool>(ProductStoreFieldIndex.TaxB); }
        }

        public bool TaxC
        {
            get { return GetFieldValue<bool>(ProductStoreFieldIndex.TaxC); }
        }

        public bool TaxD
        {
            get { return GetFieldValue<bool>(ProductStoreFieldIndex.TaxD); }
        }

        public bool FoodStamp
        {
            get { return GetFieldValue<bool>(ProductStoreFieldIndex.FoodStamp); }
        }

        public bool QhpQualifiedHealthcareItem
        {
            get { return GetFieldValue<bool>(ProductStoreFieldIndex.QhpQualifiedHealthcareItem); }
        }

        public bool RxPrescriptionItem
        {
            get { return GetFieldValue<bool>(ProductStoreFieldIndex.RxPrescriptionItem); }
        }

        public string CouponUpc
        {
            get { return GetFieldValue<string>(ProductStoreFieldIndex.CouponUpc); }
            set { SetFieldValue(ProductStoreFieldIndex.CouponUpc, value); }
        }

        public int QtyOnOrder
        {
            get { return GetFieldValue<int>(ProductStoreFieldIndex.QtyOnOrder); }
        }

        public string AuditSource
        {
            get { return GetFieldValue<string>(ProductStoreFieldIndex.AuditSource); }
            set { SetFieldValue(ProductStoreFieldIndex.AuditSource, value); }
        }
    }

    /// <summary>
    /// Keyed by Upc and store number, like ProductStoreEntity. Discountable, UserData1 and
    /// AuditSource are its only setters; every other field is read-only through this class.
    /// </summary>
    public class Register4680Entity : EntityBase2
    {
        public Register4680Entity()
            : base("Register4680", typeof(Register4680FieldIndex), 2)
        {
        }

        public Register4680Entity(string upc, short storeNumber)
            : this()
        {
            SetFieldValue(Register4680FieldIndex.Upc, upc);
            SetFieldValue(Register4680FieldIndex.StoreNumber, storeNumber);
        }

        public string Posdescription
        {
            get { return GetFieldValue<string>(Register4680FieldIndex.Posdescription); }
        }

        /// <summary>
        /// Read as long; GetFieldValue must be given the field's stored type.
        /// </summary>
        public long LinkCode
        {
            get { return GetFieldValue<long>(Register4680FieldIndex.LinkCode); }
        }

        public short UserData1
        {
            get { return GetFieldValue<short>(Register4680FieldIndex.UserData1); }
            set { SetFieldValue(Register4680FieldIndex.UserData1, value); }
        }

        public int UserData2
        {
            get { return GetFieldValue<int>(Register4680FieldIndex.UserData2); }
        }

        public byte ItemLinkToDeposit
        {
            get { return GetFieldValue<byte>(Register4680FieldIndex.ItemLinkToDeposit); }
        }

        public short CouponFamilyPrevious
        {
            get { return GetFieldValue<short>(Register4680FieldIndex.CouponFamilyPrevious); }
        }

        public short CouponFamilyCurrent
        {
            get { return GetFieldValue<short>(Register4680FieldIndex.CouponFamilyCurrent); }
        }

        public bool WeightPriceRequired
        {
            get { return GetFieldValue<bool>(Register4680FieldIndex.WeightPriceRequired); }
        }

        public bool KeepItemMovement
        {
            get { return GetFieldValue<bool>(Register4680FieldIndex.KeepItemMovement); }
        }

        public bool PriceRequired
        {
            get { return GetFieldValue<bool>(Register4680FieldIndex.PriceRequired); }
        }

        public bool TerminalItemRecord
        {
            get { return GetFieldValue<bool>(Register4680FieldIndex.TerminalItemRecord); }
        }

        public bool ApplyPoints
        {
            get { return GetFieldValue<bool>(Register4680FieldIndex.ApplyPoints); }
        }

        /// <summary>
        /// One of the three fields this class lets callers change and save.
        /// </summary>
        public bool Discountable
        {
            get { return GetFieldValue<bool>(Register4680FieldIndex.Discountable); }
            set { SetFieldValue(Register4680FieldIndex.Discountable, value); }
        }

        public bool CouponMultiple
        {
            get { return GetFieldValue<bool>(Register4680FieldIndex.CouponMultiple); }
        }

        public bool User1
        {
            get { return GetFieldValue<bool>(Register4680FieldIndex.User1); }
        }

        public bool User2
        {
            get { return GetFieldValue<bool>(Register4680FieldIndex.User2); }
        }

        public bool User3
        {
            get { return GetFieldValue<bool>(Register4680FieldIndex.User3); }
        }

        public bool User4
        {
            get { return GetFieldValue<bool>(Register4680FieldIndex.User4); }
        }

        public bool ExceptLogItemSale
        {
            get { return GetFieldValue<bool>(Register4680FieldIndex.ExceptLogItemSale); }
        }

        public bool Advertized
        {
            get { return GetFieldValue<bool>(Register4680FieldIndex.Advertized); }
        }

        public bool QtyAllowed
        {
            get { return GetFieldValue<bool>(Register4680FieldIndex.QtyAllowed); }
        }

        public bool QtyRequired
        {
            get { return GetFieldValue<bool>(Register4680FieldIndex.QtyRequired); }
        }

        public bool AuthSale
        {
            get { return GetFieldValue<bool>(Register4680FieldIndex.AuthSale); }
        }

        public bool RestrictSaleHours
        {
            get { return GetFieldValue<bool>(Register4680FieldIndex.RestrictSaleHours); }
        }

        public bool AllowPrint
        {
            get { return GetFieldValue<bool>(Register4680FieldIndex.AllowPrint); }
        }

        public string AuditSource
        {
            get { return GetFieldValue<string>(Register4680FieldIndex.AuditSource); }
            set { SetFieldValue(Register4680FieldIndex.AuditSource, value); }
        }
    }

    /// <summary>
    /// Keyed by HeaderKey alone. Only the two process times can be set through this class; Source
    /// and LoginName are read-only.
    /// </summary>
    public class PosQueueHeaderEntity : EntityBase2
    {
        public PosQueueHeaderEntity()
            : base("PosQueueHeader", typeof(PosQueueHeaderFieldIndex), 1)
        {
        }

        public PosQueueHeaderEntity(int headerKey)
            : this()
        {
            SetFieldValue(PosQueueHeaderFieldIndex.HeaderKey, headerKey);
        }

        public int HeaderKey
        {
            get { return GetFieldValue<int>(PosQueueHeaderFieldIndex.HeaderKey); }
        }

        public string Source
        {
            get { return GetFieldValue<string>(PosQueueHeaderFieldIndex.Source); }
        }

        public string LoginName
        {
            get { return GetFieldValue<string>(PosQueueHeaderFieldIndex.LoginName); }
        }

        public DateTime ProcessStartTime
        {
            get { return GetFieldValue<DateTime>(PosQueueHeaderFieldIndex.ProcessStartTime); }
            set { SetFieldValue(PosQueueHeaderFieldIndex.ProcessStartTime, value); }
        }

        public DateTime ProcessStopTime
        {
            get { return GetFieldValue<DateTime>(PosQueueHeaderFieldIndex.ProcessStopTime); }
            set { SetFieldValue(PosQueueHeaderFieldIndex.ProcessStopTime, value); }
        }

        /// <summary>
        /// Starts empty. PosQueueItemFields.HeaderKey is the field available for the filter that
        /// would fill it.
        /// </summary>
        public EntityCollection<PosQueueItemEntity> PosQueueItem { get; } = new EntityCollection<PosQueueItemEntity>();
    }

    /// <summary>
    /// Its enum leads with HeaderKey and Upc as its two key columns, but the class exposes only Upc
    /// and has no constructor that sets a key.
    /// </summary>
    public class PosQueueItemEntity : EntityBase2
    {
        public PosQueueItemEntity()
            : base("PosQueueItem", typeof(PosQueueItemFieldIndex), 2)
        {
        }

        public string Upc
        {
            get { return GetFieldValue<string>(PosQueueItemFieldIndex.Upc); }
        }

        /// <summary>
        /// The status fields below are settable, unlike Upc.
        /// </summary>
        public int Batchid
        {
            get { return GetFieldValue<int>(PosQueueItemFieldIndex.Batchid); }
            set { SetFieldValue(PosQueueItemFieldIndex.Batchid, value); }
        }

        public DateTime ProcessStartTime
        {
            get { return GetFieldValue<DateTime>(PosQueueItemFieldIndex.ProcessStartTime); }
            set { SetFieldValue(PosQueueItemFieldIndex.ProcessStartTime, value); }
        }

        public DateTime ProcessStopTime
        {
            get { return GetFieldValue<DateTime>(PosQueueItemFieldIndex.ProcessStopTime); }
            set { SetFieldValue(PosQueueItemFieldIndex.ProcessStopTime, value); }
        }

        public string ProcessStatus
        {
            get { return GetFieldValue<string>(PosQueueItemFieldIndex.ProcessStatus); }
            set { SetFieldValue(PosQueueItemFieldIndex.ProcessStatus, value); }
        }

        public bool Successful
        {
            get { return GetFieldValue<bool>(PosQueueItemFieldIndex.Successful); }
            set { SetFieldValue(PosQueueItemFieldIndex.Successful, value); }
        }

        /// <summary>
        /// A plain auto-property, not a mapped field. It holds only what code assigns to it, and
        /// SetFieldValue never touches it.
        /// </summary>
        public PosQueueHeaderEntity PosQueueHeader { get; set; }
    }

    /// <summary>
    /// Keyed by BatchId. AutoApplyOnSentTime and AutoApplyOffSentTime are the only settable fields.
    /// </summary>
    public class ProductBatchHeaderEntity : EntityBase2
    {
        public ProductBatchHeaderEntity()
            : base("ProductBatchHeader", typeof(ProductBatchHeaderFieldIndex), 1)
        {
        }

        public ProductBatchHeaderEntity(int batchId)
            : this()
        {
            SetFieldValue(ProductBatchHeaderFieldIndex.BatchId, batchId);
        }

        public int BatchId
        {
            get { return GetFieldValue<int>(ProductBatchHeaderFieldIndex.BatchId); }
        }

        public DateTime StartDate
        {
            get { return GetFieldValue<DateTime>(ProductBatchHeaderFieldIndex.StartDate); }
        }

        public DateTime EndDate
        {
            get { return GetFieldValue<DateTime>(ProductBatchHeaderFieldIndex.EndDate); }
        }

        public DateTime AutoApplyOnSentTime
        {
            get { return GetFieldValue<DateTime>(ProductBatchHeaderFieldIndex.AutoApplyOnSentTime); }
            set { SetFieldValue(ProductBatchHeaderFieldIndex.AutoApplyOnSentTime, value); }
        }

        public DateTime AutoApplyOffSentTime
        {
            get { return GetFieldValue<DateTime>(ProductBatchHeaderFieldIndex.AutoApplyOffSentTime); }
            set { SetFieldValue(ProductBatchHeaderFieldIndex.AutoApplyOffSentTime, value); }
        }

        /// <summary>
        /// A byte, not a bool, so callers compare it as a number.
        /// </summary>
        public byte ShowInProcessItemUpdates
        {
            get { return GetFieldValue<byte>(ProductBatchHeaderFieldIndex.ShowInProcessItemUpdates); }
        }
    }

    /// <summary>
    /// Carries only its key, BatchId and Upc. The other ProductBatchDetailFieldIndex columns have
    /// no property here; AppDb's ProductBatchDetailRepository reads and sets SentTime with plain
    /// SQL instead.
    /// </summary>
    public class ProductBatchDetailEntity : EntityBase2
    {
        public ProductBatchDetailEntity()
            : base("ProductBatchDetail", typeof(ProductBatchDetailFieldIndex), 2)
        {
        }

        public ProductBatchDetailEntity(int batchId, string upc)
            : this()
        {
            // BatchId then Upc, the two key columns the base count of 2 refers to.
            SetFieldValue(ProductBatchDetailFieldIndex.BatchId, batchId);
            SetFieldValue(ProductBatchDetailFieldIndex.Upc, upc);
        }
    }
}
