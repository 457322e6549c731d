/*
 * Non-generic raw-SQL repository bound to the other unit of work, so its queries run on that
 * context.
 */
using PrileVan.EntityFrameworkCore.UnitOfWorks;

namespace PrileVan.EntityFrameworkCore.Repositories
{
    /// <summary>
    /// EFCore仓储类
    /// </summary>
    public class OtherRepository : RepositoryBase, IOtherRepository
    {
        public OtherRepository(IEfCoreOtherUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }
    }
}
