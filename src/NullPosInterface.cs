/*
 * Implements the POS interface with nothing behind it: connection calls do nothing, IsConnected is
 * always true, and deletes and connection tests always succeed. The item-file state is only a flag
 * that OpenItemFiles sets and CloseItemFiles clears. UpdateItem still requires the same related
 * rows as the device implementation and still logs a "wrote" line to the monitor, but nothing is
 * written anywhere.
 */
using System;
using CTS.Common;
using CTS.Framework;
using CydeRex.Data.AppDb;
using CydeRex.Pos.Ibm;
using CydeRex.Shared.Dal.EntityClasses;
using CydeRex.Shared.Dal.HelperClasses;
using CydeRex.Store.Biz;
using CydeRex.Store.Data;
using Color = System.Drawing.Color;

namespace CydeRex.Store
{
    public class NullPosInterface : IPosInterface
    {
        /// <summary>
        /// Starts false until OpenItemFiles is called.
        /// </summary>
        public bool IsItemFileOpen { get; private set; }

        public ServiceResult CloseItemFiles()
        {
            IsItemFileOpen = false;
            return new ServiceResult { Successful = true };
        }

        public void Connect()
        {
        }

        public ServiceResult DeleteItem(string upc)
        {
            return new ServiceResult { Successful = true };
        }

        public bool  IsConnected
        {
            get { return true; }
        }

        public void OpenItemFiles()
        {
            IsItemFileOpen = true;
        }

        public void ResetConnection()
        {
        }

        public ServiceResult TestConnection()
        {
            return new ServiceResult { Successful = true };
        }

        /// <summary>
        /// The Register4680 and ProductStore rows are fetched only so that missing data throws the
        /// same exceptions as in the device implementation.
        /// </summary>
        public ServiceResult UpdateItem(ProductEntity product,PosQueueService posQueueService, AppDb db)
        {
            ProductPriceEntity price = null;
            var matches = product.ProductPrice.FindMatches(ProductPriceFields.PriceType == "C");
            if (matches.Count == 0) throw new ApplicationException(String.Format("ProductPrice not found.  Upc:{0}, Type:{1}, Store:{2}", product.Upc, "C", Settings.Shared.StoreNumber));
            price = product.ProductPrice[matches[0]];

            if (product.Register4680.Count == 0) throw new ApplicationException(String.Format("Register4680 not found.  Upc:{0}, Store:{1}", product.Upc, Settings.Shared.StoreNumber));
            var register4680 = product.Register4680[0];

            if (product.ProductStore.Count == 0) throw new ApplicationException(String.Format("ProductStore not found.  Upc:{0}, Store:{1}", product.Upc, Settings.Shared.StoreNumber));
            var productStore = product.ProductStore[0];

            Color foreColor = Color.Black;
            Color backColor = Color.White;
            string productTypeDescr = "";
            // Switches on the ProductType string, so no parse can fail here; any other value
            // leaves the description empty and the colours black on white.
            switch (product.ProductType)
            {
                case "0":
                    productTypeDescr = "item";
                    break;
                case "1":
                    productTypeDescr = "deposit";
                    foreColor = Color.Plum;
                    break;
                case "2":
                    productTypeDescr = "refund";
                    foreColor = Color.Salmon;
                    break;
                case "3":
                    productTypeDescr = "deposit return item";
                    break;
                case "4":
                    productTypeDescr = "misc. sale item";
                    foreColor = Color.DarkKhaki;
                    break;
                case "5":
                    productTypeDescr = "misc. refund";
                    foreColor = Color.DarkOrchid;
                    break;
                case "6":
                    productTypeDescr = "mfg. coupon";
                    break;
                case "7":
                    productTypeDescr = "store coupon";
                    foreColor = Color.Magenta;
                    break;
            }
            // Logs the raw price row with no swapping or rounding, so for D or E methods, coupons
            // or random weight items this line can differ from what the device implementation
            // reports.
            string msg = string.Format("    wrote {3} {2}, {1}/{0:n2}, PM:{4}, DealPrice:{5}", price.Price, price.DealQty, StringUtils.FormatUpc(product.Upc), productTypeDescr, price.PriceMethod, price.DealPrice);
            PosMonitorMessage monitorMessage = new PosMonitorMessage(msg, foreColor, backColor);
            posQueueService.LogToMonitor(monitorMessage);

            return new ServiceResult { Successful = true };
        }
    }
}
