/*
 * Checks what registration and the entity scan produce: repositories share their database's unit
 * of work within a scope, both databases hold exactly Book and Tag, and a context derived from
 * EfCoreDbContextBase maps and saves the scanned entities.
 */
using System.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PrileVan.EntityFrameworkCore.DbContexts;
using PrileVan.EntityFrameworkCore.Repositories;
using PrileVan.EntityFrameworkCore.UnitOfWorks;

namespace PrileVan.EntityFrameworkCore.Tests;

[Collection("Database")]
public class ModelTests : DatabaseTest
{
    public ModelTests(DatabaseFixture fixture) : base(fixture)
    {
    }

    [Fact]
    public void Registration_GivesOneUnitOfWorkPerScopeAndDatabase()
    {
        using var scope = Scope();
        var unitOfWork = Get<IEfCoreUnitOfWork>(scope);
        var otherUnitOfWork = Get<IEfCoreOtherUnitOfWork>(scope);
        // The non-generic and typed repositories of one database must hand back the very instance
        // resolved above, so they work through the same context.
        Assert.Same(unitOfWork, Get<IRepository>(scope).UnitOfWork);
        Assert.Same(unitOfWork, Get<IRepository<Book, int>>(scope).UnitOfWork);
        Assert.Same(otherUnitOfWork, Get<IOtherRepository>(scope).UnitOfWork);
        Assert.Same(otherUnitOfWork, Get<IOtherRepository<Book, int>>(scope).UnitOfWork);
        Assert.IsType<EfCoreDbContext>(unitOfWork.EfCoreDbContext);
        Assert.IsType<EfCoreOtherDbContext>(otherUnitOfWork.EfCoreDbContext);

        using var secondScope = Scope();
        // A second scope yields a different instance, so the unit of work lives per scope.
        Assert.NotSame(unitOfWork, Get<IEfCoreUnitOfWork>(secondScope));
    }

    [Fact]
    public void EnsureCreated_MakesATableForEachScannedEntityButNotForBasesOrNotMapped()
    {
        using var scope = Scope();
        foreach (var database in new[] { DatabaseFixture.MainDatabase, DatabaseFixture.OtherDatabase })
        {
            var tables = Get<IRepository>(scope).SqlQuery("SELECT table_name FROM information_schema.tables WHERE table_schema = @db", new { db = database });
            // information_schema spans all schemas, so the main repository can list the other
            // database too; the sorted names must be exactly Book and Tag.
            Assert.Equal(new[] { "Book", "Tag" }, tables.AsEnumerable().Select(r => (string)r[0]).Order());
        }
    }

    [Fact]
    public void OwnContext_DerivedFromTheBase_MapsTheScannedEntitiesAndSavesOne()
    {
        var services = new ServiceCollection();
        services.AddDbContext<OwnDbContext>();
        using var provider = services.BuildServiceProvider();
        using (var scope = provider.CreateScope())
        {
            var context = Get<OwnDbContext>(scope);
            // This database is outside the fixture's Clear, so it is dropped and recreated to
            // start empty.
            context.Database.EnsureDeleted();
            context.Database.EnsureCreated();
            context.Add(new Book { Title = "Own", Pages = 3 });
            context.Add(new Tag { Name = "tag" });
            context.SaveChanges();
        }
        // A fresh scope has a fresh context, so Single() reads the saved rows from the database
        // and proves exactly one of each was written.
        using (var scope = provider.CreateScope())
        {
            var context = Get<OwnDbContext>(scope);
            Assert.Equal("Own", context.Set<Book>().Single().Title);
            Assert.Equal("tag", context.Set<Tag>().Single().Name);
        }
    }
}
