// Stand-in for the engine that loads and serves extensions: the version its engine objects report.
using System.Reflection;

// The engine version check (REXAccessibility.VerifyEngineVersion) compares this with Application.GetVersion(ENGINE)
[assembly: AssemblyVersion("2013.0.0.0")]
