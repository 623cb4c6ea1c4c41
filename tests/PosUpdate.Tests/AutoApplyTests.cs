using Xunit;

namespace PosUpdate.Tests
{
    public class AutoApplyTests
    {
        [Fact]
        public void DueBatchesAreQueuedStampedAndSent()
        {
            using (StoreRun run = new StoreRun("AutoApply.sql"))
            {
                run.Start();
                // Output and database are read only after the run logs that the batches were
                // applied.
                run.WaitFor("POS batches applied");
                Assert.Contains("Auto-applied batch 20: Starts.  Direction: ON", run.Output);
                Assert.Contains("Auto-applied batch 21: Ended.  Direction: OFF", run.Output);
                Assert.Contains("2 batches auto-applied", run.Output);
                // Batch 20 is matched by an ON send within the last hour, and batch 21 by any OFF
                // send.
                Assert.Equal("20,21", run.Scalar("SELECT group_concat(BatchId) FROM ProductBatchHeader "
                    + "WHERE AutoApplyOnSentTime > datetime('now', 'localtime', '-1 hour') OR AutoApplyOffSentTime IS NOT NULL"));
                Assert.Equal("20,21", run.Scalar("SELECT group_concat(Key1) FROM Audit WHERE AuditAction = 'AutoApply'"));
                Assert.Equal(1.49, run.Scalar("SELECT Price FROM ProductPrice WHERE PriceType = 'C' AND Upc = '0000000000011'"));
                Assert.Equal(1.99, run.Scalar("SELECT Price FROM ProductPrice WHERE PriceType = 'C' AND Upc = '0000000000022'"));
                // Exactly two queue items succeed, no more.
                Assert.Equal(2L, run.Scalar("SELECT COUNT(*) FROM PosQueueItem WHERE Successful = 1"));
            }
        }
    }
}
