/*
 * Unit of work that binds the shared transaction logic to the default EfCoreDbContext.
 */
using PrileVan.EntityFrameworkCore.DbContexts;

namespace PrileVan.EntityFrameworkCore.UnitOfWorks
{
    public class EfCoreUnitOfWork : EfCoreUnitOfWorkBase, IEfCoreUnitOfWork
    {
        public EfCoreUnitOfWork(EfCoreDbContext context) : base(context)
        {

        }
    }
}
