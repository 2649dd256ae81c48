using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;

[assembly: AssemblyCompany("Rentezo Software, Inc.")]
[assembly: AssemblyProduct("RentezoOptimizer")]
[assembly: AssemblyTrademark("Rentezo Software, Inc.")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCulture("")]
[assembly: AssemblyCopyright("Copyright © 2015 Rentezo Software, Inc.  All Rights Reserved")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.*")]
[assembly: NeutralResourcesLanguage("en-US", UltimateResourceFallbackLocation.MainAssembly)]
