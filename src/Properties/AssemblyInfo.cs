using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyVersion("2.2.4.14")]
[assembly: AssemblyTitle("DrateVex WebService")]
[assembly: AssemblyProduct("DrateVex")]
[assembly: AssemblyCompany("DrateVex")]
[assembly: AssemblyCopyright("Copyright © DrateVex")]
[assembly: AssemblyTrademark("DrateVex")]
[assembly: AssemblyDescription("Warehouse handheld scanner service")]
[assembly: AssemblyFileVersion("2.2.4.14")]
[assembly: InternalsVisibleTo("DrateVex.Tests")]
