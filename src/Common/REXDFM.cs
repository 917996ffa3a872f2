using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Autodesk.REX.Framework;
using REX.Controls.Common;

namespace REX.Common
{
    /// <summary>
    /// REXDFM: Dynamic Form Methods Object Extension Class.
    /// This class allows you to add a REX object or a Form object into this class object, so the query,
    /// assignment and setting parameters of this added object and this form for use their functions can be done.
    /// </summary>
    /// <remarks>
    /// <para>This class offer these functions:</para>
    /// <para>-  Get, Set and Validate and data control object in the units of the context work or in REX default font runit.</para>
    /// <para>-  Range value test of control object.</para>
    /// <para>-  Load and restore state of control object.</para>
    /// <para>-  Support the settings of control object in several different units of the context work (Base, Interface and Display).</para>
    /// <para>-  Event the change quickly via object adding, connect the event handler handling function</para>
    /// </remarks>
    public class REXDFM : REXExtensionObject
    {

        /// <summary>
        /// This is control object message format, object in normal format,  warning format or understanding format status.
        /// </summary>
        /// <param name="sender">Control Object, it is the sender of the change message.</param>
        public delegate void EventHandlerChange(IUnitObject sender);

        /// <summary>
        /// This is controlled object lost focus message format, and object converts the data in to the format into itself.
        /// </summary>
        /// <param name="sender">Be controlled the object, it is the sender of controlled the object lost focus news.</param>
        public delegate void EventHandlerLost(IUnitObject sender);

        class FormsControlData
        {
            /// <summary>
            /// Unit state of one registered control. val, val_list, min and max hold base-unit
            /// values, but only between BeforeParamsChange and AfterParamsChange.
            /// </summary>
            public int power;
            public string nameUnit;
            public IUnitObject UnitObject;
            public List<double> val_list;
            public double val;
            public double min;
            public double max;
            public DisplayDefinition displayUnitDef = null;
            public event UserValidation EventUserValidate;
            public event UserValidationComplex EventUserValidateComplex;

            public FormsControlData()
            {
                val_list = new List<double>();
            }

            /// <summary>
            /// Assignment replaces any earlier validator instead of adding another.
            /// </summary>
            public void SetUserValidation(UserValidation ValidFunction)
            {
                EventUserValidate = ValidFunction;
            }

            public void SetUserValidationComplex(UserValidationComplex ValidFunction)
            {
                EventUserValidateComplex = ValidFunction;
            }

            /// <summary>
            /// No validator means the value is accepted.
            /// </summary>
            public bool InvokeUserValidation(double Value)
            {
                if (EventUserValidate == null)
                    return true;
                return EventUserValidate(Value, UnitObject);
            }

            public bool InvokeUserValidationComplex(List<double> Values)
            {
                if (EventUserValidateComplex == null)
                    return true;
                return EventUserValidateComplex(Values, UnitObject);
            }
        }

        /// <summary>
        /// This is a definition format for the structure of displaying the unit object. It is used by REXDFM.
        /// </summary>
        public class DisplayDefinition
        {
            /// <summary>
            /// The Initialization format of the display definition structure
            /// </summary>
            public DisplayDefinition()
            {
            }

            /// <summary>
            /// Initialization and read REXDFM.DisplayDefinition object of structure according to unit type, be caused.
            /// </summary>
            /// <param name="Units">Provide the context work of unit type;</param>
            /// <param name="UnitName">The unit name;</param>
            /// <param name="Power">Power (power value)</param>
            public DisplayDefinition(REXUnits Units, string UnitName, double Power)
            {
                ReadFromCategory(Units, UnitName, Power);
            }

            /// <summary>
            /// Initialization and read REXDFM.DisplayDefinition object of structure according to unit type, be caused.
            /// </summary>
            /// <param name="Units">Provide the context work of unit type;</param>
            /// <param name="UnitType">Unit type (Category type)</param>
            /// <param name="Power">Power (power value)</param>
            public DisplayDefinition(REXUnits Units, EUnitType UnitType, double Power)
            {
                ReadFromCategory(Units, UnitType, Power);
            }
            
            public string UnitDefinition;
            public string UnitSymbol = "";
            public string Separator = ".";
            public REXUnitsDisplayTypes DisplayType;
            public double Power = 1;
            public double RoundingIncrement;
            public bool EngineeringFormat;

            /// <summary>
            /// Read the unit object of structure according to unit type, be caused in from REXDFM.DisplayDefinition.
            /// </summary>
            /// <param name="Units">Provide the context work of unit type;</param>
            /// <param name="UnitType">Unit type (Category type)</param>
            /// <param name="Power">Power (power value)</param>
            public void ReadFromCategory(REXUnits Units, EUnitType UnitType, double Power)
            {
                ReadFromCategory(Units, REXUnits.GetUnitName(UnitType), Power);
            }

            public override bool Equals(object obj)
            {
                REXDFM.DisplayDefinition displayUnitDef = obj as REXDFM.DisplayDefinition;
                if (displayUnitDef != null)
                {
                    // Compares every formatting field. Equal definitions produce the same control
                    // format. GetHashCode is not overridden to match.
                    return (displayUnitDef.DisplayType == this.DisplayType && displayUnitDef.EngineeringFormat == this.EngineeringFormat &&
                        displayUnitDef.Power == this.Power && displayUnitDef.RoundingIncrement == this.RoundingIncrement &&
                        displayUnitDef.Separator == this.Separator && displayUnitDef.UnitDefinition == this.UnitDefinition &&
                        displayUnitDef.UnitSymbol == this.UnitSymbol);
                }
                return base.Equals(obj);
            }

            /// <summary>
            /// Read the unit object of structure according to unit name, be caused in from REXDFM.DisplayDefinition.
            /// </summary>
            /// <param name="Units">Provide the context work of unit type;</param>
            /// <param name="UnitName">The unit name;</param>
            /// <param name="Power">Power (power value)</param>
            public void ReadFromCategory(REXUnits Units, string UnitName, double Power)
            {
                //----------Set DisplayType
                if (UnitName == "" || UnitName == "UC_Text")   //UC_Text is used for text box, no units
                {
                    this.DisplayType = REXUnitsDisplayTypes.REX_DisplayText;
                }
                else
                {
                    this.DisplayType = Units.UnitsBase.DisplayType(UnitName);
                }
                this.Power = Power;
                RoundingIncrement = Units.UnitsBase.Precision(UnitName, Power);
                EngineeringFormat = Units.UnitsBase.Exponential(UnitName);
                UnitSymbol = Units.DisplayName(UnitName, Power);
                Separator = Units.UnitsBase.DecimalSeparatorDisplay;
            } 
        }

        /// <summary>
        /// Control object get change event message
        /// </summary>
        /// <remarks>
        /// Provide the statement of event or handler handling.
        /// </remarks>
        public event EventHandlerChange ControlUnitObjectError;

        /// <summary>
        /// Control object the ok in normal format gets the event messages
        /// </summary>
        /// <remarks>
        /// Provide the statement of event or handler handling.
        /// </remarks>
        public event EventHandlerChange ControlUnitObjectOk;

        /// <summary>
        /// Be controlled the object loses the focus event messages.
        /// </summary>
        /// <remarks>
        /// Provide the statement of event or handler handling.
        /// </remarks>
        public event EventHandlerLost ControlUnitObjectLostFocus;

        private REXInterfaceType m_interfaceType;
        private string m_interfaceName;

        /// <summary>
        /// Initialize a REXDFM class object.
        /// </summary>
        /// <param name="extension">NET extension each object sub class object who passes this statement.</param>
        /// <remarks>
        /// <para><bold>Note:</bold> Set the context work of DynamicForms object according to the context work of original extension object.</para>
        /// </remarks>
        public REXDFM(REXExtension extension)
            : base(extension)
        {
            // The interface type is taken from the host product. The two overloads below let the
            // caller supply an explicit type or a named mixed context instead.
            m_interfaceType = extension.Context.Product.Type;
            m_interfaceName = "Common";
            m_ObjectControl = new Dictionary<string, FormsControlData>();
        }

        /// <summary>
        /// Initialize a REXDFM class object.
        /// </summary>
        /// <param name="extension">NET extension each object sub class object who passes this statement.</param>
        /// <param name="contextWork">Context work type.</param>
        public REXDFM(REXExtension extension, REXInterfaceType contextWork)
            : base(extension)
        {
            m_interfaceType = contextWork;
            m_interfaceName = "Common";
            m_ObjectControl = new Dictionary<string, FormsControlData>();
        }

