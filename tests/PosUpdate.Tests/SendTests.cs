using System;
using System.IO;
using Xunit;

namespace PosUpdate.Tests
{
    /// <summary>
    /// Sends the queue of Send.sql once; each test reads a group of its cases from the database, the
    /// controller folder and the console.
    /// </summary>
    public sealed class SentQueue : IDisposable
    {
        /// <summary>
        /// Runs once for all SendTests, so the tests only read what the run left and must not
        /// change it.
        /// </summary>
        public SentQueue()
        {
            Run = new StoreRun("Send.sql");
            // Puts item 66 on the controller beforehand so the run has a record to delete. The
            // file takes the item code, one digit shorter than the UPC: 0000000000066 becomes
            // 000000000066.
            File.WriteAllText(Path.Combine(Run.Controller, "000000000066"), "ItemCode=000000000066");
            Run.Start();
            Run.WaitFor("POS batches applied");
        }

        public StoreRun Run { get; }

        public object Item(string upc, string column)
        {
            return Run.Scalar(String.Format("SELECT {0} FROM PosQueueItem WHERE Upc = '{1}'", column, upc));
        }

        public void Dispose()
        {
            Run.Dispose();
        }
    }

    public class SendTests : IClassFixture<SentQueue>
    {
        private readonly SentQueue _sent;
        private readonly StoreRun _run;

        public SendTests(SentQueue sent)
        {
            _sent = sent;
            _run = sent.Run;
        }

        [Fact]
        public void NormalPriceItemIsSent()
        {
            Assert.Equal(1.99, _run.Scalar("SELECT Price FROM ProductPrice WHERE PriceType = 'C' AND Upc = '0000000000011'"));
            Assert.Equal(0L, _run.Scalar("SELECT UserData1 FROM Register4680 WHERE Upc = '0000000000011'"));
            Assert.Contains("SalePrice=1.99\n", _run.Record("0000000000011"));
            Assert.Contains("TaxA=True\n", _run.Record("0000000000011"));
            Assert.Equal(1L, _sent.Item("0000000000011", "Successful"));
            Assert.StartsWith("PM:A, Price:1.99", (string)_sent.Item("0000000000011", "ProcessStatus"));
            Assert.Equal(1L, _run.Scalar("SELECT COUNT(*) FROM PosQueueHeader WHERE ProcessStopTime IS NOT NULL"));
            // The count covers every queue item of Send.sql, including those that fail.
            // PosInterfaceTests waits on the same text.
            Assert.Contains("18 items sent in", _run.Output);
        }

        [Fact]
        public void LowestRunningBatchPriceIsUsed()
        {
            Assert.Equal(0.89, _run.Scalar("SELECT Price FROM ProductPrice WHERE PriceType = 'C' AND Upc = '0000000000022'"));
            Assert.Equal(7L, _run.Scalar("SELECT UserData1 FROM Register4680 WHERE Upc = '0000000000022'"));
            // The queue item keeps batch 10, while batch 11's detail row is stamped as sent and
            // its price of 0.89 is the one used.
            Assert.Equal(10L, _sent.Item("0000000000022", "Batchid"));
            Assert.NotNull(_run.Scalar("SELECT SentTime FROM ProductBatchDetail WHERE BatchId = 11 AND Upc = '0000000000022'"));
            Assert.Equal("0.89", _run.Scalar("SELECT NewVal FROM Audit WHERE AuditAction = 'WIC' AND Key1 = '0000000000022'"));
        }

        [Fact]
        public void RecordRulesSwapAndRoundPrices()
        {
            // Prices come out of the record as doubles in invariant culture, without trailing
            // zeros: 1.50 reads 1.5 and 2.00 reads 2.
            Assert.Contains("SalePrice=1.5\nDealPrice=2\n", _run.Record("0000000000033"));
            Assert.Contains("SalePrice=2.5\nDealPrice=3\n", _run.Record("0000000000044"));
            Assert.Contains("SalePrice=3.33\nDealPrice=0\nSaleQuantity=1\n", _run.Record("0020000000055"));
            // A random weight item may not carry a multiple: 3 for 10.00 becomes 1 for 10.00 / 3 =
            // 3.333, rounded to 3.33.
            Assert.Contains("Rounded random weight price to 1/3.33 for 0020000000055 (was 3/10.00)", _run.Output);
        }

