/*
 * Resolves per-module assets for extensions located through REXEnvironment: localized strings from
 * a module's resource DLL or main DLL, icon and image files found by trying a fixed order of
 * file-name patterns, and the product version of the module DLL. It also decides whether a module
 * lives outside the dedicated and user module folders, and loads a module DLL as a
 * REXApplicationInstance. Its version helpers check an application against the versions of its
 * referenced assemblies and against the host product's support settings, and can report a failure
 * in a message box. Each method that needs paths builds its own REXEnvironment for
 * REXConst.ENG_DedicatedVersionName, so calls share no state and need no set order.
 */
namespace REX.Common
{

    #region Using Directives

    using System;
    using System.IO;
    using System.Drawing;
    using System.Resources;
    using System.Reflection;
    using System.Diagnostics;
    using Autodesk.REX.Framework;

    #endregion

    static internal class REXAccessibility
    {

        #region String Functions

        /// <summary>
        /// Tries the culture-specific resource DLL first and falls back to the module's own DLL
        /// when that gives null or empty, so a string missing from a translation still resolves to
        /// the neutral text. The result is empty or null when neither assembly holds the string.
        /// </summary>
        public static string GetModuleString(string ModuleName, string ResourceNamespace, string StringName)
        {
            string s = GetModuleString(ModuleName, ResourceNamespace, StringName, true);

            if (string.IsNullOrEmpty(s))
            {
                s = GetModuleString(ModuleName, ResourceNamespace, StringName, false);
            }

            return s;
        }

        /// <summary>
        /// With Resources true the lookup reads &lt;ModuleName&gt;.Resources.dll under the CUSTOM
        /// path, and the culture from Env.GetCultureInfo() is appended to the base name. Otherwise
        /// it reads &lt;ModuleName&gt;.dll under the MODULE path with the plain base name. For
        /// example, module "Beam" with namespace "Resources.Strings.Texts" gives the base name
        /// "REX.Beam.Resources.Strings.Texts" in Beam.dll.
        /// </summary>
        public static string GetModuleString(string ModuleName, string ResourceNamespace, string StringName, bool Resources)
        {

	        REXEnvironment Env = new REXEnvironment(REXConst.ENG_DedicatedVersionName);

            string path = "";

	        if(Resources)
            {
                path = Env.GetModulePath(REXEnvironment.PathType.CUSTOM, ModuleName) + "\\" + ModuleName + ".Resources.dll";
	        }
	        else
            {
                path = Env.GetModulePath(REXEnvironment.PathType.MODULE, ModuleName) + "\\" + ModuleName + ".dll";	
	        }

            // Starts empty, so an assembly that fails to load yields an empty string and not an
            // exception.
            string s = "";
            Assembly LocalAssemb = null; 
		
            // Any load failure is swallowed and leaves LocalAssemb null, and the whole lookup is
            // then skipped.
            try
            {
	            LocalAssemb = System.Reflection.Assembly.LoadFile(path);
            }
            catch
            {
            }
	
	        if(LocalAssemb != null)
            {
                ResourceManager LocalManager;

		        if(Resources)
		        {
                    // Here the culture is part of the resource base name, so the satellite DLL
                    // must contain a table named for the current culture.
                    LocalManager = new ResourceManager("REX." + ModuleName + "." + ResourceNamespace + "." + Env.GetCultureInfo(), LocalAssemb);
		        }
		        else
                {
                    LocalManager = new ResourceManager("REX." + ModuleName + "." + ResourceNamespace, LocalAssemb);
		        }

	            try
	            {
	                // GetString returns null for an absent name, and exceptions such as a missing
	                // manifest resource are swallowed, so s ends up null or empty.
	                s = LocalManager.GetString(StringName);
	            }
	            catch
	            {
	            }

	            // Frees the resource sets this manager opened, because the manager is built fresh
	            // for this single lookup.
	            LocalManager.ReleaseAllResources();
	        }
	
	        return s;
        }

        public static string GetModuleDescription(string ModuleName)
        {
            // Goes through the two-pass lookup, so a localized description wins over the one in
            // the module DLL.
            return GetModuleString(ModuleName, "Resources.Strings.Texts", "REX_ModuleDescription");
        }

        #endregion

