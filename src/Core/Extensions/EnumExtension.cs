/*
 * Reads an enum value's [Description] text by finding the field named like the value; values with
 * no such field, such as combined flags, fall back to ToString.
 */
using System.ComponentModel;
using System.Reflection;

namespace PrileVan.Core.Extensions
{
    /// <summary>
    /// 枚举扩展
    /// </summary>
    public static class EnumExtension
    {
        /// <summary>
        /// 枚举成员的 [Description] 文本，没有时为成员名
        /// </summary>
        public static string ToDescription(this Enum value)
        {
            var name = value.ToString();
            return value.GetType().GetField(name)?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
        }
    }
}
