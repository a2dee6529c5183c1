// Stand-in for Enterprise Library's Data block (not served by NuGet): a Database over SqlClient
// with the connection string of its name, holding only the members that Back end calls.
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public static class DatabaseFactory
    {
        /// <summary>Creates the database of the named connection string.</summary>
        public static Database CreateDatabase(string name)
        {
            return new Database(ConfigurationManager.ConnectionStrings[name].ConnectionString);
        }
    }

    public class Database
    {
        readonly string connectionString;

        public Database(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public DbConnection CreateConnection()
        {
            return new SqlConnection(connectionString);
        }

        public int ExecuteNonQuery(DbCommand command)
        {
            using (DbConnection connection = Open(command))
                return command.ExecuteNonQuery();
        }

        public int ExecuteNonQuery(string storedProcedureName, params object[] parameterValues)
        {
            return ExecuteNonQuery(StoredProcedure(storedProcedureName, parameterValues));
        }

        public object ExecuteScalar(DbCommand command)
        {
            using (DbConnection connection = Open(command))
                return command.ExecuteScalar();
        }

        /// <summary>The reader closes its connection when it is closed.</summary>
        public IDataReader ExecuteReader(CommandType commandType, string commandText)
        {
            return ExecuteReader(new SqlCommand(commandText) { CommandType = commandType });
        }

        public IDataReader ExecuteReader(string storedProcedureName, params object[] parameterValues)
        {
            return ExecuteReader(StoredProcedure(storedProcedureName, parameterValues));
        }

        IDataReader ExecuteReader(DbCommand command)
        {
            Open(command);
            return command.ExecuteReader(CommandBehavior.CloseConnection);
        }

        DbConnection Open(DbCommand command)
        {
            command.Connection = CreateConnection();
            command.Connection.Open();
            return command.Connection;
        }

        /// <summary>The values are the procedure's parameters in their declared order.</summary>
        static SqlCommand StoredProcedure(string name, object[] parameterValues)
        {
            SqlCommand command = new SqlCommand(name) { CommandType = CommandType.StoredProcedure };
            foreach (object value in parameterValues)
                command.Parameters.Add(new SqlParameter { Value = value });
            return command;
        }
    }
}
