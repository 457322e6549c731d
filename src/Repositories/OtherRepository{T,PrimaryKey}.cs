/*
 * Generic entity repository over the other unit of work, for entity types keyed by PrimaryKey,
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
    public class OtherRepository<T, PrimaryKey> : RepositoryBase<T, PrimaryKey>, IOtherRepository<T, PrimaryKey> where T : class, IEntity<PrimaryKey>
    {
        public OtherRepository(IEfCoreOtherUnitOfWork unitOfWork) : base(unitOfWork)
        {
            // Stores the other unit of work in UnitOfWork.
            UnitOfWork = unitOfWork;
        }
    }
}
