/*
 * Drives the BelveTro application and the REX framework through whole scenarios: logging and the
 * log dialog, extension data in files, strings and a stack, templates, the settings file, the
 * checks made before creation, and resolving assemblies from shared folders. Each test uses a
 * TestHost with its own root folder, creates the extension through Create without showing a
 * window, and closes the application in a finally block. Expected dialogs are answered by a
 * UiScript, whose ThrowIfFailed is called once the script has ended so that a failure inside a
 * handler still fails the test. WriteSettings writes the settings.xml that Create then obeys, and
 * FrameworkHook calls the framework's hooks past BelveTro's overrides.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Windows.Forms;
using Autodesk.REX.Framework;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using REX.BelveTro;
using REX.BelveTro.Resources.Dialogs;
using REX.Common;
using Xunit;

namespace BelveTro.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void Logger_WritesTheLevelsLetThrough_AndOpensTheLogDialogForCriticalEntries()
        {
            TestHost host = new TestHost();
            REXEnvironment engine = new REXEnvironment("2013");
            REXContext context = new REXContext();
            engine.LoadEngine(ref context);
            string file = Path.Combine(host.Root, "log.txt");
            List<string> dialogs = new List<string>();
            // Two identical handlers, one for each message box the test expects. Each records the
            // box's text and presses OK.
            UiScript script = new UiScript()
                .On(UiScript.IsMessageBox, f => { dialogs.Add(UiScript.MessageText(f)); UiScript.Click(f, "OK"); })
                .On(UiScript.IsMessageBox, f => { dialogs.Add(UiScript.MessageText(f)); UiScript.Click(f, "OK"); });
            try
            {
                using (script.Start())
                {
                    // WARNING is the lowest level written, so the LOG entry below must stay out of
                    // the file.
                    REXLogger.Set("Tests", file, "{level} {message}", REXLogger.Level.WARNING);
                    REXLogger.Log(REXLogger.Level.LOG, "log");
                    REXLogger.Log(REXLogger.Level.WARNING, "warning");
                    // Only "REX error" is expected in the file. The second error has the same
                    // arguments but different text and is not.
                    REXLogger.Log(REXLogger.Level.ERROR, "REX error", true);
                    REXLogger.Log(REXLogger.Level.ERROR, "other error", true);
                    REXLogger.Log(REXLogger.Level.CRITICAL, "critical");
                    // The flag starts at 0 here. It is set to 1 before the notice, which is then
                    // expected to open the second dialog.
                    Assert.Equal(0, engine.GetRegistryData("MonitorAllExceptions"));
                    engine.SetRegistryData("MonitorAllExceptions", 1);
                    REXLogger.Log(REXLogger.Level.NOTICE, "notice");
                }
            }
            finally
            {
                // Resetting the flag and the logger here stops later tests in the process from
                // writing to this file.
                engine.SetRegistryData("MonitorAllExceptions", 0);
                REXLogger.Set("", "");
            }
            script.ThrowIfFailed();

            // Entries follow the "{level} {message}" pattern with a bracketed one-letter level:
            // WARNING and "warning" give "[W] warning".
            Assert.Equal(new[] { "[W] warning", "[E] REX error", "[C] critical" }, File.ReadAllLines(file));
            // The two errors and the warning opened no dialog. Only the critical entry did, and
            // the notice did once the flag was on.
            Assert.Equal(new[] { "critical", "notice" }, dialogs);
        }

        [Fact]
        public void ExtensionData_GoesToFilesStringsAndTheStack_AndTheHeaderRefusesOtherOrNewerData()
        {
            TestHost host = new TestHost();
            REX.BelveTro.Application app = new REX.BelveTro.Application();
            REXContext context;
            Assert.True(Create(host, app, out context));
            Extension extension = (Extension)app.GetExtension();
            REXSystem system = extension.System;
            try
            {
                // Temporary files are numbered in order of creation, 0 then 1. SaveToFile(false)
                // writes the standard REX.BelveTro.rxd that is read back further down.
                string temp0 = system.SaveToTempFile(), temp1 = system.SaveToTempFile();
                Assert.True(system.SaveToFile(false));
                Assert.EndsWith("REX.BelveTro.0.rxd", temp0);
                Assert.EndsWith("REX.BelveTro.1.rxd", temp1);
                // Loading replaces the data object instead of filling the old one, which NotSame
                // checks.
                DataSerializable loaded = extension.Data.DataSerializableRef;
                Assert.True(system.LoadFromFile(temp1));
                Assert.NotSame(loaded, extension.Data.DataSerializableRef);
                Assert.Equal(REXInterfaceType.Revit, extension.Data.ProductType);
                // RemoveTempFiles must delete both numbered files.
                system.RemoveTempFiles();
                Assert.False(File.Exists(temp0) || File.Exists(temp1));
                // The standard file is kept
                Assert.True(system.LoadFromFile(false));

                string[] strings = null;
                Assert.True(system.SaveToString(ref strings, REXSystem.DataOperationType.All));
                Assert.True(system.LoadFromString(ref strings, REXSystem.DataOperationType.All));
                // CheckExtensionModuleData accepts the strings that were just saved.
                Assert.True(system.CheckExtensionModuleData(ref strings, REXSystem.DataOperationType.Data));
                Assert.True(system.SaveToStringEx(ref strings, REXSystem.DataOperationType.All));
                Assert.True(system.LoadFromStringEx(ref strings, REXSystem.DataOperationType.All));
                // Text that no save produced makes LoadFromStringEx return false.
                strings = new[] { "no data!" };
                Assert.False(system.LoadFromStringEx(ref strings, REXSystem.DataOperationType.All));
                // Merged data follows a separator on the last line, or on a line of its own
                string[] add = { "data" }, to = { "line", "last" }, none = null;
                // Worked example: to becomes {"line", "last<@#SEP#@>data"}, while the null none
                // becomes the single line "<@#SEP#@>data".
                Assert.True(system.MergeStrings(ref add, ref to));
                Assert.True(system.MergeStrings(ref add, ref none));
                Assert.Equal(new[] { "line", "last<@#SEP#@>data", "<@#SEP#@>data" }, to.Concat(none));

                // One push allows exactly one pop, and a second pop on the emptied stack returns
                // false.
                Assert.True(system.DataStackPush(REXSystem.DataOperationType.All, REXExtensionData.DataMode.ModeObject));
                Assert.True(system.DataStackPop(REXSystem.DataOperationType.All, REXExtensionData.DataMode.ModeObject));
                Assert.False(system.DataStackPop(REXSystem.DataOperationType.All, REXExtensionData.DataMode.ModeObject));

                // The header: another extension's name, a newer data version, a newer format
                byte[] saved = File.ReadAllBytes(Path.Combine(new REXEnvironment("2013").GetUserLocation(), "REX.BelveTro.rxd"));
                string changed = Path.Combine(host.Root, "changed.rxd");
                // Each lambda is its own delegate, so the keys stay distinct. "REX.BelveTro" has
                // 12 characters, so offset 11 is its last letter and the stored name becomes
                // REX.BelveTrX. Each value is the status the failed load must leave.
                foreach (KeyValuePair<Action<byte[]>, REXExtensionData.OperationStatus> change in new Dictionary<Action<byte[]>, REXExtensionData.OperationStatus>
                {
                    { b => b[Find(b, "REX.BelveTro") + 11] = (byte)'X', REXExtensionData.OperationStatus.OperationStatusBadExtension },
                    { b => b[0] = 2, REXExtensionData.OperationStatus.OperationStatusNewExtension },
                    { b => b[4] = 7, REXExtensionData.OperationStatus.OperationStatusNewExtension }
                })
                {
                    // Every change starts from a fresh copy of the saved bytes, so no change
                    // carries into the next.
                    byte[] bytes = (byte[])saved.Clone();
                    change.Key(bytes);
                    File.WriteAllBytes(changed, bytes);
                    Assert.False(system.LoadFromFile(changed));
                    Assert.Equal(change.Value, extension.Data.Status);
                }
            }
            finally
            {
                app.Close();
            }
        }

        [Fact]
        public void Templates_AreSavedAndLoadedAtTheTemplatePathReference()
        {
            TestHost host = new TestHost();
            REX.BelveTro.Application app = new REX.BelveTro.Application();
            REXContext context;
            Assert.True(Create(host, app, out context));
            REXExtension extension = app.GetExtension();
            string path = Path.Combine(host.Root, "template.rxd");
            try
            {
                // BelveTro's own hooks keep no templates
                context.Extension.References["REX_TemplatePath"] = path;
                Assert.True(extension.OnSaveTemplate());
                Assert.False(File.Exists(path));

                // The framework's hooks, which an extension keeps unless it overrides them
                context.Extension.References.Remove("REX_TemplatePath");
                // With no REX_TemplatePath reference, the framework hook picks a temporary file
                // and stores its path under that reference. The load that follows then reads that
                // file back.
                Assert.True(FrameworkHook(extension, "OnSaveTemplate"));
                string temp = (string)context.Extension.References["REX_TemplatePath"];
                Assert.EndsWith("REX.BelveTro.0.rxd", temp);
                Assert.True(FrameworkHook(extension, "OnLoadTemplate"));

                context.Extension.References["REX_TemplatePath"] = path;
                // The path names a file not yet written, so loading fails until the save below
                // creates it.
                Assert.False(FrameworkHook(extension, "OnLoadTemplate"));
                Assert.True(FrameworkHook(extension, "OnSaveTemplate"));
                Assert.True(File.Exists(path));
                Assert.True(FrameworkHook(extension, "OnLoadTemplate"));
            }
            finally
            {
                app.Close();
            }
        }

        [Fact]
        public void SettingsFile_ChangesWhatCreateDoes()
        {
            TestHost host = new TestHost();
            // form='control' must give REXControlMode.Control. parameters='false' is read as a
            // value: ReadStatus.Parameters records that it was read, while Parameters holds false.
            WriteSettings(host, "<languages supported='true'/><context name='RevitAPI' supported='true' form='control' parameters='false' optionlist='subscription'/>");
            REX.BelveTro.Application app = new REX.BelveTro.Application();
            REXContext context;
            Assert.True(Create(host, app, out context));
            try
            {
                Assert.Equal(REXControlMode.Control, context.Control.ControlMode);
                // In control mode Show returns false, and Control hands out the MainControl.
                Assert.False(app.Show());
                Assert.IsType<MainControl>(app.Control());
                Assert.True(app.GetExtension().ExtensionContext.Control.LanguagesSupport);
                // The lower-case "revitapi" finds the context named RevitAPI, so context names
                // match regardless of case.
                REXExtensionSettingsContext settings = app.GetExtension().GetSettings().FindContext("revitapi");
                Assert.True(settings.ReadStatus.Parameters && !settings.Parameters);
                Assert.True(settings.CheckOption(REXExtensionSettingsContext.OptionList.Subscription));
            }
            finally
            {
                app.Close();
            }

            // Without a user interface the command runs at once: no window, only the question
            WriteSettings(host, "<userinterface supported='false'/>");
            bool window = false;
            // window is or-ed over every form the predicate sees, so a single main form at any
            // point makes it true. Only message boxes are answered, with No.
            host.Execute(new UiScript()
                .On(f => { window |= UiScript.IsMainForm(f); return UiScript.IsMessageBox(f); }, f => UiScript.Click(f, "No")));
            Assert.False(window);
        }

        [Fact]
        public void Checks_PassForThisEngineAndProduct_AndRefuseAnOlderEngineAndUnsupportedContexts()
        {
            TestHost host = new TestHost();
            string architecture = IntPtr.Size == 8 ? "x64" : "x86";
            // Every condition here is meant to hold: the version equals the product's 2013.0, the
            // architecture is the process's own, and the XML escape &lt; gives the rule "< 1.0".
            WriteSettings(host, "<context name='RevitAPI' supported='true' version='2013.0' architecture='" + architecture + "' os.disable='&lt; 1.0'/>");
            REX.BelveTro.Application app = new REX.BelveTro.Application();
            REXContext context;
            Assert.True(Create(host, app, out context, new Version(2013, 0, 0, 0)));
            app.Close();

            // Empty settings leave the engine version as the only cause. NewerEngineApplication
            // reports 2014.0.0.0, and the expected message is "Version 1.0".
            Assert.Equal("Version 1.0", Refused(host, new NewerEngineApplication(), null));
            string notSupported = "This extension does not support this product.";
            Assert.Equal(notSupported, Refused(host, new REX.BelveTro.Application(), "supported='false'"));
            // Names the architecture that this process is not.
            Assert.Equal(notSupported, Refused(host, new REX.BelveTro.Application(), "supported='true' architecture='" + (IntPtr.Size == 8 ? "x86" : "x64") + "'"));
            // The rule ">= 1.0" covers every OS version.
            Assert.Equal(notSupported, Refused(host, new REX.BelveTro.Application(), "supported='true' os.disable='&gt;= 1.0'"));
            // Product 2013.0 is below the required 2014.0, and the message names both versions on
            // two lines.
            Assert.Equal("This extension needs version 2014.0 of the product or later.\nThe product is version 2013.0.",
                Refused(host, new REX.BelveTro.Application(), "supported='true' version='2014.0'"));
        }

        [Fact]
        public void SharedAssemblies_AreResolvedFromTheEngineSharedFolders()
        {
            TestHost host = new TestHost();
            // Only constructing the application happens before Assembly.Load below must find a
            // file in the host's Shared folder. The object is not kept.
            new REX.BelveTro.Application();
            // A new GUID in the name keeps any earlier run's assembly from matching.
            string name = "Shared" + Guid.NewGuid().ToString("N");
            string folder = Directory.CreateDirectory(Path.Combine(host.Root, "Shared", "Library")).FullName;
            // AssemblyBuilderAccess.Save and AssemblyBuilder.Save exist only on .NET Framework.
            // The empty assembly is written as the dll into Shared\Library under the host root.
            AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Save, folder);
            builder.DefineDynamicModule(name, name + ".dll");
            builder.Save(name + ".dll");

            // Location shows the assembly was loaded from the Shared\Library folder, not found
            // elsewhere.
            Assert.Equal(Path.Combine(folder, name + ".dll"), Assembly.Load(name).Location);
            // A name with no file in any shared folder must still end in FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => Assembly.Load("Missing" + name));
        }

        private class NewerEngineApplication : REX.BelveTro.Application
        {
            public override string GetVersion(REXVersionType Version)
            {
                // Only the engine version is raised to 2014.0.0.0. Every other version type still
                // comes from BelveTro.
                return Version == REXVersionType.ENGINE ? "2014.0.0.0" : base.GetVersion(Version);
            }
        }

        // Creates the extension as DirectRevitAccess does, without showing its window
        private static bool Create(TestHost host, REX.BelveTro.Application app, out REXContext context, Version productVersion = null)
        {
            ExternalCommandData data = host.CommandData;
            string message = "";
            ElementSet elements = new ElementSet();
            context = new REXContext();
            context.Control.Mode = REXMode.Automation;
            context.Control.ControlMode = REXControlMode.Modal;
            new DirectRevitAccess().PresetContext(ref data, ref message, ref elements, ref context);
            // This is set after PresetContext, so the argument, null by default, replaces whatever
            // PresetContext put there.
            context.Product.Version = productVersion;
            // Left empty, Create names it after the application's assembly (the tests' one for a subclass)
            context.Extension.Name = "REX.BelveTro";
            // The && skips app.Create when LoadEngine fails, and the result is then false.
            return new REXEnvironment("REX_AdditionalVersionName").LoadEngine(ref context) && app.Create(ref context);
        }

        // The text of the message box that refuses to create the extension
        private static string Refused(TestHost host, REX.BelveTro.Application app, string settings)
        {
            // A null settings string writes an empty control element. Otherwise the attributes go
            // into a RevitAPI context element.
            WriteSettings(host, settings == null ? "" : "<context name='RevitAPI' " + settings + "/>");
            string text = null;
            // text stays null if no message box appears.
            UiScript script = new UiScript().On(UiScript.IsMessageBox, f => { text = UiScript.MessageText(f); UiScript.Click(f, "OK"); });
            REXContext context;
            using (script.Start())
                Assert.False(Create(host, app, out context, new Version(2013, 0, 0, 0)));
            script.ThrowIfFailed();
            return text;
        }

        private static void WriteSettings(TestHost host, string control)
        {
            // Each call overwrites settings.xml, so a test's later call replaces its earlier
            // settings.
            string folder = Directory.CreateDirectory(Path.Combine(host.Root, "Configuration", "Default", "REX.BelveTro")).FullName;
            File.WriteAllText(Path.Combine(folder, "settings.xml"), "<ROXML><settings><control>" + control + "</control></settings></ROXML>");
        }

        private static int Find(byte[] bytes, string text)
        {
            // The name is matched as UTF-8 bytes, testing every offset in turn. First throws
            // InvalidOperationException when the name is absent.
            byte[] find = Encoding.UTF8.GetBytes(text);
            return Enumerable.Range(0, bytes.Length).First(i => bytes.Skip(i).Take(find.Length).SequenceEqual(find));
        }

        // Calls the framework's own hook, not the extension's override of it
        private static bool FrameworkHook(REXExtension extension, string name)
        {
            // Skipping visibility checks and owning the method by the test module let it call
            // REXExtension's method.
            DynamicMethod method = new DynamicMethod(name, typeof(bool), new[] { typeof(REXExtension) }, typeof(LibraryTests).Module, true);
            ILGenerator il = method.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            // OpCodes.Call binds to REXExtension's own body, unlike the callvirt a normal C# call
            // emits, so BelveTro's override is bypassed.
            il.Emit(OpCodes.Call, typeof(REXExtension).GetMethod(name));
            il.Emit(OpCodes.Ret);
            return (bool)method.Invoke(null, new object[] { extension });
        }
    }
}
