// Stand-in for the RCO library's item record of the IBM 4690 item file: the fields that the program sets.
// A field with a ...Specified flag is left as the register has it when the flag is false.
namespace CydeRex.Pos.Ibm.Rco
{
    public class ItemRecord
    {
        public string ItemCode { get; set; }
        public int PriceMethod { get; set; }
        public double SalePrice { get; set; }
        public double DealPrice { get; set; }
        public int SaleQuantity { get; set; }
        public short MpGroup { get; set; }
        public short ItemType { get; set; }
        public string ItemName { get; set; }
        public short Department { get; set; }
        public string LinkedItemCode { get; set; }
        public bool WicItem { get; set; }
        public bool WicItemSpecified { get; set; } = true;
        public bool WicCvbItem { get; set; }
        public bool WicCvbItemSpecified { get; set; } = true;
        public bool NoItemMovementKept { get; set; }
        public bool PriceRequired { get; set; }
        public bool WeightPriceRequired { get; set; }
        public bool NotTerminalItemRecord { get; set; }
        public bool TaxA { get; set; }
        public bool TaxB { get; set; }
        public bool TaxC { get; set; }
        public bool TaxD { get; set; }
        public bool FoodStamp { get; set; }
        public bool TradingStamp { get; set; }
        public bool NonDiscountable { get; set; }
        public bool CouponValueMultNotAllowed { get; set; }
        public bool UserFlag1 { get; set; }
        public bool UserFlag2 { get; set; }
        public bool UserFlag3 { get; set; }
        public bool UserFlag4 { get; set; }
        public short UserExit1 { get; set; }
        public int UserExit2 { get; set; }
        public bool ExceptLogItemSale { get; set; }
        public bool PointsOnly { get; set; }
        public bool QtyNotAllowed { get; set; }
        public bool QtyRequired { get; set; }
        public bool NotAuthForSale { get; set; }
        public bool NotAuthDuringRestrictedHours { get; set; }
        public bool NoShelfLabel { get; set; }
        public bool ItemLinksToDeposit { get; set; }
        public short CouponFamilyPrevious { get; set; }
        public short CouponFamilyCurrent { get; set; }
        public bool FsaQhpItem { get; set; }
        public bool FsaQhpItemSpecified { get; set; } = true;
        public bool FsaRxItem { get; set; }
        public bool FsaRxItemSpecified { get; set; } = true;
        public bool LottoAAV { get; set; }
    }
}
