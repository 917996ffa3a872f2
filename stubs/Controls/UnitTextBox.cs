// Stands in for the controls library's unit edit box: a TextBox holding one number, or a list, in display units.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace REX.Controls.Common
{
    // Text is "<number>[; <number>...] [symbol]", numbers written with Separator as decimal mark.
    // State: Error when the text is no number (or a list in a single box, a fraction in an integer box)
    // or the user validation refuses it; Warning when a value is outside a checked range; else Ok.
    public class UnitTextBox : TextBox, IUnitObject2
    {
        private string separator = ".";
        private string symbol = "";
        private bool engineering;
        private double increment;
        private EControlType dataType = EControlType.ECT_Real;
        private UserValidation validation;
        private UserValidationComplex validationComplex;

        public bool Complex { get; set; }
        public double RangeMax { get; set; }
        public double RangeMin { get; set; }
        public bool RangeMaxCheck { get; set; }
        public bool RangeMinCheck { get; set; }

        public EControlType DataType
        {
            get { return dataType; }
            set { Change(() => dataType = value); }
        }

        public string Separator
        {
            set { Change(() => separator = string.IsNullOrEmpty(value) ? "." : value); }
        }

        public bool EngineeringFormat
        {
            set { Change(() => engineering = value); }
        }

        public double RoundingIncrement
        {
            set { Change(() => increment = value); }
        }

        public string UnitSymbol
        {
            set { Change(() => symbol = value ?? ""); }
        }

        public string GetUniqueName()
        {
            return Name;
        }

        public EControlState GetState()
        {
            if (dataType == EControlType.ECT_UserDefined)
            {
                return EControlState.ECS_Ok;
            }
            List<double> values = Parse(Text);
            if (values == null || !UserValid(values))
            {
                return EControlState.ECS_Error;
            }
            return values.TrueForAll(InRange) ? EControlState.ECS_Ok : EControlState.ECS_Warning;
        }

        public bool ValidateValue(double value)
        {
            return InRange(value) && UserValid(new List<double> { value });
        }

        public double GetValue()
        {
            return GetComplexDoubleValue()[0];
        }

        public List<double> GetComplexDoubleValue()
        {
            return Parse(Text) ?? new List<double>();
        }

        public void SetValue(double value)
        {
            Text = Format(new List<double> { value });
        }

        public void SetValue(string value)
        {
            Text = value;
        }

        public void SetComplexValue(List<double> values)
        {
            Text = Format(values);
        }

        public void AddTextChangedHandler(EventHandler handler)
        {
            TextChanged += handler;
        }

        public void AddLostFocusHandler(EventHandler handler)
        {
            LostFocus += handler;
        }

        public void AddEnabledChangedHandler(EventHandler handler)
        {
            EnabledChanged += handler;
        }

        public void SetUserValidation(UserValidation function)
        {
            validation = function;
        }

        public void SetUserValidationComplex(UserValidationComplex function)
        {
            validationComplex = function;
        }

        // Back to a plain real number box with no unit and no range checks; the value is kept.
        public void Reset()
        {
            Change(() =>
            {
                separator = ".";
                symbol = "";
                engineering = false;
                increment = 0;
                dataType = EControlType.ECT_Real;
            });
            RangeMaxCheck = false;
            RangeMinCheck = false;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            ForeColor = GetState() == EControlState.ECS_Ok ? SystemColors.WindowText : Color.Red;
            base.OnTextChanged(e);
        }

        // Leaving the box rewrites what the user typed in the box's format.
        protected override void OnLostFocus(EventArgs e)
        {
            Change(() => { });
            base.OnLostFocus(e);
        }

        // Applies a format change: the values read with the old format are written again with the new one.
        private void Change(Action set)
        {
            List<double> values = Parse(Text);
            set();
            if (values != null && dataType != EControlType.ECT_UserDefined)
            {
                Text = Format(values);
            }
        }

        private bool InRange(double value)
        {
            return !(RangeMinCheck && value < RangeMin) && !(RangeMaxCheck && value > RangeMax);
        }

        private bool UserValid(List<double> values)
        {
            if (Complex)
            {
                return validationComplex == null || validationComplex(values, this);
            }
            return validation == null || validation(values[0], this);
        }

        private List<double> Parse(string text)
        {
            text = text.Trim();
            if (symbol != "" && text.EndsWith(symbol))
            {
                text = text.Substring(0, text.Length - symbol.Length);
            }
            List<double> values = new List<double>();
            foreach (string part in text.Split(';'))
            {
                double value;
                if (!double.TryParse(part.Trim().Replace(separator, "."), NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                    || dataType == EControlType.ECT_Integer && value != Math.Round(value))
                {
                    return null;
                }
                values.Add(value);
            }
            return Complex || values.Count == 1 ? values : null;
        }

        // Shows as many decimals as the rounding increment has (in the mantissa when an exponent is shown)
        // and rounds plain numbers to a multiple of the increment.
        private string Format(List<double> values)
        {
            string step = increment.ToString("0.##########", CultureInfo.InvariantCulture);
            int dot = step.IndexOf('.');
            string format = dataType == EControlType.ECT_Integer || increment > 0 && dot < 0 ? "0"
                : increment > 0 ? "0." + new string('0', step.Length - dot - 1) : "0.##########";
            List<string> parts = new List<string>();
            foreach (double value in values)
            {
                string text;
                if (dataType == EControlType.ECT_Scientific)
                {
                    text = value.ToString(format + "E+0", CultureInfo.InvariantCulture);
                }
                else if (engineering && value != 0)
                {
                    int exponent = (int)Math.Floor(Math.Log10(Math.Abs(value)) / 3) * 3;
                    text = (value / Math.Pow(10, exponent)).ToString(format, CultureInfo.InvariantCulture) + "E" + exponent;
                }
                else
                {
                    text = (increment > 0 ? Math.Round(value / increment) * increment : value).ToString(format, CultureInfo.InvariantCulture);
                }
                parts.Add(text.Replace(".", separator));
            }
            return string.Join("; ", parts) + (symbol == "" ? "" : " " + symbol);
        }
    }
}
