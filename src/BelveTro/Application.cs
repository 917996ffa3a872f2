using Autodesk.REX.Framework;
using REX.Common;

namespace REX.BelveTro
{
    /// <summary>
    /// Entry class of the extension, created by name (REX.BelveTro.Application) by the host
    /// command and the engine.
    /// </summary>
    public class Application : REXApplication
    {
        // Version of the engine this build is made against; an older engine is refused
        private const string EngineVersion = "2013.0.0.0";

        private Extension ExtensionRef;

        public override REXExtension GetExtension()
        {
            if (ExtensionRef == null)
                ExtensionRef = new Extension(this);

            return ExtensionRef;
        }

        public override string GetVersion(REXVersionType Version)
        {
            if (Version == REXVersionType.MODULE)
                return GetType().Assembly.GetName().Version.ToString();

            return EngineVersion;
        }

        public override string GetText(string Name)
        {
            return GetExtension().OnGetText(Name);
        }
    }
}
