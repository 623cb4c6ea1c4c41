// Stand-in for System.Data.SqlClient's SqlException: only the program's catches name it.
using System.Data.Common;

namespace System.Data.SqlClient
{
    public class SqlException : DbException
    {
        public SqlException(string message, int number)
            : base(message)
        {
            Number = number;
        }

        public int Number { get; }
    }
}
