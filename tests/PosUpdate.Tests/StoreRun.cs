using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PosUpdate.Tests
{
    /// <summary>
    /// A store folder (store.db made from src/Schema.sql, the controller folder) and the program started in
    /// it as the README starts it: one copy only, so the tests run one at a time.
    /// </summary>
    public sealed class StoreRun : IDisposable
    {
        private readonly StringBuilder _output = new StringBuilder();
        private Process _process;

        public StoreRun(string seedFile = null)
        {
            Folder = Path.Combine(Path.GetTempPath(), "posupdate-" + Guid.NewGuid().ToString("N"));
            // Creating the controller folder also creates the store folder above it.
            Directory.CreateDirectory(Controller);
            Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql")));
            if (seedFile != null)
                Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, seedFile)));
        }

        public string Folder { get; }

        public string Controller
        {
            get { return Path.Combine(Folder, "controller"); }
        }

        public string Output
        {
            get { lock (_output) return _output.ToString(); }
        }

        public static Process StartProgram(string folder, bool nullPosInterface = false)
        {
            string template = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "App.config.template"));
            // Every start rewrites the one config file beside the dll. The Replace matches only
            // the exact "N" entry of the template; anything else passes through unchanged.
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "PosUpdate.dll.config"), template.Replace(
                "\"EnableNullPosInterface\" value=\"N\"", String.Format("\"EnableNullPosInterface\" value=\"{0}\"", nullPosInterface ? "Y" : "N")));
            ProcessStartInfo info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "PosUpdate.dll"))
            {
                WorkingDirectory = folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            return Process.Start(info);
        }

        public void Start(bool nullPosInterface = false)
        {
            _process = StartProgram(Folder, nullPosInterface);
            // The handlers run on other threads, hence the lock. The end of each stream arrives as
            // null data and adds an empty line.
            _process.OutputDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.ErrorDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        /// <summary>
        /// Waits until the console has shown the text count times.
        /// </summary>
        public void WaitFor(string text, int count = 1, int seconds = 30)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (Occurrences(text) < count)
            {
                Assert.True(DateTime.Now < until, String.Format("'{0}' not shown {1} times; console:\n{2}", text, count, Output));
                Assert.False(_process.HasExited, String.Format("program exited; console:\n{0}", Output));
                Thread.Sleep(100);
            }
        }

        public int Occurrences(string text)
        {
            string output = Output;
            int count = 0;
            // Searching again from i + 1 counts overlapping matches, so "aa" occurs twice in
            // "aaa".
            for (int i = output.IndexOf(text); i >= 0; i = output.IndexOf(text, i + 1))
                count++;
            return count;
        }

        public void Execute(string sql)
        {
            Scalar(sql);
        }

        public object Scalar(string sql)
        {
            // With Pooling=False, each connection releases the file when closed, so Dispose can
            // delete the folder.
            using (SqliteConnection cn = new SqliteConnection(String.Format("Data Source={0};Pooling=False", Path.Combine(Folder, "store.db"))))
            {
                cn.Open();
                SqliteCommand cmd = cn.CreateCommand();
                cmd.CommandText = sql;
                // The whole script runs, and only the first column of the first row comes back, or
                // null.
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// The controller's record of the item, as "Field=Value" lines.
        /// </summary>
        public string Record(string upc)
        {
            // The file is named by the UPC without its first character, so "012345" is read from
            // "12345".
            string path = Path.Combine(Controller, upc.Substring(1));
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public void Dispose()
        {
            if (_process != null && !_process.HasExited)
            {
                _process.Kill();
                // Waiting for exit lets the process release its files before the folder is
                // deleted.
                _process.WaitForExit();
            }
            Directory.Delete(Folder, true);
        }
    }
}
