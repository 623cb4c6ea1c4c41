/*
 * Reads and writes product rows through the shared Utils helpers. For the full product view it
 * uses one DataAccessAdapter opened on the Store connection. Most lookups build an entity from its
 * key, filling in this store's number from Settings.Shared.StoreNumber when the caller gives none,
 * and hand it to Utils.FetchEntity. CopyProductPriceRecord chains two such fetches and a save, and
 * both SaveEntity overloads end in Utils.SaveEntity.
 */
using CTS.Data;
using CydeRex.Shared.Dal.DatabaseSpecific;
using CydeRex.Shared.Dal.EntityClasses;
using CydeRex.Shared.Dal.HelperClasses;
using CydeRex.Store.Biz;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CydeRex.Shared.Biz
{
    /// <summary>
    /// Reads and saves products and their price, store and register rows. An entity that has no row comes
    /// back new.
    /// </summary>
    public class ProductService
    {
        public ProductEntity GetProductByUpc(string upc)
        {
            return Utils.FetchEntity(new ProductEntity(upc));
        }

        /// <summary>
        /// The product with this store's price, register and store rows.
        /// </summary>
        public ProductEntity GetProductByUpcWithAllDetails(string upc)
        {
            // Read once, so all three child fetches filter on the same store.
            short storeNumber = Settings.Shared.StoreNumber;
            ProductEntity pe = new ProductEntity(upc);
            using (DataAccessAdapter adapter = Utils.NewAdapter(ConnectionType.Store, Utils.ApplicationName))
            {
                // Children are fetched only when the product row exists. Otherwise pe comes back
                // new, with all three collections empty.
                if (adapter.FetchEntity(pe))
                {
                    // Filters on the upc argument, the same value pe was keyed by, plus the store
                    // number. A product priced in several stores therefore gets only this store's
                    // prices.
                    adapter.FetchEntityCollection(pe.ProductPrice,
                        new PredicateExpression(ProductPriceFields.Upc == upc).Add(ProductPriceFields.StoreNumber == storeNumber));
                    adapter.FetchEntityCollection(pe.Register4680,
                        new PredicateExpression(Register4680Fields.Upc == upc).Add(Register4680Fields.StoreNumber == storeNumber));
                    adapter.FetchEntityCollection(pe.ProductStore,
                        new PredicateExpression(ProductStoreFields.Upc == upc).Add(ProductStoreFields.StoreNumber == storeNumber));
                }
            }
            return pe;
        }

        public ProductStoreEntity GetProductStoreEntity(ProductEntity pe, short storeNumber)
        {
            return Utils.FetchEntity(new ProductStoreEntity(pe.Upc, storeNumber));
        }

        public ProductPriceEntity GetProductPriceEntity(ProductEntity pe, string priceType, short storeNumber)
        {
            return Utils.FetchEntity(new ProductPriceEntity(priceType, storeNumber, pe.Upc));
        }

        /// <summary>
        /// The price of this store.
        /// </summary>
        public ProductPriceEntity GetProductPriceEntity(string upc, string priceType)
        {
            return Utils.FetchEntity(new ProductPriceEntity(priceType, Settings.Shared.StoreNumber, upc));
        }

        public Register4680Entity GetRegister4680Entity(string upc)
        {
            return Utils.FetchEntity(new Register4680Entity(upc, Settings.Shared.StoreNumber));
        }

        /// <summary>
        /// Inserts or updates this store's toType price from its fromType price; nothing when there is none.
        /// </summary>
        public void CopyProductPriceRecord(string upc, string fromPriceType, string toPriceType)
        {
            ProductPriceEntity from = GetProductPriceEntity(upc, fromPriceType);
            // IsNew means this store has no row for fromPriceType, so nothing is written.
            if (from.IsNew)
                return;
            // Its key is already set from upc, toPriceType and the store number, so only the price
            // fields need copying.
            ProductPriceEntity to = GetProductPriceEntity(upc, toPriceType);
            to.PriceMethod = from.PriceMethod;
            to.Price = from.Price;
            to.DealQty = from.DealQty;
            to.DealPrice = from.DealPrice;
            to.MultiPriceGroup = from.MultiPriceGroup;
            // from.AuditSource is not copied; the target is stamped with this application's name
            // instead.
            to.AuditSource = Utils.ApplicationName;
            SaveEntity(to);
        }

        public void SaveEntity(EntityBase2 entity)
        {
            // Passes refetch as false.
            SaveEntity(entity, false);
        }

        public void SaveEntity(EntityBase2 entity, bool refetch)
        {
            Utils.SaveEntity(entity, refetch);
        }
    }
}
