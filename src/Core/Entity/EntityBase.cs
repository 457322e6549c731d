namespace PrileVan.Core.Entity
{
    /// <summary>
    /// 实体基类，本身不映射为表
    /// </summary>
    public abstract class EntityBase : IEntity
    {
    }

    /// <summary>
    /// 带主键类型的实体基类，本身不映射为表
    /// </summary>
    /// <typeparam name="TKey">主键类型</typeparam>
    public abstract class EntityBase<TKey> : IEntity<TKey>
    {
    }
}
