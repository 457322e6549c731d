namespace PrileVan.EntityFrameworkCore.UnitOfWorks
{
    /// <summary>
    /// 主数据库（EfCoreDbContext）的工作单元
    /// </summary>
    public interface IEfCoreUnitOfWork : IEfCoreUnitOfWorkBase
    {
    }
}
