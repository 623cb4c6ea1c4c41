/*
 * Drives the item file of an IBM 4680 point-of-sale front end through the static ManagedRco API.
 * Connection and item-file members pass straight through to it, while DeleteItem and UpdateItem
 * wrap their work in a ServiceResult. UpdateItem builds an ItemRecord from a product's "C" price,
 * first Register4680 row and first ProductStore row. It remaps prices by price method, rejects bad
 * deposit setups and flattens multi-quantity random weight prices, then writes the record and
 * echoes a line to the POS monitor. The store's item record length setting picks the 46-byte or
 * 56-byte call in both DeleteItem and UpdateItem.
 */
using System;
using System.Linq;
using System.Text;
using CydeRex.Store.Biz;
using CTS.Common;
using CTS.Framework;
using SD.LLBLGen.Pro.ORMSupportClasses;
using CydeRex.Pos.Ibm;
using CydeRex.Pos.Ibm.Rco;
using CydeRex.Shared.Dal.EntityClasses;
using CydeRex.Shared.Dal.HelperClasses;
using CydeRex.Store.Data;
using CydeRex.Data.AppDb;
using Serilog;
using Color = System.Drawing.Color;

namespace CydeRex.Store
{
    /// <summary>
    /// Instances hold no state of their own; every member calls static ManagedRco methods, so
    /// connection and file state live behind that API.
    /// </summary>
    public class Ibm4680PosInterface : IPosInterface
    {
        public void ResetConnection()
        {
            ManagedRco.ResetConnection();
        }

        public void Connect()
        {
            ManagedRco.Connect();
        }

        public bool IsConnected
        {
            get { return ManagedRco.IsConnected(); }
        }

        public bool IsItemFileOpen
        {
            get { return ManagedRco.IsItemFileOpen(); }
        }

        public void OpenItemFiles()
        {
            try
            {
                ManagedRco.OpenItemFileKeyed();
            }
            catch (InvalidOperationException x)
            {
                // Only the already-open error is swallowed, compared after lower-casing, so
                // calling this when the file is open does nothing. Any other
                // InvalidOperationException and every other exception type still propagate.
                if (x.Message.ToLower() != "item file is already open") throw;
            }
        }

        /// <summary>
        /// Unlike OpenItemFiles, a failure here is captured in the result rather than thrown.
        /// </summary>
        public ServiceResult CloseItemFiles()
        {
            var retVal = new ServiceResult();
            try
            {
                ManagedRco.CloseItemFile();
                retVal.Successful = true;
            }
            catch (Exception x)
            {
                retVal.Successful = false;
                retVal.Exception = x;
            }
            return retVal;
        }

        public ServiceResult TestConnection()
        {
            var retVal = new ServiceResult();
            try
            {
                // Connect throws on failure; here the exception is returned in the result with a
                // fixed message instead of propagating.
                Connect();
                retVal.Successful = true;
            }
            catch (Exception x)
            {
                retVal.Successful = false;
                retVal.Exception = x;
                retVal.Messages.Add("Unable to connect to ADXLXCCN");
            }
            return retVal;
        }

        public ServiceResult DeleteItem(string upc)
        {
            var retVal = new ServiceResult();
            // The POS keys items by StringUtils.Right of the UPC with length 12, the same form
            // UpdateItem writes as ItemCode.
            string shortUpc = StringUtils.Right(upc, 12);
            try
            {
                if (Settings.Store.Pos_Ibm_SaItemRecordLength == IbmSAItemRecordLength._46byte)
                    ManagedRco.DeleteItemRecord46Byte(shortUpc);
                else
                    ManagedRco.DeleteItemRecord56Byte(shortUpc);
                retVal.Successful = true;
                retVal.Messages.Add(String.Format("Deleted item '{0}'", shortUpc));
            }
            catch (RcoException x)
            {
                // This one error code is reported as success, with a message that the item is not
                // on the front end, so deleting an absent item does not fail; every other
                // RcoException code is returned as a failure with its message.
                if (x.ErrorCode == -2131556664)
                {
                    retVal.Successful = true;
                    retVal.Messages.Add(String.Format("Item '{0}' not on front end", shortUpc));
                }
                else
                {
                    retVal.Successful = false;
                    retVal.Exception = x;
                    retVal.Messages.Add(x.Message);
                }
            }
            catch (Exception x)
            {
                retVal.Successful = false;
                retVal.Exception = x;
                retVal.Messages.Add(x.Message);
            }
            return retVal;
        }

