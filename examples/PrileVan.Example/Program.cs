/*
 * Builds one connection string per database from environment settings with local defaults, and
 * detects the server version once for both registrations. It then works in two DI scopes: the
 * first creates the tables and bulk-inserts one Person per argument, and the second reads every
 * row back untracked in id order.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PrileVan.Core.Entity;
using PrileVan.EntityFrameworkCore.DbContexts;
using PrileVan.EntityFrameworkCore.Extensions;
using PrileVan.EntityFrameworkCore.Repositories;

// A caller's part: both contexts on MariaDB (settings PRILEVAN_DB_*), the repositories, the tables;
// then the names given on the command line are inserted and read back.
string Setting(string name, string fallback) => Environment.GetEnvironmentVariable("PRILEVAN_DB_" + name) ?? fallback;
string ConnectionString(string database) =>
    $"Server={Setting("HOST", "127.0.0.1")};Port={Setting("PORT", "3307")};User={Setting("USER", "prilevan")};" +
    $"Password={Setting("PASSWORD", "prilevan")};Database={database}";
// An empty Database value connects to the server alone, so detection works before either example
// database exists.
var serverVersion = ServerVersion.AutoDetect(ConnectionString(""));

var services = new ServiceCollection();
services.AddDbContext<EfCoreDbContext>(o => o.UseMySql(ConnectionString("prilevan_example"), serverVersion));
services.AddDbContext<EfCoreOtherDbContext>(o => o.UseMySql(ConnectionString("prilevan_example_other"), serverVersion));
services.AddEFCoreRespository();
using var provider = services.BuildServiceProvider();

using (var scope = provider.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<EfCoreDbContext>().Database.EnsureCreated();
    scope.ServiceProvider.GetRequiredService<EfCoreOtherDbContext>().Database.EnsureCreated();
    // Ids stay 0, so the database assigns them; EnsureCreated keeps existing tables, so a second
    // run adds the same names again.
    scope.ServiceProvider.GetRequiredService<IRepository<Person, int>>().InsertBulk(args.Select(name => new Person { Name = name }).ToList());
}
using (var scope = provider.CreateScope())
{
    foreach (var person in scope.ServiceProvider.GetRequiredService<IRepository<Person, int>>().AsNoTracking().OrderBy(p => p.Id))
    {
        Console.WriteLine($"{person.Id}\t{person.Name}");
    }
}

public class Person : EntityBase<int>
{
    public int Id { get; set; }

    public string Name { get; set; } = "";
}
