/*
 * Registers the repository and unit-of-work services in dependency injection as two parallel sets,
 * one for the main context and one for the "Other" context. All are scoped, so services resolved
 * within one request scope share the same instances.
 */
using PrileVan.Core.Entity;
using PrileVan.EntityFrameworkCore.Repositories;
using PrileVan.EntityFrameworkCore.UnitOfWorks;
using Microsoft.Extensions.DependencyInjection;

namespace PrileVan.EntityFrameworkCore.Extensions
{
    /// <summary>
    /// 配置扩展
    /// </summary>
    public static class ServiceCollectionExtension
    {
        /// <summary>
        /// 注入仓储
        /// </summary>
        /// <param name="services"></param>
        public static void AddEFCoreRespository(this IServiceCollection services)
        {
            services.AddScoped<IEfCoreUnitOfWork, EfCoreUnitOfWork>();
            services.AddScoped<IRepository, Repository>();
            // This open-generic registration resolves IRepository for any entity and key pair,
            // such as IRepository<User, int>, without registering each one.
            services.AddScoped(typeof(IRepository<,>), typeof(Repository<,>));

            services.AddScoped<IEfCoreOtherUnitOfWork, EfCoreOtherUnitOfWork>();
            services.AddScoped<IOtherRepository, OtherRepository>();
            services.AddScoped(typeof(IOtherRepository<,>), typeof(OtherRepository<,>));

        }
    }
}
