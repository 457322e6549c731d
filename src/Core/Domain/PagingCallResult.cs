/*
 * Holds what GetPaging returns: a status code, a success flag and a message, plus PagingData
 * carrying the page's rows, the summary rows and the total row count as untyped DataTables.
 */
using System.Data;

namespace PrileVan.Core.Domain
{
    /// <summary>
    /// 分页结果
    /// </summary>
    public class PagingCallResult
    {
        public EnumStateCode Code { get; set; }

        public PagingData? Data { get; set; }

        public string? Message { get; set; }

        public bool Success { get; set; }
    }

    /// <summary>
    /// 分页数据：当页数据、汇总行和总条数
    /// </summary>
    public class PagingData
    {
        public DataTable? pageData { get; set; }

        public DataTable? totalData { get; set; }

        public int totalRow { get; set; }
    }
}
