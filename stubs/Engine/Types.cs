// Stand-in for the engine that loads and serves extensions: its enums, structs, delegates and event data.
using System;

namespace Autodesk.REX.Framework
{
    // Two names of one meaning share one value. Declared in this order, ToString of value 3 gives its first name under Mono (the one the start sets).
    public enum REXInterfaceType { iftRexNone = 0, REXInterfaceUnknown = 0, REXInterfaceWin = 1, REX_InterfaceMixed = 2, RevitAPI = 3, REX_REVIT = 3, Revit = 3, ACAD = 4, CIVIL3D = 5, RSA = 6 }

    public enum REXUnitsSystemType { Metric = 0, REXUnitsSystemType_Metric = 0, Imperial = 1, REXUnitsSystemType_Imperial = 1 }

    public enum REXMode { Library, Extension, Automation }

    public enum REXControlMode { CreateAndShow = 0, Modal = 0, ModalWin = 0, NonModal = 1, ModelessWin = 1, CreateAndReturnControl = 2, Control = 2, CreateAndShowNoDispose = 3, HiddenNoUpdate = 4, HiddenMode = 5 }

    // The standard operations report Updated/NotUpdated where a run reports Ok/Fail
    public enum REXResultType { REXResult_NotDefined = 0, REXResult_Updated = 1, Ok = 1, REXResult_NotUpdated = 2, Fail = 2, Cancel = 3 }

    public enum REXCommandType { REXCommand_About, REXCommand_Help, REXCommand_Query, REXCommand_Close, REXCommand_Custom1, REXCommand_Custom2, REXCommand_Custom3, REXCommand_Custom6, REXCommand_Custom7, PushButton }

    public enum REXEventType { REXEvent_Preferences }

    public enum REXStatusType { REXStatus_NotCreated, REXStatus_Visible, REXStatus_Hidden, REXStatus_Processing }

    public enum REXErrorContext { Create, Load, Run }

    public enum REXErrorLevel { Low, High }

    public enum REXDialogResult { Ok, Cancel }

    public enum REXLevel { Error, HD, RSASmallLevel }

    public enum REXVersionType { APPLICATION, USERINTERFACE, MATHEMATICS, ENGINE, MODULE }

    public enum REXManagerEventType { Create, Destroy, PreferencesLoad, PreferencesChanged }

    public struct REXCommand
    {
        public REXCommandType Command;
        public object CommandObject;

        public REXCommand(REXCommandType command, object commandObject)
        {
            Command = command;
            CommandObject = commandObject;
        }
    }

    public struct REXEvent
    {
        public REXEventType Event;
    }

    public delegate void REXErrorsEventHandler(object sender, REXErrorsEventArgs e);

    public delegate void REXRegionalSettingsFormEventHandler(object sender, REXRegionalSettingsFormEventArgs e);

    public delegate void REXManagerEventHandler(object sender, ref REXManagerEventArgs e);

    // One error of the engine's error list; handed to ErrorsEventHandler when the user picks it
    public class REXErrorsEventArgs : EventArgs
    {
        internal REXErrorsEventArgs(string id, string text, object data, REXErrorLevel level, REXErrorContext context)
        {
            Id = id;
            Text = text;
            Data = data;
            Level = level;
            Context = context;
        }

        public string Id { get; }
        public string Text { get; }
        public object Data { get; }
        internal REXErrorLevel Level { get; }
        internal REXErrorContext Context { get; }
    }

    public class REXRegionalSettingsFormEventArgs : EventArgs
    {
        internal REXRegionalSettingsFormEventArgs(REXDialogResult result)
        {
            DialogResult = result;
        }

        public REXDialogResult DialogResult { get; }
    }

    public class REXManagerEventArgs : EventArgs
    {
        public REXManagerEventType Type { get; set; }
    }
}
