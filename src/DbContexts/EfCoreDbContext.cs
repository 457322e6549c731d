/*
 * Defines two EF Core contexts that build their models the same way: each calls the CreateModel
 * extension, which registers entity types found by scanning assemblies rather than through DbSet
 * properties. CreateModel never looks at the context it is given, so both contexts end up with the
 * same entity types.
 */
using Microsoft.EntityFrameworkCore;
using PrileVan.EntityFrameworkCore.Extensions;

namespace PrileVan.EntityFrameworkCore.DbContexts
{
    /// <summary>
    /// 数据库上下文
    /// </summary>
    public class EfCoreDbContext:DbContext
    {
        public EfCoreDbContext(DbContextOptions<EfCoreDbContext> options) : base(options)
        {
            
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Entity types are added before base.OnModelCreating runs, so the base pass sees a
            // model that already holds the scanned entities.
            this.CreateModel(modelBuilder);
            base.OnModelCreating(modelBuilder);
        }
    }


    /// <summary>
    /// 另外一个数据库上下文
    /// </summary>
    public class EfCoreOtherDbContext : DbContext
    {
        /// <summary>
        /// The options are typed to this context, so it can be configured with its own connection
        /// separately from EfCoreDbContext.
        /// </summary>
        public EfCoreOtherDbContext(DbContextOptions<EfCoreOtherDbContext> options) : base(options)
        {

        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            this.CreateModel(modelBuilder);
            base.OnModelCreating(modelBuilder);
        }
    }

}
