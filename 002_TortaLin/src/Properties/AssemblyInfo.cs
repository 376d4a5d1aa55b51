using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("TortaLin.Tests")]
