namespace PrileVan.Core.Entity
{
    /// <summary>
    /// 实体标记，实现它的类由实体扫描映射为表
    /// </summary>
    public interface IEntity
    {
    }

    /// <summary>
    /// 带主键类型的实体标记，仓储按它的主键类型查找和删除
    /// </summary>
    /// <typeparam name="TKey">主键类型</typeparam>
    public interface IEntity<TKey>
    {
    }
}
