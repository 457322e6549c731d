using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Reflection;
using PrileVan.Core;
using PrileVan.Core.Entity;

namespace PrileVan.EntityFrameworkCore.Extensions
{
    public static class DbContextExtension
    {
        /// <summary>
        /// Registers every entity type from assemblies matched by the "PrileVan." prefix, so
        /// entities need no DbSet property on the context.
        /// </summary>
        public static void CreateModel(this DbContext context, ModelBuilder modelBuilder)
        {
            //所有符合 typeof(IEntity) 或 typeof(IEntity<>) 的实现类
            var mappingTypes = AssemblyHelper.GetImplInterfaceTypes("PrileVan.", typeof(IEntity)).Concat(AssemblyHelper.GetImplInterfaceTypes("PrileVan.", typeof(IEntity<>)));
            //排除 typeof(EntityBase) 或 typeof(EntityBase<>)
            // The shared base types and anything marked NotMapped are left out of the model.
            mappingTypes = mappingTypes.Where(t => t != typeof(EntityBase) && t != typeof(EntityBase<>))
                .Where(t => t.GetCustomAttribute<NotMappedAttribute>() == null)
                .ToList();


            foreach (var mappingType in mappingTypes)
            {
                modelBuilder.Model.AddEntityType(mappingType);
            }
        }
    }
}
