using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("VCIConfig.Tests")]
