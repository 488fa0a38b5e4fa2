using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyProduct(openlab2mcds.TVersion.Product)]
[assembly: AssemblyVersion(openlab2mcds.TVersion.Version)]
[assembly: InternalsVisibleTo("openlab2mcds.Tests")]
