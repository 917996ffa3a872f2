/*
 * Describes one named module inside a shared extensions string and converts between that string
 * and a list of modules. Each module is written as name, start, size and id, joined by the data
 * tag, and modules are joined by the module tag. GetExtensions splits the string in that order and
 * BuildExtensions joins it back. REXParametersControl2 treats Start and Size as the module's range
 * in a shared character buffer, with -1 meaning no range.
 */
using REX.Common.Parameters;
using System;
using System.Collections.Generic;
namespace REX.Common.Parameters
{
    public class REXExtensionModule
    {
        public const string TAG_MODULE = "<module>";
        public const string TAG_DATA = "<data>";

        public string Name;
        public int Size;
        public int Start;
        public int Id;

        /// <summary>
        /// Returns the first module whose name matches exactly, or null when none does.
        /// </summary>
        protected REXExtensionModule GetExtensionModule(string Extensions, string Name)
        {
            List<REXExtensionModule> Modules = GetExtensions(Extensions);
            for (int i = 0; i < Modules.Count; i++)
            {
                if (Modules[i].Name == Name)
                {
                    return Modules[i];
                }
            }
            return null;
        }

        public static List<REXExtensionModule> GetExtensions(string Extensions)
        {
            List<REXExtensionModule> Res = new List<REXExtensionModule>();
            if (Extensions != null && Extensions != "")
            {
                // Each piece must hold four data-tag-separated fields, or the indexing or
                // Convert.ToInt32 throws. Example: A<data>0<data>12<data>7 yields Name A, Start 0,
                // Size 12 and Id 7.
                string[] modules = Extensions.Split(new string[] { REXExtensionModule.TAG_MODULE }, StringSplitOptions.None); 
        
                foreach (string module in modules)
                {
                    REXExtensionModule mod = new REXExtensionModule();

                    string[] modattr = module.Split(new string[] { REXExtensionModule.TAG_DATA }, StringSplitOptions.None);

                    mod.Name = modattr[0];
                    mod.Start = Convert.ToInt32(modattr[1]);
                    mod.Size = Convert.ToInt32(modattr[2]);
                    mod.Id = Convert.ToInt32(modattr[3]);

                    Res.Add(mod);
                }
            }
            return Res;
        }

        public static string BuildExtensions(ref List<REXExtensionModule> Extensions)
        {
            string Res = "";
            foreach (REXExtensionModule mod in Extensions)
            {
                Res += mod.Name + REXExtensionModule.TAG_DATA;
                Res += mod.Start.ToString() + REXExtensionModule.TAG_DATA;
                Res += mod.Size.ToString() + REXExtensionModule.TAG_DATA;
                Res += mod.Id.ToString();

                // The class does not override Equals, so this is a reference check against the
                // last list entry, and the module tag goes only between modules.
                if (!mod.Equals(Extensions[Extensions.Count - 1]))
                {
                    Res += REXExtensionModule.TAG_MODULE;
                }
            }
            return Res;
        }

        /// <summary>
        /// -1 marks start, size and id as not set yet.
        /// </summary>
        public REXExtensionModule()
        {
            Size = -1;
            Start = -1;
            Id = -1;
        }
    }
}
