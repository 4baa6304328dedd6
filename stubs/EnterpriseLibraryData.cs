// Stand-in for Enterprise Library's Data block (not served here): a Database that runs the given
// SQL on PostgreSQL through Npgsql, rewriting the T-SQL forms that PostgreSQL does not take.
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Npgsql;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public static class SystemConfigurationSource
    {
        /// <summary>
        /// A name's connection string is the environment variable ConnectionStrings__name, else the
        /// local database that stubs/servers.sh creates.
        /// </summary>
        public static string GetConnectionString(string name) =>
            Environment.GetEnvironmentVariable("ConnectionStrings__" + name)
            ?? "Host=localhost;Database=healthcare;Username=postgres;Password=postgres";
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public class DatabaseProviderFactory
    {
        public Database Create(string name) => new Database(SystemConfigurationSource.GetConnectionString(name));
    }

    public class Database
    {
        private readonly string connectionString;

        public Database(string connectionString) { this.connectionString = connectionString; }

        /// <summary>Rewrites [name] to name, NEXT VALUE FOR x to nextval('x') and SELECT TOP n ... to ... LIMIT n.</summary>
        public DbCommand GetSqlStringCommand(string query)
        {
            query = Regex.Replace(query, @"\[(\w+)\]", "$1");
            query = Regex.Replace(query, @"NEXT VALUE FOR ([\w.]+)", "nextval('$1')", RegexOptions.IgnoreCase);
            query = Regex.Replace(query, @"^(\s*SELECT\s+)TOP\s+(\d+)\s+(.*)$", "$1$3 LIMIT $2",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return new NpgsqlCommand(query);
        }

        public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = dbType;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        public object ExecuteScalar(DbCommand command)
        {
            using (Open(command)) return command.ExecuteScalar();
        }

        public int ExecuteNonQuery(DbCommand command)
        {
            using (Open(command)) return command.ExecuteNonQuery();
        }

        public IDataReader ExecuteReader(DbCommand command)
        {
            Open(command);
            return command.ExecuteReader(CommandBehavior.CloseConnection);
        }

        private DbConnection Open(DbCommand command)
        {
            NpgsqlConnection connection = new NpgsqlConnection(connectionString);
            connection.Open();
            command.Connection = connection;
            return connection;
        }
    }
}
