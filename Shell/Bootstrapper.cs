using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Windows;
using Prism.Mef;

namespace Optimizer
{
    /// <summary>
    /// Composes the program's parts: this assembly, the assemblies of the program folder and those of its Modules
    /// folder (where updates put module parts).
    /// </summary>
    public class Bootstrapper : MefBootstrapper
    {
        protected override void ConfigureAggregateCatalog()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            AggregateCatalog.Catalogs.Add(new AssemblyCatalog(typeof(Bootstrapper).Assembly));
            AggregateCatalog.Catalogs.Add(new DirectoryCatalog(folder));
            var modules = Path.Combine(folder, "Modules");
            if (Directory.Exists(modules))
            {
                AggregateCatalog.Catalogs.Add(new DirectoryCatalog(modules));
            }
        }

        protected override DependencyObject CreateShell()
        {
            return Container.GetExportedValue<Shell>();
        }

        protected override void InitializeShell()
        {
            Application.Current.MainWindow = (Window)Shell;
            Application.Current.MainWindow.Show();

            // Disposing the parts at exit lets them keep their state (the API service saves unsent telemetry).
            Application.Current.Exit += (sender, e) => Container.Dispose();
        }
    }
}
