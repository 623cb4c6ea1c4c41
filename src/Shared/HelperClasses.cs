/*
 * Each getter returns a new EntityField2 that names a column by a string. ProductService combines
 * these into PredicateExpression filters on Upc and store number. The strings must match the
 * column names exactly, because nothing links them to the FieldIndex enums.
 */
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CydeRex.Shared.Dal.HelperClasses
{
    // The fields that the services filter on; field == value gives a predicate.

    public static class ProductPriceFields
    {
        public static EntityField2 PriceType { get { return new EntityField2("PriceType"); } }
        public static EntityField2 StoreNumber { get { return new EntityField2("StoreNumber"); } }
        public static EntityField2 Upc { get { return new EntityField2("Upc"); } }
    }

    public static class ProductStoreFields
    {
        public static EntityField2 StoreNumber { get { return new EntityField2("StoreNumber"); } }
        public static EntityField2 Upc { get { return new EntityField2("Upc"); } }
    }

    public static class Register4680Fields
    {
        public static EntityField2 StoreNumber { get { return new EntityField2("StoreNumber"); } }
        public static EntityField2 Upc { get { return new EntityField2("Upc"); } }
    }

    public static class PosQueueItemFields
    {
        /// <summary>
        /// HeaderKey is the only field here, for selecting one queue header's items.
        /// </summary>
        public static EntityField2 HeaderKey { get { return new EntityField2("HeaderKey"); } }
    }
}
