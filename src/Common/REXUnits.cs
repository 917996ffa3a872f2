using System;
using Autodesk.REX.Framework;

namespace REX.Common
{
    /// <summary>
    /// A thin wrapper around the engine's units. Values are converted between base units (the
    /// engine's own), display units and the interface units of a product; a unit name is a unit
    /// category such as "UC_Length", and a value in that unit to a power is converted with the
    /// unit's factor to that power. UnitsBase must be set before any other member is used, and
    /// REXSystem sets it in its constructor.
    /// </summary>
    public class REXUnits : REXExtensionObject
    {
        private IREXUnits UnitsRef;

        public REXUnits(REXExtension Ext)
            : base(Ext)
        {

        }

        public IREXUnits UnitsBase
        {
            set
            {
                UnitsRef = value;
            }
            get
            {
                return UnitsRef;
            }
        }

        /// <summary>
        /// "UC_" and the category, e.g. "UC_Length"; "UC_Text" is a text box with no unit.
        /// </summary>
        public static string GetUnitName(EUnitType unitType)
        {
            return "UC_" + unitType;
        }

        /// <summary>
        /// The display unit's symbol with the power appended when it is not 1, e.g. "mm2".
        /// </summary>
        public string DisplayName(string unitName, double power)
        {
            string Symbol = UnitsRef.DisplaySymbol(unitName);

            if (power == 1 || Symbol == "")
                return Symbol;

            return Symbol + power;
        }

        /// <summary>
        /// Display units to base units.
        /// </summary>
        public double Base(double value, string unitName, int power)
        {
            return value * Math.Pow(UnitsRef.DisplayFactor(unitName), power);
        }

        /// <summary>
        /// Interface units of the product to base units.
        /// </summary>
        public double Base(double value, string unitName, int power, REXInterfaceType interfaceType)
        {
            return value * Math.Pow(UnitsRef.InterfaceFactor(unitName, interfaceType), power);
        }

        public double Base(double value, string unitName, int power, string interfaceName)
        {
            return Base(value, unitName, power, GetInterfaceType(interfaceName));
        }

        /// <summary>
        /// Base units to display units.
        /// </summary>
        public double Display(double value, string unitName, int power)
        {
            return value / Math.Pow(UnitsRef.DisplayFactor(unitName), power);
        }

        /// <summary>
        /// Base units to the interface units of the product.
        /// </summary>
        public double Interface(double value, string unitName, int power, REXInterfaceType interfaceType)
        {
            return value / Math.Pow(UnitsRef.InterfaceFactor(unitName, interfaceType), power);
        }

        public double Interface(double value, string unitName, int power, string interfaceName)
        {
            return Interface(value, unitName, power, GetInterfaceType(interfaceName));
        }

        /// <summary>
        /// Interface units of the product to display units.
        /// </summary>
        public double I2D(double value, string unitName, int power, REXInterfaceType interfaceType)
        {
            return Display(Base(value, unitName, power, interfaceType), unitName, power);
        }

        public double I2D(double value, string unitName, int power, string interfaceName)
        {
            return I2D(value, unitName, power, GetInterfaceType(interfaceName));
        }

        /// <summary>
        /// A value in the unit the definition names (a unit symbol such as "mm", or its id) to
        /// base units.
        /// </summary>
        public double CalculateToBase(double value, int power, string unitDefinition)
        {
            return value * Math.Pow(UnitsRef.UnitFactor(unitDefinition), power);
        }

        public double CalculateFromBase(double value, int power, string unitDefinition)
        {
            return value / Math.Pow(UnitsRef.UnitFactor(unitDefinition), power);
        }

        /// <summary>
        /// A mixed context named after a product (a REXInterfaceType name) uses that product's
        /// interface units; any other name, such as "Common", uses the base units.
        /// </summary>
        private static REXInterfaceType GetInterfaceType(string interfaceName)
        {
            REXInterfaceType Type;

            if (Enum.TryParse(interfaceName, true, out Type))
                return Type;

            return REXInterfaceType.REX_InterfaceMixed;
        }
    }
}
