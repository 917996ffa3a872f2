// Stands in for the host CAD application's session (Autodesk.Revit.ApplicationServices).
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        // The active document and its selection belong to the session, so every UIApplication
        // made over this session sees the same ones.
        internal UIDocument ActiveUIDocument;

        public Application(string versionName, string versionNumber, string versionBuild, LanguageType language)
        {
            VersionName = versionName;
            VersionNumber = versionNumber;
            VersionBuild = versionBuild;
            Language = language;
        }

        public string VersionName { get; }
        public string VersionNumber { get; }
        public string VersionBuild { get; }
        public LanguageType Language { get; }
        public string SharedParametersFilename { get; set; } = "";
        public ApplicationCreate Create { get; } = new ApplicationCreate();

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

        // Reads the file named at call time; null when it is missing or unreadable.
        public DefinitionFile OpenSharedParameterFile()
        {
            return DefinitionFile.Read(SharedParametersFilename);
        }

        internal void OnDocumentChanged(Document document)
        {
            DocumentChanged?.Invoke(this, new DocumentChangedEventArgs(document));
        }
    }

    public class ApplicationCreate
    {
        internal ApplicationCreate()
        {
        }

        public CategorySet NewCategorySet()
        {
            return new CategorySet();
        }

        public InstanceBinding NewInstanceBinding(CategorySet categorySet)
        {
            return new InstanceBinding(categorySet);
        }
    }
}
