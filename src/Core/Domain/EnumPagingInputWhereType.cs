/*
 * Chooses which query a PagingInput condition joins: page, count or summary.
 */
namespace PrileVan.Core.Domain
{
    /// <summary>
    /// 分页条件的用途：当页数据、条数统计或汇总
    /// </summary>
    public enum EnumPagingInputWhereType
    {
        Normal,
        CountWhere,
        SummaryWhere
    }
}
