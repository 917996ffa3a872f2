namespace REX.BelveTro.Resources.Strings
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Texts
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Texts()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("REX.BelveTro.Resources.Strings.Texts", typeof(Texts).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string LIST_Data
        {
            get
            {
                return ResourceManager.GetString("LIST_Data", resourceCulture);
            }
        }

        internal static string LIST_Results
        {
            get
            {
                return ResourceManager.GetString("LIST_Results", resourceCulture);
            }
        }

        internal static string MessageBox_CaptionQuestion
        {
            get
            {
                return ResourceManager.GetString("MessageBox_CaptionQuestion", resourceCulture);
            }
        }

        internal static string MessageBox_ErrorQuestion
        {
            get
            {
                return ResourceManager.GetString("MessageBox_ErrorQuestion", resourceCulture);
            }
        }

        internal static string REX_ModuleDescription
        {
            get
            {
                return ResourceManager.GetString("REX_ModuleDescription", resourceCulture);
            }
        }

        internal static string REX_VersionInfo
        {
            get
            {
                return ResourceManager.GetString("REX_VersionInfo", resourceCulture);
            }
        }

        internal static string REX_ErrorMessageText
        {
            get
            {
                return ResourceManager.GetString("REX_ErrorMessageText", resourceCulture);
            }
        }

        internal static string REX_ErrorMessageTitle
        {
            get
            {
                return ResourceManager.GetString("REX_ErrorMessageTitle", resourceCulture);
            }
        }

        internal static string REX_Label1
        {
            get
            {
                return ResourceManager.GetString("REX_Label1", resourceCulture);
            }
        }

        internal static string REX_Label1_DescText
        {
            get
            {
                return ResourceManager.GetString("REX_Label1_DescText", resourceCulture);
            }
        }

        internal static string REX_PushButton1
        {
            get
            {
                return ResourceManager.GetString("REX_PushButton1", resourceCulture);
            }
        }

        internal static string REX_PushButton1_DescText
        {
            get
            {
                return ResourceManager.GetString("REX_PushButton1_DescText", resourceCulture);
            }
        }
    }
}
