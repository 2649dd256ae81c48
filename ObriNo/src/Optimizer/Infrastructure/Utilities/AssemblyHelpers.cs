using System.Reflection;

namespace Optimizer.Infrastructure.Utilities
{
    /// <summary>
    /// The company and product names of the solution (SolutionInfo), which name the program's folders and keys.
    /// </summary>
    public static class AssemblyHelpers
    {
        public static string GetAssemblyCompanyName()
        {
            return typeof(AssemblyHelpers).Assembly.GetCustomAttribute<AssemblyCompanyAttribute>().Company;
        }

        public static string GetAssemblyProductName()
        {
            return typeof(AssemblyHelpers).Assembly.GetCustomAttribute<AssemblyProductAttribute>().Product;
        }
    }
}
