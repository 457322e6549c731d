/*
 * Runs raw SQL and transactions through the DbContext held by a unit of work. The constructor
 * stores the unit of work and DbContext reads it on every access, so reassigning UnitOfWork moves
 * every later call to the new context. Queries come back as typed lists, DataTables, instances of
 * an anonymous template type, scalars or affected-row counts, mostly through DatabaseFacade
 * extension methods. BulkInsertTable copies objects to a SQL Server table with SqlBulkCopy and
 * joins any open EF transaction. GetPaging composes page, count and optional summary SQL from a
 * PagingInput, and the transaction helpers bracket an action with the unit of work's Begin and
 * Commit.
 */
using PrileVan.Core;
using PrileVan.Core.Domain;
using PrileVan.Core.Exceptions;
using PrileVan.Core.Extensions;
using PrileVan.EntityFrameworkCore.Extensions;
using PrileVan.EntityFrameworkCore.UnitOfWorks;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace PrileVan.EntityFrameworkCore.Repositories
{
    /// <summary>
    /// EFCore仓储类
    /// </summary>
    public abstract class RepositoryBase : IRepositoryBase
    {
        public RepositoryBase(IEfCoreUnitOfWorkBase unitOfWork)
        {
            UnitOfWork = unitOfWork;
        }

        /// <summary>
        /// 当前DbContext
        /// </summary>
        public DbContext DbContext => UnitOfWork.EfCoreDbContext;

        /// <summary>
        /// Settable so derived repositories can replace the unit of work; DbContext follows
        /// whatever is assigned here.
        /// </summary>
        public IEfCoreUnitOfWorkBase UnitOfWork { get; set; }

        /// <summary>
        /// 执行Sql并返回指定类型的集合
        /// </summary>
        /// <typeparam name="T1"></typeparam>
        /// <param name="sql"></param>
        /// <param name="parameters">参数</param>
        /// <returns></returns>
        public List<T1> SqlQuery<T1>(string sql, params object[] parameters) where T1 : class, new()
        {
            // Materializes the whole result into a list before returning, so the query runs here
            // rather than when the result is enumerated.
            return DbContext.Database.SqlQuery<T1>(sql, parameters).ToList();
        }

        /// <summary>
        /// 执行Sql并返回DataTable
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parameters">参数</param>
        /// <returns></returns>
        public System.Data.DataTable SqlQuery(string sql, params object[] parameters)
        {
            return DbContext.Database.SqlQuery(sql, parameters);
        }

        /// <summary>
        /// 执行Sql并返回DataTable
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="timeout">超时时间默认0无超时</param>
        /// <param name="parameters">参数</param>
        /// <returns></returns>
        public System.Data.DataTable SqlQuery(string sql, int timeout = 0, params object[] parameters)
        {
            // An int placed directly after sql binds to timeout here rather than to the params
            // overload above, because an int-to-int conversion beats int-to-object in overload
            // resolution.
            return DbContext.Database.SqlQuery(sql, timeout, parameters);
        }

        /// <summary>
        /// 执行SQL并返回指定类型的集合
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="t">匿名类</param>
        /// <param name="parameters">参数</param>
        /// <returns></returns>
        public List<T1> SqlQueryAnonymousType<T1>(string sql, T1 t, params object[] parameters) where T1 : class
        {
            // Picks the overload without timeout, since the object[] argument cannot convert to
            // int, and disposes the DataTable once the rows are copied out. Each row becomes a new
            // instance of the template's type by passing one value per property, in the order
            // GetProperties returns them, to its constructor.
            using (var dt = SqlQuery(sql, parameters))
            {
                var tType = t.GetType();
                var properties = tType.GetProperties();
                List<T1> result = new();
                foreach (DataRow r in dt.Rows)
                {
                    List<object?> args = new();
                    foreach (var property in properties)
                    {
                        // A property with no matching column takes its value from the template, so
                        // the template supplies defaults: with t = new { Id = 0, Name = "x" } and
                        // only an Id column, every result has Name "x".
                        object? val = dt.Columns.Contains(property.Name) ? r[property.Name] : property.GetValue(t);
                        // DBNull and null both become a null argument; for a value-type
                        // constructor parameter, reflection then passes that type's zero value.
                        if (Convert.IsDBNull(val) || val is null)
                        {
                            args.Add(null);
                        }
                        else if (property.PropertyType != val.GetType())
                        {
                            // Convert.ChangeType cannot target Nullable<T>, so nullable properties
                            // convert to the underlying type: a long 5 for an int? property
                            // becomes an int 5, which the constructor accepts.
                            var underlyingType = Nullable.GetUnderlyingType(property.PropertyType);
                            if (underlyingType == null)
                            {
                                args.Add(Convert.ChangeType(val, property.PropertyType));
                            }
                            else
                            {
                                args.Add(Convert.ChangeType(val, underlyingType));
                            }
                        }
                        else
                        {
                            args.Add(val);
                        }
                    }
                    // CreateInstance chooses a constructor from the argument values, so their
                    // count and types must fit one of the type's constructors.
                    result.Add((T1)Activator.CreateInstance(tType, args.ToArray())!);
                }
                return result;
            }
        }

        /// <summary>
        /// 执行SQL并返回第一个指定类型或默认值
        /// </summary>
        /// <typeparam name="T1"></typeparam>
        /// <param name="sql"></param>
        /// <param name="t">匿名类</param>
        /// <param name="parameters">参数</param>
        /// <returns></returns>
        public T1? SqlFirstOrDefaultAnonymousType<T1>(string sql, T1 t, params object[] parameters) where T1 : class
        {
            // Runs the full query and builds every row before taking the first, returning null
            // when there are no rows.
            return SqlQueryAnonymousType<T1>(sql, t, parameters).FirstOrDefault();
        }

        /// <summary>
        /// 同步事务
        /// </summary>
        /// <param name="action"></param>
        /// <exception cref="PrileVanException"></exception>
        public void RunInTransaction(Action action)
        {
            // An async lambda passed as an Action carries AsyncStateMachineAttribute and would
            // return at its first await, letting Commit run before its work finishes. It is
            // therefore refused before any transaction is opened.
            if (action.Method.IsDefined(typeof(AsyncStateMachineAttribute), inherit: false))
            {
                throw new PrileVanException("不能在同步事务中执行异步Action");
            }
            try
            {
                // Commit on the unit of work saves tracked changes first and then commits the
                // transaction opened by Begin.
                UnitOfWork.Begin();
                action.Invoke();
                UnitOfWork.Commit();
            }
            catch
            {
                // Rollback runs only on SQL Server, directly on the database rather than through
                // the unit of work, and IsTran is cleared to match; the exception is rethrown with
                // its original stack.
                if (UnitOfWork.EfCoreDbContext.Database.IsSqlServer())
                {
                    UnitOfWork.EfCoreDbContext.Database.RollbackTransaction();
                    UnitOfWork.IsTran = false;
                }
                throw;
            }
        }

        /// <summary>
        /// 异步事务
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public async Task RunInTransactionAsync(Func<Task> action)
        {
            try
            {
                // Same order as the synchronous version, without the async-lambda check, because
                // here the action is awaited to completion before CommitAsync.
                await UnitOfWork.BeginAsync();
                await action.Invoke();
                await UnitOfWork.CommitAsync();
            }
            catch
            {
                if (UnitOfWork.EfCoreDbContext.Database.IsSqlServer())
                {
                    await UnitOfWork.EfCoreDbContext.Database.RollbackTransactionAsync();
                    UnitOfWork.IsTran = false;
                }
                throw;
            }
        }

        /// <summary>
        /// 原始SQL执行，对象集合需要用new关键词进行表述，对值类型进行单引号外理
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public int ExecuteSqlRaw(string sql, object? parameters = null)
        {
            // Each public property of the parameters object becomes one database parameter built
            // by GetParameter for the current provider, so new { id = 3 } yields a single
            // parameter from property id with value 3.
            List<IDataParameter> dbParameters = new();
            if (parameters != null)
            {
                var properties = parameters.GetType().GetProperties();

                foreach (var property in properties)
                {
                    var val = property.GetValue(parameters);
                    // Null is turned into DBNull.Value only on SQL Server; other providers receive
                    // the null as it is.
                    if (val == null && DbContext.Database.IsSqlServer())
                    {
                        val = DBNull.Value;
                    }
                    IDataParameter parameter = property.GetParameter(val, DbContext.Database);
                    dbParameters.Add(parameter);
                }
            }
            // Empty when parameters is null or has no public properties, in which case the SQL
            // runs without a parameter list; either way the result is EF's count of affected rows.
            if (dbParameters.Any())
            {
                return DbContext.Database.ExecuteSqlRaw(sql, dbParameters);
            }
            else
            {
                return DbContext.Database.ExecuteSqlRaw(sql);
            }
        }

        /// <summary>
        /// 获取单值
        /// </summary>
        /// <typeparam name="T">返回类型</typeparam>
        /// <param name="sql">要执行的SQL语句</param>
        /// <param name="parameters">匿名对象或IDataParameter实例，匿名对象转变为单引号值，IDataParameter作为参数化用</param>
        /// <returns></returns>
        public T? ExecuteSqlScalar<T>(string sql, object? parameters = null)
        {
            // Null and DBNull both give default(T), so a missing row or a NULL value reads as 0
            // for int and as null for int?.
            var val = DbContext.Database.ExecuteSqlScalar(sql, parameters);
            if (val is null || Convert.IsDBNull(val))
            {
                return default;
            }
            else
            {
                // Nullable targets convert to their underlying type: with T = int?, a boxed long
                // 42 becomes int 42, which then unboxes as int?.
                return (T?)Convert.ChangeType(val, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            }
        }

        /// <summary>
        /// 执行SQL,{0}进行序参数化输入
        /// </summary>
        /// <returns></returns>
        public int SqlExecute(string sql, params Object[] parameters)
        {
            // Positional {0} placeholders are handled by the SqlExecute extension, and its int
            // result is returned unchanged.
            return DbContext.Database.SqlExecute(sql, parameters);
        }

        /// <summary>
        /// 批量插入，仅支持SqlServer,需要同时引用Microsoft.Data.SqlClient以支持SqlBulkCopy
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tableName"></param>
        /// <param name="entities"></param>
        /// <exception cref="NotImplementedException"></exception>
        public void BulkInsertTable<T>(string tableName, IEnumerable<T> entities)
        {
            // The provider check comes first because the cast to SqlConnection and the SqlBulkCopy
            // below need the SQL Server provider.
            if (!DbContext.Database.IsSqlServer())
            {
                throw new NotImplementedException("仅支持SqlServer");
            }
            DataTable dataTable = new DataTable(tableName);
            // Columns mirror T's public properties minus those marked NotMapped; DataColumn cannot
            // hold Nullable<T>, so an int? property becomes an int column.
            var properties = typeof(T).GetProperties();
            foreach (var property in properties)
            {
                if (property.GetCustomAttribute<NotMappedAttribute>() is null)
                {
                    Type type = property.PropertyType;
                    if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {
                        type = type.GetGenericArguments()[0];
                    }
                    dataTable.Columns.Add(property.Name, type);
                }
            }
            // Null property values are stored as DBNull.Value, which DataRow uses for missing
            // values.
            foreach (var entity in entities)
            {
                var row = dataTable.NewRow();
                foreach (var property in properties)
                {
                    if (property.GetCustomAttribute<NotMappedAttribute>() is null)
                    {
                        var val = property.GetValue(entity);
                        if (val == null)
                        {
                            val = DBNull.Value;
                        }
                        row[property.Name] = val;
                    }
                }
                dataTable.Rows.Add(row);
            }
            // The connection is opened explicitly because SqlBulkCopy needs an open connection.
            // When EF has a transaction open, the copy is given that SqlTransaction, because
            // SqlBulkCopy on a connection with a pending transaction must be enlisted in it.
            DbContext.Database.OpenConnection();
            var connection = (SqlConnection)DbContext.Database.GetDbConnection();

            using (var bulkCopy = DbContext.Database.CurrentTransaction is null ? new SqlBulkCopy(connection) : new SqlBulkCopy(connection, SqlBulkCopyOptions.Default, (SqlTransaction)DbContext.Database.CurrentTransaction.GetDbTransaction()))
            {
                bulkCopy.DestinationTableName = dataTable.TableName;
                // Sends all rows in one batch; with zero rows, a BatchSize of 0 also means a
                // single batch.
                bulkCopy.BatchSize = dataTable.Rows.Count;
                foreach (var property in properties)
                {
                    if (property.GetCustomAttribute<NotMappedAttribute>() is null)
                    {
                        // Maps columns by name, so the destination table's column order does not
                        // matter, though each mapped name must exist there.
                        bulkCopy.ColumnMappings.Add(property.Name, property.Name);
                    }
                }
                bulkCopy.WriteToServer(dataTable);
            }
            // Balances the OpenConnection call above.
            DbContext.Database.CloseConnection();
        }

        /// <summary>
        /// 获取分页信息，参考文件分页.md获取更多正确使用姿势
        /// 内部已进行忽略大小写处理，SqlServer库将条数统计语句与当页数据合在一次SQL文本中执行
        /// </summary>
        /// <param name="input">分页参数</param>
        /// <returns></returns>
        public PagingCallResult GetPaging(PagingInput input)
        {
            // Both statements start with WHERE 1=1 so condition fragments from GetWhere can be
            // appended without checking whether a WHERE is already present. The count statement
            // uses CountTables when it is given, otherwise the page tables.
            StringBuilder sbPageSql = new StringBuilder($"SELECT {input.PagingFields} FROM {input.Tables} WHERE 1=1 ");

            StringBuilder sbCountSql = new StringBuilder($"SELECT COUNT(1) FROM " + (input.CountTables ?? input.Tables) + " WHERE 1=1 ");

            string where = input.GetWhere(EnumPagingInputWhereType.Normal);

            if (!string.IsNullOrEmpty(where))
            {
                sbPageSql.Append(where);
            }
            // With CountTables set, the count uses the CountWhere conditions instead of the page
            // conditions, since it reads different tables.
            if (string.IsNullOrEmpty(input.CountTables))
            {
                sbCountSql.Append(where);
            }
            else
            {
                sbCountSql.Append(input.GetWhere(EnumPagingInputWhereType.CountWhere));
            }
            string sort = $" {input.Sort}";
            // Falls back to ORDER BY id because SQL Server's OFFSET ... FETCH needs an ORDER BY;
            // the fallback requires an id column in Tables.
            if (string.IsNullOrWhiteSpace(input.Sort))
            {
                sort = " ORDER BY id ";
            }
            sbPageSql.Append(sort);
            if (input.IsPaging)
            {
                if (DbContext.Database.IsSqlServer())
                {
                    // PageIndex is zero-based: PageIndex 2 and PageSize 20 give OFFSET 40 ROWS
                    // FETCH NEXT 20, which is rows 41 to 60, and LIMIT 40,20 on MySQL. Other
                    // providers get no paging clause and return every matching row.
                    sbPageSql.Append($" OFFSET {input.PageIndex * input.PageSize} ROWS FETCH NEXT {input.PageSize} ROWS ONLY");
                }
                else if (DbContext.Database.IsMySql())
                {
                    sbPageSql.Append($" LIMIT {input.PageIndex * input.PageSize},{input.PageSize}");
                }
            }
            // The page and count statements are joined with ';' into one batch and their
            // parameters are gathered together, so the page is read from Tables[0] and the count
            // from Tables[1].
            var dataSet = DbContext.Database.SqlQueryMultiple($"{sbPageSql};{sbCountSql}", input.GetWhereParams(EnumPagingInputWhereType.Normal, EnumPagingInputWhereType.CountWhere));
            if (dataSet is null)
            {
                throw new Exception("分页未返回预期数据");
            }
            DataTable? totalData = null;
            // The summary query runs separately and only when SummaryFields is set, over
            // SummaryTables or else Tables, with its own SummaryWhere conditions and parameters.
            if (!string.IsNullOrEmpty(input.SummaryFields))
            {
                StringBuilder sbSql = new StringBuilder($"SELECT {input.SummaryFields} FROM {input.SummaryTables ?? input.Tables} WHERE 1=1");
                string sumWhere = input.GetWhere(EnumPagingInputWhereType.SummaryWhere);
                if (!string.IsNullOrEmpty(sumWhere))
                {
                    sbSql.Append(sumWhere);
                }
                totalData = DbContext.Database.SqlQuery(sbSql.ToString(), input.GetWhereParams(EnumPagingInputWhereType.SummaryWhere));

            }
            int total = 0;
            //如果从第二个表中取得总数量
            if (dataSet.Tables.Count > 1)
            {
                // Total stays 0 when the count result set is missing or empty; otherwise its first
                // cell is converted to int.
                total = Convert.ToInt32(dataSet.Tables[1].Rows.Count > 0 ? dataSet.Tables[1].Rows[0][0] : 0);
            }
            // Failures above surface as exceptions, so this result always reports success.
            return new PagingCallResult()
            {
                Code = EnumStateCode.Ok,
                Data = new PagingData() { pageData = dataSet.Tables[0], totalData = totalData, totalRow = total },
                Message = EnumStateCode.Ok.ToDescription(),
                Success = true
            };
        }
    }
}
