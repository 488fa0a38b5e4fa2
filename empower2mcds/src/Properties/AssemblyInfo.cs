using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle(empower2mcds.TVersion.Product)]
[assembly: AssemblyProduct(empower2mcds.TVersion.Product)]
[assembly: AssemblyVersion(empower2mcds.TVersion.Version)]
[assembly: AssemblyFileVersion(empower2mcds.TVersion.Version)]
[assembly: InternalsVisibleTo("empower2mcds.Tests")]
