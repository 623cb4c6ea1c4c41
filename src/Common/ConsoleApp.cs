using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Threading;
using Serilog;

namespace CTS.Common
{
    /// <summary>
    /// Hosts a console program: its log (a file always, the console when asked), its settings and the
    /// mutex that keeps a second copy from running.
    /// </summary>
    public class ConsoleApp : IDisposable
    {
        private Mutex _mutex;
        private bool _ownsMutex;

        public ConsoleApp(string[] args, bool logToConsole)
        {
            Assembly = Assembly.GetEntryAssembly();
            LoggerConfiguration config = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .WriteTo.File(Path.Combine("logs", String.Format("{0}.log", Assembly.GetName().Name)));
            if (logToConsole)
                config.WriteTo.Console();
            Log.Logger = config.CreateLogger();
            LoadStaticSettings();
        }

        public Assembly Assembly { get; }

        /// <summary>
        /// False when another copy of the program holds the mutex.
        /// </summary>
        public bool AcquireMutex()
        {
            _mutex = new Mutex(true, Assembly.GetName().Name, out _ownsMutex);
            return _ownsMutex;
        }

        /// <summary>
        /// Re-reads appSettings, which the Settings classes read from.
        /// </summary>
        public void LoadStaticSettings()
        {
            ConfigurationManager.RefreshSection("appSettings");
        }

        public void ExitFatal(Exception ex)
        {
            ExceptionHandler.Handle(ex);
            Log.Fatal(ex, "Fatal error, exiting");
            Log.CloseAndFlush();
            Environment.Exit(-1);
        }

        public void Dispose()
        {
            if (_ownsMutex)
                _mutex.ReleaseMutex();
            if (_mutex != null)
                _mutex.Dispose();
            Log.CloseAndFlush();
        }
    }
}
