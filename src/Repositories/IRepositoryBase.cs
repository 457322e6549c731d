using System.Collections;
using System.Data;
using System.Linq.Expressions;
using PrileVan.Core.Domain;
using PrileVan.Core.Entity;
using PrileVan.EntityFrameworkCore.UnitOfWorks;
using Microsoft.EntityFrameworkCore;

namespace PrileVan.EntityFrameworkCore.Repositories;

/// <summary>
/// Non-generic repository contract for work that is not tied to one entity type: raw SQL, bulk
/// table inserts, paging and transactions.
/// </summary>
public interface IRepositoryBase
{

    /// <summary>
    /// Settable so the repository can be attached to the unit of work whose transaction it should
    /// take part in.
    /// </summary>
    public IEfCoreUnitOfWorkBase UnitOfWork { get; set; }

    /// <summary>
    /// The context used for queries and change tracking; with autoCommit false, changes stay in it
    /// until the unit of work saves them.
    /// </summary>
    public DbContext DbContext {  get; }

    /// <summary>
    /// The table is named by string rather than derived from the entity mapping, so T's properties
    /// must match that table's columns.
    /// </summary>
    public void BulkInsertTable<T>(string tableName, IEnumerable<T> entities);

    /// <summary>
    /// Returns the affected row count; parameters are passed as one object, as in the
    /// anonymous-object form shown for SqlQuery.
    /// </summary>
    public int ExecuteSqlRaw(string sql,object? parameters=null);
    /// <summary>
    /// Returns the first column of the first row converted to T.
    /// </summary>
    public T ExecuteSqlScalar<T>(string sql, object? parameters = null);

    /// <summary>
    /// Runs a non-query and returns the affected row count.
    /// </summary>
    public int SqlExecute(string sql, params object[] parameters);

    /// <summary>
    /// sql查询（字段名大小写不区分,返回结果集合）
    /// </summary>
    /// <param name="sql"></param>
    /// <param name="parameters">参数化查询：new { id = 1, name = "admin" }</param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    List<T> SqlQuery<T>(string sql, params object[]? parameters) where T : class, new();

    /// <summary>
    /// sql查询（字段名大小写不区分,不能完全匹配到实体）
    /// </summary>
    /// <param name="sql"></param>
    /// <param name="parameters">参数化查询：new { id = 1, name = "admin" }</param>
    /// <param name="t"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    List<T> SqlQueryAnonymousType<T>(string sql, T t, params object[]? parameters) where T : class;

    /// <summary>
    /// Like SqlQueryAnonymousType but returns a single row; the argument t supplies the anonymous
    /// type's shape and its values are not used as parameters.
    /// </summary>
    T SqlFirstOrDefaultAnonymousType<T>(string sql, T t, params object[]? parameters) where T : class;

    /// <summary>
    /// sql查询（字段名大小写不区分,返回结果集合）
    /// </summary>
    /// <param name="sql"></param>
    /// <param name="parameters">参数化查询：new { id = 1, name = "admin" }</param>
    /// <returns></returns>
    DataTable SqlQuery(string sql, params object[]? parameters);

    /// <summary>
    /// A timeout of 0 is the default; because this overload has an optional int, a call with only
    /// sql and parameters can bind to the other overload instead.
    /// </summary>
    DataTable SqlQuery(string sql, int timeout = 0, params object[]? parameters);

    /// <summary>
    /// 获取分页数据
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    PagingCallResult GetPaging(PagingInput input);

    /// <summary>
    /// 事务执行程序
    /// </summary>
    /// <param name="action"></param>
    public void RunInTransaction(Action action);

    /// <summary>
    /// 事务执行程序
    /// </summary>
    /// <param name="action"></param>
    public Task RunInTransactionAsync(Func<Task> action);

}

/// <summary>
/// Typed repository for one entity type; PrimaryKey is contravariant and must match the key type of
/// IEntity&lt;PrimaryKey&gt;.
/// </summary>
public interface IRepositoryBase<T, in PrimaryKey> : IRepositoryBase where T : IEntity<PrimaryKey>
{
    /// <summary>
    /// 表实体
    /// </summary>
    IQueryable<T> Entities { get; }

    #region tracking

    /// <summary>
    /// Queries from this do not track results, so changes to returned entities are not saved unless
    /// they are attached or updated explicitly.
    /// </summary>
    IQueryable<T> AsNoTracking();


    /// <summary>
    /// Queries from this track results, so changes to returned entities are saved by the next
    /// commit.
    /// </summary>
    IQueryable<T> AsTracking();


    #endregion

    #region read

    /// <summary>
    /// 查看符合查询点的数据
    /// </summary>
    /// <param name="predicate"></param>
    /// <returns></returns>
    T FirstOrDefault(Expression<Func<T, bool>> predicate);

    /// <summary>
    /// 查看符合查询点的数据
    /// </summary>
    /// <param name="predicate"></param>
    /// <returns></returns>
    Task<T> FirstOrDefaultAsync(Expression<Func<T, bool>> predicate);

    /// <summary>
    /// 查看符合条件的数据
    /// </summary>
    /// <param name="predicate"></param>
    /// <returns></returns>
    T First(Expression<Func<T, bool>> predicate);

    /// <summary>
    /// 查看符合条件的数据
    /// </summary>
    /// <param name="predicate"></param>
    /// <returns></returns>
    Task<T> FirstAsync(Expression<Func<T, bool>> predicate);

    /// <summary>
    /// 获取列表
    /// </summary>
    /// <param name="predicate"></param>
    /// <returns></returns>
    IEnumerable<T> GetList(Expression<Func<T, bool>> predicate);

