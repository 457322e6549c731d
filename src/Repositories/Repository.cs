/*
 * Non-generic raw-SQL repository bound to the default unit of work and its context.
 */
using PrileVan.EntityFrameworkCore.UnitOfWorks;

namespace PrileVan.EntityFrameworkCore.Repositories
{
    /// <summary>
    /// EFCore仓储类
    /// </summary>
    public class Repository : RepositoryBase, IRepository
    {
        public Repository(IEfCoreUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }
    }
}
