using System.Diagnostics;
using System.IO;
using Xunit;

namespace PosUpdate.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartsPollsTheQueueAndKeepsOneCopy()
        {
            using (StoreRun run = new StoreRun())
            {
                run.Start();
                // Two polls of the queue must have shown, yet the auto-apply message appears only
                // once.
                run.WaitFor("No POS maintenance to send.", 2);
                Assert.Equal(1, run.Occurrences("No batches to auto-apply."));
                string log = File.ReadAllText(Path.Combine(run.Folder, "logs", "PosUpdate.log"));
                Assert.Contains("[DBG] .", log);

                // A second copy in the same folder, started while the first runs, must exit by
                // itself with code 255 and print nothing.
                using (Process second = StoreRun.StartProgram(run.Folder))
                {
                    Assert.True(second.WaitForExit(15000));
                    Assert.Equal(255, second.ExitCode);
                    Assert.Equal("", second.StandardOutput.ReadToEnd());
                }
            }
        }

        [Fact]
        public void WaitsWhileTheControllerIsDown()
        {
            using (StoreRun run = new StoreRun())
            {
                // With the controller folder gone, the program only waits and never reaches the
                // queue.
                Directory.Delete(run.Controller);
                run.Start();
                run.WaitFor("next check at");
                Assert.Equal(0, run.Occurrences("No POS maintenance to send."));
            }
        }
    }
}