        #region External Module

        /// <summary>
        /// A module counts as external unless its MODULE path contains, ignoring case, the
        /// dedicated installation path or the user modules path. An empty path can never make the
        /// module internal, and an empty module path always gives true.
        /// </summary>
        public static bool IsExternalModule(string ModuleName)
        {
	        REXEnvironment env = new REXEnvironment(REXConst.ENG_DedicatedVersionName);
	
	        string dedicatedPath = env.GetPath(REXEnvironment.PathType.DEDICATED); //Modules installation path in the current dedicated version
	        // Path.Combine with a single element returns that element unchanged.
	        string userModulesPath = Path.Combine(new string[] { env.GetUserLocationModules(false) }); //Modules path in the user location
	        string modulePath = env.GetModulePath(REXEnvironment.PathType.MODULE, ModuleName); //Get the extension installation path
	        bool isExternal = true;

	        if(!string.IsNullOrEmpty(dedicatedPath) && !string.IsNullOrEmpty(modulePath))
            {
		        // This is a substring test, not a prefix test: the dedicated path found anywhere
		        // inside the module path is enough to mark the module internal.
		        isExternal = modulePath.ToLower().IndexOf(dedicatedPath.ToLower()) < 0;
            }

	        // The user location is checked only while the module still looks external.
	        if(isExternal && !string.IsNullOrEmpty(userModulesPath) && !string.IsNullOrEmpty(modulePath))
            {
		        isExternal = modulePath.ToLower().IndexOf(userModulesPath.ToLower()) < 0;
            }

	        return isExternal;
        }

        #endregion

        #region Images

        public static Icon GetModuleIcon(string ModuleName)
        {
            return GetModuleIcon(ModuleName, "", true);
        }

        public static Icon GetModuleIcon(string ModuleName, string ProductName)
        {
            return GetModuleIcon(ModuleName, ProductName, true);
        }

        /// <summary>
        /// Asks for the image path with Icon true, so Extension.ico takes precedence over bitmaps.
        /// An .ico file is loaded directly, while a .png or .bmp is converted through a native icon
        /// handle. Returns null when no candidate file exists.
        /// </summary>
        public static Icon GetModuleIcon(string ModuleName, string ProductName, bool Small)
        {
            string ImagePath = GetModuleImagePath(ModuleName, ProductName, Small, true);

			if(!string.IsNullOrEmpty(ImagePath))
			{
	            string Extension = Path.GetExtension(ImagePath).ToLower();
	            if(Extension == ".ico")
	            {
	                return new Icon(ImagePath);
	            }
	
	            // A file that cannot be read as an image throws from here to the caller.
	            Bitmap IconBitmap = new Bitmap(ImagePath);
				if(IconBitmap != null)
				{
					// Only non-PNG images have the fixed RGB 212,208,200 made transparent; PNG
					// files keep their own alpha.
					if(Extension != ".png")
	                {
						IconBitmap.MakeTransparent(Color.FromArgb(212, 208, 200));
	                }
					
	                // GetHicon creates a separate native icon, so the bitmap can be disposed
	                // before the handle is wrapped.
	                IntPtr hIcon = IconBitmap.GetHicon();
	                IconBitmap.Dispose();
	                return System.Drawing.Icon.FromHandle(hIcon);
				}
			}

            return null;
        }

        public static string GetModuleImagePath(string ModuleName, string ProductName, bool Small, bool Icon)
        {
            // Small maps to the suffix "small", otherwise no suffix. SuffixOnly is false, so
            // unsuffixed names are tried as well.
            return GetModuleImagePath(ModuleName, ProductName, Small ? "small" : null, Icon, false);
        }

