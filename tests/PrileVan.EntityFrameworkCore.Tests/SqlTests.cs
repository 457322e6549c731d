/*
 * Runs raw SQL through the non-generic repository against five seeded books. It covers typed,
 * DataTable and anonymous-type queries, scalar and non-query commands, dictionary parameters, and
 * GetPaging, whose page, count and summary queries take separate condition sets.
 */
using System.Data;
using PrileVan.Core.Domain;
using PrileVan.EntityFrameworkCore.Repositories;

namespace PrileVan.EntityFrameworkCore.Tests;

[Collection("Database")]
public class SqlTests : DatabaseTest
{
    public SqlTests(DatabaseFixture fixture) : base(fixture)
    {
        // Every test starts from A to E with Pages 1 to 5.
        Seed("A", "B", "C", "D", "E");
    }

    [Fact]
    public void SqlReads_MatchColumnsToPropertiesWithoutRegardToCase()
    {
        using var scope = Scope();
        var repository = Get<IRepository>(scope);

        // Lower- and upper-case column names still fill the properties; pages > 3 keeps D (4) and
        // E (5).
        var books = repository.SqlQuery<Book>("SELECT id, TITLE, pages FROM Book WHERE pages > @pages ORDER BY id", new { pages = 3 });
        Assert.Equal(new[] { ("D", 4), ("E", 5) }, books.Select(b => (b.Title, b.Pages)));

        var table = repository.SqlQuery("SELECT Title FROM Book WHERE Pages = @pages", 30, new { pages = 2 });
        Assert.Equal("B", table.Rows.Cast<DataRow>().Single()["Title"]);

        // The second argument only gives the row shape; anonymous types compare by value, hence
        // the equality with A/1 and B/2.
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
        // A null parameter writes NULL, so all five notes are null again for the counts below.
        Assert.Equal(1, repository.ExecuteSqlRaw("UPDATE Book SET Note = @note, Title = @newTitle WHERE Title = @title", new { note = (string?)null, newTitle = "A2", title = "A" }));
        Assert.Equal(5, repository.ExecuteSqlScalar<int>("SELECT COUNT(*) FROM Book WHERE Note IS NULL"));
        Assert.Equal(5, repository.ExecuteSqlScalar<int?>("SELECT COUNT(*) FROM Book WHERE Note IS NULL"));
        // A NULL column gives null for string, and a query with no row gives 0 for int.
        Assert.Null(repository.ExecuteSqlScalar<string>("SELECT Note FROM Book WHERE Title = @title", new { title = "A2" }));
        Assert.Equal(0, repository.ExecuteSqlScalar<int>("SELECT Pages FROM Book WHERE Title = @title", new { title = "none" }));
        // Affected rows are returned: D and E exceed 3 pages, leaving A2, B and C.
        Assert.Equal(2, repository.SqlExecute("DELETE FROM Book WHERE Pages > @pages", new { pages = 3 }));
        Assert.Equal("A2,B,C", Fixture.Titles());
    }

    [Fact]
    public void SqlQuery_TakesDictionaryParameters()
    {
        using var scope = Scope();
        var table = Get<IRepository>(scope).SqlQuery("SELECT Title FROM Book WHERE Title = @t", new Dictionary<string, object> { { "t", "C" } });
        Assert.Equal("C", table.Rows.Cast<DataRow>().Single()["Title"]);
    }

    [Fact]
    public void GetPaging_ReturnsOnePageTheTotalAndTheSummary()
    {
        using var scope = Scope();
        var repository = Get<IRepository>(scope);
        // PageIndex counts from 0, so page 1 of size 2 holds rows three and four; Pages > 1 keeps
        // B to E, so the total is 4 and the page, in id order, is D and E.
        var input = new PagingInput { Tables = "Book", PagingFields = "Id, Title", IsPaging = true, PageIndex = 1, PageSize = 2, SummaryFields = "SUM(Pages) AS Pages" };
        input.AddWhere("Pages > @min", new() { { "min", 1 } });
        // The summary sees only SummaryWhere: Pages < 5 sums A to D, 1+2+3+4 = 10, whereas adding
        // Pages > 1 as well would give 9.
        input.AddWhere("Pages < @max", new() { { "max", 5 } }, EnumPagingInputWhereType.SummaryWhere);

        var result = repository.GetPaging(input);
        Assert.True(result.Success);
        Assert.Equal(new[] { "D", "E" }, result.Data!.pageData!.AsEnumerable().Select(r => (string)r["Title"]));
        Assert.Equal(4, result.Data.totalRow);
        Assert.Equal(10, Convert.ToInt32(result.Data.totalData!.Rows[0]["Pages"]));

        input.CountTables = "Book";
        // With CountTables set and Pages > 3 as a count condition, the total drops to 2 (D and E).
        input.AddWhere("Pages > @countMin", new() { { "countMin", 3 } }, EnumPagingInputWhereType.CountWhere);
        Assert.Equal(2, repository.GetPaging(input).Data!.totalRow);
    }
}
