/*
 * Status codes carried by paging results and PrileVanException; ToDescription reads their labels.
 */
using System.ComponentModel;

namespace PrileVan.Core.Domain
{
    /// <summary>
    /// 状态码
    /// </summary>
    public enum EnumStateCode
    {
        [Description("成功")]
        Ok,

        [Description("参数错误")]
        ParameterException
    }
}