        /// <summary>
        /// Builds an ordered list of file-name endings, then tries each ending against four bases
        /// in turn: resources\REX, the module folder with REX, resources\&lt;ModuleName&gt;, and
        /// the module folder with &lt;ModuleName&gt;. The first file that exists is returned. With
        /// Icon true, Extension.ico in the resources folder, then in the module folder, is checked
        /// before any of these.
        /// </summary>
        public static string GetModuleImagePath(string ModuleName, string ProductName, string Suffix, bool Icon, bool SuffixOnly)
        {
            REXEnvironment Env = new REXEnvironment(REXConst.ENG_DedicatedVersionName);

            //Search icons

            string supported = "";

            if(Icon)
            {
                // New style. Extension.ico in resources directory
                supported = Env.GetModulePath(REXEnvironment.PathType.RESOURCES, ModuleName) + "\\Extension.ico";
                if (File.Exists(supported))
                {
                    return supported;
                }

                // Old style. Extension.ico in extension root directory
                supported = Env.GetModulePath(REXEnvironment.PathType.MODULE, ModuleName) + "Extension.ico";
                if (File.Exists(supported))
                {
                    return supported;
                }
            }

            // Example with ProductName "P", Suffix "small" and SuffixOnly false, in list order:
            // _P_small.png, _P_small.bmp, _small.png, _small.bmp, _P.png, _P_small.png, _P.bmp,
            // _P_small.bmp, .png, .bmp. Within each pair .png comes before .bmp, so a PNG wins
            // over a BMP of the same name. The repeated _P_small entries only check the same files
            // again.
            string[] Extensions = new string[] { ".png", ".bmp" };

            //Build the list of name combinations that we are supporting

            System.Collections.Generic.List<string> Suffixes = new System.Collections.Generic.List<string>();

            //Add Suffix ONLY cases
            if(!string.IsNullOrEmpty(Suffix))
            {
                if(!string.IsNullOrEmpty(ProductName))
                {
                    foreach(string ext in Extensions)
                    {
                        Suffixes.Add("_" + ProductName + "_" + Suffix + ext);
                    }
                }
                foreach(string ext in Extensions)
                {
                    Suffixes.Add("_" + Suffix + ext);
                }
            }

            if(!string.IsNullOrEmpty(ProductName))
            {
                // Add Product form cases product:          "_Product.png"
                //                        product & Suffix: "_Product_Suffix.png"
                foreach(string ext in Extensions)
                {
                    // With SuffixOnly true the unsuffixed product name and the bare extension are
                    // both left out, so only suffixed names can match.
                    if(!SuffixOnly)
                    {
                        Suffixes.Add("_" + ProductName + ext);
                    }

                    if(!string.IsNullOrEmpty(Suffix))
                    {
                        Suffixes.Add("_" + ProductName + "_" + Suffix + ext);
                    }
                }
            }

            if(!SuffixOnly)
            {
                // Add unspecified product form cases
                foreach(string ext in Extensions)
                {
                    // A bare extension yields names such as REX.png or <ModuleName>.png.
                    Suffixes.Add(ext);
                }
            }

            //Loop through all name combinations to find a valid file

            foreach(string FileSuffix in Suffixes)
            {
                //New style. Resource subdirectory

                supported = Env.GetModulePath(REXEnvironment.PathType.RESOURCES, ModuleName) + "\\REX" + FileSuffix;
	            // All four bases are tried for one ending before the next ending is tried, so the
	            // order of endings outranks the order of folders.
	            if (!File.Exists(supported))
	            {
	                supported = Env.GetModulePath(REXEnvironment.PathType.MODULE, ModuleName) + "REX" + FileSuffix;
	            }

	            if (!File.Exists(supported))
	            {
	                supported = Env.GetModulePath(REXEnvironment.PathType.RESOURCES, ModuleName) + "\\" + ModuleName + FileSuffix;
	            }
	            if (!File.Exists(supported))
	            {
	                supported = Env.GetModulePath(REXEnvironment.PathType.MODULE, ModuleName) + ModuleName + FileSuffix;
	            }

	            if(File.Exists(supported))
	            {
	                return supported;
	            }
            }

            return null;
        }

        #endregion

        #region Misc

        public static Version GetModuleVersion(string ModuleName)
        {
            REXEnvironment Env = new REXEnvironment(REXConst.ENG_DedicatedVersionName);

            string path = Env.GetModulePath(REXEnvironment.PathType.MODULE, ModuleName) + ModuleName + ".dll";

            Version v = null;
            if (File.Exists(path))
            {
                FileVersionInfo VersionInfo = FileVersionInfo.GetVersionInfo(path);
                Version.TryParse(VersionInfo.ProductVersion, out v);
            }

            return v;
        }

        #endregion

        #region Standard Extension Loading

