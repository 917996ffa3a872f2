/*
 * Tests the extensible-storage side of the storage an extension reaches as Revit.Parameters. The
 * tests cover extension data on elements and on the project, named blobs, host ids and copy state,
 * per-element values, selection queries, dynamic-update switches, regional settings and removal.
 * Each test instance has its own TestHost with the document's first wall and floor, and runs its
 * checks through InWindow inside a started extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.REX.Framework;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using REX.Common;
using REX.Common.Revit.Storage;
using Xunit;
using State = REX.Common.REXParameter.ParameterState;

namespace BelveTro.Tests
{
    /// <summary>
    /// L8: the extension's data in the host document's extensible storage, through the storage an
    /// extension reaches as Revit.Parameters, used inside the open window of a started extension.
    /// </summary>
    public class StorageTests
    {
        private readonly TestHost Host = new TestHost();
        private readonly Element Wall;
        private readonly Element Floor;

        public StorageTests()
        {
            Wall = Of(Host, BuiltInCategory.OST_Walls);
            Floor = Of(Host, BuiltInCategory.OST_Floors);
        }

        private static Element Of(TestHost host, BuiltInCategory category)
        {
            // First throws when the document has no element of the category.
            return new FilteredElementCollector(host.Doc).WherePasses(new ElementCategoryFilter(category)).First();
        }

        private void InWindow(Action<REXExtension, REXStorage> act)
        {
            Host.InWindow((ext, f) => act(ext, (REXStorage)ext.Revit.Parameters));
        }

        private static IREXRegionalSettings Regional(REXExtension ext)
        {
            return ((IREXPreferences2)ext.Context.Engine.Preferences).RegionalSettings;
        }

        [Fact]
        public void ExtensionData_OnElementAndProject_LoadsBack()
        {
            InWindow((ext, s) =>
            {
                // Nothing is stored yet, so loading fails and VersionData stays 0; loading the
                // saved data sets it to 1.
                Assert.False(s.LoadFromHost(Wall));
                Assert.Equal(0, ext.GetData().VersionData);
                Assert.True(s.SaveToHost(Wall));
                Assert.True(s.LoadFromHost(Wall));
                Assert.Equal(1, ext.GetData().VersionData);
                // Data saved on the wall does not appear on the floor.
                Assert.False(s.LoadFromHost(Floor));

                Assert.False(s.LoadFromProject(REXSystem.DataOperationType.All));
                Assert.True(s.SaveToProject(REXSystem.DataOperationType.All));
                Assert.True(s.LoadFromProject(REXSystem.DataOperationType.All));
            });
        }

        [Fact]
        public void NamedBlobs_LastSaveWins_NamesIndependent()
        {
            InWindow((ext, s) =>
            {
                Assert.True(s.SaveToHost(Wall, "a", (object)"one"));
                // A second save under the same name replaces the first.
                Assert.True(s.SaveToHost(Wall, "a", (object)"two"));
                Assert.True(s.SaveToHost(Wall, "b", (object)new List<int> { 1, 2 }));

                Assert.Equal("two", s.LoadFromHost(Wall, "a"));
                // Removing "a" leaves "b" on the wall, and the floor never had "b".
                Assert.True(s.RemoveFromHost(Wall, "a"));
                Assert.Null(s.LoadFromHost(Wall, "a"));
                Assert.Equal(new List<int> { 1, 2 }, s.LoadFromHost(Wall, "b"));
                Assert.Null(s.LoadFromHost(Floor, "b"));

                // The extension's own types read back too.
                Assert.True(s.SaveToHost(Wall, "c", (object)new REX.BelveTro.DataSerializable()));
                Assert.IsType<REX.BelveTro.DataSerializable>(s.LoadFromHost(Wall, "c"));
            });
        }

        [Fact]
        public void HostIdAndCopyState()
        {
            InWindow((ext, s) =>
            {
                // Missing before any save, Ok after it; with no host id set, GetHostId returns -1.
                Assert.Equal(State.Missing, s.State(Wall));
                s.SaveToHost(Wall);
                Assert.Equal(State.Ok, s.State(Wall));
                Assert.Equal(-1, s.GetHostId(Wall));

                Element copy = Wall.Copy();
                // A copy of the saved wall reports Copied, and its data still loads.
                Assert.Equal(State.Copied, s.State(copy));
                Assert.True(s.LoadFromHost(copy));

                // The floor now records the wall as its host, so both the id and the element
                // resolve to the wall.
                Assert.True(s.SetHostId(Wall, Floor));
                Assert.Equal(Wall.Id.IntegerValue, s.GetHostId(Floor));
                Assert.Same(Wall, s.GetHost(Floor));
            });
        }

        [Fact]
        public void PerElementValues()
        {
            InWindow((ext, s) =>
            {
                string value = "7";
                Assert.True(s.SetValue(Wall, REXParameter.ParameterType.Tag, ref value));

                Assert.Equal("7", s.GetValue(Wall, REXParameter.ParameterType.Tag));
                // An element with no value set reads as "".
                Assert.Equal("", s.GetValue(Floor, REXParameter.ParameterType.Tag));
            });
        }

        [Fact]
        public void SelectionQueries_FollowRebarToItsHost()
        {
            // A rebar hosted by the wall, so selection queries can follow it to the wall's data.
            Element rebar = new Rebar(Wall);
            ElementSet selection = Host.UiApp.ActiveUIDocument.Selection.Elements;
            InWindow((ext, s) =>
            {
                string name = ext.OnGetExtensionName(REXExtensionNameContext.DataSerialization);
                Assert.True(s.NoSelection());
                s.SaveToHost(Wall);
                selection.Insert(rebar);

                Element host = null;
                Assert.Equal(name, s.GetExtensionIdFromSelection(ref host));
                Assert.Same(Wall, host);
                Assert.Same(Wall, s.GetHostElement(rebar));
                host = null;
                // Asked about the rebar directly with false, no extension id is found.
                Assert.Equal("", s.GetExtensionIdFromElement(rebar, ref host, false));
                Assert.True(s.IsExtensionsData(Wall));
                Assert.False(s.IsExtensionsData(rebar));

                selection.Insert(Wall);
                // With the rebar and its host wall selected, the plain call reports no
                // multiselection, but the call with false does.
                Assert.False(s.Multiselection());
                Assert.True(s.Multiselection(false));
                selection.Insert(Floor);
                Assert.True(s.Multiselection());

                s.SaveToHost(Floor);
                List<Element> hosts = new List<Element>();
                // With false one name is returned for the two data elements; with true there is
                // one per element, and the hosts come back as wall then floor.
                Assert.Equal(new[] { name }, s.GetExtensionsListIdFromSelection(ref hosts, false));
                hosts = new List<Element>();
                Assert.Equal(new[] { name, name }, s.GetExtensionsListIdFromSelection(ref hosts, true));
                Assert.Equal(new[] { Wall, Floor }, hosts);
            });
        }

        [Fact]
        public void DynamicUpdateSwitches()
        {
            InWindow((ext, s) =>
            {
                // Switches default to on; turning one element's switch off leaves other elements
                // on.
                Assert.True(s.IsDynamicUpdateEnabled(Wall));
                s.EnableDynamicUpdate(Wall, false);
                Assert.False(s.IsDynamicUpdateEnabled(Wall));
                Assert.True(s.IsDynamicUpdateEnabled(Floor));

                Assert.True(s.IsModuleDynamicUpdateEnabled());
                s.EnableModuleDynamicUpdate(false);
                Assert.False(s.IsModuleDynamicUpdateEnabled());
                // Turning the module off leaves another module's global switch on.
                Assert.True(s.IsGlobalDynamicUpdateEnabled("Other"));

                Assert.True(s.IsGlobalDynamicUpdateEnabled());
                // With the global switch off, the module also reports off.
                s.EnableGlobalDynamicUpdate(false);
                Assert.False(s.IsGlobalDynamicUpdateEnabled());
                Assert.False(s.IsModuleDynamicUpdateEnabled());
            });
        }

        [Fact]
        public void RegionalSettings_KeptOnProjectInformation_ForTheNextStart()
        {
            InWindow((ext, s) =>
            {
                string xml = "<RegionalSettings Selected=\"is-IS\" />";
                Assert.True(Regional(ext).Load(ref xml));
                // What the regional settings dialog's OK does.
                Assert.True(ext.MainAccess.Event(REXAccess.REXAccessEvent.SaveRegionalSettings));
            });
            // A second window start reads the settings saved by the first.
            InWindow((ext, s) => Assert.Equal("is-IS", Regional(ext).Selected.Name));
        }

        [Fact]
        public void RemoveOneExtension_ThenClearAll()
        {
            InWindow((ext, s) =>
            {
                string value = "7";
                s.SaveToHost(Wall);
                s.SaveToHost(Wall, "blob", (object)1);
                s.SetValue(Wall, REXParameter.ParameterType.Tag, ref value);
                s.SaveToProject(REXSystem.DataOperationType.All);

                // Removing the extension data keeps the named blob; only ClearHost removes blob,
                // state and per-element value together.
                Assert.True(s.RemoveFromHost(Wall));
                Assert.False(s.LoadFromHost(Wall));
                Assert.Equal(1, s.LoadFromHost(Wall, "blob"));
                Assert.True(s.RemoveFromProject(REXSystem.DataOperationType.All));
                Assert.False(s.LoadFromProject(REXSystem.DataOperationType.All));

                Assert.True(s.ClearHost(Wall));
                Assert.Null(s.LoadFromHost(Wall, "blob"));
                Assert.Equal(State.Missing, s.State(Wall));
                Assert.Equal("", s.GetValue(Wall, REXParameter.ParameterType.Tag));
            });
        }
    }
}
