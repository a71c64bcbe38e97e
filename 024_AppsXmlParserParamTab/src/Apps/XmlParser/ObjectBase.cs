using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Apps.BaseData;
using Apps.Interface;
using Apps.Log;
using Dorderix.Util;
using Dorderix.Xml;
using VM.PlatformSDKCS;

namespace Apps.XmlParser
{
    /// <summary>
    /// A display object of a module (a shape, an image, a text) read from its Display.xml: its
    /// type, colours and the features that map module outputs to the shape's values.
    /// </summary>
    public abstract class ObjectBase : BaseParamNode, IOwner
    {
        [XmlMark(true)]
        public string Type;
        [XmlMark(true)]
        public string okcolor = "#FF00FF00";
        [XmlMark(true)]
        public string ngcolor = "#FFFF0000";
        [XmlMark(true)]
        public double opacity = 1;
        [XmlMark(true)]
        public double StrokeThickness = 1;
        [XmlMark(true)]
        public bool IsFill;
        [XmlMark(true)]
        public bool IsLowQuality;
        [XmlMark(true)]
        public bool IsDisplay = true;
        public ObservableCollection<FeatureBase> Features = new ObservableCollection<FeatureBase>();

        /// <summary>Raised with the object's new values (RenderDataEventArgs) or a changed property.</summary>
        public event EventHandler ValueChanged;

        public string TypeA
        {
            get => Type;
            set
            {
                Type = value;
                OnPropertyChanged("TypeA");
            }
        }

        public string okcolorA
        {
            get => okcolor;
            set
            {
                okcolor = value;
                OnPropertyChanged("okcolorA");
            }
        }

        public string ngcolorA
        {
            get => ngcolor;
            set
            {
                ngcolor = value;
                OnPropertyChanged("ngcolorA");
            }
        }

        public double opacityA
        {
            get => opacity;
            set
            {
                opacity = value;
                OnPropertyChanged("opacityA");
            }
        }

        /// <summary>Whether the object is drawn (and offered as a display source).</summary>
        public bool IsDisplayA
        {
            get => IsDisplay;
            set
            {
                IsDisplay = value;
                OnPropertyChanged("IsDisplayA");
            }
        }

        public ObservableCollection<FeatureBase> FeaturesB
        {
            get => Features;
            set
            {
                Features = value;
                OnPropertyChanged("FeaturesB");
            }
        }

        /// <summary>The module of the ParamRoot the object belongs to.</summary>
        public object Owner
        {
            get => (GetTopBaseNode() as IOwner)?.Owner;
            set { }
        }

        public bool IsValueChangedNull()
        {
            return ValueChanged == null;
        }

        public void OnValueChanged(EventArgs e)
        {
            ValueChanged?.Invoke(this, e);
        }

        public virtual void SetOutputFilter()
        {
        }

        public virtual void RemoveOutputFilter()
        {
        }

        internal virtual void ClearTempValue()
        {
        }

        protected abstract object GetValueList(string typeName, uint excuteCount, Dictionary<string, string> customConfig = null);

        /// <summary>How many values the named feature's IOs hold now (0 for no such feature).</summary>
        public int GetValueCount(string featureName)
        {
            return Features?.FirstOrDefault(p => p.Name == featureName)?.GetValueCount() ?? 0;
        }

        /// <summary>
        /// Server values come back with their display settings: a parameter named after the object
        /// and one of its properties ("Circle.okcolor") sets that property.
        /// </summary>
        public void UpdateResultShowParam(List<QualavexSdkDefine.QUALAVEX_UI_OBJECT_PARAM_INFO> objParamInfos)
        {
            if (objParamInfos == null)
            {
                return;
            }
            foreach (var info in objParamInfos)
            {
                string name = StringUtil.UTF8GetString(info.strParamName);
                string property = name.Substring(name.IndexOf(NameA) + NameA.Length).TrimStart('.', '_');
                try
                {
                    this.SetPropertyValueByName(property + "A", ConvertValue(StringUtil.UTF8GetString(info.strParamValue), GetType().GetProperty(property + "A")?.PropertyType));
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex.Message);
                }
            }
        }

        /// <summary>The text of a value, a string value of the SDK included.</summary>
        protected static string GetStringFromStruct(object value)
        {
            return value is QualavexSdkDefine.QUALAVEX_MODULE_STRING_VALUE_EX stringValue ? stringValue.strValue : value?.ToString();
        }

        /// <summary>A new shape of the type's name (case ignored, "circle" is Circle), or null.</summary>
        public static Apps.Data.ShapeDefine.Shape GetShape(string type)
        {
            Type shapeType = typeof(Apps.Data.ShapeDefine.Shape).Assembly.GetTypes().FirstOrDefault(p => p.Namespace == typeof(Apps.Data.ShapeDefine.Shape).Namespace
                && string.Equals(p.Name, type, StringComparison.OrdinalIgnoreCase) && typeof(Apps.Data.ShapeDefine.Shape).IsAssignableFrom(p) && !p.IsAbstract);
            return shapeType == null ? null : Activator.CreateInstance(shapeType) as Apps.Data.ShapeDefine.Shape;
        }

        public static object ConvertValue(object value, Type type)
        {
            if (type == null || value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(string))
            {
                return value.ToString();
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public static object GetDefaultValue(Type type)
        {
            return type != null && type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }
}
