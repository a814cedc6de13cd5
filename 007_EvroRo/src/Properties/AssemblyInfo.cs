using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("EvroRo.Tests")]
