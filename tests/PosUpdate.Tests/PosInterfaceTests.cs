using System.IO;
using Xunit;

namespace PosUpdate.Tests
{
    public class PosInterfaceTests
    {
        [Fact]
        public void NullPosInterfaceWritesNothing()
        {
            using (StoreRun run = new StoreRun("Send.sql"))
            {
                // With the null interface the controller folder stays empty. The console still
                // logs the item, and its queue item is still marked successful.
                run.Start(nullPosInterface: true);
                run.WaitFor("POS batches applied");
                Assert.Empty(Directory.GetFileSystemEntries(run.Controller));
                Assert.Contains("    wrote item 00-00000-00001-1, 1/1.99, PM:A, DealPrice:0", run.Output);
                Assert.Equal(1L, run.Scalar("SELECT Successful FROM PosQueueItem WHERE Upc = '0000000000011'"));
            }
        }

        [Fact]
        public void BatchResumesOnceTheControllerIsBack()
        {
            using (StoreRun run = new StoreRun("Send.sql"))
            {
                // The stop time makes the first pass find nothing to send. Clearing it only after
                // the folder is deleted makes the next pass fail until the folder comes back.
                run.Execute("UPDATE PosQueueHeader SET ProcessStopTime = '2000-01-01 00:00:00'");
                run.Start();
                run.WaitFor("No POS maintenance to send.");
                Directory.Delete(run.Controller);
                run.Execute("UPDATE PosQueueHeader SET ProcessStopTime = NULL");
                run.WaitFor("Store controller not reachable", 2);
                Directory.CreateDirectory(run.Controller);
                run.WaitFor("POS connection restored");
                run.WaitFor("18 items sent in");
                // Sending batch 1 is logged twice: once for the attempt that failed, and once
                // after the connection is restored.
                Assert.Equal(2, run.Occurrences("Sending POS batch 1 "));
                Assert.NotNull(run.Record("0000000000011"));
                Assert.Equal(0L, run.Scalar("SELECT COUNT(*) FROM PosQueueItem WHERE ProcessStopTime IS NULL"));
            }
        }
    }
}
