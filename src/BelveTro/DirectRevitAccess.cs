/*
 * Revit external command that starts the BelveTro extension. Execute builds a REX context in
 * automation mode with a modal form, fills it from the Revit command data through the inherited
 * PresetContext, and then loads the engine. It creates the application and shows it only if those
 * earlier steps succeed. It finally turns the extension result stored in the context into a Revit
 * Result.
 */
using System;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using REX.Common;

using REX.BelveTro;

namespace REX.BelveTro
{
    [Transaction(TransactionMode.Automatic)]
    [Regeneration(RegenerationOption.Manual)]
    public class DirectRevitAccess : REXDirectRevitAccess, IExternalCommand
    {
        #region [ Direct Access private members ]

        private global::REX.BelveTro.Application AppRef;

        #endregion [ Direct Access private members ]

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                AppRef = new global::REX.BelveTro.Application();

                var Context = new Autodesk.REX.Framework.REXContext();

                Context.Control.Mode = Autodesk.REX.Framework.REXMode.Automation;
                Context.Control.ControlMode = Autodesk.REX.Framework.REXControlMode.Modal;

                // Runs before LoadEngine so that the engine receives a context that already holds
                // the command data, culture and unit system.
                PresetContext(ref commandData, ref message , ref elements , ref Context); //  Preset Context

                var Env = new Autodesk.REX.Framework.REXEnvironment("REX_AdditionalVersionName");

                if (Env.LoadEngine(ref Context))
                {                  // Load Product
                    // Create runs only after the engine has loaded, and Show runs only after
                    // Create returns true.
                    if (AppRef.Create(ref Context))    // Create Product
                    {
                        AppRef.Show();                             // Show After Product Created.
                    }
                }

                // Read whether or not loading and creation succeeded, so the outcome is whatever
                // result the context holds. Both Ok and Fail map to Succeeded, Cancel maps to
                // Cancelled, and any other value maps to Failed.
                if (Context.Extension.Result == Autodesk.REX.Framework.REXResultType.Ok || Context.Extension.Result == Autodesk.REX.Framework.REXResultType.Fail)
                {
                    return Result.Succeeded;
                }
                if (Context.Extension.Result == Autodesk.REX.Framework.REXResultType.Cancel)
                {
                    return Result.Cancelled;
                }
                return Result.Failed;

            }
            catch (Exception ex)
            {
                // The exception text goes back to Revit through the ref message parameter along
                // with the Failed result.
                message = ex.Message;
                return Result.Failed;
            }
        }

    }


}
