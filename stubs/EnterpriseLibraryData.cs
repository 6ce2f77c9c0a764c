// Stand-in for Microsoft.Practices.EnterpriseLibrary.Data, the Enterprise Library data block, which
// the registry doesn't serve. It runs the stored procedures on the MariaDB that stands in for SQL
// Server (stubs/db), through MySqlConnector; called members only.
using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public static class DatabaseFactory
    {
        /// <summary>
        /// The code hands the connection string itself, with SQL Server's keys (Data Source,
        /// Initial Catalog, User ID, Password), which MySqlConnector takes as they are.
        /// </summary>
        public static Database CreateDatabase(string connectionString, bool isConnectionString)
        {
            return new Database(connectionString);
        }
    }

    public class Database
    {
        private readonly string strConnectionString;

        public Database(string connectionString)
        {
            strConnectionString = connectionString;
        }

        public DbCommand GetStoredProcCommand(string storedProcedureName)
        {
            return new MySqlCommand(storedProcedureName) { CommandType = CommandType.StoredProcedure };
        }

        /// <summary>
        /// Runs the command on a connection of its own and fills one table per result set.
        /// </summary>
        public DataSet ExecuteDataSet(DbCommand command)
        {
            DataSet dsResult = new DataSet();
            using (MySqlConnection objConnection = new MySqlConnection(strConnectionString))
            {
                command.Connection = objConnection;
                new MySqlDataAdapter((MySqlCommand)command).Fill(dsResult);
            }
            return dsResult;
        }

        /// <summary>
        /// Runs a stored procedure that takes no parameters.
        /// </summary>
        public DataSet ExecuteDataSet(string storedProcedureName)
        {
            return ExecuteDataSet(GetStoredProcCommand(storedProcedureName));
        }
    }
}
