using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle(chromeleon2mcds.TVersion.Product)]
[assembly: AssemblyProduct(chromeleon2mcds.TVersion.Product)]
[assembly: AssemblyVersion(chromeleon2mcds.TVersion.Version)]
[assembly: AssemblyFileVersion(chromeleon2mcds.TVersion.Version)]
[assembly: InternalsVisibleTo("chromeleon2mcds.Tests")]
