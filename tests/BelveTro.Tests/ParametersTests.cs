/*
 * Tests the framework's shared-parameter group for extension data. The tests cover binding it to
 * and removing it from the host document, and storing extension data, named blobs and regional
 * settings in it. They also cover recording generated elements and dumping the stored values. The
 * constructor takes the document's first wall and floor and writes two definition files: the older
 * group with the compatible names, and the newer group with the current names, whose definitions
 * the assertions check. Each test runs inside InWindow, which passes the started extension, its
 * storage and a fresh REXParameters that is not yet set up, so each test calls Setup before it
 * saves or loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.REX.Framework;
using Autodesk.Revit.DB;
using REX.Common;
using REX.Common.Revit.Parameters;
using REX.Common.Revit.Storage;
using Xunit;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Type = REX.Common.REXParameter.ParameterType;

namespace BelveTro.Tests
{
    /// <summary>
    /// L9: the framework's own shared-parameter group, inside the open window of a started
    /// extension. The parameter class is made and set up with the extension as REXStorage.Setup
    /// makes it; the storage is the extension's Revit.Parameters.
    /// </summary>
    public class ParametersTests
    {
        /// <summary>
        /// Parameter names of the newer group; Write prefixes each with "Extensions.", and only the
        /// "Parameters" entry gets the fixed id. DumpAndTest expects one dump line for each of
        /// these 17 names.
        /// </summary>
        private static readonly string[] Current = { "Parameters", "Id", "Group", "Position", "Extensions", "Buffer", "Buffer1", "Buffer2", "Buffer3", "Buffer4", "Buffer5", "Buffer6", "Buffer7", "Buffer8", "Buffer9", "Tag", "ViewId" };
        /// <summary>
        /// Parameter names of the older group; it has no "Parameters" entry, so Write gives every
        /// definition a new random id.
        /// </summary>
        private static readonly string[] Compatible = { "Id", "Extension", "Data", "Data1", "Data2", "Data3", "Data4", "Group", "Position", "Extensions", "Buffer", "Buffer1", "Buffer2", "Buffer3", "Buffer4", "Buffer5", "Buffer6", "Buffer7", "Buffer8", "Buffer9", "Tag", "ViewId" };

        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets its own host, root folder
        /// and definition files.
        /// </summary>
        private readonly TestHost Host = new TestHost();
        private readonly Element Wall;
        private readonly Element Floor;
        /// <summary>
        /// Definitions of the "Extensions.2013" group in file order, which Bound and Unbound check
        /// against the document's bindings.
        /// </summary>
        private readonly List<ExternalDefinition> Group;

        public ParametersTests()
        {
            Wall = new FilteredElementCollector(Host.Doc).WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_Walls)).First();
            Floor = new FilteredElementCollector(Host.Doc).WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_Floors)).First();
            // The older file must exist as well: Bind_RefusedWhenAFileOrTheGroupIsMissing deletes
            // it and shows that Setup then refuses.
            Write("2012", "Extensions.2012", Compatible);
            Group = Write("2013", "Extensions.2013", Current);
        }

        /// <summary>
        /// Writes the framework's definition file Configuration/Revit/REXParams.(version).txt, whose
        /// "Extensions.Parameters" carries the fixed id the storage looks for; returns its definitions.
        /// </summary>
        private List<ExternalDefinition> Write(string version, string group, string[] names)
        {
            // For example, version "2013" gives Configuration/Revit/REXParams.2013.txt under the
            // host root.
            string path = Path.Combine(Host.Root, "Configuration", "Revit", "REXParams." + version + ".txt");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The file is one GROUP line followed by one tab-separated PARAM line per name,
            // holding the id, "Extensions." plus the name, and the group, e.g.
            // "PARAM\t<id>\tExtensions.Tag\tExtensions.2013".
            File.WriteAllLines(path, new[] { "GROUP\t" + group }.Concat(names.Select(n => "PARAM\t" + (n == "Parameters" ? "F019B4D3-BD0D-4535-B95C-912F9482E708" : Guid.NewGuid().ToString()) + "\tExtensions." + n + "\t" + group)));
            // The shared parameter file is set only long enough to open it, then reset to "", so
            // no test starts with this file as the user's choice.
            Host.App.SharedParametersFilename = path;
            DefinitionFile file = Host.App.OpenSharedParameterFile();
            Host.App.SharedParametersFilename = "";
            // Single throws unless the opened file holds exactly one group.
            return file.Groups.Cast<DefinitionGroup>().Single().Definitions.Cast<ExternalDefinition>().ToList();
        }

        private void InWindow(Action<REXExtension, REXStorage, REXParameters> act)
        {
            // The storage is the one set up when the extension started; the REXParameters is new
            // and unbound until the test calls Setup.
            Host.InWindow((ext, f) => act(ext, (REXStorage)ext.Revit.Parameters, new REXParameters()));
        }

        /// <summary>An extension's parameter storage whose save-to-string handler fails.</summary>
        private class FailingSave : REXParameters
        {
            /// <summary>
            /// Always reports failure, so a save through it must fail without touching the data
            /// already stored.
            /// </summary>
            public override bool OnSaveToString(ref string[] Strings, REXSystem.DataOperationType OperationType, REXExtensionData.DataMode DataModeSet)
            {
                return false;
            }
        }

        /// <summary>
        /// True only when every definition is bound; an empty list also gives true.
        /// </summary>
        private bool Bound(IEnumerable<ExternalDefinition> definitions)
        {
            return definitions.All(d => Host.Doc.ParameterBindings.Contains(d));
        }

        /// <summary>
        /// True only when none is bound, so a partly bound list fails both this and Bound.
        /// </summary>
        private bool Unbound(IEnumerable<ExternalDefinition> definitions)
        {
            return !definitions.Any(d => Host.Doc.ParameterBindings.Contains(d));
        }

        [Fact]
        public void BindCheckUnbind_TheCurrentGroup()
        {
            // A user's shared parameter file is set beforehand so that the assertion after Setup
            // can show it is restored.
            Host.App.SharedParametersFilename = "user.txt";
            InWindow((ext, s, p) =>
            {
                Application app = ext.Revit.Application();
                // Before Setup the group is not in the project.
                Assert.False(p.Exists(app));
                // A category outside the framework's list, asked for by a subscriber.
                BuiltInCategory asked = (BuiltInCategory)(-2000151);
                Host.Doc.AddCategory(asked, true);
                Element added = new Element(Host.Doc, asked);
                // The subscriber's category is added to the categories Setup binds, which is why
                // the element made in it gets the Extensions parameter below.
                p.QueryCategories += list => list.Add(asked);
                Assert.True(p.Setup(ext));
                Assert.True(Bound(Group));
                Assert.NotNull(p.GetElementParameter(added, Type.Extensions));
                Assert.True(p.Exists(app));
                // After binding, Setup has written this value into the Parameters entry of the
                // project information.
                Assert.Equal("2013.5", p.GetValue(Host.Doc.ProjectInformation, Type.Parameters));
                Assert.Equal("user.txt", app.SharedParametersFilename);

                // The three-argument Setup with true removes the group instead of binding it.
                Assert.True(p.Setup(app, ext.OnGetExtensionName, true));
                Assert.True(Unbound(Group));
                Assert.False(p.Exists(app));
            });
        }

        [Fact]
        public void Bind_RefusedWhenAFileOrTheGroupIsMissing()
        {
            InWindow((ext, s, p) =>
            {
                // Without the older definition file, Setup refuses and binds nothing.
                File.Delete(Path.Combine(Host.Root, "Configuration", "Revit", "REXParams.2012.txt"));
                Assert.False(p.Setup(ext));
                Assert.True(Unbound(Group));

                Write("2012", "Extensions.2012", Compatible);
                // The newer file now names its group "Extensions.2014", so the group Setup looks
                // for is missing, and none of these definitions get bound.
                List<ExternalDefinition> other = Write("2013", "Extensions.2014", Current);
                Assert.False(p.Setup(ext));
                Assert.True(Unbound(other));
            });
        }

        [Fact]
        public void Storage_FallsBackToParameterData_AndMovesIt()
        {
            // A project that already carries the group: the storage set up at start uses it.
            Host.Bind(Group);
            InWindow((ext, s, p) =>
            {
                // The project already holds the group from the Host.Bind above, so Setup succeeds
                // on it.
                Assert.True(p.Setup(ext));
                Assert.True(p.SaveToHost(Wall, REXSystem.DataOperationType.All));
                // A failed data write or a failed save handler is no success, and keeps what is stored.
                Assert.False(p.SaveToHost(new Element(Host.Doc, BuiltInCategory.OST_Doors), REXSystem.DataOperationType.All));
                // FailingSave is set up on the same extension, so only its save handler differs
                // from p.
                REXParameters failing = new FailingSave();
                failing.Setup(ext);
                Assert.False(failing.SaveToHost(Wall, REXSystem.DataOperationType.All));
                // The earlier successful save is still readable after both failures.
                Assert.True(p.LoadFromHost(Wall, REXSystem.DataOperationType.All));
                Assert.Equal(REXParameter.ParameterState.Ok, s.State(Wall));
                // The storage reads data that was written only through the parameters.
                Assert.True(s.LoadFromHost(Wall));
                Assert.True(s.SaveToHost(Wall));
                // Once the storage has saved, the parameters no longer load from the wall, while
                // the storage still does, so the data has moved out of the parameters.
                Assert.False(p.LoadFromHost(Wall, REXSystem.DataOperationType.All));
                Assert.True(s.LoadFromHost(Wall));

                // Named blobs in the parameters read back.
                Assert.True(p.SaveToHost(Wall, "n", (object)new List<int> { 1, 2 }));
                Assert.Equal(new List<int> { 1, 2 }, p.LoadFromHost(Wall, "n"));

                // Regional settings kept in the parameters, none in the extensible storage.
                IREXPreferences2 preferences = (IREXPreferences2)ext.Context.Engine.Preferences;
                string xml = "<RegionalSettings Selected=\"is-IS\" />";
                preferences.RegionalSettings.Load(ref xml);
                // The settings are first saved as "is-IS" and then overwritten in memory with
                // "de-DE", so reading back "is-IS" proves the storage took them from the
                // parameters.
                Assert.True(p.SaveRegionalSettings(preferences));
                xml = "<RegionalSettings Selected=\"de-DE\" />";
                preferences.RegionalSettings.Load(ref xml);
                Assert.True(s.LoadRegionalSettings(preferences));
                Assert.Equal("is-IS", preferences.RegionalSettings.Selected.Name);
            });
        }

        [Fact]
        public void GeneratedElements_SaveVerifyFreeClear()
        {
            // A second wall, so that one recorded element can be freed and another cleared.
            Element extra = new Element(Host.Doc, BuiltInCategory.OST_Walls);
            int wall = Wall.Id.IntegerValue, extraId = extra.Id.IntegerValue;
            InWindow((ext, s, p) =>
            {
                p.Setup(ext);
                // Three ids are recorded; the floor is then deleted, and VerifyGeneratedElements
                // drops its record, leaving only the wall and the extra wall.
                Assert.True(p.SaveGeneratedElements(new List<int> { wall, Floor.Id.IntegerValue, extraId }));
                Host.Doc.Delete(Floor);
                Assert.True(p.VerifyGeneratedElements());
                Assert.Equal(new[] { wall, extraId }, p.LoadGeneratedElements().Keys);

                // Freeing the wall removes it from the record, so clearing with true deletes only
                // the extra wall and keeps the wall in the document.
                Assert.True(p.FreeGeneratedElements(new List<int> { wall }));
                Assert.True(p.ClearGeneratedElements(true));
                Assert.Null(Host.Doc.GetElement(new ElementId(extraId)));
                Assert.Same(Wall, Host.Doc.GetElement(Wall.Id));
                Assert.Empty(p.LoadGeneratedElements());

                // In selection mode only the selected recorded element goes, with its record.
                Element selected = new Element(Host.Doc, BuiltInCategory.OST_Walls);
                int selectedId = selected.Id.IntegerValue;
                // Of the two recorded walls only one is selected, so clearing with false deletes
                // it and keeps the other's record.
                Assert.True(p.SaveGeneratedElements(new List<int> { wall, selectedId }));
                Host.UiApp.ActiveUIDocument.Selection.Elements.Insert(selected);
                Assert.True(p.ClearGeneratedElements(false));
                Assert.Null(Host.Doc.GetElement(new ElementId(selectedId)));
                Assert.Equal(new[] { wall }, p.LoadGeneratedElements().Keys);
            });
        }

        [Fact]
        public void DumpAndTest()
        {
            InWindow((ext, s, p) =>
            {
                p.Setup(ext);
                p.SaveToHost(Wall, REXSystem.DataOperationType.All);
                List<string> lines = new List<string>();
                p.Dump(ref lines);
                // One dump line for each parameter of the current group.
                Assert.Equal(Current.Length, lines.Count);
                // Lines take the form "name > value"; after the save the Id entry holds the wall's
                // element id.
                Assert.Contains("Extensions.Id > " + Wall.Id.IntegerValue, lines);

                // The floor is selected before TestSaveLoad, and afterwards the floor reports its
                // own id as its host id.
                Host.UiApp.ActiveUIDocument.Selection.Elements.Insert(Floor);
                p.TestSaveLoad();
                Assert.Equal(Floor.Id.IntegerValue, p.GetHostId(Floor));
                Assert.True(p.LoadFromProject(REXSystem.DataOperationType.All));
            });
        }
    }
}
