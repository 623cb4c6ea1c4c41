using System.Configuration;
using System.Data.SqlClient;
using System.Reflection;
using CTS.Data;
using CTS.Framework;

namespace CydeRex.Store.Biz
{
    public static class Utils
    {
        /// <summary>
        /// An open connection to the named connection string, under the program's name.
        /// </summary>
        public static SqlConnection NewConnection(ConnectionType connectionType)
        {
            return App.Instance.Connection.NewConnection(
                ConfigurationManager.ConnectionStrings[connectionType.ToString()].ConnectionString,
                Assembly.GetEntryAssembly().GetName().Name);
        }
    }
}
