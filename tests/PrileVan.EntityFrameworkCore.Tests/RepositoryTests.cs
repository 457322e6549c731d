/*
 * Drives the typed and non-generic repositories through writes, partial updates, reads, tracking,
 * transactions run by the repository or the unit of work, the BulkInsertTable refusal and the
 * other database. Writes happen in their own scopes and are then checked with Fixture.Titles,
 * which reads in a separate scope, so an assertion sees only what reached the database.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PrileVan.Core.Exceptions;
using PrileVan.EntityFrameworkCore.Repositories;
using PrileVan.EntityFrameworkCore.UnitOfWorks;

namespace PrileVan.EntityFrameworkCore.Tests;

[Collection("Database")]
public class RepositoryTests : DatabaseTest
{
    public RepositoryTests(DatabaseFixture fixture) : base(fixture)
    {
    }

    private static IRepository<Book, int> Books(IServiceScope scope) => Get<IRepository<Book, int>>(scope);

    [Fact]
    public async Task TypedWrites_ChangeRowsInTheDatabase()
    {
        using (var scope = Scope())
        {
            var books = Books(scope);
            Assert.True(books.Insert(new Book { Title = "A" }));
            Assert.True(await books.InsertAsync(new Book { Title = "B" }));
            Assert.True(books.InsertBulk(new[] { new Book { Title = "C" }, new Book { Title = "D" } }));
            Assert.True(await books.InsertBulkAsync(new[] { new Book { Title = "E" }, new Book { Title = "F" } }));
        }
        // Every insert form returned true and committed on its own, without any Commit call, since
        // the separate read already finds all six in id order.
        Assert.Equal("A,B,C,D,E,F", Fixture.Titles());

        using (var scope = Scope())
        {
            var books = Books(scope);
            // These are loaded tracked, so the loop edits the instances in place; the update forms
            // then save one, one, two (Skip(2).Take(2)) and the last two (Skip(4)).
            var all = books.Entities.OrderBy(b => b.Id).ToList();
            foreach (var book in all)
            {
                book.Title += "2";
            }
            Assert.True(books.Update(all[0]));
            Assert.True(await books.UpdateAsync(all[1]));
            Assert.True(books.UpdateBulk(all.Skip(2).Take(2)));
            Assert.True(await books.UpdateBulkAsync(all.Skip(4)));
        }
        Assert.Equal("A2,B2,C2,D2,E2,F2", Fixture.Titles());

        using (var scope = Scope())
        {
            var books = Books(scope);
            var all = books.Entities.OrderBy(b => b.Id).ToList();
            // Entity, key and predicate forms all delete; C2 goes by predicate, so after five
            // deletes only F2 remains.
            Assert.True(books.Delete(all[0]));
            Assert.True(books.Delete(all[1].Id));
            Assert.True(books.Delete(b => b.Title == "C2"));
            Assert.True(await books.DeleteAsync(all[3]));
            Assert.True(await books.DeleteAsync(all[4].Id));
            // A key with no row gives false, not an exception, in both forms.
            Assert.False(books.Delete(-1));
            Assert.False(await books.DeleteAsync(-1));
        }
        Assert.Equal("F2", Fixture.Titles());
        using (var scope = Scope())
        {
            Assert.True(await Books(scope).DeleteAsync(b => b.Title == "F2"));
        }
        Assert.Equal("", Fixture.Titles());
    }

    [Fact]
    public async Task PartialUpdate_WritesOnlyTheListedColumns()
    {
        // Seed stores one book with Pages 1; each update below passes a new Book carrying only the
        // id, in a scope of its own.
        Seed("Old");
        int id;
        using (var scope = Scope())
        {
            id = Books(scope).First(b => b.Title == "Old").Id;
        }
        using (var scope = Scope())
        {
            // Only Title is written and Pages 99 is dropped; the call returns 1 for the single
            // row.
            Assert.Equal(1, Books(scope).Update(new Book { Id = id, Title = "New", Pages = 99 }, x => x.Title));
        }
        using (var scope = Scope())
        {
            // This time only Pages is written, so the row ends as New with 7 pages.
            Assert.Equal(1, await Books(scope).UpdateAsync(new Book { Id = id, Title = "Ignored", Pages = 7 }, x => x.Pages));
        }
        using (var scope = Scope())
        {
            var book = Books(scope).Get(id);
            Assert.Equal(("New", 7), (book.Title, book.Pages));
        }
    }

    [Fact]
    public async Task TypedReads_ReturnTheMatchingRows()
    {
        // Pages 1, 2 and 3 for A, B and C fix the expectations: Pages > 1 matches two rows and
        // Pages > 2 matches one.
        Seed("A", "B", "C");
        using var scope = Scope();
        var books = Books(scope);
        var b = books.FirstOrDefault(x => x.Title == "B");
        Assert.Equal(3, books.Entities.Count());
        Assert.Equal(2, books.Count(x => x.Pages > 1));
        Assert.Equal(1, await books.CountAsync(x => x.Pages > 2));
        Assert.True(books.Exist(x => x.Title == "A"));
        Assert.False(await books.ExistAsync(x => x.Title == "Z"));
        Assert.Equal("B", books.Get(b.Id).Title);
        Assert.Equal("B", (await books.GetAsync(b.Id)).Title);
        Assert.Equal("C", books.First(x => x.Pages == 3).Title);
        Assert.Equal("A", (await books.FirstAsync(x => x.Pages == 1)).Title);
        Assert.Null(await books.FirstOrDefaultAsync(x => x.Title == "Z"));
        Assert.Equal(new[] { "B", "C" }, books.GetList(x => x.Pages > 1).Select(x => x.Title).Order());
        Assert.Equal(new[] { "A" }, (await books.GetListAsync(x => x.Pages < 2)).Select(x => x.Title));
        var context = books.DbContext;
        // The same row read untracked is Detached in this context, while the tracked read attaches
        // it as Unchanged.
        Assert.Equal(EntityState.Detached, context.Entry(books.AsNoTracking().Single(x => x.Title == "C")).State);
        Assert.Equal(EntityState.Unchanged, context.Entry(books.AsTracking().Single(x => x.Title == "C")).State);
    }

    [Fact]
    public async Task RepositoryTransactions_CommitAllChangesTogether()
    {
        using (var scope = Scope())
        {
            var books = Books(scope);
            books.RunInTransaction(() =>
            {
                books.Insert(new Book { Title = "A" });
                books.Insert(new Book { Title = "B" });
            });
        }
        using (var scope = Scope())
        {
            var books = Books(scope);
            await books.RunInTransactionAsync(() => books.InsertBulkAsync(new[] { new Book { Title = "C" } }));
        }
        // Both the sync and async repository transactions committed, so A, B and C are visible
        // from another scope.
        Assert.Equal("A,B,C", Fixture.Titles());
    }

    [Fact]
    public async Task RepositoryTransactions_LeaveNoRowWhenTheActionThrows_AndRefuseAnAsyncAction()
    {
        using (var scope = Scope())
        {
            var books = Books(scope);
            // The action's exception propagates unchanged, and the insert of A made inside it does
            // not survive.
            Assert.Throws<InvalidOperationException>(() => books.RunInTransaction(() =>
            {
                books.Insert(new Book { Title = "A" });
                throw new InvalidOperationException();
            }));
        }
        using (var scope = Scope())
        {
            var books = Books(scope);
            await Assert.ThrowsAsync<InvalidOperationException>(() => books.RunInTransactionAsync(async () =>
            {
                await books.InsertAsync(new Book { Title = "B" });
                throw new InvalidOperationException();
            }));
        }
        using (var scope = Scope())
        {
            var books = Books(scope);
            // An async lambda given to the synchronous form becomes an async void Action; this
            // call throws PrileVanException and C never lands.
            Assert.Throws<PrileVanException>(() => books.RunInTransaction(async () => await books.InsertAsync(new Book { Title = "C" })));
        }
        Assert.Equal("", Fixture.Titles());
    }

    [Fact]
    public async Task UnitOfWork_StagedWritesLandOnlyOnCommit()
    {
        using (var scope = Scope())
        {
            var unitOfWork = Get<IEfCoreUnitOfWork>(scope);
            var books = Books(scope);
            // After Begin, autoCommit: false only stages writes: another scope sees nothing until
            // Commit returns 2 for the two saved rows.
            unitOfWork.Begin();
            Assert.True(books.Insert(new Book { Title = "A" }, autoCommit: false));
            Assert.True(books.Insert(new Book { Title = "B" }, autoCommit: false));
            Assert.Equal("", Fixture.Titles());
            Assert.Equal(2, unitOfWork.Commit());
        }
        Assert.Equal("A,B", Fixture.Titles());

        using (var scope = Scope())
        {
            var unitOfWork = Get<IEfCoreUnitOfWork>(scope);
            unitOfWork.Begin();
            Books(scope).Insert(new Book { Title = "Staged" }, autoCommit: false);
            // Rollback discards the staged book, which is absent from the final list.
            unitOfWork.Rollback();
        }
        using (var scope = Scope())
        {
            var unitOfWork = Get<IEfCoreUnitOfWork>(scope);
            var books = Books(scope);
            // Each transaction helper saves the book staged inside it, and the async one returns
            // 1; E, staged outside any helper, still appears in the final list although this
            // Commit reports 0.
            unitOfWork.RunInTransaction(() => books.Insert(new Book { Title = "C" }, autoCommit: false));
            Assert.Equal(1, await unitOfWork.RunInTransactionAsync(() => books.InsertAsync(new Book { Title = "D" }, autoCommit: false)));
            Assert.True(books.Insert(new Book { Title = "E" }, autoCommit: false));
            Assert.Equal(0, unitOfWork.Commit());
        }
        using (var scope = Scope())
        {
            var unitOfWork = Get<IEfCoreUnitOfWork>(scope);
            // Setting IsTran by hand instead of calling Begin also lets autoCommit: false stage F,
            // and CommitAsync reports 1.
            unitOfWork.IsTran = true;
            Assert.True(Books(scope).Insert(new Book { Title = "F" }, autoCommit: false));
            Assert.Equal(1, await unitOfWork.CommitAsync());
        }
        Assert.Equal("A,B,C,D,E,F", Fixture.Titles());
    }

    [Fact]
    public void BulkInsertTable_IsRefusedOnMySql()
    {
        using var scope = Scope();
        // The call throws NotImplementedException and the book is not written.
        Assert.Throws<NotImplementedException>(() => Get<IRepository>(scope).BulkInsertTable("Book", new[] { new Book { Title = "A" } }));
        Assert.Equal("", Fixture.Titles());
    }

    [Fact]
    public void OtherRepository_WritesToTheOtherDatabase()
    {
        using (var scope = Scope())
        {
            // The Other repositories use prilevan_test_other: one row there, none in the main
            // database.
            Assert.True(Get<IOtherRepository<Book, int>>(scope).Insert(new Book { Title = "Other" }));
            Assert.Equal(1, Get<IOtherRepository>(scope).ExecuteSqlScalar<int>("SELECT COUNT(*) FROM Book"));
        }
        Assert.Equal("", Fixture.Titles());
        Assert.Equal("Other", Fixture.Titles(other: true));
    }
}
