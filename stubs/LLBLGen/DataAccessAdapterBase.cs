// Stand-in for the LLBLGen Pro runtime: the adapter that fetches and saves entities over a database
// connection. Its SQL is made from the entity's name and field names, the values passed as parameters.
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    public class ORMQueryExecutionException : Exception
    {
        public ORMQueryExecutionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public abstract class DataAccessAdapterBase : IDisposable
    {
        private readonly DbConnection _connection;

        protected DataAccessAdapterBase(DbConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Reads the row with the entity's key; the entity stays new when there is none.
        /// </summary>
        public bool FetchEntity(EntityBase2 entity)
        {
            using (DbCommand command = _connection.CreateCommand())
            {
                command.CommandText = String.Format("SELECT * FROM {0} WHERE {1}", entity.LLBLGenProEntityName, KeyFilter(entity, command));
                List<EntityBase2> found = Fetch(command, () => entity);
                return found.Count > 0;
            }
        }

        public void FetchEntityCollection<T>(EntityCollection<T> collection, IPredicate filter) where T : EntityBase2, new()
        {
            T prototype = new T();
            List<string> keys = new List<string>();
            for (int i = 0; i < prototype.PrimaryKeyFieldCount; i++)
                keys.Add(prototype.Fields[i].Name);
            using (DbCommand command = _connection.CreateCommand())
            {
                // Rows are sorted by the key fields here. LLBLGen's adapter adds no ORDER BY
                // unless a sort expression is passed, and this stub's signature cannot take one.
                command.CommandText = String.Format("SELECT * FROM {0} WHERE {1} ORDER BY {2}",
                    prototype.LLBLGenProEntityName, filter.ToQueryText(command), String.Join(", ", keys));
                foreach (EntityBase2 entity in Fetch(command, () => new T()))
                    collection.Add((T)entity);
            }
        }

        public bool SaveEntity(EntityBase2 entity)
        {
            return SaveEntity(entity, false);
        }

        /// <summary>
        /// Inserts a new entity's set fields, or updates the changed fields of a fetched one.
        /// </summary>
        public bool SaveEntity(EntityBase2 entity, bool refetchAfterSave)
        {
            // Only this entity's own row is written. LLBLGen's SaveEntity with these arguments
            // also saves changed related entities recursively.
            using (DbCommand command = _connection.CreateCommand())
            {
                List<string> columns = new List<string>();
                List<string> values = new List<string>();
                for (int i = 0; i < entity.Fields.Count; i++)
                {
                    EntityField2 field = entity.Fields[i];
                    if (entity.IsNew ? field.CurrentValue != null : field.IsChanged)
                    {
                        columns.Add(field.Name);
                        values.Add(AddParameter(command, field.CurrentValue));
                    }
                }
                if (entity.IsNew)
                {
                    command.CommandText = String.Format("INSERT INTO {0} ({1}) VALUES ({2})",
                        entity.LLBLGenProEntityName, String.Join(", ", columns), String.Join(", ", values));
                    command.ExecuteNonQuery();
                }
                else if (columns.Count > 0)
                {
                    List<string> assignments = new List<string>();
                    for (int i = 0; i < columns.Count; i++)
                        assignments.Add(String.Format("{0} = {1}", columns[i], values[i]));
                    command.CommandText = String.Format("UPDATE {0} SET {1} WHERE {2}",
                        entity.LLBLGenProEntityName, String.Join(", ", assignments), KeyFilter(entity, command));
                    command.ExecuteNonQuery();
                }
            }
            for (int i = 0; i < entity.Fields.Count; i++)
            {
                entity.Fields[i].DbValue = entity.Fields[i].CurrentValue;
                entity.Fields[i].IsChanged = false;
            }
            entity.IsNew = false;
            // After a save the stub marks the entity Fetched and keeps its values readable.
            // LLBLGen's adapter marks it OutOfSync unless it is refetched, and reading a field
            // then throws ORMEntityOutOfSyncException.
            entity.Fields.State = EntityState.Fetched;
            if (refetchAfterSave)
                FetchEntity(entity);
            return true;
        }

        public void Dispose()
        {
            _connection.Dispose();
        }

        private static string AddParameter(DbCommand command, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = String.Format("@p{0}", command.Parameters.Count);
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
            return parameter.ParameterName;
        }

        /// <summary>
        /// Matches the key as it was read, so a changed key field still finds its row.
        /// </summary>
        private static string KeyFilter(EntityBase2 entity, DbCommand command)
        {
            List<string> parts = new List<string>();
            for (int i = 0; i < entity.PrimaryKeyFieldCount; i++)
            {
                EntityField2 field = entity.Fields[i];
                parts.Add(String.Format("{0} = {1}", field.Name, AddParameter(command, field.DbValue ?? field.CurrentValue)));
            }
            return String.Join(" AND ", parts);
        }

        private static List<EntityBase2> Fetch(DbCommand command, Func<EntityBase2> newEntity)
        {
            List<EntityBase2> entities = new List<EntityBase2>();
            try
            {
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        EntityBase2 entity = newEntity();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            EntityField2 field = entity.Fields[reader.GetName(i)];
                            if (ReferenceEquals(field, null))
                                continue;
                            object value = reader.IsDBNull(i) ? null : reader.GetValue(i);
                            field.CurrentValue = value;
                            field.DbValue = value;
                            field.IsChanged = false;
                        }
                        entity.IsNew = false;
                        entity.Fields.State = EntityState.Fetched;
                        entities.Add(entity);
                    }
                }
            }
            catch (DbException x)
            {
                throw new ORMQueryExecutionException(String.Format("An exception was caught during the execution of a retrieval query: {0}", x.Message), x);
            }
            return entities;
        }
    }
}