        public static string GetStandardExtensionFullPath(REXEnvironment Env, string Name)
        {
            string path = Env.GetModulePath(REXEnvironment.PathType.MODULE, Name);
            // The DLL name is appended directly after the MODULE path, with no separator added.
            return path + Name + ".dll";
        }

        public static REXApplicationInstance LoadStandardExtension(string Name)
        {
            return LoadStandardExtension(Name, Name);
        }

        /// <summary>
        /// Loads &lt;ModuleName&gt;.dll and asks for the type REX.&lt;Namespace&gt;.Application.
        /// Returns null when the DLL is absent or LoadExtension reports failure.
        /// </summary>
        public static REXApplicationInstance LoadStandardExtension(string ModuleName, string Namespace)
        {
            REXEnvironment Env = new REXEnvironment(REXConst.ENG_DedicatedVersionName);
            string path = Env.GetModulePath(REXEnvironment.PathType.MODULE, ModuleName);
            string dll = path + ModuleName + ".dll";

            if (File.Exists(dll))
            {
                //The next assemblies are loaded outside the inter-extension context, so we need to provide the path manually
                if (!REXSharedAssemblies.AdditionalDllPaths.Contains(path))
                {
                    // The folder is registered at most once, so loading the same module again
                    // leaves the list unchanged.
                    REXSharedAssemblies.AdditionalDllPaths.Add(path);
                }

                REXApplicationInstance App = new REXApplicationInstance();
                if (App.LoadExtension(dll, "REX." + Namespace + ".Application"))
                {
                    return App;
                }

                return null;
            }

            return null;
        }

        #endregion

        #region Version Helpers

        /// <summary>
        /// Returns false when a referenced framework, forms or mathematics assembly is older than
        /// the version the application reports for that area, or when the engine's System or
        /// Preferences assembly is older than the engine version. The first stale reference stops
        /// the loop, so the loop adds at most one name to ReferencesList, and the engine checks add
        /// up to two more. An assembly with no references returns true without any check.
        /// </summary>
        public static bool VerifyEngineVersion(REXApplication App, REXContext Ctx, ref System.Collections.Generic.List<string> ReferencesList, bool Message)
        {
            //We are going to verify the versions of the references

            AssemblyName[] iRef = App.GetType().Assembly.GetReferencedAssemblies();

            if (iRef != null && iRef.Length > 0)
            {
                // new Version throws on text it cannot parse, so each GetVersion call must return
                // a dotted numeric version.
                Version appVer = new Version(App.GetVersion(REXVersionType.APPLICATION));
                Version uiVer = new Version(App.GetVersion(REXVersionType.USERINTERFACE));
                Version matVer = new Version(App.GetVersion(REXVersionType.MATHEMATICS));
                Version engVer = new Version(App.GetVersion(REXVersionType.ENGINE));
                bool bValid = true;

                foreach (AssemblyName a in iRef)
                {
                    // Matching uses a lowercase substring, so any reference whose name contains
                    // one of the fragments is compared too.
                    string s = a.Name.ToLower();

                    if (s.Contains("autodesk.rex.framework") && a.Version < appVer)
                    {
                        if (ReferencesList != null)
                        {
                            ReferencesList.Add(a.FullName);
                        }
                        bValid = false;
                        break;
                    }

                    if (s.Contains("rex.controls.forms") && a.Version < uiVer)
                    {
                        if (ReferencesList != null)
                        {
                            ReferencesList.Add(a.FullName);
                        }
                        bValid = false;
                        break;
                    }

                    if (s.Contains("rex.mathematics") && a.Version < matVer)
                    {
                        if (ReferencesList != null)
                        {
                            ReferencesList.Add(a.FullName);
                        }
                        bValid = false;
                        break;
                    }
                }

                // The engine checks run even after the loop breaks, so the list can hold several
                // names.
                if (Ctx.Engine.System.GetType().Assembly.GetName().Version < engVer)
                {
                    if (ReferencesList != null)
                    {
                        ReferencesList.Add(Ctx.Engine.System.GetType().Assembly.GetName().FullName);
                    }
                    bValid = false;
                }

                if (Ctx.Engine.Preferences.GetType().Assembly.GetName().Version < engVer)
                {
                    if (ReferencesList != null)
                    {
                        ReferencesList.Add(Ctx.Engine.Preferences.GetType().Assembly.GetName().FullName);
                    }
                    bValid = false;
                }

                if (Message && !bValid)
                {
                    string s = App.GetText("REX_VersionInfo");
                    if (s != null)
                    {
                        // %vern receives the module version and %verc this assembly's own version.
                        // A literal backslash-n in the resource text becomes a real newline.
                        s = s.Replace("%vern", App.GetVersion(REXVersionType.MODULE));
                        s = s.Replace("%verc", REXVersionSupport.GetVersionString(App.GetType().Assembly.GetName().Version, true));
                        s = s.Replace("\\n", "\n");

                        // The owner is Ctx.Control.Parent when it implements IWin32Window;
                        // otherwise it is null and the box has no owner.
                        System.Windows.Forms.MessageBox.Show(
                            Ctx.Control.Parent as System.Windows.Forms.IWin32Window,
                            s,
                            App.GetText("REX_ModuleDescription"),
                            System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Information);
                    }
                }

                return bValid;
            }

            return true;
        }

