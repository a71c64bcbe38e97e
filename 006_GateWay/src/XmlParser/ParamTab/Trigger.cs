/*
 * A single-property trigger. CheckProperty matches a change to the A-suffixed wrapper of Property,
 * and OnTrigger reads that property from the changed item and runs the setters. When Value is set,
 * it is converted to the property's type with GetValue and treated as '|'-separated alternatives
 * that must include the current value. When Value is absent, the setters run on every change.
 * GetValue is also used by MultiTrigger.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using Dorderix.Xml;
using Dorderix.Util;

namespace GateWay.XmlParser.ParamTab
{
    public class Trigger : BaseNode, INotifyPropertyChanged, ITrigger
    {

        public string Property; //触发属性
        /// <summary>
        /// Expected value text; for a string property, "1|2" accepts either "1" or "2".
        /// </summary>
        public string Value;
        public ObservableCollection<object> Setters;//属性列表

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string proName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(proName));
            }
        }

        public string PropertyA
        {
            get { return Property; }
            set
            {
                Property = value;
            }
        }

        public string ValueA
        {
            get { return Value; }
            set
            {
                Value = value;
            }
        }

        //设置属性
        public ObservableCollection<object> SettersA
        {
            get { return Setters; }
            set
            {
                Setters = value;
                OnPropertyChanged("SettersA");
            }
        }

        #region
        /// <summary>
        /// Returns a new list, empty when Setters is null.
        /// </summary>
        public List<object> GetSetters()
        {

            List<object> objects = new List<object>();
            if (Setters != null)
            {
                objects.AddRange(Setters);
            }
            return objects;
        }
        #endregion


        public override BaseNode Init(System.Xml.XmlNode node)
        {
            // Operations are created only after base.Init has filled Setters.
            base.Init(node);
            //加载 Setters 
            if (Setters.Count > 0)
            {
                foreach (Setter setter in Setters)
                {
                    setter.CreatOperateInstance();
                }
            }
            return this;
        }


        public bool CheckProperty(string proName)
        {
            // Property "Mode" matches the change name "ModeA".
            return Property + "A" == proName;
        }
        /// <summary>
        /// Runs again only the operations whose Working flag is set.
        /// </summary>
        public void ReOnTrigger()
        {
            foreach (Setter setter in Setters)
            {
                if (setter.Operation != null)
                {
                    if (setter.Operation.Working)
                    {
                        setter.Operation.ReOperate();
                    }
                }
            }
        }
        public void OnTrigger(object obj)
        {
            NameValueItem tempitem = obj as NameValueItem;
            if (tempitem == null) return;
            // Read before the Setters check; a null result cannot satisfy a Value condition but is
            // still passed on when Value is absent.
            object myvalue = tempitem.GetPropertyValueByName(Property + "A");

            
            object tvalue = null;

            if ((Setters != null) && (obj != null))
            {
                if (Value != null)
                {
                    if (myvalue != null)
                    {
                        // Without a value there is nothing to convert, so tvalue stays null and no
                        // setter runs.
                        GetValue(ref tvalue, myvalue, Value);
                    }

                    // tvalue also stays null for type codes GetValue does not handle, such as
                    // Decimal or Char.
                    if (tvalue != null)
                    {
                        // Splits the converted text on '|': for a string property with Value "1|2"
                        // and current value "2", the pieces "1" and "2" include it.
                        if(StrArrContain(tvalue.ToString().Split('|'),myvalue.ToString()))
                        {
                            foreach (Setter setter in Setters)
                            {
                                // Setters receive the converted rule value and the current value.
                                setter.Operate(new object[] { tvalue, myvalue }, true);
                            }
                        }
                     
                    }
                }
                else
                {
                    foreach (Setter setter in Setters)
                    {
                        // Without Value, the setters receive this trigger's parent node and the
                        // current value.
                        setter.Operate(new object[] { this.GetParentNode(), myvalue }, true);
                    }

                }
            }
        }
        /// <summary>
        /// Exact, case-sensitive comparison; an empty array never matches.
        /// </summary>
        public static bool StrArrContain(string[] strArr, string str)
        {
            foreach (string s in strArr)
            {
                if (s == str)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Converts rule text to the runtime type of obj so both sides print alike. A failed parse
        /// gives a marker value: MinValue for signed integer types, NaN for unsigned ones (their MinValue 0 is a real value) and for Single and Double,
        /// DateTime.MinValue for dates. Boolean and Byte parse errors propagate. Other type codes
        /// leave TValue unchanged.
        /// </summary>
        public static void GetValue(ref object TValue, object obj, string Value)
        {
            // Dispatches on obj's runtime type, so obj must not be null; both callers check this
            // first.
            switch (Type.GetTypeCode(obj.GetType()))
            {
                case TypeCode.String:
                    TValue = Value;
                    break;
                case TypeCode.DateTime:
                    try
                    {
                        // Fourteen digits running from year to second, read with the current
                        // culture.
                        string patten = "yyyyMMddHHmmss";
                        IFormatProvider ifo = CultureInfo.CurrentCulture;
                        TValue = DateTime.ParseExact(Value, patten, ifo);
                    }
                    catch
                    {
                        TValue = DateTime.MinValue;
                    }
                    break;
                case TypeCode.Int32:
                    try
                    {
                        TValue = StringUtil.ParseInt(Value);
                    }
                    catch
                    {
                        // The marker prints as "-2147483648", which equals only an int that really
                        // holds int.MinValue.
                        TValue = int.MinValue;
                    }
                    break;
                case TypeCode.Single:
                    try
                    {
                            // Parsed with the current culture, so the decimal separator follows
                            // system settings; the fallback stores StringUtil.ParseUInt's result
                            // rather than a float, and only its printed text is compared.
                            TValue = float.Parse(Value);
                    }
                    catch
                    {
                        try
                        {
                            TValue = StringUtil.ParseUInt(Value);
                        }
                        catch
                        {
                            TValue = float.NaN;
                        }
                    }
                    break;
                case TypeCode.Boolean:
                    // bool.Parse ignores case, so "true" becomes True and prints as "True",
                    // matching a bool property's text.
                    TValue = bool.Parse(Value);
                    break;
                case TypeCode.Byte:
                    TValue = StringUtil.ParseByte(Value);
                    break;
                case TypeCode.Int16:
                    try
                    {
                        TValue = StringUtil.ParseShort(Value);
                    }
                    catch
                    {
                        TValue = short.MinValue;
                    }
                    break;
                case TypeCode.UInt16:
                    try
                    {
                        TValue = StringUtil.ParseUShort(Value);
                    }
                    catch
                    {
                        // NaN prints as "NaN", which never equals a number's text, so a failed
                        // parse can never match.
                        TValue = double.NaN;
                    }
                    break;
                case TypeCode.UInt32:
                    try
                    {
                        TValue = StringUtil.ParseUInt(Value);
                    }
                    catch
                    {
                        TValue = double.NaN;
                    }
                    break;
                case TypeCode.Int64:
                    try
                    {
                        TValue = StringUtil.ParseLong(Value);
                    }
                    catch
                    {
                        TValue = long.MinValue;
                    }
                    break;
                case TypeCode.UInt64:
                    try
                    {
                        TValue = StringUtil.ParseULong(Value);
                    }
                    catch
                    {
                        TValue = double.NaN;
                    }
                    break;
                case TypeCode.Double:
                    try
                    {
                        // Also culture-dependent, with the same ParseUInt fallback as Single.
                        TValue = double.Parse(Value);
                    }
                    catch
                    {
                        try
                        {
                            TValue = StringUtil.ParseUInt(Value);
                        }
                        catch
                        {
                            TValue = double.NaN;
                        }
                    }
                    break;
            }
        }
    }
}
