/*
 * Book reaches IEntity<int> through EntityBase<int> and Tag uses the non-generic EntityBase, so
 * the scan maps both; Draft implements IEntity<int> directly, but [NotMapped] keeps it out of the
 * created tables.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using PrileVan.Core.Entity;
using PrileVan.EntityFrameworkCore.DbContexts;

namespace PrileVan.EntityFrameworkCore.Tests;

public class Book : EntityBase<int>
{
    public int Id { get; set; }

    public string Title { get; set; } = "";

    public int Pages { get; set; }

    public string? Note { get; set; }
}

public class Tag : EntityBase
{
    public int Id { get; set; }

    public string Name { get; set; } = "";
}

[NotMapped]
public class Draft : IEntity<int>
{
    public int Id { get; set; }
}

/// <summary>
/// A caller's own context: it has no DbSet, the base class's entity scan makes its model.
/// </summary>
public class OwnDbContext : EfCoreDbContextBase
{
    public const string DatabaseName = "prilevan_test_own";

    /// <summary>
    /// The context picks its own database here, which is why ModelTests can register it with no
    /// options.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        optionsBuilder.UseMySql(DatabaseFixture.ConnectionString(DatabaseName), DatabaseFixture.ServerVersion);
    }
}
