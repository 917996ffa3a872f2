// Stand-in for the engine that loads and serves extensions: unit categories and their conversions.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.REX.Framework
{
    // Unit categories; REX.Common.REXUnits.GetUnitName names them "UC_" + member (UC_Text: text, no unit)
    public enum EUnitType { Text, Length, Area, Volume, Angle, Force }

    public enum REXUnitsDisplayTypes { REX_DisplayText, REX_DisplayNormal, REX_DisplayFormatted, REX_DisplayScientific }

    public delegate void REXUnitsCategorySettingsHandler(object sender, ref REXUnitsCategorySettingsEventArgs e);

    // One category's settings, offered to the caller of SetCategories to change.
    // Data["Id"]: id of the display unit; Data["Suffix"]: "" when the unit symbol is shown, null when not.
    public class REXUnitsCategorySettingsEventArgs : EventArgs
    {
        internal REXUnitsCategorySettingsEventArgs(object externalUnitId, string name)
        {
            ExternalUnitId = externalUnitId;
            Name = name;
        }

        public object ExternalUnitId { get; }
        public string Name { get; }
        public double Precision { get; set; }
        public bool Exponential { get; set; }
        public Dictionary<string, object> Data { get; } = new Dictionary<string, object>();
    }

    // Categories are named like "UC_Length". Every category has a base unit (the engine's own), a display
    // unit and, per product, an interface unit. A factor is the number of base units in one such unit.
    // A name that is no category is unit-less (factor 1, no symbol, shown as text).
    public interface IREXUnits
    {
        REXUnitsSystemType UnitsSystem { get; }
        event REXUnitsCategorySettingsHandler CategoryEventHandler;
        // Raises CategoryEventHandler for each category and keeps the settings the handlers leave
        void SetCategories(REXInterfaceType type);
        REXUnitsDisplayTypes DisplayType(string unitName);
        double Precision(string unitName, double power);
        bool Exponential(string unitName);
        string DecimalSeparatorDisplay { get; }
        string DisplaySymbol(string unitName);
        double DisplayFactor(string unitName);
        // Products without interface units of their own (REX_InterfaceMixed and others) use the base units
        double InterfaceFactor(string unitName, REXInterfaceType type);
        // A unit by its symbol ("mm") or its id ("DUT_MILLIMETERS")
        double UnitFactor(string unit);
    }

    internal class EngineUnits : IREXUnits
    {
        // symbol, base units in one unit, ids (the first is given out)
        private static readonly string[] UnitTable =
        {
            "m 1 DUT_METERS", "mm 0.001 DUT_MILLIMETERS", "ft 0.3048 DUT_FEET",
            "m2 1 DUT_SQUARE_METERS", "ft2 0.09290304 DUT_SQUARE_FEET", "m3 1 DUT_CUBIC_METERS", "ft3 0.028316846592 DUT_CUBIC_FEET",
            "rad 1 DUT_RADIANS", "deg 0.017453292519943295 DUT_DECIMAL_DEGREES DUT_DEGREES_AND_MINUTES", "N 1 DUT_NEWTONS", "kN 1000 DUT_KILONEWTONS", "kip 4448.2216152605 DUT_KIPS"
        };

        // name, host unit type, base unit, metric display unit, imperial display unit, host interface unit
        private static readonly string[] CategoryTable =
        {
            "UC_Length UT_Length m mm ft ft", "UC_Area UT_Area m2 m2 ft2 ft2", "UC_Volume UT_Volume m3 m3 ft3 ft3",
            "UC_Angle UT_Angle rad deg deg rad", "UC_Force UT_Force N kN kip N"
        };

        private static readonly Dictionary<string, string[]> Units = new Dictionary<string, string[]>();

        private class Category
        {
            public string[] Row;
            public string Display;
            public double Precision = 0.01;
            public bool Exponential, NoSymbol;
        }

        private readonly Dictionary<string, Category> Categories = new Dictionary<string, Category>();

        static EngineUnits()
        {
            foreach (string row in UnitTable)
            {
                string[] unit = row.Split(' ');
                Units[unit[0]] = unit;
                for (int i = 2; i < unit.Length; i++)
                    Units[unit[i]] = unit;
            }
        }

        internal EngineUnits(REXUnitsSystemType system)
        {
            UnitsSystem = system;
            foreach (string row in CategoryTable)
            {
                string[] category = row.Split(' ');
                Categories[category[0]] = new Category { Row = category, Display = category[system == REXUnitsSystemType.Imperial ? 4 : 3] };
            }
        }

        public REXUnitsSystemType UnitsSystem { get; }

        public event REXUnitsCategorySettingsHandler CategoryEventHandler;

        // The host's categories go by its unit type names, other products' by the category names
        public void SetCategories(REXInterfaceType type)
        {
            foreach (Category category in Categories.Values)
            {
                REXUnitsCategorySettingsEventArgs e = new REXUnitsCategorySettingsEventArgs(category.Row[type == REXInterfaceType.Revit ? 1 : 0], category.Row[0]) { Precision = category.Precision, Exponential = category.Exponential };
                e.Data["Id"] = Units[category.Display][2];
                e.Data["Suffix"] = category.NoSymbol ? null : "";
                CategoryEventHandler?.Invoke(this, ref e);
                object id;
                string[] unit;
                if (e.Data.TryGetValue("Id", out id) && Units.TryGetValue(id as string ?? "", out unit))
                    category.Display = unit[0];
                category.NoSymbol = e.Data.ContainsKey("Suffix") && e.Data["Suffix"] == null;
                category.Precision = e.Precision;
                category.Exponential = e.Exponential;
            }
        }

        private Category Find(string unitName)
        {
            Category category;
            Categories.TryGetValue(unitName, out category);
            return category;
        }

        public REXUnitsDisplayTypes DisplayType(string unitName)
        {
            Category category = Find(unitName);
            if (category == null)
                return REXUnitsDisplayTypes.REX_DisplayText;
            return category.Exponential ? REXUnitsDisplayTypes.REX_DisplayScientific : REXUnitsDisplayTypes.REX_DisplayFormatted;
        }

        // The rounding increment in display units, raised to the power
        public double Precision(string unitName, double power)
        {
            Category category = Find(unitName);
            return Math.Pow(category == null ? 0.01 : category.Precision, power);
        }

        public bool Exponential(string unitName)
        {
            Category category = Find(unitName);
            return category != null && category.Exponential;
        }

        public string DecimalSeparatorDisplay => CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

        public string DisplaySymbol(string unitName)
        {
            Category category = Find(unitName);
            return category == null || category.NoSymbol ? "" : category.Display;
        }

        public double DisplayFactor(string unitName)
        {
            Category category = Find(unitName);
            return category == null ? 1 : UnitFactor(category.Display);
        }

        public double InterfaceFactor(string unitName, REXInterfaceType type)
        {
            Category category = Find(unitName);
            return category == null ? 1 : UnitFactor(category.Row[type == REXInterfaceType.Revit ? 5 : 2]);
        }

        public double UnitFactor(string unit)
        {
            return double.Parse(Units[unit][1], CultureInfo.InvariantCulture);
        }
    }
}
