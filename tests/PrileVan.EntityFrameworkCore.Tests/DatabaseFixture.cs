using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PrileVan.EntityFrameworkCore.DbContexts;
using PrileVan.EntityFrameworkCore.Extensions;
using PrileVan.EntityFrameworkCore.Repositories;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrileVan.EntityFrameworkCore.Tests;

/// <summary>
/// Joins the library as a caller does: both contexts on MariaDB, AddEFCoreRespository, tables made
/// by EnsureCreated. The server comes from scripts/mariadb.sh and the PRILEVAN_DB_* settings.
/// </summary>
public class DatabaseFixture
{
    public const string MainDatabase = "prilevan_test";
    public const string OtherDatabase = "prilevan_test_other";

    public static readonly ServerVersion ServerVersion = ServerVersion.AutoDetect(ConnectionString(""));

    public static string ConnectionString(string database) =>
        $"Server={Setting("HOST", "127.0.0.1")};Port={Setting("PORT", "3307")};User={Setting("USER", "prilevan")};" +
        $"Password={Setting("PASSWORD", "prilevan")};Database={database}";

    private static string Setting(string name, string fallback) =>
        Environment.GetEnvironmentVariable("PRILEVAN_DB_" + name) ?? fallback;

    public ServiceProvider Services { get; }

    public DatabaseFixture()
    {
        var services = new ServiceCollection();
        services.AddDbContext<EfCoreDbContext>(o => o.UseMySql(ConnectionString(MainDatabase), ServerVersion));
        services.AddDbContext<EfCoreOtherDbContext>(o => o.UseMySql(ConnectionString(OtherDatabase), ServerVersion));
        services.AddEFCoreRespository();
        Services = services.BuildServiceProvider();

        using var scope = Services.CreateScope();
        foreach (var context in new DbContext[] { scope.ServiceProvider.GetRequiredService<EfCoreDbContext>(), scope.ServiceProvider.GetRequiredService<EfCoreOtherDbContext>() })
        {
            context.Database.EnsureDeleted();
            context.Database.EnsureCreated();
        }
    }

    /// <summary>
    /// Empties the tables of both databases, so each test starts from none.
    /// </summary>
    public void Clear()
    {
        using var scope = Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<IRepository>().SqlExecute("DELETE FROM Book; DELETE FROM Tag");
        scope.ServiceProvider.GetRequiredService<IOtherRepository>().SqlExecute("DELETE FROM Book; DELETE FROM Tag");
    }

    /// <summary>
    /// The titles of the books in the main (or other) database, by id, read in a scope of their own.
    /// </summary>
    public string Titles(bool other = false)
    {
        using var scope = Services.CreateScope();
        IRepositoryBase<Book, int> repository = other
            ? scope.ServiceProvider.GetRequiredService<IOtherRepository<Book, int>>()
            : scope.ServiceProvider.GetRequiredService<IRepository<Book, int>>();
        return string.Join(",", repository.AsNoTracking().OrderBy(b => b.Id).Select(b => b.Title));
    }
}

[CollectionDefinition("Database")]
public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
{
}
