// Замена Microsoft.ApplicationBlocks.Data (Data Access Application Block), которого нет в NuGet:
// только те члены SqlHelper, что вызывает SqlCommon; работу делает ADO.NET.
using System.Data;
using System.Data.SqlClient;
using System.Xml;

namespace Microsoft.ApplicationBlocks.Data
{
    public sealed class SqlHelper
    {
        private SqlHelper() { }

        private static SqlCommand CreateCommand(SqlConnection connection, CommandType commandType, string commandText, int commandTimeout)
        {
            // A closed connection is opened and left open after the call. The Application Block's
            // own helper closes a connection it had to open itself once the command finishes.
            if (connection.State != ConnectionState.Open)
                connection.Open();
            SqlCommand cmd = new SqlCommand(commandText, connection);
            cmd.CommandType = commandType;
            cmd.CommandTimeout = commandTimeout;
            return cmd;
        }

        public static int ExecuteNonQuery(SqlConnection connection, CommandType commandType, string commandText, int commandTimeout)
        {
            return CreateCommand(connection, commandType, commandText, commandTimeout).ExecuteNonQuery();
        }

        public static DataSet ExecuteDataset(SqlConnection connection, CommandType commandType, string commandText, int commandTimeout)
        {
            DataSet ds = new DataSet();
            new SqlDataAdapter(CreateCommand(connection, commandType, commandText, commandTimeout)).Fill(ds);
            return ds;
        }

        public static object ExecuteScalar(SqlConnection connection, CommandType commandType, string commandText, int commandTimeout)
        {
            return CreateCommand(connection, commandType, commandText, commandTimeout).ExecuteScalar();
        }

        public static XmlReader ExecuteXmlReader(SqlConnection connection, CommandType commandType, string commandText, int commandTimeout)
        {
            return CreateCommand(connection, commandType, commandText, commandTimeout).ExecuteXmlReader();
        }
    }
}