        /// <summary>
        /// Looks up the extension's settings context for the product type. With no context the
        /// result is valid; an unsupported context is invalid; otherwise the product version must
        /// be at least MinVersion. For example, MinVersion "2.0" against product 1.5 fails with
        /// bVersion set, and the message then names both versions.
        /// </summary>
        public static bool VerifyMainContext(REXApplication App, REXContext Ctx, bool Message)
        {
            //We will check for MinVersion

            bool bValid = true;
            bool bVersion = false;

            REX.Common.REXExtensionSettingsContext psc = App.GetExtension().GetSettings().FindContext(Ctx.Product.Type.ToString());
            if (psc != null)
            {
                if (!psc.Supported)
                {
                    bValid = false;
                }
                else if (psc.MinVersion != "" && Ctx.Product.Version != null)
                {
                    // new Version throws when MinVersion is not a valid version string.
                    Version v = new Version(psc.MinVersion);
                    // Only a strictly greater MinVersion fails, so equal versions pass.
                    if (v > Ctx.Product.Version)
                    {
                        bValid = false;
                        bVersion = true;
                    }
                }
            }
            else
            {
                bValid = true;
            }

            if (Message && !bValid)
            {
                // bVersion tells the too-old case apart from the unsupported case and picks which
                // system text is shown.
                if (bVersion)
                {
                    string s = REX.Common.REXTexts.GetSystemText(App.GetExtension().System.SystemBase, "REXMainContextBadVersion");
                    if (s != null)
                    {
                        s = s.Replace("%verp", psc.MinVersion);
                        s = s.Replace("%vere", REXVersionSupport.GetVersionString(Ctx.Product.Version, true));
                        s = s.Replace("\\n", "\n");

                        System.Windows.Forms.MessageBox.Show(
                            Ctx.Control.Parent as System.Windows.Forms.IWin32Window,
                            s,
                            App.GetText("REX_ModuleDescription"),
                            System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Information);
                    }
                }
                else
                {
                    string s = REX.Common.REXTexts.GetSystemText(App.GetExtension().System.SystemBase, "REXMainContextNotSupported");
                    if (s != null)
                    {
                        s = s.Replace("\\n", "\n");

                        System.Windows.Forms.MessageBox.Show(
                            Ctx.Control.Parent as System.Windows.Forms.IWin32Window,
                            s,
                            App.GetText("REX_ModuleDescription"),
                            System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Information);
                    }
                }
            }

            return bValid;
        }
        #endregion

        #region REX Color Manager

        /// <summary>
        /// Compares the two colors
        /// </summary>
        /// <returns>bool, depending if the two colors are the same color</returns>
        private static bool equalColors(System.Drawing.Color f, System.Drawing.Color s)
        {
            int TOLERANCE = 5;
            if (
                        (f.A == s.A) &&
                        (f.R >= s.R - TOLERANCE && f.R <= s.R + TOLERANCE) &&
                        (f.G >= s.G - TOLERANCE && f.G <= s.G + TOLERANCE) &&
                        (f.B >= s.B - TOLERANCE && f.B <= s.B + TOLERANCE)
                    )
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
    }
}
