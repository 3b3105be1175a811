// Stand-in for Microsoft.Practices.EnterpriseLibrary.Data (Enterprise Library Data Access Block), which no registry serves.
// SQL Server is replaced by MariaDB here: a Database calls the stored procedure with the values in order,
// through MySqlConnector, and returns every result set as a table.
using System;
using System.Data;
using MySqlConnector;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public static class DatabaseFactory
    {
        public static Database CreateDatabase(string connectionString, bool isConnectionString)
        {
            return new Database(connectionString);
        }
    }

    public class Database
    {
        private readonly string connectionString;

        public Database(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public DataSet ExecuteDataSet(string storedProcedureName, params object[] parameterValues)
        {
            DataSet dataSet = new DataSet();
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            using (MySqlCommand command = CreateCommand(connection, storedProcedureName, parameterValues))
            {
                new MySqlDataAdapter(command).Fill(dataSet);
            }
            return dataSet;
        }

        public int ExecuteNonQuery(string storedProcedureName, params object[] parameterValues)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            using (MySqlCommand command = CreateCommand(connection, storedProcedureName, parameterValues))
            {
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        private static MySqlCommand CreateCommand(MySqlConnection connection, string storedProcedureName, object[] parameterValues)
        {
            // CommandTimeout 0 lets a procedure run without limit in this stub. Under the
            // Enterprise Library, the command keeps the provider's default timeout, which is 30
            // seconds for SQL Server.
            MySqlCommand command = new MySqlCommand { Connection = connection, CommandTimeout = 0 };
            string[] names = new string[parameterValues.Length];
            for (int i = 0; i < parameterValues.Length; i++)
            {
                names[i] = "@p" + i;
                object value = parameterValues[i] is char ? parameterValues[i].ToString() : parameterValues[i];
                command.Parameters.AddWithValue(names[i], value ?? DBNull.Value);
            }
            command.CommandText = "CALL " + storedProcedureName + "(" + string.Join(", ", names) + ")";
            return command;
        }
    }
}
