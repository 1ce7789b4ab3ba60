using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Parser.Tests")]
