using System.Reflection;
using System.Runtime.CompilerServices;
using LorreLor;

[assembly: InternalsVisibleTo("VCIConfig.Tests")]
// read by the About box (AssemblyAttributesViewModel)
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: AssemblyCopyrightYear("2024")]
