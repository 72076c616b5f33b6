// Stand-in for the SQLiteSugar ORM's SqlSugarClient (not served by NuGet), over System.Data.SQLite:
// raw queries mapped to classes through [SugarMapping], commands, insert and expression delete.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SQLiteSugar
{
    public class SqlSugarClient
    {
        private readonly string connectionString;

        public SqlSugarClient(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public List<T> SqlQuery<T>(string sql, params SQLiteParameter[] pars)
        {
            var list = new List<T>();
            using (var conn = Open())
            using (var cmd = Command(conn, sql, pars))
            using (var reader = cmd.ExecuteReader())
            {
                var props = Columns(typeof(T));
                while (reader.Read())
                {
                    T item = Activator.CreateInstance<T>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        PropertyInfo p;
                        if (reader.IsDBNull(i) || !props.TryGetValue(reader.GetName(i), out p))
                        {
                            continue;
                        }
                        Type type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                        p.SetValue(item, Convert.ChangeType(reader.GetValue(i), type));
                    }
                    list.Add(item);
                }
            }
            return list;
        }

        public int ExecuteCommand(string sql, params SQLiteParameter[] pars)
        {
            using (var conn = Open())
            using (var cmd = Command(conn, sql, pars))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts every mapped property of the entity; returns the new rowid.
        /// </summary>
        public object Insert<T>(T entity) where T : class
        {
            var cols = Columns(typeof(T));
            string sql = string.Format("insert into [{0}] ({1}) values ({2})", TableName(typeof(T)),
                string.Join(",", cols.Keys.Select(c => "[" + c + "]")), string.Join(",", cols.Keys.Select(c => "@" + c)));
            var pars = cols.Select(kv => new SQLiteParameter("@" + kv.Key, kv.Value.GetValue(entity) ?? DBNull.Value)).ToArray();
            using (var conn = Open())
            using (var cmd = Command(conn, sql, pars))
            {
                cmd.ExecuteNonQuery();
                return conn.LastInsertRowId;
            }
        }

        /// <summary>
        /// Deletes the rows matching an expression of comparisons (==, !=) between a property and a value,
        /// joined by &amp;&amp; and ||.
        /// </summary>
        public bool Delete<T>(Expression<Func<T, bool>> expression) where T : class
        {
            var pars = new List<SQLiteParameter>();
            string where = Where(expression.Body, pars);
            ExecuteCommand("delete from [" + TableName(typeof(T)) + "] where " + where, pars.ToArray());
            return true;
        }

        public static string TableName(Type type)
        {
            var map = type.GetCustomAttribute<SugarMappingAttribute>();
            return map != null && !string.IsNullOrEmpty(map.TableName) ? map.TableName : type.Name;
        }

        private static Dictionary<string, PropertyInfo> Columns(Type type)
        {
            var cols = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (PropertyInfo p in type.GetProperties())
            {
                var map = p.GetCustomAttribute<SugarMappingAttribute>();
                cols[map != null && !string.IsNullOrEmpty(map.ColumnName) ? map.ColumnName : p.Name] = p;
            }
            return cols;
        }

        private static string Where(Expression e, List<SQLiteParameter> pars)
        {
            var b = (BinaryExpression)e;
            switch (b.NodeType)
            {
                case ExpressionType.AndAlso:
                    return "(" + Where(b.Left, pars) + " and " + Where(b.Right, pars) + ")";
                case ExpressionType.OrElse:
                    return "(" + Where(b.Left, pars) + " or " + Where(b.Right, pars) + ")";
                case ExpressionType.Equal:
                case ExpressionType.NotEqual:
                    bool leftIsColumn = IsColumn(b.Left);
                    var member = (MemberExpression)(leftIsColumn ? b.Left : b.Right);
                    Expression valueExpr = leftIsColumn ? b.Right : b.Left;
                    object value = Expression.Lambda(valueExpr).Compile().DynamicInvoke();
                    var map = member.Member.GetCustomAttribute<SugarMappingAttribute>();
                    string col = map != null && !string.IsNullOrEmpty(map.ColumnName) ? map.ColumnName : member.Member.Name;
                    string name = "@p" + pars.Count;
                    pars.Add(new SQLiteParameter(name, value ?? DBNull.Value));
                    return "[" + col + "]" + (b.NodeType == ExpressionType.Equal ? " = " : " <> ") + name;
                default:
                    throw new NotSupportedException(b.NodeType.ToString());
            }
        }

        private static bool IsColumn(Expression e)
        {
            var m = e as MemberExpression;
            return m != null && m.Expression is ParameterExpression;
        }

        private SQLiteConnection Open()
        {
            var conn = new SQLiteConnection(connectionString);
            conn.Open();
            return conn;
        }

        private static SQLiteCommand Command(SQLiteConnection conn, string sql, SQLiteParameter[] pars)
        {
            var cmd = new SQLiteCommand(sql, conn);
            if (pars != null)
            {
                cmd.Parameters.AddRange(pars);
            }
            return cmd;
        }
    }
}