        /// <summary>
        /// Initialize a REXDFM class object.
        /// </summary>
        /// <param name="extension">NET extension each object sub class object who passes this statement.</param>
        /// <param name="contextWorkName">Context work name</param>
        public REXDFM(REXExtension extension, string contextWorkName)
            : base(extension)
        {
            // A context name always implies mixed mode, so conversions use m_interfaceName.
            m_interfaceType = REXInterfaceType.REX_InterfaceMixed;
            m_interfaceName = contextWorkName;
            m_ObjectControl = new Dictionary<string, FormsControlData>();
        }

        private Dictionary<string, FormsControlData> m_ObjectControl;

        /// <summary>
        /// Clear and reinitialize control object
        /// </summary>
        /// <remarks>
        /// Clear and reinitialize REXDFM and object array linked by REXDFM object. No object record in REXDFM and the array in an object.
        /// </remarks>
        public void Clear()
        {
            // Clearing the flag here also ends any event suppression that was left on.
            this.m_ObjectInit = false;
            this.m_ObjectControl.Clear();
        }

        /// <summary>
        /// Get the object counts saved in REXDFM.
        /// </summary>
        public int Count
        {
            get
            {
                return m_ObjectControl.Count;
            }
        }

        private bool m_AllowReplaceObject = false;

        /// <summary>
        /// Sets whether to allow the system of REXDFM replaces or covers the control object in existence.
        /// Allows or forbids to replace the same existing name, if you use are same name to add the object by AddUnitObject.
        /// </summary>
        public bool AllowReplaceObject
        {
            get
            {
                return m_AllowReplaceObject;
            }
            set
            {
                m_AllowReplaceObject = value;
            }
        }

        /// <summary>
        /// If find the control object of status in unsteady or abnormal state, return to those controled the object list is still incorrect object.
        /// </summary>
        public List<IUnitObject> GetObjectsOfNotOkState()
        {
            // The result is empty when nothing is registered. Warning counts as not Ok here.
            List<IUnitObject> result = new List<IUnitObject>();
            foreach (FormsControlData fcd in m_ObjectControl.Values)
            {
                if (fcd.UnitObject.GetState() != EControlState.ECS_Ok)
                {
                    result.Add(fcd.UnitObject);
                }
            }
            return result;
        }

        /// <summary>
        /// Add the object in the form and automatically to the unit object group control.
        /// </summary>
        /// <param name="myUserControl">The origin user control</param>
        public void CreateGroupControl(UserControl myUserControl)
        {
            CreateGroupControl(myUserControl.Controls);
        }

        /// <summary>
        /// Add the object in the form and automatically to the unit object group control.
        /// </summary>
        /// <param name="controls">The control collection control</param>
        public void CreateGroupControl(Control.ControlCollection controls)
        {
            // Recurses into child controls, so nested unit controls are registered under their
            // unique names as well. Names already registered are skipped unless replacement is
            // allowed.
            foreach (Control v in controls)
            {
                IUnitObject ui = v as IUnitObject;
                if (ui != null)
                {
                    AddUnitObject(ui);
                }
                if (v.Controls.Count > 0)
                {
                    CreateGroupControl(v.Controls);
                }
            }
        }

        /// <summary>
        /// Add unit object to Dictionary.
        /// </summary>
        /// <param name="myUnitObject">Object to be added.</param>
        public bool AddUnitObject(IUnitObject myUnitObject)
        {
            return AddUnitObject(myUnitObject, myUnitObject.GetUniqueName());
        }

        /// <summary>
        /// Add NEW OBJECT OF "DISPLAY DEFINITION" unit object to Dictionary.
        /// </summary>
        /// <param name="myUnitObject">Object to be added.</param>
        /// <param name="displayUnitDef">Display definition.</param>
        public bool AddDisplayUnitObject(IUnitObject myUnitObject, DisplayDefinition displayUnitDef)
        {
            return AddDisplayUnitObject(myUnitObject, myUnitObject.GetUniqueName(), displayUnitDef);
        }

        /// <summary>
        /// Add unit object to Dictionary, and given the iterative name.
        /// </summary>
        /// <param name="myUnitObject">Object to be added.</param>
        /// <param name="nameUnitObject">Object overall situation the name.</param>
        public bool AddUnitObject(IUnitObject myUnitObject, string nameUnitObject)
        {
            int  power;
            string unitTypeStr;

            // The unit name and power are parsed from the control's Tag; a null Tag gives unit ""
            // and power 1.
            GetUnitAndPowerFromString(myUnitObject.Tag, out unitTypeStr, out power);
            return AddUnitObject(myUnitObject, nameUnitObject, unitTypeStr, power);
        }

        /// <summary>
        /// Add NEW OBJECT OF "DISPLAY DEFINITION" unit object to Dictionary, and given the iterative name.
        /// </summary>
        /// <param name="myUnitObject">Object to be added.</param>
        /// <param name="nameUnitObject">Object overall situation the name.</param>
        /// <param name="displayUnitDef">Display definition.</param>
        public bool AddDisplayUnitObject(IUnitObject myUnitObject, string nameUnitObject, DisplayDefinition displayUnitDef)
        {
            int power;
            string unitTypeStr;

            GetUnitAndPowerFromString(myUnitObject.Tag, out unitTypeStr, out power);
            return AddUnitObject(myUnitObject, nameUnitObject, unitTypeStr, power, displayUnitDef);
        }

        /// <summary>
        /// Add unit object to Dictionary, and add unit type and value of power.
        /// </summary>
        /// <param name="myUnitObject">Object to be added.</param>
        /// <param name="UnitType">Unit type (Category type).</param>
        /// <param name="power">The unit object value of power who is added.</param>
        public bool AddUnitObject(IUnitObject myUnitObject, EUnitType UnitType, int power)
        {
            string unitTypeStr = REXUnits.GetUnitName(UnitType);
            return AddUnitObject(myUnitObject, myUnitObject.GetUniqueName(), unitTypeStr, power);
        }

        /// <summary>
        /// Add NEW OBJECT OF "DISPLAY DEFINITION" unit object to Dictionary, and add unit type and value of power.
        /// </summary>
        /// <param name="myUnitObject">Object to be added.</param>
        /// <param name="UnitType">Unit type (Category type).</param>
        /// <param name="power">The unit object value of power who is added.</param>
        /// <param name="displayUnitDef">Display definition.</param>
        public bool AddDisplayUnitObject(IUnitObject myUnitObject, EUnitType UnitType, int power, DisplayDefinition displayUnitDef)
        {
            string unitTypeStr = REXUnits.GetUnitName(UnitType);
            return AddUnitObject(myUnitObject, myUnitObject.GetUniqueName(), unitTypeStr, power, displayUnitDef);
        }

        /// <summary>
        /// Add unit object to Dictionary, and given the iterative name and add unit type and value of power
        /// </summary>
        /// <param name="myUnitObject">Object to be added.</param>
        /// <param name="nameUnitObject">Object overall situation the name.</param>
        /// <param name="UnitType">Unit type (Category type).</param>
        /// <param name="power">The unit object value of power who is added.</param>
        public bool AddUnitObject(IUnitObject myUnitObject, string nameUnitObject, EUnitType UnitType, int power)
        {
            string unitTypeStr = REXUnits.GetUnitName(UnitType);
            return AddUnitObject(myUnitObject, nameUnitObject, unitTypeStr, power);
        }

        /// <summary>
        /// Add NEW OBJECT OF "DISPLAY DEFINITION" unit object to Dictionary, and given the iterative name and add unit type and value of power
        /// </summary>
        /// <param name="myUnitObject">Object to be added.</param>
        /// <param name="nameUnitObject">Object overall situation the name.</param>
        /// <param name="UnitType">Unit type (Category type).</param>
        /// <param name="power">The unit object value of power who is added.</param>
        /// <param name="displayUnitDef">Display definition.</param>
        public bool AddDisplayUnitObject(IUnitObject myUnitObject, string nameUnitObject, EUnitType UnitType, int power, DisplayDefinition displayUnitDef)
        {
            string unitTypeStr = REXUnits.GetUnitName(UnitType);
            return AddUnitObject(myUnitObject, nameUnitObject, unitTypeStr, power, displayUnitDef);
        }

