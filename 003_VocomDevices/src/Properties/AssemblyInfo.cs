using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("VocomDevices.Tests")]
