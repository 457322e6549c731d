/*
 * A generic repository over a single entity type. It reads and writes through the DbContext and
 * UnitOfWork supplied by the non-generic RepositoryBase. Every write method stages its change in
 * the context and then saves in one of two ways. If UnitOfWork.IsTran is set, the save happens
 * only when autoCommit is true. Otherwise the method always calls UnitOfWork.Commit. The result is
 * true when the save reports more than zero affected rows. The partial-update methods are the
 * exception: they call SaveChanges directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PrileVan.Core.Entity;
using PrileVan.EntityFrameworkCore.UnitOfWorks;
using Microsoft.EntityFrameworkCore;

namespace PrileVan.EntityFrameworkCore.Repositories
{
    public abstract class RepositoryBase<T,PrimaryKey>: 
        RepositoryBase, IRepositoryBase<T,PrimaryKey>
        where T:class,IEntity<PrimaryKey>
    {

        public RepositoryBase(IEfCoreUnitOfWorkBase unitOfWork) : base(unitOfWork)
        {
        }



        /// <summary>
        /// Set&lt;T&gt;() is resolved on every access, so every member works against whatever
        /// DbContext the base class exposes at that moment.
        /// </summary>
        private DbSet<T> table => DbContext.Set<T>();

        #region 实体查询

        public IQueryable<T> Entities => table.AsQueryable();

        public IQueryable<T> AsNoTracking()
        {
            return table.AsNoTracking();
        }

        public IQueryable<T> AsTracking()
        {
            return table.AsTracking();
        }

        public virtual T FirstOrDefault(Expression<Func<T, bool>> predicate)
        {
            return table.FirstOrDefault(predicate);
        }

        public virtual async Task<T> FirstOrDefaultAsync(Expression<Func<T, bool>> predicate)
        {
            return await table.FirstOrDefaultAsync(predicate);
        }

        public virtual T First(Expression<Func<T, bool>> predicate)
        {
            return table.First(predicate);
        }

        public virtual Task<T> FirstAsync(Expression<Func<T, bool>> predicate)
        {
            return table.FirstAsync(predicate);
        }

        public virtual IEnumerable<T> GetList(Expression<Func<T, bool>> predicate)
        {
            return table.Where(predicate).AsEnumerable();
        }

        public virtual Task<IEnumerable<T>> GetListAsync(Expression<Func<T, bool>> predicate)
        {
            return Task.FromResult(GetList(predicate));
        }

        #endregion

        #region 插入

        public virtual bool Insert(T entity,bool autoCommit)
        {
            table.Add(entity);
            if (UnitOfWork.IsTran)
            {
                // Inside a transaction with autoCommit false, the add is only staged and true is
                // returned without touching the database.
                return autoCommit == false || DbContext.SaveChanges() > 0;
            }

            // Outside a transaction, autoCommit is not consulted and the unit of work's Commit
            // decides the result.
            return UnitOfWork.Commit() > 0;
        }



        public virtual async Task<bool> InsertAsync(T entity, bool autoCommit)
        {
            table.Add(entity);
            if (UnitOfWork.IsTran)
            {
                return autoCommit == false || await DbContext.SaveChangesAsync() > 0;
            }

            return await UnitOfWork.CommitAsync() > 0;
        }

        public virtual bool InsertBulk(IEnumerable<T> entities,bool autoCommit)
        {
            table.AddRange(entities);
            if (UnitOfWork.IsTran)
            {
                return autoCommit == false || DbContext.SaveChanges() > 0;
            }

            return UnitOfWork.Commit() > 0;
        }

        public virtual async Task<bool> InsertBulkAsync(IEnumerable<T> entities, bool autoCommit)
        {
            await table.AddRangeAsync(entities);
            if (UnitOfWork.IsTran)
            {
                return autoCommit == false || await DbContext.SaveChangesAsync() > 0;
            }

            return await UnitOfWork.CommitAsync() > 0;
        }

        #endregion


        #region 更新

        public virtual T Get(PrimaryKey primaryKey)
        {
            // Find returns an entity the context already tracks without a query, and only goes to
            // the database when it is not tracked. It returns null if there is no match.
            return table.Find(primaryKey);
        }

        public virtual Task<T> GetAsync(PrimaryKey primaryKey)
        {
            // FindAsync returns a ValueTask, which is converted so the method can return a Task.
            return table.FindAsync(primaryKey).AsTask();
        }

        public virtual bool Update( T entity, bool autoCommit)
        {
            table.Update(entity);
            if (UnitOfWork.IsTran)
            {
                return autoCommit == false || DbContext.SaveChanges() > 0;
            }

            return UnitOfWork.Commit() > 0;
        }

        /// <summary>
        /// 更新部分属性
        /// </summary>       
        /// <param name="properties">可用 x=>x.New，每个表达式指定一个属性</param>
        public int Update(T entity, params Expression<Func<T, object>>[] properties)
        {
            var entityEntry = DbContext.Entry(entity);
            // Setting the state to Unchanged attaches a detached entity without marking anything
            // dirty. Only the properties listed below end up in the UPDATE.
            entityEntry.State = EntityState.Unchanged;

            // 将指定的属性改为修改状态
            foreach (var p in properties)
            {
                // A value-type property such as x => x.Age is boxed to object, so its body is a
                // Convert node and the member access is its operand.
                var body = p.Body is UnaryExpression unary ? unary.Operand : p.Body;
                if (!(body is MemberExpression expression))
                {
                    // Expressions that are not a plain member access, such as a method call, are
                    // skipped silently.
                    continue;
                }
                    
                entityEntry.Property(expression.Member.Name).IsModified = true;
            }

            // This saves straight through the context and returns the row count, without going
            // through IsTran or the unit of work's Commit.
            return DbContext.SaveChanges();
        }

        /// <summary>
        /// 异步更新部分属性
        /// </summary>       
        /// <param name="properties">可用 x=>x.New，每个表达式指定一个属性</param>
        public virtual Task<int> UpdateAsync(T entity, params Expression<Func<T, object>>[] properties)
        {
            var entityEntry = DbContext.Entry(entity);
            entityEntry.State = EntityState.Unchanged;

            // 将指定的属性改为修改状态
            foreach (var p in properties)
            {
                var body = p.Body is UnaryExpression unary ? unary.Operand : p.Body;
                if (!(body is MemberExpression expression))
                {
                    continue;
                }
                entityEntry.Property(expression.Member.Name).IsModified = true;
            }

            return DbContext.SaveChangesAsync();
        }


        public virtual async Task<bool> UpdateAsync(T entity,bool autoCommit)
        {
            table.Update(entity);
            if (UnitOfWork.IsTran)
            {
                return autoCommit == false || await DbContext.SaveChangesAsync() > 0;
            }

            return await UnitOfWork.CommitAsync() > 0;
        }

        public bool UpdateBulk(IEnumerable<T> entities, bool autoCommit)
        {
            table.UpdateRange(entities);
            if (UnitOfWork.IsTran)
            {
                return autoCommit == false || DbContext.SaveChanges() > 0;
            }

            return UnitOfWork.Commit() > 0;
        }

        public async Task<bool> UpdateBulkAsync(IEnumerable<T> entities, bool autoCommit)
        {
            table.UpdateRange(entities);
            if (UnitOfWork.IsTran)
            {
                return autoCommit == false || await DbContext.SaveChangesAsync() > 0;
            }

            return await UnitOfWork.CommitAsync() > 0;
        }

        #endregion



        #region 删除
        public virtual bool Delete( T entity, bool autoCommit)
        {
            table.Remove(entity);
            if (UnitOfWork.IsTran)
            {
                return autoCommit == false || DbContext.SaveChanges() > 0;
            }

            return UnitOfWork.Commit() > 0;
        }

        public virtual bool Delete( PrimaryKey primaryKey, bool autoCommit)
        {
            // The entity is loaded first. A key with no matching row returns false without saving
            // anything.
            var entity = table.Find(primaryKey);
            if (entity == null)
            {
                return false;
            }
            return Delete(entity, autoCommit);
        }


        public virtual bool Delete(Expression<Func<T, bool>> predicate, bool autoCommit)
        {
            var entities = table.Where(predicate);
            // RemoveRange enumerates the query, so every matching entity is loaded and tracked
            // before it is marked deleted.
            table.RemoveRange(entities);
            if (UnitOfWork.IsTran)
            {
                // If nothing matches, SaveChanges reports 0 rows and the method returns false.
                return autoCommit == false || DbContext.SaveChanges() > 0;
            }
            return UnitOfWork.Commit() > 0;
        }

        public virtual  Task<bool> DeleteAsync(T entity, bool autoCommit)
        {
            // This runs the synchronous Delete and wraps its result in a completed task.
            return Task.FromResult(Delete(entity, autoCommit));
        }

        public virtual Task<bool> DeleteAsync(PrimaryKey primaryKey, bool autoCommit)
        {
            return Task.FromResult(Delete(primaryKey, autoCommit));
        }

        public virtual async Task<bool> DeleteAsync(Expression<Func<T, bool>> predicate, bool autoCommit)
        {
            var entities = table.Where(predicate);
            table.RemoveRange(entities);
            if (UnitOfWork.IsTran)
            {
                return autoCommit == false || await DbContext.SaveChangesAsync() > 0;
            }
            return await UnitOfWork.CommitAsync() > 0;            
        }

        #endregion

        public bool Exist(Expression<Func<T, bool>> predicate)
        {
            return Entities.Any(predicate);
        }

        public Task<bool> ExistAsync(Expression<Func<T, bool>> predicate)
        {
            // The Any query runs synchronously, and its result is wrapped in a completed task.
            return Task.FromResult(Entities.Any(predicate));
        }

        public int Count(Expression<Func<T, bool>> predicate)
        {
            return Entities.Count(predicate);
        }

        public Task<int> CountAsync(Expression<Func<T, bool>> predicate)
        {
            return Entities.CountAsync(predicate);
        }

    }
}
