using System.Reflection;

[assembly: AssemblyVersion("1.0.9194.28264")]
