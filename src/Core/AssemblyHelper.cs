using System.Reflection;

namespace PrileVan.Core
{
    /// <summary>
    /// 程序集帮助类
    /// </summary>
    public static class AssemblyHelper
    {
        /// <summary>
        /// Classes of the app's assemblies whose name starts with prefix that implement interfaceType;
        /// an open generic interface matches any of its closed forms. The assemblies are loaded from
        /// the app's folder, so those that nothing has touched yet are searched too.
        /// </summary>
        public static IEnumerable<Type> GetImplInterfaceTypes(string prefix, Type interfaceType)
        {
            return Directory.GetFiles(AppContext.BaseDirectory, prefix + "*.dll")
                .Select(file => Assembly.Load(AssemblyName.GetAssemblyName(file)))
                .SelectMany(assembly => assembly.GetTypes())
                .Where(t => t.IsClass && t.GetInterfaces().Any(i => i == interfaceType || (i.IsGenericType && i.GetGenericTypeDefinition() == interfaceType)));
        }
    }
}
