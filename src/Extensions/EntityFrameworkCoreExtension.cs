/*
 * Adds raw-SQL helpers to DatabaseFacade for SQL Server and MySQL. Every query method goes through
 * CreateCommand, which opens the context's connection and joins EF's current transaction. It then
 * hands the first argument to CombineParams, which turns a dictionary or an object's properties
 * into provider-specific parameters. Results come back as a DataTable, a DataSet, an affected-row
 * count or a scalar. ToEnumerable and ConvertSimpleType then map DataTable rows onto entity
 * properties by column name.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection;
using MySqlConnector;
using PrileVan.Core;
using PrileVan.Core.Domain;
using PrileVan.Core.Exceptions;

namespace PrileVan.EntityFrameworkCore.Extensions
{
    /// <summary>
    /// DbContext 扩展
    /// </summary>
    public static class EntityFrameworkCoreExtension
    {
        private static void CombineParams(ref DbCommand command, DatabaseFacade facade, params object[] parameters)
        {
            // No arguments, or a null array, leaves the command with no parameters.
            // ExecuteSqlScalar relies on this when it is called without parameters.
            if (parameters == null || parameters.Length == 0) return;

            // Only parameters[0] is used. The exact-type check means only a plain
            // Dictionary<string, object> takes this branch, and a derived dictionary class falls
            // through to the property-reflection path.
            if (parameters[0] is Dictionary<string, object> obj && typeof(Dictionary<string, object>) == obj.GetType())
            {
                command.Parameters.AddRange(GetParameters(obj, facade).ToArray());
            }
            else
            {
                // An object such as new { code = 1 } yields one parameter per public property,
                // here "@code" with value 1.
                PropertyInfo[] props = parameters[0].GetType().GetProperties();
                foreach (var prop in props)
                {
                    // Null property values become DBNull so the provider sends SQL NULL rather
                    // than leaving the parameter without a value.
                    object val = prop.GetValue(parameters[0], null) ?? DBNull.Value;
                    var param = GetParameter(prop, val, facade);
                    command.Parameters.Add(param);
                }
            }
        }

        /// <summary>
        /// 获取数据库参数
        /// </summary>
        /// <param name="dicParam"></param>
        /// <param name="facade"></param>
        /// <returns></returns>
        public static List<IDataParameter> GetParameters(Dictionary<string, object> dicParam, DatabaseFacade facade)
        {
            List<IDataParameter> listParam = new List<IDataParameter>();
            foreach (var item in dicParam)
            {
                // On MySQL the dictionary value is passed through as is. Other providers go
                // through CreateParameter, which also replaces null with DBNull.
                listParam.Add(facade.IsMySql() ? new MySqlParameter("@" + item.Key, item.Value) : CreateParameter(item.Key, item.Value));
            }
            return listParam;
        }

        /// <summary>
        /// 根据实体类型
        /// </summary>
        /// <param name="property"></param>
        /// <param name="value"></param>
        /// <param name="facade"></param>
        /// <returns></returns>
        public static IDataParameter GetParameter(this PropertyInfo property, object value, DatabaseFacade facade)
        {
            if (facade.IsMySql())
            {
                MySqlParameter ps = new MySqlParameter { ParameterName = "@" + property.Name, Value = value };
                var propertyType = property.PropertyType;
                // Nullable types are unwrapped first, so an int? property maps like int to
                // MySqlDbType.Int32.
                var realType = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
                // For a type not listed in this switch, MySqlDbType is left unset and the provider
                // decides the type from the value.
                switch (realType.FullName)
                {
                    case "System.String":
                        ps.MySqlDbType = MySqlDbType.String;
                        break;
                    case "System.Decimal":
                        ps.MySqlDbType = MySqlDbType.Decimal;
                        break;
                    case "System.DateTime":
                        ps.MySqlDbType = MySqlDbType.DateTime;
                        break;
                    case "System.Int32":
                    case "System.Enum":
                        ps.MySqlDbType = MySqlDbType.Int32;
                        break;
                    case "System.Double":
                        ps.MySqlDbType = MySqlDbType.Double;
                        break;
                    case "System.Guid":
                        // Guid values are typed as VarChar for MySQL, i.e. sent as text.
                        ps.MySqlDbType = MySqlDbType.VarChar;
                        break;
                    case "System.Boolean":
                        ps.MySqlDbType = MySqlDbType.Bit;
                        break;
                }
                // On MySQL the value is stored unchanged, so a null stays null here. CombineParams
                // has already swapped nulls for DBNull.
                return ps;
            }
            else
            {
                return CreateParameter(property.Name, value);
            }
        }

        /// <summary>
        /// 创建数据库参数
        /// </summary>
        /// <param name="name">参数名</param>
        /// <param name="value">参数值</param>
        /// <returns></returns>
        public static IDataParameter CreateParameter(string name, object value)
        {
            // The name gets an "@" prefix, so callers pass bare names like "code".
            SqlParameter ps = new SqlParameter { ParameterName = "@" + name, Value = value ?? DBNull.Value };
            // The switch uses the runtime type of the value, so a null value matches no case and
            // DbType is left at its default.
            switch (value?.GetType().FullName)
            {
                case "System.String":
                    ps.DbType = DbType.String;
                    break;
                case "System.Decimal":
                    ps.DbType = DbType.Decimal;
                    break;
                case "System.DateTime":
                    ps.DbType = DbType.DateTime;
                    break;
                case "System.Int32":
                case "System.Enum":
                    ps.DbType = DbType.Int32;
                    break;
                case "System.Double":
                    ps.DbType = DbType.Double;
                    break;
                case "System.Guid":
                    ps.DbType = DbType.Guid;
                    break;
                case "System.Boolean":
                    ps.DbType = DbType.Boolean;
                    break;
            }

            return ps;
        }

        /// <summary>
        /// 创建用于SQL语句查询的命令
        /// </summary>
        /// <param name="facade"></param>
        /// <param name="sql"></param>
        /// <param name="dbConn"></param>
        /// <param name="timeout"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private static DbCommand CreateCommand(DatabaseFacade facade, string sql, out DbConnection dbConn, int timeout = 0, params object[] parameters)
        {
            var conn = facade.GetDbConnection();
            dbConn = conn;
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
            // If a transaction was begun on the facade, the command is enlisted in it, so raw SQL
            // runs in the same transaction as EF's own saves.
            DbTransaction transaction = facade.CurrentTransaction?.GetDbTransaction();
            DbCommand cmd = conn.CreateCommand();
            cmd.Transaction = transaction;
            cmd.CommandText = sql;
            // The timeout is passed through unchanged. The overloads without a timeout argument
            // pass 0.
            cmd.CommandTimeout = timeout;
            CombineParams(ref cmd, facade, parameters);

            return cmd;
        }

        /// <summary>
        /// 执行sql语句查询返回DataTable表类型
        /// </summary>
        /// <param name="facade"></param>
        /// <param name="sql">sql语句</param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static DataTable SqlQuery(this DatabaseFacade facade, string sql, params object[] parameters)
        {
            // This forwards to the overload with an explicit timeout of 0.
            return SqlQuery(facade, sql, 0, parameters);
        }

        /// <summary>
        /// 执行sql语句查询返回DataTable表类型
        /// </summary>
        /// <param name="facade"></param>
        /// <param name="sql">sql语句</param>
        /// <param name="parameters">查询参数化</param>
        /// <param name="timeout">超时时间</param>
        /// <returns></returns>
        /// <example>
        /// var dt = _context.Database.SqlQuery("select * from bc_aging where code like '%' + @code + '%' ", new { code = 1 });
        /// 或
        /// var dt = _context.Database.SqlQuery("select * from bc_aging where code like '%' + @code + '%' ", new Dictionary&lt;string, object&gt;{{ "code", 1 } });
        /// </example>
        public static DataTable SqlQuery(this DatabaseFacade facade, string sql, int timeout = 0, params object[] parameters)
        {
            DataTable dt = new DataTable();
            using (var cmd = CreateCommand(facade, sql, out DbConnection conn, timeout, parameters))
            {
                using (var reader = cmd.ExecuteReader())
                {
                    // Columns are built from the reader's schema, in result order and with their
                    // CLR types. A result with two columns of the same name makes Columns.Add
                    // throw.
                    var schemaTable = reader.GetColumnSchema();
                    //构造datatable的架构
                    foreach (var field in schemaTable)
                    {
                        dt.Columns.Add(field.ColumnName, field.DataType);
                    }
                    while (reader.Read())
                    {
                        List<object> values = new List<object>();
                        foreach (var field in schemaTable)
                        {
                            // Each row's values are read by column name and added in schema order,
                            // so they line up with the columns created above.
                            values.Add(reader.GetValue(field.ColumnName));
                        }
                        dt.Rows.Add(values.ToArray());
                    };
                }
            }
            return dt;
        }



        /// <summary>
        /// The command must really be a SqlCommand or MySqlCommand, because the cast to the
        /// matching provider type is done here. Any other provider gets a PrileVanException.
        /// </summary>
        public static DbDataAdapter CreateAdapter(this DatabaseFacade facade, DbCommand command)
        {
            if (facade.IsSqlServer())
                return new SqlDataAdapter((SqlCommand)command);
            else if (facade.IsMySql())
                return new MySqlDataAdapter((MySqlCommand)command);
            else
                throw new PrileVanException("当前数据库类型不支持", EnumStateCode.ParameterException);
        }

        /// <summary>
        /// 执行sql语句查询返回DataSet类型
        /// </summary>
        /// <param name="facade"></param>
        /// <param name="sql">sql语句</param>
        /// <param name="parameters">查询参数化</param>
        /// <returns></returns>
        public static DataSet SqlQueryMultiple(this DatabaseFacade facade, string sql, params object[] parameters)
        {
            DataSet ds = new DataSet();
            using (var cmd = CreateCommand(facade, sql, out DbConnection conn, 0, parameters))
            {
                using (var adapter = facade.CreateAdapter(cmd))
                {
                    // Fill adds one DataTable to the DataSet for each result set the SQL returns.
                    adapter.Fill(ds);
                }
            }
            return ds;
        }

        /// <summary>
        /// 执行非查询的sql命令返回受影响的行数
        /// </summary>
        /// <param name="facade"></param>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static int SqlExecute(this DatabaseFacade facade, string sql, params object[] parameters)
        {
            using var cmd = CreateCommand(facade, sql, out DbConnection conn, 0, parameters);
            // This returns the count of affected rows as reported by the provider.
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// 执行统计的SQL语句,以object类型返回这个统计结果数据
        /// </summary>
        /// <param name="facade"></param>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static object ExecuteSqlScalar(this DatabaseFacade facade, string sql, object parameters = null)
        {
            // A null argument builds the command with no parameters. Otherwise the single object
            // goes through the same dictionary-or-properties handling as the other methods.
            using var cmd = parameters == null ? CreateCommand(facade, sql, out DbConnection conn) : CreateCommand(facade, sql, out DbConnection _, 0, parameters);
            return cmd.ExecuteScalar();
        }

        /// <summary>
        /// SqlQuery 转Entity List 通用方法
        /// </summary>
        /// <param name="facade"></param>
        /// <param name="sql">sql语句</param>
        /// <param name="parameters">查询参数化</param>
        /// <returns></returns>
        /// <example>
        /// var list = _context.Database.SqlQuery&lt;User&gt;("select * from sys_user where code like @code", new { code = "%1%" });
        /// </example>
        public static IEnumerable<T> SqlQuery<T>(this DatabaseFacade facade, string sql, params object[] parameters) where T : class, new()
        {
            // ToEnumerable builds a full array before returning, so disposing the DataTable at the
            // end of this method does not affect the returned entities.
            using var dt = SqlQuery(facade, sql, parameters);
            return dt.ToEnumerable<T>();
        }

        /// <summary>
        /// This converts one cell value to a property type. A null, or a value already of the
        /// target type, is returned unchanged. An empty string returns null. Other values are tried
        /// first with the target type's TypeConverter, then with the source type's converter. If
        /// neither converter fits and the target is an enum, Enum.ToObject is used; otherwise the
        /// method throws.
        /// </summary>
        private static object ConvertSimpleType(object value, Type destinationType)
        {
            object returnValue = null;
            try
            {
                if (value == null || destinationType.IsInstanceOfType(value))
                {
                    returnValue = value;
                }
                else if (!(value is string) || ((string)value).Length != 0)
                {
                    // For example "12" into an int property: the Int32 converter accepts strings,
                    // so ConvertFrom returns 12.
                    System.ComponentModel.TypeConverter cv = System.ComponentModel.TypeDescriptor.GetConverter(destinationType);
                    bool canConvertFrom = cv.CanConvertFrom(value.GetType());
                    if (!canConvertFrom)
                    {
                        cv = System.ComponentModel.TypeDescriptor.GetConverter(value.GetType());
                    }
                    if (!canConvertFrom && !cv.CanConvertTo(destinationType))
                    {
                        if (destinationType.IsEnum)
                        {
                            returnValue = Enum.ToObject(destinationType, value);
                        }
                        else
                        {
                            throw new System.InvalidOperationException("无法转换成类型：" + value.ToString() + "==>" + destinationType?.ToString());
                        }
                    }
                    else
                    {
                        returnValue = canConvertFrom ? cv.ConvertFrom(null, null, value) : cv.ConvertTo(null, null, value, destinationType);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the InvalidOperationException thrown just above, is
                // rewrapped here with the value and the target type in the message.
                throw new System.InvalidOperationException("类型转换出错：" + value.ToString() + "==>" + destinationType?.ToString(), ex);
            }
            return returnValue;
        }

        /// <summary>
        /// datatable 转实体对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static IEnumerable<T> ToEnumerable<T>(this DataTable dt) where T : class, new()
        {
            // Properties are matched to columns by name. Properties with no matching column, or
            // whose cell is DBNull, keep the values the parameterless constructor gave them.
            PropertyInfo[] pros = typeof(T).GetProperties();
            var list = new T[dt.Rows.Count];
            int i = 0;
            foreach (DataRow r in dt.Rows)
            {
                T n = new T();
                foreach (PropertyInfo pro in pros)
                {
                    if (dt.Columns.IndexOf(pro.Name) != -1 && r[pro.Name] != DBNull.Value)
                    {
                        // A Guid target is parsed from the cell's string form, so both text and
                        // native Guid columns fill it. All other types go through
                        // ConvertSimpleType.
                        pro.SetValue(n, pro.PropertyType == typeof(Guid) ? Guid.Parse(r[pro.Name].ToString()) : ConvertSimpleType(r[pro.Name], pro.PropertyType), null);
                    }
                }
                list[i] = n;
                i++;
            }
            return list;
        }
    }
}
