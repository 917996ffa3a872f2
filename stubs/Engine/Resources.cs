// Stand-in for the engine's resource control: the thread's UI culture and the language resources.
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Autodesk.REX.Framework;

namespace Autodesk.Common
{
    public static class AResourcesControl
    {
        public static AResourcesControlManager Manager { get; } = new AResourcesControlManager();
    }

    public class AResourcesControlManager
    {
        // The language id of a culture is its LCID
        public long GetLanguage(string cultureInfoName)
        {
            return new CultureInfo(cultureInfoName).LCID;
        }
    }

    public class AResourcesControlCulture
    {
        private readonly bool IsLoaded;

        internal AResourcesControlCulture(bool loaded)
        {
            IsLoaded = loaded;
        }

        public bool Loaded()
        {
            return IsLoaded;
        }
    }

    public static class AResourcesControlCultureManager
    {
        private static CultureInfo Saved;
        private static AResourcesControlCulture Resources = new AResourcesControlCulture(true);

        public static Assembly MainAssembly { get; set; }

        // The resources loaded last
        public static AResourcesControlCulture Get()
        {
            return Resources;
        }

        // Sets the thread's UI culture and loads its resources
        public static void Get(string cultureInfoName)
        {
            CurrentThreadCultureSet(cultureInfoName);
            ReGet(cultureInfoName);
        }

        public static void Get(long language)
        {
            Get(new CultureInfo((int)language).Name);
        }

        // The engine's own texts are en-US; another culture loads when the main assembly has resources
        // for it or the engine has a localization folder of that name
        public static void ReGet(string cultureInfoName)
        {
            bool loaded = cultureInfoName == "en-US";
            if (!loaded && MainAssembly != null)
            {
                try
                {
                    MainAssembly.GetSatelliteAssembly(new CultureInfo(cultureInfoName));
                    loaded = true;
                }
                catch (FileNotFoundException)
                {
                }
            }
            if (!loaded)
                loaded = Directory.GetDirectories(new REXEnvironment("").GetPath(REXEnvironment.PathType.Localization), cultureInfoName, SearchOption.AllDirectories).Length > 0;
            Resources = new AResourcesControlCulture(loaded);
        }

        // The culture the thread had before the first set is kept for CurrentThreadCultureRestore
        public static void CurrentThreadCultureSet(string cultureInfoName)
        {
            if (Saved == null)
                Saved = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureInfoName);
        }

        public static void CurrentThreadCultureRestore()
        {
            if (Saved != null)
                Thread.CurrentThread.CurrentUICulture = Saved;
            Saved = null;
        }
    }
}
