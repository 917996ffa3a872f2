// Stands in for the controls library's unit-object contract: edit controls holding numbers in display units.
using System;
using System.Collections.Generic;

namespace REX.Controls.Common
{
    public enum EControlState
    {
        ECS_Ok,
        ECS_Warning,
        ECS_Error
    }

    public enum EControlType
    {
        ECT_Real,
        ECT_Integer,
        ECT_Scientific,
        ECT_UserDefined
    }

    public delegate bool UserValidation(double Value, IUnitObject UnitObject);

    public delegate bool UserValidationComplex(List<double> Values, IUnitObject UnitObject);

    public interface IUnitObject
    {
        object Tag { get; }
        string Text { get; }
        EControlType DataType { get; set; }
        bool Complex { get; }
        string Separator { set; }
        bool EngineeringFormat { set; }
        double RoundingIncrement { set; }
        string UnitSymbol { set; }
        double RangeMax { get; set; }
        double RangeMin { get; set; }
        bool RangeMaxCheck { get; set; }
        bool RangeMinCheck { get; set; }

        string GetUniqueName();
        EControlState GetState();
        double GetValue();
        void SetValue(double value);
        void SetValue(string value);
        List<double> GetComplexDoubleValue();
        void SetComplexValue(List<double> values);
        void AddTextChangedHandler(EventHandler handler);
        void AddLostFocusHandler(EventHandler handler);
        void AddEnabledChangedHandler(EventHandler handler);
        void SetUserValidation(UserValidation function);
        void SetUserValidationComplex(UserValidationComplex function);
        void Reset();
    }

    public interface IUnitObject2 : IUnitObject
    {
        bool ValidateValue(double value);
    }
}
