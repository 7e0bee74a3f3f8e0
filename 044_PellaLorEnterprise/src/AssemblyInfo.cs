using System.Reflection;

[assembly: AssemblyVersion("1.0.7167.39641")]
