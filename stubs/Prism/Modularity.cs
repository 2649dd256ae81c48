// Stand-in for Prism 6's module contracts (Prism.Modularity) and Prism.Mef's ModuleExportAttribute (Prism is not served).
using System;
using System.ComponentModel.Composition;

namespace Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    public enum InitializationMode
    {
        WhenAvailable,
        OnDemand
    }

    /// <summary>Names a module (by its module name) that must be initialised before the module it marks.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(string moduleName)
        {
            ModuleName = moduleName;
        }

        public string ModuleName { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }
    }
}

namespace Prism.Mef.Modularity
{
    using Prism.Modularity;

    /// <summary>Exports a module class as IModule; its module name is its type name.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ModuleExportAttribute : ExportAttribute
    {
        public ModuleExportAttribute(Type moduleType) : base(typeof(IModule))
        {
            ModuleType = moduleType;
            ModuleName = moduleType.Name;
        }

        public Type ModuleType { get; }

        public string ModuleName { get; }

        public InitializationMode InitializationMode { get; set; }
    }
}
