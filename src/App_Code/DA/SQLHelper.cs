/*
 * Runs SQL Server commands through SqlClient, with the connection string taken from Utils each
 * time it is read. ExecuteScalar works on a connection the caller supplies and disposes of it
 * afterwards, while ExecuteDataset builds its own connection and fills a new DataSet; both get
 * their command from CreateCommand.
 */
using System.Data;
using System.Data.SqlClient;

namespace DA
{
    /// <summary>Runs commands against the store's database.</summary>
    public static class SQLHelper
    {
        public static string GetConnectionString
        {
            get { return Utils.ConnectionString; }
        }

        public static SqlConnection GetConnection()
        {
            return new SqlConnection(GetConnectionString);
        }

        /// <summary>Runs the command on the connection and closes it.</summary>
        public static object ExecuteScalar(SqlConnection connection, CommandType commandType, string commandText, params SqlParameter[] parameters)
        {
            // The using disposes of the caller's connection, so it cannot be used again after this
            // call; a connection that is already open is not opened twice.
            using (connection)
            using (SqlCommand cmd = CreateCommand(connection, commandType, commandText, parameters))
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                return cmd.ExecuteScalar();
            }
        }

        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] parameters)
        {
            // No Open call is needed: SqlDataAdapter.Fill opens a closed connection and closes it
            // again when done.
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand cmd = CreateCommand(connection, commandType, commandText, parameters))
            using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
            {
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                return ds;
            }
        }

        private static SqlCommand CreateCommand(SqlConnection connection, CommandType commandType, string commandText, SqlParameter[] parameters)
        {
            SqlCommand cmd = new SqlCommand(commandText, connection);
            cmd.CommandType = commandType;
            // A caller may pass null for the params array; the command then has no parameters.
            if (parameters != null)
            {
                cmd.Parameters.AddRange(parameters);
            }
            return cmd;
        }
    }
}
