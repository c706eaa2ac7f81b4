using System;
using System.Data;
using System.Data.SQLite;

namespace Dorlavik.Classes.Connection
{
    /// <summary>
    /// Runs queries on the SQLite file akic.sqlite in the program folder. A failing query throws
    /// its SQLiteException to the caller.
    /// </summary>
    public class DataConnection
    {
        private static readonly String ConnectionString = "Data Source=" + AppDomain.CurrentDomain.BaseDirectory + "akic.sqlite";

        private SQLiteConnection OpenConnection()
        {
            SQLiteConnection connection = new SQLiteConnection(ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// The reader closes its connection when it is closed.
        /// </summary>
        public SQLiteDataReader SelectQuery(String strQuery)
        {
            SQLiteConnection connection = OpenConnection();
            try
            {
                return new SQLiteCommand(strQuery, connection).ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Close();
                throw;
            }
        }

        /// <summary>
        /// The first column of the first row.
        /// </summary>
        public Int32 SelectQueryCount(String strQuery)
        {
            using (SQLiteConnection connection = OpenConnection())
            using (SQLiteCommand command = new SQLiteCommand(strQuery, connection))
            {
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        public Boolean InsertQuery(String strQuery)
        {
            return ExecuteQuery(strQuery) > 0;
        }

        public Boolean UpdateQuery(String strQuery)
        {
            return ExecuteQuery(strQuery) > 0;
        }

        public Boolean DeleteQuery(String strQuery)
        {
            return ExecuteQuery(strQuery) > 0;
        }

        public void CreateSQLiteTable(String strQuery)
        {
            ExecuteQuery(strQuery);
        }

        /// <summary>
        /// The number of rows the statement changed.
        /// </summary>
        private Int32 ExecuteQuery(String strQuery)
        {
            using (SQLiteConnection connection = OpenConnection())
            using (SQLiteCommand command = new SQLiteCommand(strQuery, connection))
            {
                return command.ExecuteNonQuery();
            }
        }
    }
}
