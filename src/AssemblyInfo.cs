using System.Reflection;


[assembly: AssemblyVersion("1.2.0.0")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ScanToolkit.Tests")]
