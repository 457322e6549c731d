/*
 * Wraps one DbContext and brackets work in a database transaction, keeping IsTran alongside EF's
 * CurrentTransaction to decide whether Commit and Rollback act. Begin sets the flag and opens a
 * transaction. Commit saves tracked changes and then commits only if both the flag and a
 * transaction exist, so without Begin it just saves. Rollback acts only on SQL Server with an open
 * transaction, and the RunInTransaction helpers chain Begin, the action and Commit, rolling back
 * and rethrowing on failure.
 */
using Microsoft.EntityFrameworkCore;

namespace PrileVan.EntityFrameworkCore.UnitOfWorks
{
    public abstract class EfCoreUnitOfWorkBase : IEfCoreUnitOfWorkBase
    {
        /// <summary>
        /// A new value is created for each instance, so two units of work can be told apart.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        public EfCoreUnitOfWorkBase(DbContext context)
        {
        
            EfCoreDbContext = context;
        }

        public bool IsTran { get; set; } = false;

        /// <summary>
        /// 同步事务开始
        /// </summary>
        public void Begin()
        {
            IsTran = true;
            EfCoreDbContext.Database.BeginTransaction();
        }

        /// <summary>
        /// 异步事务开始
        /// </summary>
        /// <returns></returns>
        public Task BeginAsync()
        {
            // Opens the transaction synchronously and returns an already completed task.
            IsTran = true;
            EfCoreDbContext.Database.BeginTransaction();
            return Task.CompletedTask;
        }

        /// <summary>
        /// 同步事务提交
        /// </summary>
        /// <returns></returns>
        public int Commit()
        {
            // Returns the count from SaveChanges, which runs whether or not a transaction is open;
            // the commit happens only after a successful save.
            var count = EfCoreDbContext.SaveChanges();
            if (IsTran && EfCoreDbContext.Database.CurrentTransaction != null)
            {
                EfCoreDbContext.Database.CommitTransaction();
                IsTran = false;
            }
            return count;
        }

        /// <summary>
        /// 异步事务提交
        /// </summary>
        /// <returns></returns>
        public async Task<int> CommitAsync()
        {
            int count = await EfCoreDbContext.SaveChangesAsync();
            if (IsTran && EfCoreDbContext.Database.CurrentTransaction != null)
            {
                
                EfCoreDbContext.Database.CommitTransaction();
                IsTran = false;
            }
            return count;
        }

        /// <summary>
        /// 异常时数据回滚
        /// </summary>
        /// <returns></returns>
        public async Task RollbackAsync()
        {
            // Runs synchronously despite the Task signature; outside SQL Server, or with no open
            // transaction, it does nothing and leaves IsTran as it is.
            if (IsTran == true && EfCoreDbContext != null && EfCoreDbContext.Database!=null && EfCoreDbContext.Database.CurrentTransaction != null&& EfCoreDbContext.Database.IsSqlServer())
            {
                EfCoreDbContext.Database.RollbackTransaction();
                IsTran = false;
            }
        }

        /// <summary>
        /// 异常时数据回滚
        /// </summary>
        public void Rollback()
        {
            if (IsTran == true && EfCoreDbContext != null && EfCoreDbContext.Database != null && EfCoreDbContext.Database.CurrentTransaction != null && EfCoreDbContext.Database.IsSqlServer())
            {
                EfCoreDbContext.Database.RollbackTransaction();
                IsTran = false;
            }
        }

        /// <summary>
        /// 同步事务
        /// </summary>
        /// <param name="action"></param>
        public void RunInTransaction(System.Action action)
        {
            try
            {
                Begin();
                action.Invoke();
                Commit();
            }
            catch
            {
                Rollback();
                throw;
            }
        }

        /// <summary>
        /// 异步事务
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public async Task<int> RunInTransactionAsync(Func<Task> action)
        {
            try
            {
                await BeginAsync();
                await action.Invoke();
                // Returns the number of entries saved by CommitAsync.
                return await CommitAsync();
            }
            catch
            {
                Rollback();
                throw;
            }
        }

        /// <summary>
        /// Settable, so the context can be replaced; repositories read it each time they touch the
        /// database.
        /// </summary>
        public DbContext EfCoreDbContext { get; set; }
    }
}
