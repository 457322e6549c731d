using Microsoft.Extensions.DependencyInjection;
using PrileVan.EntityFrameworkCore.Repositories;

namespace PrileVan.EntityFrameworkCore.Tests;

/// <summary>
/// A test on the shared databases, emptied before each test.
/// </summary>
public abstract class DatabaseTest
{
    protected readonly DatabaseFixture Fixture;

    protected DatabaseTest(DatabaseFixture fixture)
    {
        Fixture = fixture;
        fixture.Clear();
    }

    protected IServiceScope Scope() => Fixture.Services.CreateScope();

    protected static T Get<T>(IServiceScope scope) where T : notnull => scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// Books with these titles in the main database, with 1, 2, 3… pages.
    /// </summary>
    protected void Seed(params string[] titles)
    {
        using var scope = Scope();
        Get<IRepository<Book, int>>(scope).InsertBulk(titles.Select((title, i) => new Book { Title = title, Pages = i + 1 }).ToList());
    }
}
