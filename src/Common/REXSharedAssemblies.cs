using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using Autodesk.REX.Framework;

namespace REX.Common
{
	// Example: http://msdn2.microsoft.com/en-us/library/system.appdomain.onresource.aspx
	// Additional paths: http://msdn.microsoft.com/en-us/library/system.appdomain.assemblyresolve.aspx
	class REXSharedAssemblies
	{
		/// <summary>
		/// Extra folders searched after the executing assembly's folder. They are static and shared
		/// by every resolve.
		/// </summary>
		public static List<string> AdditionalDllPaths = new List<string>();

		public static void Initialize()
		{
			// Attach event to current domain.
			// Each call adds one more handler. Calling Initialize repeatedly attaches duplicates.
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolve);
		}

		public static Assembly REXAssemblyResolve(object sender, ResolveEventArgs args, string VersionName, Assembly ExecutingAssembly)
		{
			// VersionName is local variable!!! It is not REXConst.ENG_DedicatedVersionName !!!
			REXEnvironment Environment = new REXEnvironment(VersionName);

			// REX HTML environment path
			string PathRexHtml = Environment.GetPath(REXEnvironment.PathType.REXHTML);

			// Without the REX HTML folder, no search is made and the failure is logged.
			if (Directory.Exists(PathRexHtml))
			{

				// Look for the assembly names that have already been loaded.
				if (args.Name == ExecutingAssembly.GetName().FullName)
					return ExecutingAssembly;

				string StrFilePath = "";
				List<string> Paths = new List<string>();
				// The search goes folder by folder, trying .dll and then .exe in each. The first
				// file that exists and loads wins, so the order of the folders sets precedence.
				string[] Extensions = { ".dll", ".exe" };

				// Main paths - Framework common XML files.
				Paths.Add(Environment.GetModulePath(REXEnvironment.PathType.REXHTML, "Shared"));       // Root (ROH).
				// Product paths
				Paths.Add(Environment.GetModulePath(REXEnvironment.PathType.REXHTML, "Shared.ASD"));   // Advanced steel 12.0 and higher
				Paths.Add(Environment.GetModulePath(REXEnvironment.PathType.REXHTML, "Shared.Robot")); // Robot
				Paths.Add(Environment.GetModulePath(REXEnvironment.PathType.REXHTML, "Shared.Revit")); // Revit.
				// Extension paths
				Paths.Add(Path.Combine(PathRexHtml, "Assemblies"));        // Locate in extension.
				Paths.Add(Path.Combine(PathRexHtml, "AssemblyCache"));     // Locate in extension.
				// Additional paths.
				Paths.Add(Path.GetDirectoryName(ExecutingAssembly.Location));
				Paths.AddRange(AdditionalDllPaths);
				// Shared paths.
				string SharedPath = Environment.GetModulePath(REXEnvironment.PathType.REXHTML, "Shared");
				if (Directory.Exists(SharedPath))
					Paths.AddRange(Directory.GetDirectories(SharedPath));
				Paths.Add(Environment.GetPath(REXEnvironment.PathType.REXHTML));

				foreach (string StrSearchPath in Paths)
				{
					foreach (string Ext in Extensions)
					{
						int CommaIndex = args.Name.IndexOf(",");
						String StrFileName = (CommaIndex >= 0 ? args.Name.Substring(0, CommaIndex) : args.Name) + Ext;
						StrFilePath = REXEnvironment.LocateModuleX86X64(Path.Combine(StrSearchPath, StrFileName));
						if (File.Exists(StrFilePath))
						{
							try
							{
								// Load specified file, load dependent asseblies.
								return Assembly.LoadFrom(StrFilePath);
							}
							catch (Exception e)
							{
								// When a found file fails to load, .exe is not tried in that
								// folder. The search moves on to the next folder.
								REXLogger.Set("Engine");
								REXLogger.Log(REXLogger.Level.ERROR, "Referenced assembly load failed!:" + StrFilePath, e);
								break;
							}
						}
					}
				}
			}

			// Error
			REXLogger.Set("Engine");
			REXLogger.Log(REXLogger.Level.ERROR, "Referenced assembly not found!:" + args.Name);
			return null;
		}

		/// <summary>
		/// This handler passes the dedicated version name and this assembly on to the shared
		/// resolver.
		/// </summary>
		static private Assembly AssemblyResolve(object sender, ResolveEventArgs args)
		{
			// The only time when ThisDedicatedVersion cannot be used here - Assembly wizard!!!
			return REXAssemblyResolve(sender, args, REXConst.ENG_DedicatedVersionName, Assembly.GetExecutingAssembly());
		}

	}
}