        /// <summary>
        /// Add unit object to Dictionary.
        /// </summary>
        /// <param name="myUnitObject">Object to be added.</param>
        /// <param name="nameUnitObject">Object overall situation the name.</param>
        /// <param name="UnitType">Unit type (Category type).</param>
        /// <param name="power">power The unit object value of power who is added.</param>
        bool AddUnitObject(IUnitObject myUnitObject, string nameUnitObject, string UnitType, int power)
        {
            return AddUnitObject(myUnitObject, nameUnitObject, UnitType, power, null);
        }

        /// <summary>
        /// Add NEW OBJECT OF "DISPLAY DEFINITION" unit object to Dictionary.
        /// </summary>
        /// <param name="myUnitObject">Object to be added.</param>
        /// <param name="nameUnitObject">Object overall situation the name.</param>
        /// <param name="unitType">Unit type (Category type).</param>
        /// <param name="power">power The unit object value of power who is added.</param>
        /// <param name="displayUnitDef">Display definition.</param>
        private bool AddUnitObject(IUnitObject myUnitObject, string nameUnitObject, string unitType, int power, DisplayDefinition displayUnitDef)
        {
            if (myUnitObject != null)
            {
                // A duplicate name is refused before any handler is attached. When replacement is
                // allowed, the old entry's control keeps the handlers it already had.
                if (!m_AllowReplaceObject && m_ObjectControl.ContainsKey(nameUnitObject))
                {
                    return false;
                }
                else
                {
                    FormsControlData fcd = new FormsControlData();
                    // New handlers are attached on every successful add, so adding the same
                    // control twice makes it raise each event twice.
                    myUnitObject.AddTextChangedHandler(new EventHandler(this.UnitObject_TextChanged));
                    myUnitObject.AddLostFocusHandler(new EventHandler(this.UnitObject_LostFocus));
                    myUnitObject.AddEnabledChangedHandler(new EventHandler(this.UnitObject_EnableChange));
                    fcd.UnitObject = myUnitObject;
                    fcd.power = power;
                    fcd.nameUnit = unitType;
                    fcd.displayUnitDef = displayUnitDef;
                    if (displayUnitDef != null)
                    {
                        // The definition object supplied by the caller is modified so its Power
                        // matches the power given here, which overrides any Power it already held.
                        displayUnitDef.Power = power;
                        SetUnitObject(myUnitObject, displayUnitDef);
                    }
                    else
                    {
                        SetUnitObject(myUnitObject, unitType, power);
                    }

                    if (!m_ObjectControl.ContainsKey(nameUnitObject))
                    {
                        m_ObjectControl.Add(nameUnitObject, fcd);
                        return true;
                    }
                    else if (m_AllowReplaceObject)
                    {
                        m_ObjectControl[nameUnitObject] = fcd;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Delete unit object to Dictionary.
        /// </summary>
        /// <param name="myUnitObject">Object to be deleted.</param>
        public bool RemoveUnitObject(IUnitObject myUnitObject)
        {
            // Matches by unique name, not by key. An object added under a custom name can be
            // removed this way only while its unique name is unchanged.
            Dictionary<string, FormsControlData>.Enumerator em = m_ObjectControl.GetEnumerator();
            while (em.MoveNext())
            {
                KeyValuePair<string, FormsControlData> kvp = em.Current;
                FormsControlData fcd = kvp.Value;
                // Names are compared ordinally-insensitive via CompareTo, which is
                // culture-sensitive.
                if (fcd.UnitObject.GetUniqueName().CompareTo(myUnitObject.GetUniqueName()) == 0)
                {
                    // Removing inside the enumeration is fine only because the method returns at
                    // once, so the enumerator is never advanced again.
                    m_ObjectControl.Remove(kvp.Key);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Delete unit object to Dictionary.
        /// </summary>
        /// <param name="nameUnitObject">Object to be deleted.</param>
        public bool RemoveUnitObject(string nameUnitObject)
        {
            if (m_ObjectControl.ContainsKey(nameUnitObject))
            {
                m_ObjectControl.Remove(nameUnitObject);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both validation setters return false even on success, so the public overloads always
        /// return false.
        /// </summary>
        private bool SetUserValidFunction(FormsControlData fcd, UserValidation myFunction)
        {
            if (fcd != null)
            {
                if (myFunction != null)
                {
                    // The control calls this class's Validate, which converts the displayed value
                    // to base units before the user function sees it. User validators therefore
                    // always receive base-unit values.
                    fcd.UnitObject.SetUserValidation(new UserValidation(this.Validate));
                    fcd.SetUserValidation(new UserValidation(myFunction));
                }
                else
                {
                    fcd.UnitObject.SetUserValidation(null);
                    fcd.SetUserValidation(null);
                }
            }
            return false;
        }

        private bool SetUserValidFunctionComplex(FormsControlData fcd, UserValidationComplex myFunction)
        {
            if (fcd != null)
            {
                if (myFunction != null)
                {
                    fcd.UnitObject.SetUserValidationComplex(new UserValidationComplex(this.ValidateComplex));
                    fcd.SetUserValidationComplex(new UserValidationComplex(myFunction));
                }
                else
                {
                    fcd.UnitObject.SetUserValidationComplex(null);
                    fcd.SetUserValidationComplex(null);
                }
            }
            return false;
        }

        /// <summary>
        /// User-defined UserValidation delegate to be connected.
        /// </summary>
        /// <param name="myUnitObject">Object to be connected.</param>
        /// <param name="myFunction">User-defined UserValidation delegate</param>
        public bool SetUserValidFunction(IUnitObject myUnitObject, UserValidation myFunction)
        {
            FormsControlData fcd = GetObject(myUnitObject);
            return SetUserValidFunction(fcd, myFunction);
        }

        /// <summary>
        /// User-defined UserValidation delegate to be connected.
        /// </summary>
        /// <param name="myUnitObject">Object to be connected.</param>
        /// <param name="myFunction">User-defined UserValidation delegate</param>
        public bool SetUserValidFunctionComplex(IUnitObject myUnitObject, UserValidationComplex myFunction)
        {
            FormsControlData fcd = GetObject(myUnitObject);
            return SetUserValidFunctionComplex(fcd, myFunction);
        }

        /// <summary>
        /// User-defined UserValidation delegate to be connected.
        /// </summary>
        /// <param name="myUnitObject">Object to be connected.</param>
        /// <param name="myFunction">User-defined UserValidation delegate</param>
        public bool SetUserValidFunction(string myUnitObject, UserValidation myFunction)
        {
            FormsControlData fcd = GetObject(myUnitObject);
            return SetUserValidFunction(fcd, myFunction);
        }

        /// <summary>
        /// User-defined UserValidation delegate to be connected.
        /// </summary>
        /// <param name="myUnitObject">Object to be connected.</param>
        /// <param name="myFunction">User-defined UserValidation delegate</param>
        public bool SetUserValidFunctionComplex(string myUnitObject, UserValidationComplex myFunction)
        {
            FormsControlData fcd = GetObject(myUnitObject);
            return SetUserValidFunctionComplex(fcd, myFunction);
        }

        /// <summary>
        /// A control that is not registered validates as true.
        /// </summary>
        private bool Validate(double Value, IUnitObject UnitObject)
        {
            // The lookup scans every entry by unique name, so its cost grows with the number of
            // registered controls.
            FormsControlData fcd = GetObject(UnitObject);
            if (fcd != null)
            {
                double v_Value = IsDisplayDef(fcd) ? this.ThisExtension.Units.CalculateToBase(Value, fcd.power, fcd.displayUnitDef.UnitDefinition) : this.ThisExtension.Units.Base(Value, fcd.nameUnit, fcd.power);
                return fcd.InvokeUserValidation(v_Value);
            }
            return true;
        }

        private bool ValidateComplex(List<double> Value, IUnitObject UnitObject)
        {
            FormsControlData fcd = GetObject(UnitObject);
            if (fcd != null)
            {
                List<double> v_Value = new List<double>();
                foreach (double d in Value)
                {
                    v_Value.Add(IsDisplayDef(fcd) ? this.ThisExtension.Units.CalculateToBase(d, fcd.power, fcd.displayUnitDef.UnitDefinition) : this.ThisExtension.Units.Base(d, fcd.nameUnit, fcd.power));
                }
                return fcd.InvokeUserValidationComplex(v_Value);
            }
            return true;
        }

        /// <summary>
        /// REXDFM Get the data in the current border Interface
        /// </summary>
        /// <param name="nameUnitObject">Control object</param>
        public double GetDataInterface(string nameUnitObject)
        {
            return GetDataInterface(GetObject(nameUnitObject));
        }

        /// <summary>
        /// REXDFM Get the data in the current border Interface
        /// </summary>
        /// <param name="myUnitObject">Control object</param>
        public double GetDataInterface(IUnitObject myUnitObject)
        {
            return GetDataInterface(GetObject(myUnitObject));
        }

        /// <summary>
        /// Returns 0 when the control is missing, in an error state, user-defined, or when
        /// conversion throws. A real zero cannot be told apart from a failure.
        /// </summary>
        private double GetDataInterface(FormsControlData fcd)
        {
            try
            {
                if (fcd != null)
                {
                    IUnitObject myUnitObject = fcd.UnitObject;
                    // Warning counts as readable here, so a value out of range but still parseable
                    // is returned.
                    if (myUnitObject.GetState() == EControlState.ECS_Ok || myUnitObject.GetState() == EControlState.ECS_Warning)
                    {
                        if (myUnitObject.DataType != EControlType.ECT_UserDefined)
                        {
                            double val = GetDataBase(fcd);
                            if (m_interfaceType == REXInterfaceType.REX_InterfaceMixed)
                            {
                                return ThisExtension.Units.Interface(val, fcd.nameUnit, fcd.power, m_interfaceName);
                            }
                            else
                            {
                                return ThisExtension.Units.Interface(val, fcd.nameUnit, fcd.power, m_interfaceType);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// REXDFM Get the data in the current border Interface
        /// </summary>
        /// <param name="nameUnitObject">Control object</param> 
        public List<double> GetComplexDataInterface(string nameUnitObject)
        {
            return GetComplexDataInterface(GetObject(nameUnitObject));
        }

        /// <summary>
        /// REXDFM Get the data in the current border Interface
        /// </summary>
        /// <param name="myUnitObject">Control object</param>
        public List<double> GetComplexDataInterface(IUnitObject myUnitObject)
        {
            return GetComplexDataInterface(GetObject(myUnitObject));
        }

        /// <summary>
        /// Returns an empty list in every case where the single-value version returns 0.
        /// </summary>
        private List<double> GetComplexDataInterface(FormsControlData fcd)
        {
            List<double> result = new List<double>();
            try
            {
                if (fcd != null)
                {
                    IUnitObject myUnitObject = fcd.UnitObject;
                    if (myUnitObject.GetState() == EControlState.ECS_Ok || myUnitObject.GetState() == EControlState.ECS_Warning)
                    {
                        if (myUnitObject.DataType != EControlType.ECT_UserDefined)
                        {
                            List<double> val = GetComplexDataBase(fcd);
                            foreach (double d in val)
                            {
                                if (m_interfaceType == REXInterfaceType.REX_InterfaceMixed)
                                {
                                    result.Add(ThisExtension.Units.Interface(d, fcd.nameUnit, fcd.power, m_interfaceName));
                                }
                                else
                                {
                                    result.Add(ThisExtension.Units.Interface(d, fcd.nameUnit, fcd.power, m_interfaceType));
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// REXDFM Get the Complex data in the current border base
        /// </summary>
        /// <param name="nameUnitObject">Control object</param>
        public List<double> GetComplexDataBase(string nameUnitObject)
        {
            return GetComplexDataBase(GetObject(nameUnitObject));
        }

        /// <summary>
        /// REXDFM Get the Complex data in the current border base
        /// </summary>
        /// <param name="myUnitObject">Control object</param>
        public List<double> GetComplexDataBase(IUnitObject myUnitObject)
        {
            return GetComplexDataBase(GetObject(myUnitObject));
        }

        /// <summary>
        /// Each element is converted on its own with the same unit and power, so list order is
        /// kept.
        /// </summary>
        private List<double> GetComplexDataBase(FormsControlData fcd)
        {
            List<double> result = new List<double>();
            try
            {
                if (fcd != null)
                {
                    IUnitObject myUnitObject = fcd.UnitObject;
                    if (myUnitObject.GetState() == EControlState.ECS_Ok || myUnitObject.GetState() == EControlState.ECS_Warning)
                    {
                        if (myUnitObject.DataType != EControlType.ECT_UserDefined)
                        {
                            List<double> val = myUnitObject.GetComplexDoubleValue();
                            //Seek the value
                            foreach (double d in val)
                            {
                                if (IsDisplayDef(fcd))
                                {
                                    result.Add(ThisExtension.Units.CalculateToBase(d, fcd.power, fcd.displayUnitDef.UnitDefinition));
                                }
                                else
                                {
                                    result.Add(ThisExtension.Units.Base(d, fcd.nameUnit, fcd.power));
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// REXDFM Get the data in the current border base
        /// </summary>
        /// <param name="nameUnitObject">Control object</param>
        public double GetDataBase(string nameUnitObject)
        {
            return GetDataBase(GetObject(nameUnitObject));
        }

        /// <summary>
        /// REXDFM Get the data in the current border base
        /// </summary>
        /// <param name="myUnitObject">Control object</param>
        public double GetDataBase(IUnitObject myUnitObject)
        {
            return GetDataBase(GetObject(myUnitObject));
        }

        private double GetDataBase(FormsControlData fcd)
        {
            try
            {
                if (fcd != null)
                {
                    IUnitObject myUnitObject = fcd.UnitObject;
                    if (myUnitObject.GetState() == EControlState.ECS_Ok || myUnitObject.GetState() == EControlState.ECS_Warning)
                    {
                        if (myUnitObject.DataType != EControlType.ECT_UserDefined)
                        {
                            double result;
                            if(this.IsDisplayDef(fcd))
                            {
                                result = ThisExtension.Units.CalculateToBase(myUnitObject.GetValue(), fcd.power, fcd.displayUnitDef.UnitDefinition);
                            }
                            else
                            {
                                result = ThisExtension.Units.Base(myUnitObject.GetValue(), fcd.nameUnit, fcd.power);
                            }
                            return result;
                        }
                    }
                }
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// REXDFM Get data display the current border
        /// </summary>
        /// <param name="nameUnitObject">control object</param>
        public double GetDataDisplay(string nameUnitObject)
        {
            return GetDataDisplay(GetObject(nameUnitObject));
        }

        /// <summary>
        /// REXDFM Get data display the current border
        /// </summary>
        /// <param name="myUnitObject">control object</param>
        public double GetDataDisplay(IUnitObject myUnitObject)
        {
            return GetDataDisplay(GetObject(myUnitObject));
        }
        /// <summary>
        /// REXDFM Get the data display the current border in display
        /// </summary>
        /// <param name="fcd"></param>
        private double GetDataDisplay(FormsControlData fcd)
        {
            try
            {
                if (fcd != null)
                {
                    IUnitObject myUnitObject = fcd.UnitObject;
                    if (myUnitObject.GetState() == EControlState.ECS_Ok || myUnitObject.GetState() == EControlState.ECS_Warning)
                    {
                        if (myUnitObject.DataType != EControlType.ECT_UserDefined)
                        {
                            // Returns the display value exactly as the control holds it; no unit
                            // conversion is applied.
                            return myUnitObject.GetValue();
                        }
                    }
                }
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// REXDFM Get data display the current border
        /// </summary>
        /// <param name="nameUnitObject">control object</param>
        public List<double> GetComplexDataDisplay(string nameUnitObject)
        {
            return GetComplexDataDisplay(GetObject(nameUnitObject));
        }

        /// <summary>
        /// REXDFM Get data display the current border
        /// </summary>
        /// <param name="myUnitObject">control object</param>
        public List<double> GetComplexDataDisplay(IUnitObject myUnitObject)
        {
            return GetComplexDataDisplay(GetObject(myUnitObject));
        } 

        /// <summary>
        /// REXDFM Get the data display the current border in display
        /// </summary>
        /// <param name="fcd"></param>
        private List<double> GetComplexDataDisplay(FormsControlData fcd)
        {
            try
            {
                if (fcd != null)
                {
                    IUnitObject myUnitObject = fcd.UnitObject;
                    if (myUnitObject.GetState() == EControlState.ECS_Ok || myUnitObject.GetState() == EControlState.ECS_Warning)
                    {
                        if (myUnitObject.DataType != EControlType.ECT_UserDefined)
                        {
                            return myUnitObject.GetComplexDoubleValue();
                        }
                    }
                }
            }
            catch
            {
            }
            return new List<double>();
        }

        /// <summary>
        /// REXDFM Get Text data the current border
        /// </summary>
        /// <param name="nameUnitObject">control object</param>
        public string GetDataText(string nameUnitObject)
        {
            return GetDataText(GetObject(nameUnitObject));
        }

        /// <summary>
        /// REXDFM Get Text data the current border
        /// </summary>
        /// <param name="myUnitObject">control object</param>
        public string GetDataText(IUnitObject myUnitObject)
        {
            return GetDataText(GetObject(myUnitObject));
        }

        /// <summary>
        /// REXDFM Get the text data the current border
        /// </summary>
        /// <param name="fcd"></param>
        private string GetDataText(FormsControlData fcd)
        {
            if (fcd != null)
            {
                IUnitObject myUnitObject = fcd.UnitObject;
                return myUnitObject.Text;
            }
            return "";
        }

        /// <summary>
        /// REXDFM allows you to set the control object data in the current border to Interface
        /// </summary>
        /// <param name="nameUnitObject">control object</param>
        /// <param name="Value">the setting data</param>
        public bool SetDataInterface(string nameUnitObject, double Value)
        {
            return SetDataInterface(GetObject(nameUnitObject), Value);
        }

        /// <summary>
        /// REXDFM allows you to set the control object data in the current border to Interface
        /// </summary>
        /// <param name="myUnitObject">control object</param>
        /// <param name="Value">the setting data</param>
        public bool SetDataInterface(IUnitObject myUnitObject, double Value)
        {
            return SetDataInterface(GetObject(myUnitObject), Value);
        }

        /// <summary>
        /// REXDFM allows you to set the control object data in the current border to Interface
        /// </summary>
        /// <param name="fcd"></param>
        /// <param name="Value"></param>
        private bool SetDataInterface(FormsControlData fcd, double Value)
        {
            if (fcd != null)
            {
                IUnitObject myUnitObject = fcd.UnitObject;
                if (myUnitObject.DataType != EControlType.ECT_UserDefined)
                {
                    // Suppresses the Ok and Error events while the value is written. SetDataBase
                    // clears the flag on return, so the reset on the following line is a repeat.
                    m_ObjectInit = true;
                    if (m_interfaceType == REXInterfaceType.REX_InterfaceMixed)
                    {
                        // Mixed mode converts through the context name given to the constructor;
                        // every other mode converts through the interface type. Value is rewritten
                        // in place, from interface units into base units.
                        Value = ThisExtension.Units.Base(Value, fcd.nameUnit, fcd.power, m_interfaceName);
                    }
                    else
                    {
                        Value = ThisExtension.Units.Base(Value, fcd.nameUnit, fcd.power, m_interfaceType);
                    }
                    // SetDataBase then converts from base units to display units before writing to
                    // the control, so the value goes interface, then base, then display.
                    SetDataBase(fcd, Value);
                    m_ObjectInit = false;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// REXDFM allows you to validate the current border data settings in the control object in Interface
        /// </summary>
        /// <param name="nameUnitObject"></param>
        /// <param name="Value"></param>
        public bool ValidateDataInterface(string nameUnitObject, double Value)
        {
            return ValidateDataInterface(GetObject(nameUnitObject), Value);
        }

        /// <summary>
        /// REXDFM allows you to validate the current border data settings in the control object in Interface
        /// </summary>
        /// <param name="myUnitObject"></param>
        /// <param name="Value"></param>
        public bool ValidateDataInterface(IUnitObject myUnitObject, double Value)
        {
            return ValidateDataInterface(GetObject(myUnitObject), Value);
        }

        /// <summary>
        /// REXDFM allows you to validate the current border data settings in the control object in Interface time
        /// </summary>
        /// <param name="fcd"></param>
        /// <param name="Value"></param>
        private bool ValidateDataInterface(FormsControlData fcd, double Value)
        {
            if (fcd != null)
            {
                // Validation needs IUnitObject2; a control that implements only IUnitObject always
                // fails validation.
                IUnitObject2 myUnitObject = fcd.UnitObject as IUnitObject2;
                if(myUnitObject == null)
                {
                    return false;
                }
                if (myUnitObject.DataType != EControlType.ECT_UserDefined)
                {
                    if (m_interfaceType == REXInterfaceType.REX_InterfaceMixed)
                    {
                        Value = ThisExtension.Units.Base(Value, fcd.nameUnit, fcd.power, m_interfaceName);
                    }
                    else
                    {
                        Value = ThisExtension.Units.Base(Value, fcd.nameUnit, fcd.power, m_interfaceType);
                    }
                    return ValidateDataBase(fcd, Value);
                }
            }
            return false;
        }

        /// <summary>
        /// REXDFM allows you to set complex data in the control object in the current border to Interface
        /// </summary>
        /// <param name="nameUnitObject">control object</param>
        /// <param name="Value">List of polynomial data list</param>
        public bool SetComplexDataInterface(string nameUnitObject, List<double> Value)
        {
            return SetComplexDataInterface(GetObject(nameUnitObject), Value);
        }

        /// <summary>
        /// REXDFM allows you to set complex data in the control object in the current border to Interface
        /// </summary>
        /// <param name="myUnitObject">control object</param>
        /// <param name="Value">List of polynomial data list</param>
        public bool SetComplexDataInterface(IUnitObject myUnitObject, List<double> Value)
        {
            return SetComplexDataInterface(GetObject(myUnitObject), Value);
        }

        /// <summary>
        /// REXDFM allows you to set complex data in the control object in the current border to Interface
        /// </summary>
        /// <param name="fcd"></param>
        /// <param name="Value">List of polynomial data list</param>
        private bool SetComplexDataInterface(FormsControlData fcd, List<double> Value)
        {
            if (fcd != null)
            {
                IUnitObject myUnitObject = fcd.UnitObject;
                if (myUnitObject.DataType != EControlType.ECT_UserDefined)
                {
                    m_ObjectInit = true;
                    List<double> v_Value = new List<double>();
                    foreach (double d in Value)
                    {
                        if (m_interfaceType == REXInterfaceType.REX_InterfaceMixed)
                        {
                            v_Value.Add(ThisExtension.Units.Base(d, fcd.nameUnit, fcd.power, m_interfaceName));
                        }
                        else
                        {
                            v_Value.Add(ThisExtension.Units.Base(d, fcd.nameUnit, fcd.power, m_interfaceType));
                        }
                    }
                    SetComplexDataBase(fcd, v_Value);
                    m_ObjectInit = false;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// REXDFM allows you to set complex data in the control object in the current border to base
        /// </summary>
        /// <param name="nameUnitObject">control object</param>
        /// <param name="Value">List of polynomial data list</param>
        public bool SetComplexDataBase(string nameUnitObject, List<double> Value)
        {
            return SetComplexDataBase(GetObject(nameUnitObject), Value);
        }

        /// <summary>
        /// REXDFM allows you to set complex data in the control object in the current border to base
        /// </summary>
        /// <param name="myUnitObject">control object</param>
        /// <param name="Value">List of polynomial data list</param>
        public bool SetComplexDataBase(IUnitObject myUnitObject, List<double> Value)
        {
            return SetComplexDataBase(GetObject(myUnitObject), Value);
        }

        /// <summary>
        /// REXDFM allows you to set complex data in the control object in the current border to base
        /// </summary>
        /// <param name="fcd"></param>
        /// <param name="Value">List of polynomial data list</param>
        private bool SetComplexDataBase(FormsControlData fcd, List<double> Value)
        {
            if (fcd != null)
            {
                IUnitObject myUnitObject = fcd.UnitObject;
                if (myUnitObject.DataType != EControlType.ECT_UserDefined)
                {
                    m_ObjectInit = true;
                    List<double> v_Value = new List<double>();
                    foreach (double d in Value)
                    {
                        if (IsDisplayDef(fcd))
                        {
                            v_Value.Add(ThisExtension.Units.CalculateFromBase(d, fcd.power, fcd.displayUnitDef.UnitDefinition));
                        }
                        else
                        {
                            v_Value.Add(ThisExtension.Units.Display(d, fcd.nameUnit, fcd.power));
                        }
                    }
                    myUnitObject.SetComplexValue(v_Value);
                    m_ObjectInit = false;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// REXDFM allows you to set data on the control object in the current border to base.
        /// </summary>
        /// <param name="nameUnitObject">control object</param>
        /// <param name="Value"></param>
        public bool SetDataBase(string nameUnitObject, double Value)
        {
            return SetDataBase(GetObject(nameUnitObject), Value);
        }

        /// <summary>
        /// REXDFM allows you to set data on the control object in the current border to base.
        /// </summary>
        /// <param name="myUnitObject">control object</param>
        /// <param name="Value"></param>
        public bool SetDataBase(IUnitObject myUnitObject, double Value)
        {
            return SetDataBase(GetObject(myUnitObject), Value);
        }

        /// <summary>
        /// REXDFM allows you to set data on the control object in the current border to base.
        /// </summary>
        /// <param name="fcd"></param>
        /// <param name="Value"></param>
        private bool SetDataBase(FormsControlData fcd, double Value)
        {
            if (fcd != null)
            {
                IUnitObject myUnitObject = fcd.UnitObject;
                if (myUnitObject.DataType != EControlType.ECT_UserDefined)
                {
                    m_ObjectInit = true;
                    if(this.IsDisplayDef(fcd))
                    {
                        myUnitObject.SetValue(ThisExtension.Units.CalculateFromBase(Value, fcd.power, fcd.displayUnitDef.UnitDefinition));
                    }
                    else
                    {
                        myUnitObject.SetValue(ThisExtension.Units.Display(Value, fcd.nameUnit, fcd.power));
                    }
                    m_ObjectInit = false;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// REXDFM allows you to validate the current border settings data on the control object to base.
        /// </summary>
        /// <param name="nameUnitObject">control object</param>
        /// <param name="Value"></param>
        public bool ValidateDataBase(string nameUnitObject, double Value)
        {
            return ValidateDataBase(GetObject(nameUnitObject), Value);
        }

        /// <summary>
        /// REXDFM allows you to validate the current border settings data on the control object to base.
        /// </summary>
        /// <param name="myUnitObject">control object</param>
        /// <param name="Value"></param>
        public bool ValidateDataBase(IUnitObject myUnitObject, double Value)
        {
            return ValidateDataBase(GetObject(myUnitObject), Value);
        }

        /// <summary>
        /// REXDFM allows you to validate the current border settings data on the control object to base.
        /// </summary>
        /// <param name="fcd"></param>
        /// <param name="Value"></param>
        private bool ValidateDataBase(FormsControlData fcd, double Value)
        {
            if (fcd != null)
            {
                IUnitObject2 myUnitObject = fcd.UnitObject as IUnitObject2;
                if (myUnitObject == null)
                {
                    return false;
                }
                if (myUnitObject.DataType != EControlType.ECT_UserDefined)
                {
                    if (IsDisplayDef(fcd))
                    {
                        return myUnitObject.ValidateValue(ThisExtension.Units.CalculateFromBase(Value, fcd.power, fcd.displayUnitDef.UnitDefinition));
                    }
                    else
                    {
                        return myUnitObject.ValidateValue(ThisExtension.Units.Display(Value, fcd.nameUnit, fcd.power));
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// REXDFM allows you to set the control object data in the current border in its original data is set
        /// </summary>
        /// <param name="nameUnitObject">control object</param>
        /// <param name="Value"></param>
        public bool SetDataDisplay(string nameUnitObject, double Value)
        {
            return SetDataDisplay(GetObject(nameUnitObject), Value);
        }

        /// <summary>
        /// REXDFM allows you to set the control object data in the current border in its original data is set
        /// </summary>
        /// <param name="myUnitObject">control object</param>
        /// <param name="Value"></param>
        public bool SetDataDisplay(IUnitObject myUnitObject, double Value)
        {
            return SetDataDisplay(GetObject(myUnitObject), Value);
        }

        /// <summary>
        /// REXDFM allows you to set the control object data in the current border in its original data is set
        /// </summary>
        /// <param name="fcd"></param>
        /// <param name="Value"></param>
        private bool SetDataDisplay(FormsControlData fcd, double Value)
        {
            if (fcd != null)
            {
                IUnitObject myUnitObject = fcd.UnitObject;
                if (myUnitObject.DataType != EControlType.ECT_UserDefined)
                {
                    m_ObjectInit = true;
                    myUnitObject.SetValue(Value);
                    m_ObjectInit = false;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// REXDFM allows you to validate the current border settings data on the control object to be showed.
        /// </summary>
        /// <param name="nameUnitObject">control object</param>
        /// <param name="Value"></param>
        public bool ValidateDataDisplay(string nameUnitObject, double Value)
        {
            return ValidateDataDisplay(GetObject(nameUnitObject), Value);
        }

        /// <summary>
        /// REXDFM allows you to validate the current border settings data on the control object to be showed.
        /// </summary>
        /// <param name="myUnitObject">control object</param>
        /// <param name="Value"></param>
        public bool ValidateDataDisplay(IUnitObject myUnitObject, double Value)
        {
            return ValidateDataDisplay(GetObject(myUnitObject), Value);
        }

        /// <summary>
        /// REXDFM allows you to validate the current border settings data on the control object to be showed.
        /// </summary>
        /// <param name="fcd"></param>
        /// <param name="Value"></param>
        private bool ValidateDataDisplay(FormsControlData fcd, double Value)
        {
            if (fcd != null)
            {
                IUnitObject2 myUnitObject = fcd.UnitObject as IUnitObject2;
                if(myUnitObject == null)
                {
                    return false;
                }
                if (myUnitObject.DataType != EControlType.ECT_UserDefined)
                {
                    return myUnitObject.ValidateValue(Value);
                }
            }
            return false;
        }

        /// <summary>
        /// REXDFM allows you to set the original data of complex data in the control object in the current border.
        /// </summary>
        /// <param name="nameUnitObject">control object</param>
        /// <param name="Value">List of polynomial data list</param>
        public bool SetComplexDataDisplay(string nameUnitObject, List<double> Value)
        {
            return SetComplexDataDisplay(GetObject(nameUnitObject), Value);
        }

        /// <summary>
        /// REXDFM allows you to set the original data of complex data in the control object in the current border.
        /// </summary>
        /// <param name="myUnitObject">control object</param>
        /// <param name="Value">List of polynomial data list</param>
        public bool SetComplexDataDisplay(IUnitObject myUnitObject, List<double> Value)
        {
            return SetComplexDataDisplay(GetObject(myUnitObject), Value);
        }

        /// <summary>
        /// REXDFM allows you to set the original data of complex data in the control object in the current border.
        /// </summary>
        /// <param name="fcd"></param>
        /// <param name="Value">List of polynomial data list</param>
        private bool SetComplexDataDisplay(FormsControlData fcd, List<double> Value)
        {
            if (fcd != null)
            {
                IUnitObject myUnitObject = fcd.UnitObject;
                if (myUnitObject.DataType != EControlType.ECT_UserDefined)
                {
                    m_ObjectInit = true;
                    myUnitObject.SetComplexValue(Value);
                    m_ObjectInit = false;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// REXDFM allows you to set the Text data on the control object in the current border.
        /// </summary>
        /// <param name="nameUnitObject">control object</param>
        /// <param name="Value"></param>
        public string SetDataText(string nameUnitObject, string Value)
        {
            return SetDataText(GetObject(nameUnitObject), Value);
        }

        /// <summary>
        /// REXDFM allows you to set the Text data on the control object in the current border.
        /// </summary>
        /// <param name="myUnitObject">control object</param>
        /// <param name="Value"></param>
        public string SetDataText(IUnitObject myUnitObject, string Value)
        {
            return SetDataText(GetObject(myUnitObject), Value);
        }

        /// <summary>
        /// REXDFM allows you to set the Text data on the control object in the current border.
        /// </summary>
        /// <param name="fcd"></param>
        /// <param name="Value"></param>
        private string SetDataText(FormsControlData fcd, string Value)
        {
            if (fcd != null)
            {
                IUnitObject myUnitObject = fcd.UnitObject;
                // No m_ObjectInit guard is set here, so this write can raise the Ok or Error
                // events.
                myUnitObject.SetValue(Value);
            }
            return "";
        }

        /// <summary>
        /// REXDFM Set the current object Interface the maximum data value of the current border control
        /// </summary>
        /// <param name="nameUnitObject">control object</param>
        /// <param name="CheckVal"></param>
        /// <param name="baseVal"></param>
        public bool SetInterfaceMaxValue(string nameUnitObject, bool CheckVal, double baseVal)
        {
            return SetInterfaceMaxValue(GetObject(nameUnitObject), CheckVal, baseVal);
        }

        /// <summary>
        /// REXDFM Set the current object Interface the maximum data value of the current border control
        /// </summary>
        /// <param name="myUnitObject">control object</param>
        /// <param name="CheckVal"></param>
        /// <param name="baseVal"></param>
        public bool SetInterfaceMaxValue(IUnitObject myUnitObject, bool CheckVal, double baseVal)
        {
            return SetInterfaceMaxValue(GetObject(myUnitObject), CheckVal, baseVal);
        }

        /// <summary>
        /// REXDFM Set the current object Interface the maximum data value of the current border control
        /// </summary>
        /// <param name="fcd"></param>
        /// <param name="CheckVal"></param>
        /// <param name="baseVal"></param>
        private bool SetInterfaceMaxValue(FormsControlData fcd, bool CheckVal, double baseVal)
        {
            if (fcd != null)
            {
                m_ObjectInit = true;
                fcd.UnitObject.RangeMaxCheck = CheckVal;
                if (m_interfaceType == REXInterfaceType.REX_InterfaceMixed)
                {
                    // Despite the parameter name, baseVal is taken in interface units here. I2D
                    // converts it directly to display units, with no round trip through base
                    // units.
                    fcd.UnitObject.RangeMax = ThisExtension.Units.I2D(baseVal, fcd.nameUnit, fcd.power, m_interfaceName);
                }
                else
                {
                    fcd.UnitObject.RangeMax = ThisExtension.Units.I2D(baseVal, fcd.nameUnit, fcd.power, m_interfaceType);
                }
                m_ObjectInit = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// REXDFM will control the maximum base data maximum data value in the current border control(as base)
        /// </summary>
        /// <param name="nameUnitObject">control object</param>
        /// <param name="CheckVal"></param>
        /// <param name="baseVal"></param>
        public bool SetBaseMaxValue(string nameUnitObject, bool CheckVal, double baseVal)
        {
            return SetBaseMaxValue(GetObject(nameUnitObject), CheckVal, baseVal);
        }

        /// <summary>
        /// REXDFM will control the maximum base data maximum data value in the current border control(as base)
        /// </summary>
        /// <param name="myUnitObject">control object</param>
        /// <param name="CheckVal"></param>
        /// <param name="baseVal"></param>
        public bool SetBaseMaxValue(IUnitObject myUnitObject, bool CheckVal, double baseVal)
        {
            return SetBaseMaxValue(GetObject(myUnitObject), CheckVal, baseVal);
        }

        /// <summary>
        /// REXDFM will control the maximum base data maximum data value in the current border control(as base)
        /// </summary>
        /// <param name="fcd"></param>
        /// <param name="CheckVal"></param>
        /// <param name="baseVal"></param>
        private bool SetBaseMaxValue(FormsControlData fcd, bool CheckVal, double baseVal)
        {
            if (fcd != null)
            {
                m_ObjectInit = true;
                fcd.UnitObject.RangeMaxCheck = CheckVal;
                // Here baseVal really is in base units and is converted to display units before
                // being stored in the control's range.
                fcd.UnitObject.RangeMax = ThisExtension.Units.Display(baseVal, fcd.nameUnit, fcd.power);
                m_ObjectInit = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// REXDFM Set the current object Interface the minimum data value of the current border control
        /// </summary>
        /// <param name="nameUnitObject">control object</param>
        /// <param name="CheckVal"></param>
        /// <param name="baseVal"></param>
        public bool SetInterfaceMinValue(string nameUnitObject, bool CheckVal, double baseVal)
        {
            return SetInterfaceMinValue(GetObject(nameUnitObject), CheckVal, baseVal);
        }

        /// <summary>
        /// REXDFM Set the current object Interface the minimum data value of the current border control
        /// </summary>
        /// <param name="myUnitObject">control object</param>
        /// <param name="CheckVal"></param>
        /// <param name="baseVal"></param>
        public bool SetInterfaceMinValue(IUnitObject myUnitObject, bool CheckVal, double baseVal)
        {
            return SetInterfaceMinValue(GetObject(myUnitObject), CheckVal, baseVal);
        }

        /// <summary>
        /// REXDFM Set the current object Interface the minimum data value of the current border control
        /// </summary>
        /// <param name="fcd"></param>
        /// <param name="CheckVal"></param>
        /// <param name="baseVal"></param>
        private bool SetInterfaceMinValue(FormsControlData fcd, bool CheckVal, double baseVal)
        {
            if (fcd != null)
            {
                m_ObjectInit = true;
                fcd.UnitObject.RangeMinCheck = CheckVal;
                if (m_interfaceType == REXInterfaceType.REX_InterfaceMixed)
                {
                    fcd.UnitObject.RangeMin = ThisExtension.Units.I2D(baseVal, fcd.nameUnit, fcd.power, m_interfaceName);
                }
                else
                {
                    fcd.UnitObject.RangeMin = ThisExtension.Units.I2D(baseVal, fcd.nameUnit, fcd.power, m_interfaceType);
                }
                m_ObjectInit = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// REXDFM will control the minimum base data minimum data value in the current border control(As base)
        /// </summary>
        /// <param name="nameUnitObject">control object</param>
        /// <param name="CheckVal"></param>
        /// <param name="baseVal"></param>
        public bool SetBaseMinValue(string nameUnitObject, bool CheckVal, double baseVal)
        {
            return SetBaseMinValue(GetObject(nameUnitObject), CheckVal, baseVal);
        }

        /// <summary>
        /// REXDFM will control the minimum base data minimum data value in the current border control(As base)
        /// </summary>
        /// <param name="myUnitObject">control object</param>
        /// <param name="CheckVal"></param>
        /// <param name="baseVal"></param>
        public bool SetBaseMinValue(IUnitObject myUnitObject, bool CheckVal, double baseVal)
        {
            return SetBaseMinValue(GetObject(myUnitObject), CheckVal, baseVal);
        }

        /// <summary>
        /// REXDFM will control the minimum base data minimum data value in the current border control(As base)
        /// </summary>
        /// <param name="fcd"></param>
        /// <param name="CheckVal"></param>
        /// <param name="baseVal"></param>
        private bool SetBaseMinValue(FormsControlData fcd, bool CheckVal, double baseVal)
        {
            if (fcd != null)
            {
                m_ObjectInit = true;
                fcd.UnitObject.RangeMinCheck = CheckVal;
                fcd.UnitObject.RangeMin = ThisExtension.Units.Display(baseVal, fcd.nameUnit, fcd.power);
                m_ObjectInit = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Function it is called after the context work of REXDFM changes in the interface.
        /// After the context work of interface system change, automatically call this function and client program will all assign the control object and data. 
        /// </summary>
        public void AfterParamsChange()
        {
            foreach (FormsControlData fcd in m_ObjectControl.Values)
            {
                AfterParamsChange(fcd);
            }
        }

        private void SetUnitObject(IUnitObject myUnitObject, DisplayDefinition displayDef)
        {
            //----------Set formatParam
            myUnitObject.Reset();
            // An unrecognised display type is left as ECT_UserDefined. The Get and Set methods
            // skip such controls and return 0, an empty list, or false.
            EControlType displayType = EControlType.ECT_UserDefined;
            // Any power above 1 forces real formatting, whatever the display type. An integer
            // display of an area, for example, still accepts decimals.
            if(displayDef.DisplayType == REXUnitsDisplayTypes.REX_DisplayFormatted || displayDef.Power > 1)
            {
                displayType = EControlType.ECT_Real;
            }
            else if (displayDef.DisplayType == REXUnitsDisplayTypes.REX_DisplayNormal)
            {
                displayType = EControlType.ECT_Integer;
            }
            else if (displayDef.DisplayType == REXUnitsDisplayTypes.REX_DisplayScientific)
            {
                displayType = EControlType.ECT_Scientific;
            }
            else if (displayDef.DisplayType == REXUnitsDisplayTypes.REX_DisplayText)
            {
                displayType = EControlType.ECT_UserDefined;
            }

            // DataType decides whether the Get and Set methods handle the control at all.
            myUnitObject.DataType = displayType;
            if (string.IsNullOrEmpty(displayDef.Separator))
            {
                myUnitObject.Separator = displayDef.Separator;
            }
            else
            {
                myUnitObject.Separator = displayDef.Separator;
            }
            
            myUnitObject.EngineeringFormat = displayDef.EngineeringFormat;
            myUnitObject.RoundingIncrement = displayDef.RoundingIncrement;
            myUnitObject.UnitSymbol = displayDef.UnitSymbol;
        }

        private void SetUnitObject(IUnitObject myUnitObject, string UnitName, double Power)
        {
            SetUnitObject(myUnitObject, new DisplayDefinition(this.ThisExtension.Units, UnitName, Power));
        }

        /// <summary>
        /// Re-applies the display definition, or else the format from the stored unit name and power,
        /// under the new unit settings.
        /// It then restores the ranges and the value captured by BeforeParamsChange. It always
        /// returns false.
        /// </summary>
        private bool AfterParamsChange(FormsControlData fcd)
        {
            //----------When unit change, Get and Set formatParam
            IUnitObject uni = fcd.UnitObject;
            if (uni != null)
            {
                // The range check flags are read before SetUnitObject, because SetUnitObject calls
                // Reset on the control and the flags could be lost otherwise.
                bool bMaxRange = fcd.UnitObject.RangeMaxCheck;
                bool bMinRange = fcd.UnitObject.RangeMinCheck;

                // A control registered with a display definition keeps that format, as in
                // AddUnitObject; the others take the category format of the new units.
                if (IsDisplayDef(fcd))
                    SetUnitObject(uni, fcd.displayUnitDef);
                else
                    SetUnitObject(uni, fcd.nameUnit, fcd.power);
                SetBaseMaxValue(fcd, bMaxRange, fcd.max);
                SetBaseMinValue(fcd, bMinRange, fcd.min);
                // fcd.val and fcd.val_list are only meaningful after BeforeParamsChange. Without
                // that call, val is 0, val_list is empty, and the control is overwritten with
                // those values.
                if (uni.Complex)
                {
                    SetComplexDataBase(uni, fcd.val_list);
                }
                else
                {
                    SetDataBase(uni, fcd.val);
                }
            }
            return false;
        }

        /// <summary>
        /// Function it is called before the context work of REXDFM changes in the interface
        /// Function is called before the context work of the interface changes. Automatically call this function and read all control object and data in system. 
        /// </summary>
        public void BeforeParamsChange()
        {
            foreach (FormsControlData fcd in m_ObjectControl.Values)
            {
                BeforeParamsChange(fcd);
            }
        }

        /// <summary>
        /// Snapshots each control's value and range in base units while the old unit settings are
        /// still active. It must run before the settings change, and AfterParamsChange must run
        /// after; otherwise the stored base values are converted with the wrong units.
        /// </summary>
        private bool BeforeParamsChange(FormsControlData fcd)
        {
            //----------When the units change, the Get and Set attribute of formatParam
            IUnitObject uni = fcd.UnitObject;
            if (uni != null)
            {
                if (uni.Complex)
                {
                    fcd.val_list = GetComplexDataBase(uni);
                }
                else
                {
                    fcd.val = GetDataBase(uni);
                }
                // The range limits are stored in base units so AfterParamsChange can convert them
                // back into the new display unit. If RangeMin or RangeMax was never set, whatever
                // the control holds is still converted and stored.
                fcd.min = ThisExtension.Units.Base(uni.RangeMin, fcd.nameUnit, fcd.power);
                fcd.max = ThisExtension.Units.Base(uni.RangeMax, fcd.nameUnit, fcd.power);
                return true;
            }
            return false;
        }

        private bool m_ObjectInit;

        /// <summary>
        /// Data is changed when the unit object (solve the polymorphic)
        /// </summary>
        void UnitObject_TextChanged(object sender, EventArgs e)
        {
            // m_ObjectInit suppresses the Ok and Error events while this class writes values into
            // a control itself. The flag is also set here, so an event handler that edits the text
            // cannot re-enter this handler.
            if (!m_ObjectInit)
            {
                m_ObjectInit = true;
                IUnitObject uni = (IUnitObject)sender;
                // ECS_Warning already satisfies the first condition, so the second test adds
                // nothing. Any state other than ECS_Ok, including a warning, raises
                // ControlUnitObjectError.
                if (uni.GetState() != EControlState.ECS_Ok || uni.GetState() == EControlState.ECS_Warning)
                {
                    if (ControlUnitObjectError != null)
                    {
                        ControlUnitObjectError(uni);
                    }
                }
                else
                {
                    if (ControlUnitObjectOk != null)
                    {
                        ControlUnitObjectOk(uni);
                    }
                }
            }
            // The flag is cleared even when the handler was skipped. A TextChanged raised inside a
            // SetData call therefore ends that call's suppression before SetData resets the flag
            // itself.
            m_ObjectInit = false;
        }

        /// <summary>
        /// When the unit object is enabled (resolve the polymorphic problem)
        /// </summary>
        void UnitObject_EnableChange(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// When the unit object loses the focus (resolve the polymorphic problem)
        /// </summary>
        void UnitObject_LostFocus(object sender, EventArgs e)
        {
            IUnitObject uni = (IUnitObject)sender;
            if (ControlUnitObjectLostFocus != null)
            {
                ControlUnitObjectLostFocus(uni);
            }
        }

        /// <summary>
        /// According to the control object is fitting in the object group. 
        /// </summary>
        /// <param name="myUnitObject"></param>
        private FormsControlData GetObject(IUnitObject myUnitObject)
        {
            Dictionary<string, FormsControlData>.Enumerator em = m_ObjectControl.GetEnumerator();
            while (em.MoveNext())
            {
                KeyValuePair<string, FormsControlData> kvp = em.Current;
                FormsControlData fcd = kvp.Value;
                if (fcd.UnitObject.GetUniqueName().CompareTo(myUnitObject.GetUniqueName()) == 0)
                {
                    return fcd;
                }
            }
            return null;
        }

        /// <summary>
        /// According to the object name attached control to fetch the control object in the object group.
        /// </summary>
        /// <param name="name"></param>
        private FormsControlData GetObject(string name)
        {
            // A null name makes TryGetValue throw; an unknown name gives null, which the callers
            // treat as no object.
            FormsControlData fcd = null;
            if (m_ObjectControl.TryGetValue(name, out fcd))
            {
                return fcd;
            }
            return null;
        }

        //----------Determine whether to attach content sub controls formatParam
        /// <summary>
        /// Track the result and gold metal cell (Tag). 
        /// </summary>
        /// <param name="str">Attached control subgroup contents of object.</param>
        /// <param name="unit">Return to the actual attached control subgroup of object unit type.</param>
        /// <param name="power">Return to the actual attached control subgroup the object's power.</param>
        private void GetUnitAndPowerFromString(object str, out string unit, out int power)
        {
            int i = 0;
            unit = "";
            power = 1;
            if (str != null)
            {
                string s1 = str.ToString();
                unit = s1;
                //Use for loop in detecting the Tag
                for (i = 0; i < s1.Length; i++)
                {
                    string s2 = s1.Substring(i, 1);
                    if (s2 == " " || s2 == "," || s2 == ".")
                    {
                        // A separator in the first position yields an empty unit name, which
                        // ReadFromCategory treats as a plain text control.
                        if (i >= 1)
                        {
                            unit = s1.Substring(0, i);
                            break;
                        }
                        else
                        {
                            unit = "";
                            break;
                        }
                    }
                }
                // When no separator is found, i equals the length and this loop does not run, so
                // power stays 1.
                for (int j = i + 1; j < s1.Length; j++)
                {
                    string s3 = s1.Substring(j, 1);
                    // A failed TryParse sets power to 0. When no digit follows, power ends as 0,
                    // not 1.
                    if (int.TryParse(s3, out power))//detect if it is number or data type.
                    {
                        return;
                    }
                }
            }
        }
        
        /// <summary>
        /// A definition passed without a UnitDefinition still formats the control when it is added.
        /// Values, however, are converted through the category unit name, not the custom
        /// definition.
        /// </summary>
        private bool IsDisplayDef(FormsControlData fcd)
        {
            return (fcd.displayUnitDef != null && !string.IsNullOrEmpty(fcd.displayUnitDef.UnitDefinition));
        }
    }
}
