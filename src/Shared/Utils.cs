using System.Configuration;
using System.Reflection;
using CTS.Data;
using CTS.Framework;
using CydeRex.Shared.Dal.DatabaseSpecific;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CydeRex.Shared.Biz
{
    public static class Utils
    {
        /// <summary>
        /// An adapter over a new connection to the named connection string.
        /// </summary>
        public static DataAccessAdapter NewAdapter(ConnectionType connectionType, string applicationName)
        {
            return new DataAccessAdapter(App.Instance.Connection.NewConnection(
                ConfigurationManager.ConnectionStrings[connectionType.ToString()].ConnectionString, applicationName));
        }

        /// <summary>
        /// Reads the entity's row by its key; the entity stays new when there is none.
        /// </summary>
        public static T FetchEntity<T>(T entity) where T : EntityBase2
        {
            using (DataAccessAdapter adapter = NewAdapter(ConnectionType.Store, Assembly.GetEntryAssembly().GetName().Name))
            {
                adapter.FetchEntity(entity);
            }
            return entity;
        }
    }
}
