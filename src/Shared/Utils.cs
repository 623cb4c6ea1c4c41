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
        /// The program's name, which the connections and audit sources carry.
        /// </summary>
        public static string ApplicationName
        {
            get { return Assembly.GetEntryAssembly().GetName().Name; }
        }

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
            using (DataAccessAdapter adapter = NewAdapter(ConnectionType.Store, ApplicationName))
            {
                adapter.FetchEntity(entity);
            }
            return entity;
        }

        /// <summary>
        /// Inserts a new entity or updates a fetched one's changed fields; refetch reads it back.
        /// </summary>
        public static void SaveEntity(EntityBase2 entity, bool refetch)
        {
            using (DataAccessAdapter adapter = NewAdapter(ConnectionType.Store, ApplicationName))
            {
                adapter.SaveEntity(entity, refetch);
            }
        }
    }
}