        [Fact]
        public void ItemsOffFileOrNotPosValidAreDeleted()
        {
            // Item 66 was on the controller and is now gone. Item 67 was never there, yet it still
            // counts as successful.
            Assert.Null(_run.Record("0000000000066"));
            Assert.Equal("Deleted item '000000000066'", _sent.Item("0000000000066", "ProcessStatus"));
            Assert.Equal("Item '000000000067' not on front end", _sent.Item("0000000000067", "ProcessStatus"));
            Assert.Equal(1L, _sent.Item("0000000000067", "Successful"));
            // An item that is not POS valid is also successful, and its batch detail is stamped as
            // sent.
            Assert.Equal(1L, _sent.Item("0000000000077", "Successful"));
            Assert.NotNull(_run.Scalar("SELECT SentTime FROM ProductBatchDetail WHERE BatchId = 10 AND Upc = '0000000000077'"));
        }

        [Fact]
        public void ItemsWithoutWhatTheyNeedFailWithAnAudit()
        {
            foreach (string upc in new[] { "0000000000088", "0000000000099", "0000000000100" })
            {
                Assert.Equal(0L, _sent.Item(upc, "Successful"));
                // The failure status is also written to the DataFix audit's RowDescr, and no
                // record reaches the controller.
                Assert.Equal(_sent.Item(upc, "ProcessStatus"), _run.Scalar(String.Format("SELECT RowDescr FROM Audit WHERE AuditAction = 'DataFix' AND Key1 = '{0}'", upc)));
                Assert.Null(_run.Record(upc));
            }
            Assert.Equal("Deposit code 00-00000-00099-9 not on file", _sent.Item("0000000000144", "ProcessStatus"));
            Assert.Equal(0L, _sent.Item("0000000000144", "Successful"));
        }

        [Fact]
        public void LinkedItemsAreCopiedAndSent()
        {
            foreach (string upc in new[] { "0000000000900", "0000000000901", "0000000000123", "0000000000134" })
            {
                Assert.Equal(1.99, _run.Scalar(String.Format("SELECT Price FROM ProductPrice WHERE PriceType = 'C' AND Upc = '{0}'", upc)));
                Assert.NotNull(_run.Record(upc));
            }
            // Item 111's coupon UPC points at linked item 900, which its record carries as
            // LinkedItemCode.
            Assert.Equal("0000000000900", _run.Scalar("SELECT CouponUpc FROM ProductStore WHERE Upc = '0000000000111'"));
            Assert.Contains("LinkedItemCode=0000000000900\n", _run.Record("0000000000111"));
            // UserExit2 is an int, so the linked code 0000000000134 loses its leading zeros.
            Assert.Contains("UserExit2=134\n", _run.Record("0000000000133"));
        }

        [Fact]
        public void WrongDepositSetupWritesNoRecord()
        {
            Assert.Null(_run.Record("0000000000155"));
            Assert.Equal("Wrong deposit setup: ItemLinksToDeposit:Y, UserData2:0",
                _run.Scalar("SELECT RowDescr FROM Audit WHERE AuditType = 'PosProtocol' AND AuditAction = 'DataFix' AND Key1 = '0000000000155'"));
        }

        [Fact]
        public void ControlDiscountableBatchesTurnDiscountableOffAndBack()
        {
            // Batch 12 turns Discountable off for item 166 and marks it to turn back on at batch
            // end.
            Assert.Equal(0L, _run.Scalar("SELECT Discountable FROM Register4680 WHERE Upc = '0000000000166'"));
            Assert.Contains("NonDiscountable=True\n", _run.Record("0000000000166"));
            Assert.Equal(1L, _run.Scalar("SELECT EnableDiscountableAtBatchEnd FROM ProductBatchDetailStore WHERE BatchId = 12 AND Upc = '0000000000166'"));
            Assert.Equal(1L, _run.Scalar("SELECT Discountable FROM Register4680 WHERE Upc = '0000000000177'"));
            // Batch 13 leaves no store detail rows, and its item 177 stays discountable.
            Assert.Equal(0L, _run.Scalar("SELECT COUNT(*) FROM ProductBatchDetailStore WHERE BatchId = 13"));
            Assert.Equal(1L, _run.Scalar("SELECT Discountable FROM Register4680 WHERE Upc = '0000000000188'"));
            // Item 188 is turned back on through the legacy path, which the status text records.
            Assert.EndsWith("Discountable turned on (legacy mode)", (string)_sent.Item("0000000000188", "ProcessStatus"));
        }
    }
}
