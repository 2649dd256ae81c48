// Stand-in for Prism 6's module manager (Prism.Modularity and Prism.Mef.Modularity; Prism is not served): finds the
// [ModuleExport] parts in a MEF container and initialises them, every module after the modules its
// [ModuleDependency] attributes name: WhenAvailable modules at Run, OnDemand modules when a module being initialised
// depends on them.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;

namespace Prism.Modularity
{
    public class ModularityException : Exception
    {
        public ModularityException(string moduleName, string message, Exception innerException = null)
            : base(message, innerException)
        {
            ModuleName = moduleName;
        }

        public string ModuleName { get; }
    }
}

namespace Prism.Mef.Modularity
{
    using System.Reflection;
    using Prism.Modularity;

    public class MefModuleManager
    {
        private readonly Dictionary<string, ModuleEntry> modules = new Dictionary<string, ModuleEntry>();

        /// <summary>Reads the module exports of the container and checks that every dependency names an exported module.</summary>
        public MefModuleManager(ExportProvider container)
        {
            foreach (var export in container.GetExports<IModule, IDictionary<string, object>>())
            {
                var entry = new ModuleEntry
                {
                    Name = (string)export.Metadata["ModuleName"],
                    Mode = (InitializationMode)export.Metadata["InitializationMode"],
                    Export = export
                };
                entry.Dependencies = ((Type)export.Metadata["ModuleType"]).GetCustomAttributes<ModuleDependencyAttribute>()
                    .Select(d => d.ModuleName).ToList();
                if (modules.ContainsKey(entry.Name))
                {
                    throw new ModularityException(entry.Name, "Module '" + entry.Name + "' is exported more than once.");
                }

                modules.Add(entry.Name, entry);
            }

            foreach (var entry in modules.Values)
            {
                var missing = entry.Dependencies.FirstOrDefault(d => !modules.ContainsKey(d));
                if (missing != null)
                {
                    throw new ModularityException(entry.Name,
                        "Module '" + entry.Name + "' depends on module '" + missing + "', which no part exports.");
                }
            }
        }

        public void Run()
        {
            foreach (var entry in modules.Values.Where(m => m.Mode == InitializationMode.WhenAvailable).ToList())
            {
                Load(entry, new Stack<string>());
            }
        }

        private void Load(ModuleEntry entry, Stack<string> loading)
        {
            if (entry.Initialized)
            {
                return;
            }

            if (loading.Contains(entry.Name))
            {
                throw new ModularityException(entry.Name,
                    "Modules depend on each other in a cycle: " + string.Join(" -> ", loading.Reverse().Concat(new[] { entry.Name })) + ".");
            }

            loading.Push(entry.Name);
            foreach (var dependency in entry.Dependencies)
            {
                Load(modules[dependency], loading);
            }

            loading.Pop();
            try
            {
                entry.Export.Value.Initialize();
            }
            catch (Exception e)
            {
                throw new ModularityException(entry.Name, "Module '" + entry.Name + "' failed to initialise: " + e.Message, e);
            }

            entry.Initialized = true;
        }

        private class ModuleEntry
        {
            public string Name;
            public InitializationMode Mode;
            public List<string> Dependencies;
            public Lazy<IModule, IDictionary<string, object>> Export;
            public bool Initialized;
        }
    }
}
