/*
 * Exercises the REX.Common helpers: packing values into a GUID, version strings and numbers,
 * chained resource managers, string serialization through a subclass, an owner-drawn image combo
 * box, registry lookups of cooperating products, and the process and modal-loop helpers. Each test
 * builds its own inputs, but some set process-wide state. The thread culture is restored in a
 * finally block, while the resource managers given to REXResources and the registry folder picked
 * through an environment variable are left as set.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using REX.Common;
using REX.Common.Engine.Controls;
using Xunit;

namespace BelveTro.Tests
{
    public class HelpersTests
    {
        [Fact]
        public void GuidDataPacking_GivesTheValuesBack_AndRefusesOutOfRange()
        {
            Guid source = Guid.NewGuid();
            Guid packed = REXGuid.SetDataToGuid(source, 1, 0x12, 0x34, 0x567);

            long type, major, minor, version;
            REXGuid.GetDataFromGuid(packed, out type, out major, out minor, out version);

            Assert.Equal(new long[] { 1, 0x12, 0x34, 0x567 }, new[] { type, major, minor, version });
            // Substring(9) skips the first eight hex digits and their hyphen. So packing may
            // rewrite only that first 32-bit group and must keep the rest of the GUID unchanged.
            Assert.Equal(source.ToString().Substring(9), packed.ToString().Substring(9));
            // xUnit's Assert.Throws wants exactly System.Exception, not a subclass. A type of 16
            // and a version of 0x1000 are expected to be refused, while the 1 and 0x567 packed
            // above are accepted.
            Assert.Throws<Exception>(() => REXGuid.SetDataToGuid(source, 16, 0, 0, 0));
            Assert.Throws<Exception>(() => REXGuid.SetDataToGuid(source, 0, 0, 0, 0x1000));
        }

        [Fact]
        public void VersionStrings_LeaveOutZeroParts_AndReadWithAPointInAnyCulture()
        {
            // Without the second argument the revision 7 is dropped, and a zero build is left out
            // too, giving "2013.1". A non-zero build stays, giving "2013.1.2".
            Assert.Equal("2013.1", REXVersionSupport.GetVersionString(new Version(2013, 1, 0, 7)));
            Assert.Equal("2013.1.2", REXVersionSupport.GetVersionString(new Version(2013, 1, 2, 7)));
            // Passing true adds the revision, but a zero revision is still left out, as the next
            // check shows.
            Assert.Equal("2013.1.2.7", REXVersionSupport.GetVersionString(new Version(2013, 1, 2, 7), true));
            Assert.Equal("2013.1.2", REXVersionSupport.GetVersionString(new Version(2013, 1, 2, 0), true));

            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // German culture writes a comma as the decimal separator, so these checks prove the
            // version is read with a point: "2.10" must give 2.1.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(2.1, REXVersionSupport.GetVersionDouble("2.10"));
                // Only major and minor go into the number: 2013, 1, 2 gives 2013.1.
                Assert.Equal(2013.1, REXVersionSupport.GetVersionDouble(new Version(2013, 1, 2)));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ExtraResourceManagers_GiveTheFirstText_SkippingManagersThatFail()
        {
            // The test assembly holds no resources of this name, so any lookup through this
            // manager fails. It is added first to show that GetText moves on to the next manager.
            REXResources.AddResourceManager(new ResourceManager("No.Such.Resources", typeof(HelpersTests).Assembly));
            REXResources.AddResourceManager(REX.BelveTro.Properties.Resources.ResourceManager);
            REXResources.AddResourceManager(REX.BelveTro.Resources.Strings.Texts.ResourceManager);

            // The first manager that has the key supplies the text. A key that no manager has
            // gives null rather than an exception.
            Assert.Equal("Clean Project from REX Data", REXResources.GetText("REX_ModuleDescription"));
            Assert.Null(REXResources.GetText("No_Such_Text"));
        }

        /// <summary>
        /// OnSave writes Value followed by the names of the operation and data mode it was called
        /// with, so after a load Value shows which arguments the save passed. Fail makes OnSave
        /// report failure after it has written.
        /// </summary>
        private class Helper : REXSerializationHelper
        {
            public string Value;
            public bool Fail;

            public override bool OnSave(ref BinaryWriter Data, REXSystem.DataOperationType Operation, REXExtensionData.DataMode DataModeSet)
            {
                Data.Write(Value + Operation + DataModeSet);
                return !Fail;
            }

            public override bool OnLoad(ref BinaryReader Data, REXSystem.DataOperationType Operation, REXExtensionData.DataMode DataModeSet)
            {
                Value = Data.ReadString();
                return true;
            }
        }

        [Fact]
        public void SerializationHelper_RoundTripsThroughStrings_AndRefusesOtherText()
        {
            Helper saved = new Helper { Value = "v" }, loaded = new Helper();
            string[] strings = null, stringsEx = null, text = { "not Base64!" };

            Assert.True(saved.SaveToString(ref strings, REXSystem.DataOperationType.Data));
            Assert.True(saved.SaveToStringEx(ref stringsEx, REXSystem.DataOperationType.All, REXExtensionData.DataMode.ModeFile));
            Assert.True(loaded.LoadFromString(ref strings, REXSystem.DataOperationType.Data));
            // SaveToString takes no mode, and the helper received ModeObject, as "vDataModeObject"
            // shows. SaveToStringEx passed on the ModeFile it was given.
            Assert.Equal("vDataModeObject", loaded.Value);
            Assert.True(loaded.LoadFromStringEx(ref stringsEx, REXSystem.DataOperationType.All));
            Assert.Equal("vAllModeFile", loaded.Value);
            // Text that no save produced makes the load return false instead of throwing.
            Assert.False(loaded.LoadFromStringEx(ref text, REXSystem.DataOperationType.All));

            saved.Fail = true;
            Assert.False(saved.SaveToString(ref strings, REXSystem.DataOperationType.All));
            // After a failed OnSave the output is an empty array, not null and not the earlier
            // strings, since Assert.Empty throws on null.
            Assert.Empty(strings);
        }

        /// <summary>
        /// Draw calls the protected OnDrawItem directly, giving item index its own 80 by 16 band
        /// starting at y = index * 16. So band 0 is rows 0 to 15 and band 3 is rows 48 to 63.
        /// </summary>
        private class Combo : ComboBoxImage
        {
            public void Draw(Graphics graphics, int index, DrawItemState state)
            {
                OnDrawItem(new DrawItemEventArgs(graphics, Font, new Rectangle(0, index * 16, 80, 16), index, state));
            }
        }

        [Fact]
        public void ImageComboBox_DrawsTheSelection_ImagesAndItemColours()
        {
            Bitmap image = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(image))
                g.Clear(Color.Lime);
            Combo box = new Combo();
            box.ImageList.Images.Add(image);
            // Item 0 has red text and image index -1. Item 1 is built from image index 0 alone.
            // Item 2 is a plain string, drawn selected below. Item 3 has blue text and image 0.
            box.Items.AddRange(new object[] { new ImageComboItem("Red", -1, true, Color.Red), new ImageComboItem(0), "Plain", new ImageComboItem("Blue", 0, false, Color.Blue) });

            Bitmap canvas = new Bitmap(80, 64);
            using (Graphics g = Graphics.FromImage(canvas))
            {
                box.Draw(g, 0, DrawItemState.None);
                box.Draw(g, 1, DrawItemState.None);
                box.Draw(g, 2, DrawItemState.Selected);
                box.Draw(g, 3, DrawItemState.None);
            }

            // Scans all 1280 pixels of band 0 for a strong red, the colour given to item 0.
            Assert.Contains(Enumerable.Range(0, 80 * 16).Select(i => canvas.GetPixel(i % 80, i / 80)), c => c.R > 200 && c.G < 60 && c.B < 60);
            // Pixel (8, 24) lies within the first 16 columns of band 1, where the lime image is
            // expected.
            Assert.Equal(Color.Lime.ToArgb(), canvas.GetPixel(8, 24).ToArgb());
            // Pixel (2, 34) lies in band 2, which was drawn with DrawItemState.Selected and so
            // must show the system highlight colour.
            Assert.Equal(SystemColors.Highlight.ToArgb(), canvas.GetPixel(2, 34).ToArgb());
            // An item with text and an image shows both
            Assert.Equal(Color.Lime.ToArgb(), canvas.GetPixel(8, 56).ToArgb());
            // Scans columns 16 to 79 of band 3, right of the image, for the blue text. Here i % 64
            // is the column offset and i / 64 the row offset, giving 1024 pixels in all.
            Assert.Contains(Enumerable.Range(0, 64 * 16).Select(i => canvas.GetPixel(16 + i % 64, 48 + i / 64)), c => c.B > 200 && c.R < 60 && c.G < 60);
        }

        [Fact]
        public void CooperationPaths_AreReadFromTheRegistry()
        {
            // Mono keeps its machine registry in this folder, with key names in lower case.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "belvetro-tests", Guid.NewGuid().ToString("N")));
            // The three keys created here are the whole fixture that the lookups below read.
            RegistryKey machine = Registry.LocalMachine;
            machine.CreateSubKey(@"SOFTWARE\Autodesk\Structural\ASD\RBCT\rbct2010 x64\Directories").SetValue("PATHBIN", @"C:\RBCT\");
            machine.CreateSubKey(@"SOFTWARE\Autodesk\Structural\RSA\2010:2.0\RobotDirectories").SetValue("BinPath", @"C:\RSA");
            machine.CreateSubKey(@"SOFTWARE\Autodesk\AutoCAD\R18.0\acad-8001:409").SetValue("AcadLocation", @"C:\ACAD");

            // A lookup by "rbct2010" is expected to find the key named "rbct2010 x64". "rbct2011"
            // has no key and gives null.
            Assert.Equal(@"C:\RBCT\", REXCooperation.GetCurrentASDPath("rbct2010"));
            Assert.Null(REXCooperation.GetCurrentASDPath("rbct2011"));
            // The argument lists name:version candidates separated by semicolons. 2010_USteel:4.0
            // has no key, so the 2010:2.0 key is used, and a trailing backslash is added to
            // C:\RSA.
            Assert.Equal(@"C:\RSA\", REXCooperation.GetCurrentRSAPath("2010_USteel:4.0;2010:2.0"));
            Assert.Null(REXCooperation.GetCurrentRSAPath("2011"));
            // "18:8001" must reach the R18.0\acad-8001:409 key even though the second argument
            // 9999 appears in no key. "18" without the 8001 part gives null.
            Assert.Equal(@"C:\ACAD\", REXCooperation.GetCurrentAcadPath("17;18:8001", "9999"));
            Assert.Null(REXCooperation.GetCurrentAcadPath("18", "9999"));
        }

        [Fact]
        public void ProcessHelpers_NameTheArchitecture_AndModalLoopWaitsForTheSemaphoreOrTheTimeLimit()
        {
            // IntPtr.Size is 8 only in a 64-bit process, which picks the expected name.
            Assert.Equal(IntPtr.Size == 8 ? "x64" : "x86", REXLibrary.GetProcessArchitecture());

            bool done = false, never = false;
            // done is captured by the Tick lambda, so it lives in a closure field, and the ref
            // given to ModalLoop points at that same field.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) => done = true;
                timer.Start();
                // A WinForms timer ticks only while messages are pumped, so this passes only if
                // ModalLoop keeps the message loop running while it waits. The 10000 limit is far
                // past the 50 ms interval.
                Assert.True(REXLibrary.ModalLoop(ref done, 10, 10000));
            }
            // Nothing ever sets never, so the loop must end on its limit of 200 and return false.
            Assert.False(REXLibrary.ModalLoop(ref never, 10, 200));
        }
    }
}