        /// <summary>
        /// Throws ApplicationException when the product lacks a price of type "C", a Register4680
        /// row or a ProductStore row. Exceptions from parsing ProductType or from the write call
        /// also propagate. Other outcomes come back in the ServiceResult. The related collections
        /// must be loaded on the product. The db is written only when the deposit setup is
        /// rejected.
        /// </summary>
        public ServiceResult UpdateItem(ProductEntity product, PosQueueService posQueueService, AppDb db)
        {
            var retVal = new ServiceResult();
            StringBuilder svrMsg = new StringBuilder();
            ProductPriceEntity price = null;
            var matches = product.ProductPrice.FindMatches(ProductPriceFields.PriceType == "C");
            if (matches.Count == 0) throw new ApplicationException(String.Format("ProductPrice not found.  Upc:{0}, Type:{1}, Store:{2}", product.Upc, "C", Settings.Shared.StoreNumber));
            // FindMatches yields indexes, so the first matching "C" price is read by index; any
            // further matches are ignored.
            price = product.ProductPrice[matches[0]];

            if (product.Register4680.Count == 0) throw new ApplicationException(String.Format("Register4680 not found.  Upc:{0}, Store:{1}", product.Upc, Settings.Shared.StoreNumber));
            var register4680 = product.Register4680[0];

            if (product.ProductStore.Count == 0) throw new ApplicationException(String.Format("ProductStore not found.  Upc:{0}, Store:{1}", product.Upc, Settings.Shared.StoreNumber));
            var productStore = product.ProductStore[0];

            ItemRecord itemRecord = new ItemRecord();

            // General --------------
            string shortUpc = StringUtils.Right(product.Upc, 12);
            itemRecord.ItemCode = shortUpc;
            switch (price.PriceMethod) // <-- A,B,C,D,E,F (API uses numbers)
            {
                case "A":
                    itemRecord.PriceMethod = 0;
                    break;
                case "B":
                    itemRecord.PriceMethod = 1;
                    break;
                case "C":
                    itemRecord.PriceMethod = 2;
                    break;
                case "D":
                    itemRecord.PriceMethod = 3;
                    break;
                case "E":
                    itemRecord.PriceMethod = 4;
                    break;
                case "F":
                    itemRecord.PriceMethod = 5;
                    break;
            }
            // Custom POS mapping rule
            itemRecord.SalePrice = (double)price.Price;
            // Method C (2) carries Price as SalePrice and DealPrice unchanged.
            if (itemRecord.PriceMethod == 2)
            {
                itemRecord.DealPrice = (double)price.DealPrice;
            }
            // Method D (3) swaps the prices unless a weight price is required: with Price 2.00,
            // DealPrice 5.00 and no weight requirement, SalePrice becomes 5.00 and DealPrice 2.00.
            if (itemRecord.PriceMethod == 3)
            {
                if (!register4680.WeightPriceRequired)
                {
                    itemRecord.SalePrice = (double)price.DealPrice;
                    itemRecord.DealPrice = (double)price.Price;
                }
                else
                {
                    itemRecord.SalePrice = (double)price.Price;
                    itemRecord.DealPrice = (double)price.DealPrice;
                }

            }

            // Method E (4) always swaps the prices; methods A, B and F keep SalePrice from Price
            // and set no DealPrice at this point.
            if (itemRecord.PriceMethod == 4)
            {
                itemRecord.SalePrice = (double)price.DealPrice;
                itemRecord.DealPrice = (double)price.Price;
            }

            // ProductType must parse as a short or the whole update throws.
            itemRecord.SaleQuantity = price.DealQty;
            itemRecord.MpGroup = price.MultiPriceGroup;
            itemRecord.ItemType = short.Parse(product.ProductType);
            itemRecord.ItemName = register4680.Posdescription;
            itemRecord.Department = product.DepartmentId;
            if ((itemRecord.ItemType != 6) && (itemRecord.ItemType != 7)) // Not a Mfg or Store Coupon
            {
                // Formatting through String.Format turns a null CouponUpc into an empty string, so
                // null and blank both fall through to the link code. A non-blank coupon UPC wins;
                // otherwise LinkCode is used only when above zero, else the field is left unset.
                string cUpc = String.Format("{0}", productStore.CouponUpc).Trim();
                if (cUpc != string.Empty)
                    itemRecord.LinkedItemCode = productStore.CouponUpc;
                else
                    if (register4680.LinkCode > 0) itemRecord.LinkedItemCode = String.Format("{0}", register4680.LinkCode);
            }
            else
                itemRecord.LinkedItemCode = String.Format("{0:g0}", register4680.LinkCode);

            // Each of these store settings decides whether the product's flag is copied or the
            // field's Specified marker is set to false instead.
            if (Settings.Store.Pos_Ibm_UpdateWicFlag) itemRecord.WicItem = productStore.Wic; else itemRecord.WicItemSpecified = false;
            if (Settings.Store.Pos_Ibm_UpdateWicCvvFlag) itemRecord.WicCvbItem = productStore.WicCvv; else itemRecord.WicCvbItemSpecified = false;

            itemRecord.NoItemMovementKept = (!register4680.KeepItemMovement);
            itemRecord.PriceRequired = register4680.PriceRequired;
            itemRecord.WeightPriceRequired = register4680.WeightPriceRequired;
            itemRecord.NotTerminalItemRecord = (!register4680.TerminalItemRecord);
            itemRecord.TaxA = productStore.TaxA;
            itemRecord.TaxB = productStore.TaxB;
            itemRecord.TaxC = productStore.TaxC;
            itemRecord.TaxD = productStore.TaxD;
            itemRecord.FoodStamp = productStore.FoodStamp;
            itemRecord.TradingStamp = register4680.ApplyPoints;
            itemRecord.NonDiscountable = (!register4680.Discountable);
            itemRecord.CouponValueMultNotAllowed = (!register4680.CouponMultiple);
            itemRecord.UserFlag1 = register4680.User1;
            itemRecord.UserFlag2 = register4680.User2;
            itemRecord.UserFlag3 = register4680.User3;
            itemRecord.UserFlag4 = register4680.User4;
            itemRecord.UserExit1 = register4680.UserData1;
            itemRecord.UserExit2 = register4680.UserData2;
            itemRecord.ExceptLogItemSale = register4680.ExceptLogItemSale;
            itemRecord.PointsOnly = register4680.Advertized;
            itemRecord.QtyNotAllowed = (!register4680.QtyAllowed);
            itemRecord.QtyRequired = register4680.QtyRequired;
            itemRecord.NotAuthForSale = (!register4680.AuthSale);
            itemRecord.NotAuthDuringRestrictedHours = register4680.RestrictSaleHours;
            itemRecord.NoShelfLabel = (!register4680.AllowPrint);
            // Any non-zero ItemLinkToDeposit counts as linked.
            itemRecord.ItemLinksToDeposit = (register4680.ItemLinkToDeposit == 0 ? false : true);
            itemRecord.CouponFamilyPrevious = register4680.CouponFamilyPrevious;
            itemRecord.CouponFamilyCurrent = register4680.CouponFamilyCurrent;
            if (Settings.Store.Pos_Ibm_UpdateFsaQhpFlag) itemRecord.FsaQhpItem = productStore.QhpQualifiedHealthcareItem; else itemRecord.FsaQhpItemSpecified = false;
            if (Settings.Store.Pos_Ibm_UpdateFsaRxFlag) itemRecord.FsaRxItem = productStore.RxPrescriptionItem; else itemRecord.FsaRxItemSpecified = false;

            bool wrongDepositSetup = false;
            // For non-coupons the deposit link and UserData2 must agree: linked needs a non-zero
            // UserData2, unlinked needs zero. Linked with UserData2 0 is rejected, and so is
            // unlinked with UserData2 12.
            if ((itemRecord.ItemType != 6) && (itemRecord.ItemType != 7)) // Not a Mfg or Store Coupon
            {
                if ((itemRecord.ItemLinksToDeposit == true) && (itemRecord.UserExit2 == 0)) wrongDepositSetup = true;
                if ((itemRecord.ItemLinksToDeposit == false) && (itemRecord.UserExit2 != 0)) wrongDepositSetup = true;

                if (wrongDepositSetup == true)
                {
                    string msg = String.Format("Wrong deposit setup: ItemLinksToDeposit:{0}, UserData2:{1}",
                        (itemRecord.ItemLinksToDeposit == true ? "Y" : "N"),
                        itemRecord.UserExit2);
                    if (svrMsg.Length > 0)
                        svrMsg.AppendFormat(", {0}", msg);
                    else
                        svrMsg.Append(msg);
                    PosMonitorMessage monitorMessage = new PosMonitorMessage(msg, Color.Black, Color.Yellow);
                    monitorMessage.IsError = true;
                    posQueueService.LogToMonitor(monitorMessage);
                    // The audit row records the full UPC, not the 12-character code.
                    db.Audit.Insert(new Audit
                    {
                        AuditType = AuditType.PosProtocol,
                        AuditAction = "DataFix",
                        Key1 = product.Upc,
                        RowDescr = msg,
                        StoreId = Settings.Shared.StoreNumber
                    });
                    retVal.Successful = false;
                    retVal.Messages.Add(msg);
                    // Returns before the write, so the front-end record for this item is left as
                    // it was.
                    return retVal;
                }
            }

            // Custom POS mapping rule
            if ((itemRecord.PriceMethod > 0) && ((itemRecord.ItemType == 6) || (itemRecord.ItemType == 7))) // Use PriceMethod B to do X for $Y on Coupons
            {
                // Coupons with any method other than A get Price and DealPrice straight, undoing
                // the D and E swaps above. An E coupon with Price 1.00 and DealPrice 3.00 ends
                // with SalePrice 1.00 and DealPrice 3.00.
                itemRecord.SalePrice = System.Convert.ToDouble(price.Price);
                itemRecord.DealPrice = System.Convert.ToDouble(price.DealPrice);
            }

            // For a non-coupon UPC starting "002" with a deal quantity above 1, the price becomes
            // a single-unit price: quantity 3 at 5.00 becomes quantity 1 at 1.67 (5.00 / 3 rounded
            // to two places). The message shows the new and the original values and is flagged as
            // an error on the monitor.
            if (((product.ProductType != "6") && (product.ProductType != "7")) && // <-- Not a Mfg or Store Coupon
                (product.Upc.StartsWith("002")) && // <-- Is a Random Weight Item
                (itemRecord.SaleQuantity > 1))
            {
                // Round to 1X.xx
                itemRecord.SalePrice = Math.Round(itemRecord.SalePrice / itemRecord.SaleQuantity, 2);
                itemRecord.SaleQuantity = 1;
                string msg = string.Format("Rounded random weight price to {0:n0}/{1:n2} for {2} (was {3:n0}/{4:n2})",
                    itemRecord.SaleQuantity, itemRecord.SalePrice, product.Upc,
                    price.DealQty, price.Price);
                Log.Warning(msg);
                PosMonitorMessage monitorMessage = new PosMonitorMessage(msg, Color.Yellow, Color.Black);
                monitorMessage.IsError = true;
                posQueueService.LogToMonitor(monitorMessage);
            }

            // LottoAAV is set only when QtyOnOrder is exactly 1.
            itemRecord.LottoAAV = productStore.QtyOnOrder == 1;
            // Exceptions from the write are not caught here and reach the caller.
            if (Settings.Store.Pos_Ibm_SaItemRecordLength == IbmSAItemRecordLength._46byte)
                ManagedRco.WriteItemRecord46Byte(itemRecord);
            else
                ManagedRco.WriteItemRecord56Byte(itemRecord);
            Color foreColor = Color.Black;
            Color backColor = Color.White;
            string productTypeDescr = "";
            // Item types outside 0 to 7 leave the description empty and the colours black on
            // white.
            switch (itemRecord.ItemType)
            {
                case 0:
                    productTypeDescr = "item";
                    break;
                case 1:
                    productTypeDescr = "deposit";
                    foreColor = Color.Plum;
                    break;
                case 2:
                    productTypeDescr = "refund";
                    foreColor = Color.Salmon;
                    break;
                case 3:
                    productTypeDescr = "deposit return item";
                    break;
                case 4:
                    productTypeDescr = "misc. sale item";
                    foreColor = Color.DarkKhaki;
                    break;
                case 5:
                    productTypeDescr = "misc. refund";
                    foreColor = Color.DarkOrchid;
                    break;
                case 6:
                    productTypeDescr = "mfg. coupon";
                    break;
                case 7:
                    productTypeDescr = "store coupon";
                    foreColor = Color.Magenta;
                    break;
            }
            // Prices and quantity are shown after remapping and rounding, but PM shows the letter
            // from the price row, not the numeric method written.
            string msg_WritingPosContent = string.Format("    wrote {3} {2}, {1}/{0:n2}, PM:{4}, DealPrice:{5}",
                    itemRecord.SalePrice, itemRecord.SaleQuantity, StringUtils.FormatUpc(product.Upc), productTypeDescr, price.PriceMethod, itemRecord.DealPrice);
            PosMonitorMessage monitorMessage_WritingPosContent = new PosMonitorMessage(msg_WritingPosContent, foreColor, backColor);
            posQueueService.LogToMonitor(monitorMessage_WritingPosContent);
            retVal.Successful = true;
            // Only a non-empty svrMsg is added, so a clean write returns no messages.
            if (svrMsg.Length > 0) retVal.Messages.Add(svrMsg.ToString());
            return retVal;
        }
    }
}
