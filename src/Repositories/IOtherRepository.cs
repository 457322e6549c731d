using PrileVan.Core.Entity;

namespace PrileVan.EntityFrameworkCore.Repositories
{
    /// <summary>
    /// 另外一个数据库的仓储
    /// </summary>
    public interface IOtherRepository : IRepositoryBase
    {
    }

    /// <summary>
    /// 另外一个数据库的实体仓储
    /// </summary>
    /// <typeparam name="T">实体类型</typeparam>
    /// <typeparam name="PrimaryKey">主键</typeparam>
    public interface IOtherRepository<T, PrimaryKey> : IRepositoryBase<T, PrimaryKey> where T : IEntity<PrimaryKey>
    {
    }
}