    /// <summary>
    /// 获取列表
    /// </summary>
    /// <param name="predicate"></param>
    /// <returns></returns>
    Task<IEnumerable<T>> GetListAsync(Expression<Func<T, bool>> predicate);

    #endregion

    #region add

    /// <summary>
    /// 新增单个记录
    /// </summary>
    /// <param name="entity"></param>
    /// <param name="autoCommit"></param>
    /// <returns></returns>
    bool Insert(T entity, bool autoCommit = true);

    /// <summary>
    /// 新增单个记录
    /// </summary>
    /// <param name="entity"></param>
    /// <param name="autoCommit"></param>
    /// <returns></returns>
    Task<bool> InsertAsync(T entity, bool autoCommit = true);

    /// <summary>
    /// 批量新增列表
    /// </summary>
    /// <param name="entities"></param>
    /// <param name="autoCommit"></param>
    /// <returns></returns>
    bool InsertBulk(IEnumerable<T> entities, bool autoCommit = true);

    /// <summary>
    /// 批量新增列表
    /// </summary>
    /// <param name="entities"></param>
    /// <param name="autoCommit"></param>
    /// <returns></returns>
    Task<bool> InsertBulkAsync(IEnumerable<T> entities, bool autoCommit = true);

    #endregion

    #region update

    /// <summary>
    /// 查找数据
    /// </summary>
    /// <param name="primaryKey"></param>
    /// <returns></returns>
    T Get(PrimaryKey primaryKey);

    /// <summary>
    /// 查找数据
    /// </summary>
    /// <param name="primaryKey"></param>
    /// <returns></returns>
    Task<T> GetAsync(PrimaryKey primaryKey);

    /// <summary>
    /// 更新数据
    /// </summary>
    /// <param name="entity"></param>
    /// <param name="autoCommit"></param>
    /// <returns></returns>
    bool Update(T entity, bool autoCommit = true);

    /// <summary>
    /// 更新数据
    /// </summary>
    /// <param name="entity"></param>
    /// <param name="autoCommit"></param>
    /// <returns></returns>
    Task<bool> UpdateAsync(T entity, bool autoCommit = true);
    /// <summary>
    /// 更新部分指定属性
    /// </summary>
    /// <param name="entity"></param>
    /// <param name="properties"></param>
    /// <returns></returns>
    Task<int> UpdateAsync(T entity, params Expression<Func<T, object>>[] properties);
    /// <summary>
    /// 更新部分指定属性
    /// </summary>
    /// <param name="entity"></param>
    /// <param name="properties"></param>
    /// <returns></returns>
    int Update(T entity, params Expression<Func<T, object>>[] properties);


    /// <summary>
    /// 批量更新数据
    /// </summary>
    /// <param name="entities"></param>
    /// <param name="autoCommit"></param>
    /// <returns></returns>
    bool UpdateBulk(IEnumerable<T> entities, bool autoCommit = true);

    /// <summary>
    /// 批量更新数据
    /// </summary>
    /// <param name="entities"></param>
    /// <param name="autoCommit"></param>
    /// <returns></returns>
    Task<bool> UpdateBulkAsync(IEnumerable<T> entities, bool autoCommit = true);

    #endregion

    #region delete

    /// <summary>
    /// 删除单个数据
    /// </summary>
    /// <param name="entity"></param>
    /// <param name="autoCommit"></param>
    /// <returns></returns>
    bool Delete(T entity, bool autoCommit = true);

    /// <summary>
    /// 删除单个数据
    /// </summary>
    /// <param name="primaryKey"></param>
    /// <param name="autoCommit"></param>
    /// <returns></returns>
    bool Delete(PrimaryKey primaryKey, bool autoCommit = true);

    /// <summary>
    /// 删除符合条件的数据
    /// </summary>
    /// <param name="predicate"></param>
    /// <param name="autoCommit"></param>
    /// <returns></returns>
    bool Delete(Expression<Func<T, bool>> predicate, bool autoCommit = true);

    /// <summary>
    /// 删除单个数据
    /// </summary>
    /// <param name="entity"></param>
    /// <param name="autoCommit"></param>
    /// <returns></returns>
    Task<bool> DeleteAsync(T entity, bool autoCommit = true);

    /// <summary>
    /// 删除单个数据
    /// </summary>
    /// <param name="primaryKey"></param>
    /// <param name="autoCommit"></param>
    /// <returns></returns>
    Task<bool> DeleteAsync(PrimaryKey primaryKey, bool autoCommit = true);

    /// <summary>
    /// 删除符合条件的数据
    /// </summary>
    /// <param name="predicate"></param>
    /// <param name="autoCommit"></param>
    /// <returns></returns>
    Task<bool> DeleteAsync(Expression<Func<T, bool>> predicate, bool autoCommit = true);

    #endregion

    #region query

    /// <summary>
    /// 查询符合查询条件的数据是否存在
    /// </summary>
    /// <param name="predicate"></param>
    /// <returns></returns>
    bool Exist(Expression<Func<T, bool>> predicate);

    /// <summary>
    /// 查询符合查询条件的数据是否存在
    /// </summary>
    /// <param name="predicate"></param>
    /// <returns></returns>
    Task<bool> ExistAsync(Expression<Func<T, bool>> predicate);

    /// <summary>
    /// Counts rows matching the predicate; returns zero when none match.
    /// </summary>
    int Count(Expression<Func<T, bool>> predicate);

    /// <summary>
    /// Async form of Count with the same result for the same predicate.
    /// </summary>
    Task<int> CountAsync(Expression<Func<T, bool>> predicate);

    #endregion

}
