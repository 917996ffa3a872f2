/*
 * Tests for the extension's unit handling, event service and regional settings, each run against
 * the host stubs that TestHost sets up. Most tests open the extension's main window through
 * TestHost.InWindow or a UiScript and register UnitTextBox controls with the window's REXDFM. Each
 * value is then set or read in one of three unit levels: base, interface or display. The event
 * test counts the document changes that reach an extension, and the regional test walks the
 * command's dialog twice through queued script steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.REX.Framework;
using Autodesk.Revit.DB;
using REX.Common;
using REX.Common.Events.Revit;
using REX.Controls.Common;
using Xunit;

namespace BelveTro.Tests
{
    public class UnitsTests
    {
        /// <summary>
        /// Adds the box to the open form before it is registered, so the REXDFM sees a control that
        /// already has a parent.
        /// </summary>
        private static UnitTextBox Box(Form form, string name, object tag = null)
        {
            UnitTextBox box = new UnitTextBox { Name = name, Tag = tag };
            form.Controls.Add(box);
            return box;
        }

        [Fact]
        public void PreferencesChange_RereadsTheProjectUnits_KeepingValuesAndRanges()
        {
            TestHost host = new TestHost();
            host.InWindow((ext, f) =>
            {
                // The length box is registered with precision 1 and a base maximum of 3 m, so the
                // later unit change has a value and a range to carry over.
                UnitTextBox length = Box(f, "Length");
                ext.DFM.AddUnitObject(length, EUnitType.Length, 1);
                ext.DFM.SetDataBase(length, 2.5);
                ext.DFM.SetBaseMaxValue(length, true, 3);
                UnitTextBox display = Box(f, "Display");
                // This box carries its own millimetre display definition, so a change of project
                // units must leave its text alone.
                ext.DFM.AddDisplayUnitObject(display, EUnitType.Length, 1, new REXDFM.DisplayDefinition { UnitDefinition = "mm", UnitSymbol = "mm", DisplayType = REXUnitsDisplayTypes.REX_DisplayNormal });
                ext.DFM.SetDataBase(display, 2.5);
                Assert.Equal("2.50 m", length.Text);
                Assert.Equal("2500 mm", display.Text);

                // Switching the document to imperial alone does nothing visible; the preferences
                // event passed to the application makes the REXDFM read the project units again.
                host.Doc.DisplayUnitSystem = DisplayUnit.IMPERIAL;
                REXEvent ev = new REXEvent { Event = REXEventType.REXEvent_Preferences };
                ext.ThisApplication.Event(ref ev);

                Assert.Equal("8.203125 ft", length.Text);
                Assert.Equal("2500 mm", display.Text);
                // The 3 m maximum is kept in base units and shown in feet: 3 / 0.3048 ≈ 9.842520
                // ft.
                Assert.Equal(3 / 0.3048, length.RangeMax, 6);
                Assert.True(length.RangeMaxCheck);
                // The base value stays at 2.5 m (to two places) after the conversion, so only the
                // shown text changed.
                Assert.Equal(2.5, ext.DFM.GetDataBase(length), 2);
            });
        }

        [Fact]
        public void Dfm_RegistersUnitControls_AndConvertsBetweenUnits()
        {
            new TestHost().InWindow((ext, f) =>
            {
                // The Tag strings choose the unit type of each box; "UC_Length 2" gives the area
                // box, shown in m2.
                UnitTextBox length = new UnitTextBox { Name = "Length", Tag = "UC_Length" };
                UnitTextBox area = new UnitTextBox { Name = "Area", Tag = "UC_Length 2" };
                UnitTextBox forces = new UnitTextBox { Name = "Forces", Tag = "UC_Force", Complex = true };
                Panel inner = new Panel();
                inner.Controls.Add(area);
                UserControl group = new UserControl();
                group.Controls.AddRange(new Control[] { length, inner, forces });
                f.Controls.Add(group);
                REXDFM dfm = ext.DFM;
                // CreateGroupControl searches nested containers too: the area box inside the inner
                // Panel is counted, giving 3. Registering the length box again returns false.
                dfm.CreateGroupControl(group);
                Assert.Equal(3, dfm.Count);
                Assert.False(dfm.AddUnitObject(length));

                // 10 interface units become 10 × 0.3048 = 3.048 m, shown as "3.05 m". The
                // following asserts show the base value itself is kept as 3.05, so the interface
                // read gives back 3.05 / 0.3048 rather than 10.
                dfm.SetDataInterface(length, 10);
                dfm.SetDataBase(area, 2);
                // The complex box holds a list of values in base units; 1500 and 2500 appear as
                // "1.50; 2.50 kN".
                dfm.SetComplexDataBase(forces, new List<double> { 1500, 2500 });
                Assert.Equal(new[] { "3.05 m", "2.0000 m2", "1.50; 2.50 kN" }, new[] { length.Text, area.Text, forces.Text });
                Assert.Equal(3.05, dfm.GetDataBase(length), 6);
                Assert.Equal(3.05 / 0.3048, dfm.GetDataInterface("Length"), 6);
                Assert.Equal(new List<double> { 1500, 2500 }, dfm.GetComplexDataInterface(forces));
                dfm.SetDataDisplay(length, 4);
                Assert.Equal(4, dfm.GetDataDisplay(length));
                Assert.Equal("4.00 m", dfm.GetDataText(length));
                // Removal goes by the control's Name. Reading a removed box then gives 0.
                Assert.True(dfm.RemoveUnitObject("Area"));
                Assert.Equal(0, dfm.GetDataBase(area));
            });
        }

        [Fact]
        public void Dfm_ChecksRangesAndUserValidation_InBaseUnits_AndReportsEachChange()
        {
            new TestHost().InWindow((ext, f) =>
            {
                UnitTextBox force = Box(f, "Force");
                REXDFM dfm = ext.DFM;
                dfm.AddUnitObject(force, EUnitType.Force, 1);
                List<string> events = new List<string>();
                dfm.ControlUnitObjectError += o => events.Add("error " + o.Text);
                dfm.ControlUnitObjectOk += o => events.Add("ok " + o.Text);

                // The limits are given at different levels but end up in the same units: base
                // maximum 5000 and interface minimum 1000 show as 1.0 and 5.0 on the box.
                dfm.SetBaseMaxValue(force, true, 5000);
                dfm.SetInterfaceMinValue(force, true, 1000);
                Assert.Equal(new[] { 1.0, 5.0 }, new[] { force.RangeMin, force.RangeMax });
                // 4000 and 2000 lie inside 1000..5000, and 6000 lies above it. The display value
                // 0.2 becomes 200, which is below the minimum.
                Assert.Equal(new[] { true, false, true, false },
                    new[] { dfm.ValidateDataBase(force, 4000), dfm.ValidateDataBase(force, 6000), dfm.ValidateDataInterface(force, 2000), dfm.ValidateDataDisplay(force, 0.2) });

                // "7" is read in display units, 7000, which is over the maximum. "abc" cannot be
                // parsed, so the stored base value falls to 0. Both raise the error event, and the
                // box stays the only one that is not OK.
                dfm.SetDataText(force, "7");
                dfm.SetDataText(force, "abc");
                Assert.Equal(0, dfm.GetDataBase(force));
                Assert.Same(force, dfm.GetObjectsOfNotOkState().Single());

                List<double> seen = new List<double>();
                // The user function receives base values. 4000 passes the range but fails v <
                // 3000, so it reports an error, while 2000 is OK. Distinct is used because the
                // function may be called more than once for the same value.
                dfm.SetUserValidFunction(force, (v, o) => { seen.Add(v); return v < 3000; });
                dfm.SetDataText(force, "4");
                dfm.SetDataText(force, "2");
                Assert.Equal(new[] { "error 7", "error abc", "error 4", "ok 2" }, events);
                Assert.Equal(new[] { 4000.0, 2000.0 }, seen.Distinct());

                // A control with a display definition of its own also validates in base units
                UnitTextBox display = Box(f, "Display");
                dfm.AddDisplayUnitObject(display, EUnitType.Length, 1, new REXDFM.DisplayDefinition { UnitDefinition = "mm", UnitSymbol = "mm", DisplayType = REXUnitsDisplayTypes.REX_DisplayNormal });
                dfm.SetUserValidFunction(display, (v, o) => v < 3);
                // With the mm display, 2.5 and 3.5 are base metres compared against 3, not
                // millimetres.
                Assert.Equal(new[] { true, false }, new[] { dfm.ValidateDataBase(display, 2.5), dfm.ValidateDataBase(display, 3.5) });
            });
        }

        /// <summary>
        /// A bare extension that only counts the events it receives, so the service can be tested
        /// without a window.
        /// </summary>
        private class EventCounter : REXExtension
        {
            public int Events;

            /// <summary>
            /// Built with no application: only OnEvent is exercised.
            /// </summary>
            public EventCounter()
                : base(null)
            {
            }

            public override object OnEvent(ref REXEvent EventStruct)
            {
                Events++;
                return null;
            }
        }

        [Fact]
        public void EventService_PassesDocumentChanges_UnlessSuspendedOrDetached()
        {
            TestHost host = new TestHost();
            EventCounter ext = new EventCounter();
            REXRevitEventService service = new REXRevitEventService(host.UiApp, ext);

            // The first registration returns true. The second, duplicate call is made only to show
            // that it does not double the count.
            Assert.True(service.AddEventOn(REXEventType.REXEvent_Preferences));
            service.AddEventOn(REXEventType.REXEvent_Preferences);
            // Four unit changes are made: the first and third are delivered, the suspended one is
            // dropped and the one after Detach is not seen, giving 2.
            host.Doc.DisplayUnitSystem = DisplayUnit.IMPERIAL;
            service.SuspendEvents();
            host.Doc.DisplayUnitSystem = DisplayUnit.METRIC;
            service.ResumeEvents();
            host.Doc.DisplayUnitSystem = DisplayUnit.IMPERIAL;
            service.Detach();
            host.Doc.DisplayUnitSystem = DisplayUnit.METRIC;

            Assert.Equal(2, ext.Events);
        }

        [Fact]
        public void RegionalSettingsCommand_PicksARegion_ThatTheDocumentKeeps()
        {
            TestHost host = new TestHost();
            Func<Form, bool> isRegional = f => f.Text == "Regional settings";
            // The first step runs on the main window. Each PerformClick inside it opens the modal
            // "Regional settings" dialog and blocks until that dialog closes, so the two later
            // steps handle those dialogs in order: the first is cancelled and the second picks
            // fr-FR.
            host.Execute(new UiScript().On(UiScript.IsMainForm, f =>
            {
                REXExtension ext = ((REXExtensionForm)f).REXExtension;
                // Regional settings support is switched on before AddCommands, so the commands add
                // both a tool bar button and a File menu item for it.
                ext.ExtensionContext.Control.RegionalSettingsSupport = true;
                ext.AddCommands();
                ToolStrip[] strips = UiScript.All(f).OfType<ToolStrip>().ToArray();
                ToolStripItem button = strips.Single(s => s.Name == "ToolBar").Items["ToolStripButtonRS"];
                ToolStripItem menuItem = ((ToolStripDropDownItem)strips.Single(s => s.Name == "ToolMenu").Items["ToolStripButtonFile"]).DropDownItems["ToolStripMenuItemRS"];
                Assert.Equal(new[] { "Regional settings", "Regional settings" }, new[] { button.Text, menuItem.Text });
                string region = ext.System.RegionalSettings.Regional.Name;

                // The button's dialog is cancelled, so the region is unchanged. The menu item's
                // dialog returns OK with fr-FR.
                button.PerformClick();
                Assert.Equal(region, ext.System.RegionalSettings.Regional.Name);
                menuItem.PerformClick();
                Assert.Equal("fr-FR", ext.System.RegionalSettings.Regional.Name);
                UiScript.Click(f, "Cancel");
            })
            .On(isRegional, f => UiScript.Click(f, "Cancel"))
            .On(isRegional, f =>
            {
                ListBox list = UiScript.All(f).OfType<ListBox>().Single();
                list.SelectedItem = list.Items.Cast<REXRegional>().Single(r => r.Name == "fr-FR");
                UiScript.Click(f, "OK");
            }));

            // A second run of the command on the same host starts with fr-FR already chosen.
            host.InWindow((ext, f) => Assert.Equal("fr-FR", ext.System.RegionalSettings.Regional.Name));
        }
    }
}
