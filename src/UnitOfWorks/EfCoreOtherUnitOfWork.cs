/*
 * Unit of work that binds the shared transaction logic to EfCoreOtherDbContext instead of the
 * default context.
 */
using PrileVan.EntityFrameworkCore.DbContexts;

namespace PrileVan.EntityFrameworkCore.UnitOfWorks
{
    public class EfCoreOtherUnitOfWork : EfCoreUnitOfWorkBase, IEfCoreOtherUnitOfWork
    {
        public EfCoreOtherUnitOfWork(EfCoreOtherDbContext context) : base(context)
        {

        }
    }
}
