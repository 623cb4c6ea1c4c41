/*
 * Holds shared plumbing. ServiceResult carries success, an exception and messages back from a
 * service call, and App.Instance exposes one process-wide ConnectionFactory. ConnectionFactory
 * opens SQL connections from a given or configured connection string and tags each with an
 * application name.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using CTS.Data;

namespace CTS.Data
{
    /// <summary>
    /// The named connection strings in the config file.
    /// </summary>
    public enum ConnectionType
    {
        Store
    }
}

namespace CTS.Framework
{
    public class ServiceResult
    {
        /// <summary>
        /// False until set, so a freshly made result reads as a failure.
        /// </summary>
        public bool Successful { get; set; }

        public Exception Exception { get; set; }

        public List<string> Messages { get; } = new List<string>();

        public string MessagesToString()
        {
            // An empty list gives an empty string; messages "a" and "b" give "a, b".
            return String.Join(", ", Messages);
        }
    }

    public class App
    {
        public static App Instance { get; } = new App();

        public ConnectionFactory Connection { get; } = new ConnectionFactory();
    }

    public class ConnectionFactory
    {
        /// <summary>
        /// An open connection; a null connection string takes the Store connection.
        /// </summary>
        public SqlConnection NewConnection(string connectionString, string applicationName)
        {
            if (connectionString == null)
                connectionString = ConfigurationManager.ConnectionStrings[ConnectionType.Store.ToString()].ConnectionString;
            // "Server=s;Database=d" with the name "Sync" becomes "Server=s;Database=d;Application
            // Name=Sync". The caller owns the open connection and must dispose it.
            SqlConnection connection = new SqlConnection(String.Format("{0};Application Name={1}", connectionString, applicationName));
            connection.Open();
            return connection;
        }
    }
}
