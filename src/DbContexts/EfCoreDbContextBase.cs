using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using PrileVan.Core;
using PrileVan.Core.Entity;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace PrileVan.EntityFrameworkCore.DbContexts;

/// <summary>
/// Base context whose model is built from entity types found by reflection rather than from DbSet
/// properties, so deriving contexts need not declare each table.
/// </summary>
public class EfCoreDbContextBase : DbContext
{

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Types implementing either IEntity or IEntity<> in assemblies matched by the "PrileVan."
        // prefix are collected; a type implementing both can appear twice in this list.
        var entityTypes = AssemblyHelper.GetImplInterfaceTypes("PrileVan.", typeof(IEntity))
            .Concat(AssemblyHelper.GetImplInterfaceTypes("PrileVan.", typeof(IEntity<>)))
            .Where(t => t != typeof(EntityBase) && t != typeof(EntityBase<>) && t.GetCustomAttribute<NotMappedAttribute>() == null)
            .ToList();

        // Each type is added to the model directly; a type with [NotMapped] or one of the two base
        // types is skipped because it has no table of its own.
        foreach (var entityType in entityTypes)
        {
            modelBuilder.Model.AddEntityType(entityType);
        }

        // Runs after registration so that conventions and any configuration in derived contexts
        // apply to the types added above.
        base.OnModelCreating(modelBuilder);
    }

}
