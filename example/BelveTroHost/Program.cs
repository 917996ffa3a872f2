/*
 * Sets up a session whose active document holds one element in each of three categories: walls,
 * floors and structural columns. Every definition in each shared-parameter file named on the
 * command line is bound as an instance parameter of all the document's categories. Then
 * DirectRevitAccess.Execute runs the way a host command runs. Afterwards the program prints the
 * result, the message and those bound definitions that are still bound, so a definition missing
 * from the list is no longer bound.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTroHost
{
    /// <summary>
    /// The host's part of a command run: a session with an active document, the definitions of the
    /// shared-parameter files given on the command line bound to it, then the extension's command
    /// called as the host calls it, and what is left.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            Application app = new Application("Structure 2013", "2013", "20120821_2100", LanguageType.English);
            Document doc = new Document(app);
            foreach (BuiltInCategory category in new[] { BuiltInCategory.OST_Walls, BuiltInCategory.OST_Floors, BuiltInCategory.OST_StructuralColumns })
            {
                doc.AddCategory(category, true);
                new Element(doc, category);
            }
            UIApplication uiApp = new UIApplication(app);
            uiApp.ActiveUIDocument = new UIDocument(doc);

            // The binding covers every category in the document's settings, so each definition
            // bound below applies to all of them.
            CategorySet categories = app.Create.NewCategorySet();
            foreach (Category category in doc.Settings.Categories)
                categories.Insert(category);

            List<ExternalDefinition> bound = new List<ExternalDefinition>();
            foreach (string file in args)
            {
                // The shared-parameter file is opened through the application's file name setting,
                // so each argument must be made current before opening; a file that does not open
                // as definitions is reported and skipped.
                app.SharedParametersFilename = file;
                DefinitionFile definitions = app.OpenSharedParameterFile();
                if (definitions == null)
                {
                    Console.WriteLine("Not a definition file: " + file);
                    continue;
                }
                // Only definitions whose binding Insert accepts are recorded, so a refused one is
                // neither counted nor listed at the end.
                foreach (DefinitionGroup group in definitions.Groups)
                    foreach (ExternalDefinition definition in group.Definitions)
                        if (doc.ParameterBindings.Insert(definition, app.Create.NewInstanceBinding(categories)))
                            bound.Add(definition);
            }
            // The command starts with no shared-parameter file set rather than the last argument's
            // file.
            app.SharedParametersFilename = "";
            Console.WriteLine("Bound before the command: " + bound.Count);

            string message = "";
            // The command reaches the session through ExternalCommandData and can write its
            // message back through the ref argument.
            Result result = new REX.BelveTro.DirectRevitAccess().Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());

            Console.WriteLine("Result: " + result);
            Console.WriteLine("Message: " + message);
            Console.WriteLine("Bindings left:");
            foreach (ExternalDefinition definition in bound)
                if (doc.ParameterBindings.Contains(definition))
                    Console.WriteLine("  " + definition.Name + " " + definition.GUID);

            // Only Failed gives exit code 1; Succeeded and Cancelled both give 0.
            return result == Result.Failed ? 1 : 0;
        }
    }
}
