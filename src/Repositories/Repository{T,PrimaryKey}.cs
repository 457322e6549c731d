/*
 * Generic entity repository over the default unit of work, for entity types keyed by PrimaryKey,
 * with its behaviour coming from RepositoryBase<T, PrimaryKey>.
 */
using PrileVan.Core.Entity;
using PrileVan.EntityFrameworkCore.UnitOfWorks;

namespace PrileVan.EntityFrameworkCore.Repositories
{
    /// <summary>
    /// EFCore仓储类
    /// </summary>
    /// <typeparam name="T">实体类型</typeparam>
    /// <typeparam name="PrimaryKey">主键</typeparam>
    public class Repository<T, PrimaryKey> : RepositoryBase<T, PrimaryKey>, IRepository<T, PrimaryKey> where T : class, IEntity<PrimaryKey>
    {
        public Repository(IEfCoreUnitOfWork unitOfWork) : base(unitOfWork)
        {
            // Stores the default unit of work in UnitOfWork.
            UnitOfWork = unitOfWork;
        }
    }
}
