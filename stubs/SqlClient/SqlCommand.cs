// Stand-in for System.Data.SqlClient's SqlCommand and SqlDataReader over SQLite. Dates are stored as
// 'yyyy-MM-dd HH:mm:ss' text, and readers type each column by its declared type, as SQL Server would; an
// expression column keeps SQLite's own type.
using System.Collections;
using System.Data.Common;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlCommand : SqliteCommand
    {
        public new SqlDataReader ExecuteReader()
        {
            return (SqlDataReader)ExecuteDbDataReader(CommandBehavior.Default);
        }

        public override SqliteDataReader ExecuteReader(CommandBehavior behavior)
        {
            foreach (SqliteParameter parameter in Parameters)
            {
                if (parameter.Value is DateTime)
                    parameter.Value = ((DateTime)parameter.Value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            return base.ExecuteReader(behavior);
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return new SqlDataReader(ExecuteReader(behavior));
        }
    }

    public class SqlDataReader : DbDataReader
    {
        private readonly SqliteDataReader _reader;

        internal SqlDataReader(SqliteDataReader reader)
        {
            _reader = reader;
        }

        public override Type GetFieldType(int ordinal)
        {
            switch (_reader.GetDataTypeName(ordinal).ToUpperInvariant())
            {
                case "BIT": return typeof(bool);
                case "TINYINT": return typeof(byte);
                case "SMALLINT": return typeof(short);
                case "INT": return typeof(int);
                case "BIGINT": return typeof(long);
                case "DECIMAL": return typeof(decimal);
                case "DATETIME": return typeof(DateTime);
                // Other declared types, such as MONEY or DATE, keep SQLite's type here, where
                // SqlClient gives decimal or DateTime.
                default: return _reader.GetFieldType(ordinal);
            }
        }

        public override object GetValue(int ordinal)
        {
            if (_reader.IsDBNull(ordinal))
                return DBNull.Value;
            Type type = GetFieldType(ordinal);
            if (type == typeof(bool)) return _reader.GetBoolean(ordinal);
            if (type == typeof(byte)) return _reader.GetByte(ordinal);
            if (type == typeof(short)) return _reader.GetInt16(ordinal);
            if (type == typeof(int)) return _reader.GetInt32(ordinal);
            if (type == typeof(long)) return _reader.GetInt64(ordinal);
            if (type == typeof(decimal)) return _reader.GetDecimal(ordinal);
            if (type == typeof(DateTime)) return _reader.GetDateTime(ordinal);
            return _reader.GetValue(ordinal);
        }

        public override int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
                values[i] = GetValue(i);
            return count;
        }

        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public override int Depth { get { return _reader.Depth; } }
        public override int FieldCount { get { return _reader.FieldCount; } }
        public override bool HasRows { get { return _reader.HasRows; } }
        public override bool IsClosed { get { return _reader.IsClosed; } }
        public override int RecordsAffected { get { return _reader.RecordsAffected; } }
        public override bool GetBoolean(int ordinal) { return _reader.GetBoolean(ordinal); }
        public override byte GetByte(int ordinal) { return _reader.GetByte(ordinal); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return _reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override char GetChar(int ordinal) { return _reader.GetChar(ordinal); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return _reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override string GetDataTypeName(int ordinal) { return _reader.GetDataTypeName(ordinal); }
        public override DateTime GetDateTime(int ordinal) { return _reader.GetDateTime(ordinal); }
        public override decimal GetDecimal(int ordinal) { return _reader.GetDecimal(ordinal); }
        public override double GetDouble(int ordinal) { return _reader.GetDouble(ordinal); }
        public override float GetFloat(int ordinal) { return _reader.GetFloat(ordinal); }
        public override Guid GetGuid(int ordinal) { return _reader.GetGuid(ordinal); }
        public override short GetInt16(int ordinal) { return _reader.GetInt16(ordinal); }
        public override int GetInt32(int ordinal) { return _reader.GetInt32(ordinal); }
        public override long GetInt64(int ordinal) { return _reader.GetInt64(ordinal); }
        public override string GetName(int ordinal) { return _reader.GetName(ordinal); }
        public override int GetOrdinal(string name) { return _reader.GetOrdinal(name); }
        public override string GetString(int ordinal) { return _reader.GetString(ordinal); }
        public override bool IsDBNull(int ordinal) { return _reader.IsDBNull(ordinal); }
        public override bool NextResult() { return _reader.NextResult(); }
        public override bool Read() { return _reader.Read(); }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
        /// <summary>
        /// Gives null here. SqlClient returns a table that describes the columns.
        /// </summary>
        public override DataTable GetSchemaTable() { return null; }

        public override void Close()
        {
            _reader.Close();
        }
    }
}
