/*
 * Extends the core unit of work with an EF Core DbContext and a transaction switch; repositories
 * hold one through their UnitOfWork property.
 */
using PrileVan.Core.UnitOfWork;
using Microsoft.EntityFrameworkCore;


namespace PrileVan.EntityFrameworkCore.UnitOfWorks;

public interface IEfCoreUnitOfWorkBase : IUnitOfWork
{
    #region 属性

    /// <summary>
    /// dbContext
    /// </summary>
    public DbContext EfCoreDbContext { get; }

    /// <summary>
    /// 指示是否启用了事务，默认是关闭的，启用后调用CommitAsync时所做的数据变更会在一个事务里统一执行
    /// </summary>
    public bool IsTran { get; set; }

    #endregion



}
