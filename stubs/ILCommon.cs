// Stand-in for the maker's IL.Common helpers (not published): calls onto the Database, and the
// mapping of result rows onto entities.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace IL.Common
{
    public static class SqlDataAccess
    {
        public static DbCommand GetSqlStringCommand(Database db, string sql) => db.GetSqlStringCommand(sql);

        public static void AddInParameter(Database db, DbCommand command, string name, DbType dbType, object value) =>
            db.AddInParameter(command, name, dbType, value);

        public static object ExecuteScalar(Database db, DbCommand command) => db.ExecuteScalar(command);

        public static object ExecuteScalar(Database db, CommandType commandType, string sql)
        {
            DbCommand command = db.GetSqlStringCommand(sql);
            command.CommandType = commandType;
            return db.ExecuteScalar(command);
        }

        public static int ExecuteNonQuery(Database db, DbCommand command) => db.ExecuteNonQuery(command);

        /// <summary>
        /// Maps each row onto a new T: a column sets the public property of the same name, in any
        /// case; columns with no property and null values are skipped.
        /// </summary>
        public static IEnumerable<T> ExecuteSqlStringAccessor<T>(Database db, string sql) where T : new()
        {
            List<T> list = new List<T>();
            using (IDataReader reader = db.ExecuteReader(db.GetSqlStringCommand(sql)))
            {
                while (reader.Read())
                {
                    T item = new T();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        PropertyInfo property = typeof(T).GetProperty(reader.GetName(i),
                            BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                        if (property == null || reader.IsDBNull(i)) continue;
                        Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                        property.SetValue(item, Convert.ChangeType(reader.GetValue(i), type));
                    }
                    list.Add(item);
                }
            }
            return list;
        }
    }

    public static class StrHelepr
    {
        public static string Obj2StrTrim(object obj) => obj == null || obj is DBNull ? "" : obj.ToString().Trim();
    }
}
