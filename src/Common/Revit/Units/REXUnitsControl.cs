/*
 * Copies the active Revit document's unit formatting into the REX units engine. Setup stores the
 * document in TempRevitDoc, subscribes Units_CategoryEventHandler, asks the engine to
 * SetCategories for the product type, then unsubscribes and clears the document. TempRevitDoc is
 * therefore set only while SetCategories runs. For each category, the handler resolves the
 * external unit id to Revit FormatOptions and writes rounding, a suffix entry and the unit name
 * into the event args.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using REX.Common;
using Autodesk.REX.Framework;

namespace REX.Common.Revit.Units
{
    class REXUnitsControl : REXExtensionObject
    {
        private Document TempRevitDoc;

        public REXUnitsControl(REXExtension Ext)
            : base(Ext)
        {


        }

        public bool Setup()
        {
            Document RevitDoc = this.ThisExtension.Revit.ActiveDocument;
            // With no active document, false is returned and the engine is left untouched.
            if (RevitDoc == null) return false;

            return SetREXCategories(RevitDoc);
        }

        public void Update()
        {
            Setup();
        }

        private bool SetREXCategories(Document Doc)
        {
            TempRevitDoc = Doc;
            // The handler is attached just around SetCategories, so it answers only this run.
            // Removing a new delegate with the same target and method detaches the earlier one.
            ThisContext.Engine.Units.CategoryEventHandler += new REXUnitsCategorySettingsHandler(Units_CategoryEventHandler);
            ThisContext.Engine.Units.SetCategories(ThisContext.Product.Type);
            ThisContext.Engine.Units.CategoryEventHandler -= new REXUnitsCategorySettingsHandler(Units_CategoryEventHandler);
            TempRevitDoc = null;
            return true;
        }

        private void Units_CategoryEventHandler(object sender, ref REXUnitsCategorySettingsEventArgs e)
        {
            try
            {
                if (e.ExternalUnitId.GetType().Equals(typeof(String)))    
                {
                    // Parsing ignores case, so "length" and "Length" resolve alike.
                    object x = Enum.Parse(typeof(UnitType), (string)e.ExternalUnitId, true);
                    if (x.GetType().Equals(typeof(int)) || x.GetType().Equals(typeof(UnitType)))
                    {
                        SetUnitCategory(this.TempRevitDoc.ProjectUnit.get_FormatOptions(
                                        (UnitType)x), ref e);
                        return;
                    }
                }
                else if (e.ExternalUnitId.GetType().Equals(typeof(int))) 
                {
                    // An integer id is used only if it equals a defined UnitType value; otherwise
                    // e stays unchanged.
                    foreach (int v in Enum.GetValues(typeof(UnitType)))
                        if (v == (int)e.ExternalUnitId)
                        {
                            SetUnitCategory(this.TempRevitDoc.ProjectUnit.get_FormatOptions(
                                            (UnitType)v), ref e);
                            return;
                        }
                }
            }
            catch (Exception ex)
            {
				REXLogger.Set("");
				REXLogger.Log(REXLogger.Level.LOG, "Setting unit exception!: " + e.Name, ex);
            }
        }

        private void SetUnitCategory(FormatOptions FOptions, ref REXUnitsCategorySettingsEventArgs e)
        {
            e.Precision = FOptions.Rounding;
            // Removed first because Dictionary.Add throws on an existing key.
            if (e.Data.ContainsKey("Suffix")) e.Data.Remove("Suffix");
            try
            {
                if (FOptions.Unitsymbol == UnitSymbolType.UST_NONE) e.Data.Add("Suffix", null);
                else e.Data.Add("Suffix", "");
            }
            catch(Exception ex) 
            {
                e.Data.Add("Suffix", null); //It thrown Exception 
            }

            object obj;
            // Id is replaced only when the engine supplied one, and exponential display is then
            // switched off.
            if (e.Data.TryGetValue("Id", out obj))
            {
                e.Data.Remove("Id");
                e.Data.Add("Id", FOptions.Units.ToString());
                e.Exponential = false;
            }
        }
    }
}
