namespace PrileVan.EntityFrameworkCore.UnitOfWorks
{
    /// <summary>
    /// 另外一个数据库（EfCoreOtherDbContext）的工作单元
    /// </summary>
    public interface IEfCoreOtherUnitOfWork : IEfCoreUnitOfWorkBase
    {
    }
}
