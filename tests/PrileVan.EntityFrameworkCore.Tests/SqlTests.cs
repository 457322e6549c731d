using System.Data;
using PrileVan.EntityFrameworkCore.Repositories;

namespace PrileVan.EntityFrameworkCore.Tests;

[Collection("Database")]
public class SqlTests : DatabaseTest
{
    public SqlTests(DatabaseFixture fixture) : base(fixture)
    {
        Seed("A", "B", "C", "D", "E");
    }

    [Fact]
    public void SqlReads_MatchColumnsToPropertiesWithoutRegardToCase()
    {
        using var scope = Scope();
        var repository = Get<IRepository>(scope);

        var books = repository.SqlQuery<Book>("SELECT id, TITLE, pages FROM Book WHERE pages > @pages ORDER BY id", new { pages = 3 });
        Assert.Equal(new[] { ("D", 4), ("E", 5) }, books.Select(b => (b.Title, b.Pages)));

        var table = repository.SqlQuery("SELECT Title FROM Book WHERE Pages = @pages", 30, new { pages = 2 });
        Assert.Equal("B", table.Rows.Cast<DataRow>().Single()["Title"]);

        var rows = repository.SqlQueryAnonymousType("SELECT title, pages FROM Book WHERE pages < @pages ORDER BY id", new { Title = "", Pages = 0 }, new { pages = 3 });
        Assert.Equal(new[] { new { Title = "A", Pages = 1 }, new { Title = "B", Pages = 2 } }, rows);

        Assert.Equal("C", repository.SqlFirstOrDefaultAnonymousType("SELECT title FROM Book WHERE pages = @pages", new { Title = "" }, new { pages = 3 })?.Title);
        Assert.Null(repository.SqlFirstOrDefaultAnonymousType("SELECT title FROM Book WHERE pages = @pages", new { Title = "" }, new { pages = 9 }));
    }

    [Fact]
    public void SqlCommands_ReturnCountsAndValuesFromTheDatabase()
    {
        using var scope = Scope();
        var repository = Get<IRepository>(scope);

        Assert.Equal(1, repository.ExecuteSqlRaw("UPDATE Book SET Note = @note WHERE Title = @title", new { note = "n", title = "A" }));
        Assert.Equal(1, repository.ExecuteSqlRaw("UPDATE Book SET Note = @note, Title = @newTitle WHERE Title = @title", new { note = (string?)null, newTitle = "A2", title = "A" }));
        Assert.Equal(5, repository.ExecuteSqlScalar<int>("SELECT COUNT(*) FROM Book WHERE Note IS NULL"));
        Assert.Null(repository.ExecuteSqlScalar<string>("SELECT Note FROM Book WHERE Title = @title", new { title = "A2" }));
        Assert.Equal(0, repository.ExecuteSqlScalar<int>("SELECT Pages FROM Book WHERE Title = @title", new { title = "none" }));
        Assert.Equal(2, repository.SqlExecute("DELETE FROM Book WHERE Pages > @pages", new { pages = 3 }));
        Assert.Equal("A2,B,C", Fixture.Titles());
    }
}
