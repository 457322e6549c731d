namespace PrileVan.Core.Domain
{
    /// <summary>
    /// 分页参数
    /// </summary>
    public class PagingInput
    {
        private readonly List<(EnumPagingInputWhereType Type, string Condition, Dictionary<string, object>? Params)> wheres = new();

        /// <summary>
        /// 查询字段，如 "Id, Title"
        /// </summary>
        public string PagingFields { get; set; } = "*";

        /// <summary>
        /// 表（可带连接），如 "Book"
        /// </summary>
        public string Tables { get; set; } = "";

        /// <summary>
        /// 统计条数用的表，为空时用 Tables 和普通条件
        /// </summary>
        public string? CountTables { get; set; }

        /// <summary>
        /// 排序，如 "ORDER BY Title"，为空时按 id 排序
        /// </summary>
        public string? Sort { get; set; }

        public bool IsPaging { get; set; }

        /// <summary>
        /// 页码，从0开始
        /// </summary>
        public int PageIndex { get; set; }

        public int PageSize { get; set; }

        /// <summary>
        /// 汇总字段，如 "SUM(Pages) AS Pages"，为空时不汇总
        /// </summary>
        public string? SummaryFields { get; set; }

        /// <summary>
        /// 汇总用的表，为空时用 Tables
        /// </summary>
        public string? SummaryTables { get; set; }

        /// <summary>
        /// 添加条件，如 AddWhere("Pages > @pages", new() { { "pages", 10 } })
        /// </summary>
        public void AddWhere(string condition, Dictionary<string, object>? parameters = null, EnumPagingInputWhereType type = EnumPagingInputWhereType.Normal)
        {
            wheres.Add((type, condition, parameters));
        }

        /// <summary>
        /// 该类条件接在 WHERE 1=1 之后的文本，每个条件为 " AND 条件"，没有时为空
        /// </summary>
        public string GetWhere(EnumPagingInputWhereType type)
        {
            return string.Concat(wheres.Where(w => w.Type == type).Select(w => " AND " + w.Condition));
        }

        /// <summary>
        /// 这些类条件的参数
        /// </summary>
        public Dictionary<string, object> GetWhereParams(params EnumPagingInputWhereType[] types)
        {
            var result = new Dictionary<string, object>();
            foreach (var where in wheres.Where(w => types.Contains(w.Type) && w.Params != null))
            {
                foreach (var param in where.Params!)
                {
                    result[param.Key] = param.Value;
                }
            }
            return result;
        }
    }
}
