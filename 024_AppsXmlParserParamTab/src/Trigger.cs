/*
 * Fires Setters from one property of the NameValueItem passed to OnTrigger. With Value set,
 * GetValue converts the text to the property's runtime type, and the setters run only when the
 * property's text equals one of the '|'-separated parts of the converted value. With Value null
 * they run on every call. Init builds each setter's operation after the node is read. GetValue and
 * StrArrContain are static helpers, and MultiTrigger also uses GetValue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Dorderix.Xml;
using Apps.Interface;
using Apps.Localization;
using System.Xml;

namespace Apps.XmlParser.ParamTab
{
    public class Trigger : BaseNode, ITrigger, INotifyPropertyChanged
    {
        #region 成员
        /// <summary>
        /// Name of the watched property without its A suffix; OnTrigger and CheckProperty both
        /// append A.
        /// </summary>
        public string Property;
        /// <summary>
        /// Match text, which may list alternatives separated by '|'; null makes every call run the
        /// setters.
        /// </summary>
        public string Value;
        public ObservableCollection<object> Setters;
        #endregion

        #region 成员属性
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
        #endregion
        #region notify
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string proName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(proName));
            }
        }
        #endregion

        #region 属性
        public ObservableCollection<object> SettersA
        {
            get { return Setters; }
            set
            {
                Setters = value;
                OnPropertyChanged("SettersA");
            }
        }
        #endregion

        public List<object> GetSetters()
        {
            List<object> objs = new List<object>();
            if (Setters != null)
            {
                objs.AddRange(Setters);
            }
            return objs;
        }

        /// <summary>
        /// Setters must be non-null after base.Init and contain only Setter objects, each of which
        /// builds its operation here.
        /// </summary>
        public override BaseNode Init(XmlNode node)
        {
            base.Init(node);
            if (Setters.Count > 0)
            {
                foreach (Setter setter in Setters)
                {
                    setter.CreatOperateInstance();
                }
            }
            return this;
        }

        /// <summary>
        /// For example, Property Mode matches the name ModeA and nothing else.
        /// </summary>
        public bool CheckProperty(string proName)
        {
            return (Property + "A") == proName;
        }

        /// <summary>
        /// Re-runs only operations that exist and report Working; Setters must be non-null.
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
            NameValueItem nameValueItem = obj as NameValueItem;
            if (nameValueItem == null) return;
            object OriginalValue = nameValueItem.GetPropertyValueByName(Property +"A");
            object tValue = null;
            if (Setters != null && obj != null)
            {
                if (Value != null)
                {
                    // A null property value leaves tValue null, so with Value set the setters do
                    // not run.
                    if (OriginalValue != null) GetValue(ref tValue, OriginalValue, Value);
                    if (tValue != null)
                    {
                        // For a string property GetValue returns Value unchanged, so Value
                        // Red|Green runs the setters when the property is Green. Other types parse
                        // the whole Value, '|' included, before the split.
                        if (StrArrContain(tValue.ToString().Split('|'), OriginalValue.ToString()))
                        {
                            foreach (Setter setter in Setters)
                            {
                                // Each setter gets the converted value and the property value, and
                                // any failure is rethrown out of OnTrigger.
                                setter.Operate(new object[] { tValue, OriginalValue }, true);
                            }
                        }

                    }
                }
                else
                {
                    foreach (Setter setter in Setters)
                    {
                        // Without Value, each setter gets the parent node and the property value,
                        // which may be null.
                        setter.Operate(new object[] {GetParentNode(),OriginalValue }, true);
                    }
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive comparison; returns false on an empty array.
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
        /// Converts Value to the runtime type of obj, so obj must be non-null. Unlisted types leave
        /// TValue null. Most parse failures become a sentinel (MinValue, or NaN for unsigned, Single and Double) instead of
        /// throwing, but Boolean and Byte conversions propagate their exceptions.
        /// </summary>
        public static void GetValue(ref object TValue, object obj, string Value)
        {
            // Dispatches on the runtime type of obj; an enum reports the type code of its
            // underlying type, so an int-based enum property goes through the Int32 case.
            switch (Type.GetTypeCode(obj.GetType()))
            {
                case TypeCode.String:
                    TValue = Value;
                    break;
                case TypeCode.DateTime:
                    try
                    {
                        // Value must be 14 digits ordered year, month, day, hour, minute, second;
                        // anything else gives DateTime.MinValue.
                        string format = "yyyyMMddHHmmss";
                        IFormatProvider provider = System.Globalization.CultureInfo.CurrentCulture;
                        TValue = DateTime.ParseExact(Value, format, provider);
                    }
                    catch
                    {
                        TValue = DateTime.MinValue;
                    }
                    break;
                case TypeCode.Int32:
                    try
                    {
                        TValue = Dorderix.Util.StringUtil.ParseInt(Value);
                    }
                    catch
                    {
                        TValue = Int32.MinValue;
                    }
                    break;
                case TypeCode.Single:
                    try
                    {
                        // float.Parse follows the current culture's number format; on failure
                        // StringUtil.ParseUInt is tried before falling back to NaN.
                        TValue = float.Parse(Value);
                    }
                    catch
                    {
                        try
                        {
                            TValue = Dorderix.Util.StringUtil.ParseUInt(Value);
                        }
                        catch
                        {
                            TValue = Single.NaN;
                        }
                    }
                    break;
                case TypeCode.Boolean:
                    // bool.Parse accepts True or False in any letter case, so Value TRUE converts
                    // to True.
                    TValue = bool.Parse(Value);
                    break;
                case TypeCode.Byte:
                    TValue = Dorderix.Util.StringUtil.ParseByte(Value);
                    break;
                case TypeCode.Int16:
                    try
                    {
                        TValue = Dorderix.Util.StringUtil.ParseShort(Value);
                    }
                    catch
                    {
                        TValue = Int16.MinValue;
                    }
                    break;
                case TypeCode.UInt16:
                    try
                    {
                        TValue = Dorderix.Util.StringUtil.ParseUShort(Value);
                    }
                    catch
                    {
                        // Failure stores a double NaN rather than a UInt16; the same holds for
                        // UInt32 and UInt64 below.
                        TValue = double.NaN;
                    }
                    break;
                case TypeCode.UInt32:
                    try
                    {
                        TValue = Dorderix.Util.StringUtil.ParseUInt(Value);
                    }
                    catch
                    {
                        TValue = double.NaN;
                    }
                    break;
                case TypeCode.Int64:
                    try
                    {
                        TValue = Dorderix.Util.StringUtil.ParseLong(Value);
                    }
                    catch
                    {
                        TValue = Int64.MinValue;
                    }
                    break;
                case TypeCode.UInt64:
                    try
                    {
                        TValue = Dorderix.Util.StringUtil.ParseULong(Value);
                    }
                    catch
                    {
                        TValue = double.NaN;
                    }
                    break;
                case TypeCode.Double:
                    try
                    {
                        // double.Parse also follows the current culture, with the same
                        // ParseUInt-then-NaN fallback as Single.
                        TValue = double.Parse(Value);
                    }
                    catch
                    {
                        try
                        {
                            TValue = Dorderix.Util.StringUtil.ParseUInt(Value);
                        }
                        catch
                        {
                            TValue = Double.NaN;
                        }
                    }
                    break;
            }
        }

    }
}
