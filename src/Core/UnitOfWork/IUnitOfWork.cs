/*
 * Transaction contract: Begin, then Commit (returning a count) or Rollback; RunInTransaction wraps
 * an action, and each has an async twin.
 */
namespace PrileVan.Core.UnitOfWork
{
    /// <summary>
    /// 工作单元
    /// </summary>
    public interface IUnitOfWork
    {
        void Begin();

        Task BeginAsync();

        int Commit();

        Task<int> CommitAsync();

        void Rollback();

        Task RollbackAsync();

        void RunInTransaction(Action action);

        Task<int> RunInTransactionAsync(Func<Task> action);
    }
}
