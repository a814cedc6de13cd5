using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("EvroRo.Tests")]
[assembly: InternalsVisibleTo("Pages.Tests")]
