/*
 * A content control for a picture held as a string in ImageData, used both at runtime and on the
 * design surface. Setting DataSource copies its string form into ImageData. Size is a cached,
 * integer-truncated view of Width and Height: setting it changes only the axes that moved and, in
 * design mode with an attached XamlObject, writes Width and Height back to the XAML element, while
 * each render-size change refreshes the cache, updates the Size attribute and reloads the property
 * grid. The ICustomTypeDescriptor members limit what a property grid shows to the names in
 * _propertyFilters.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Apps.UIHelper.Extern;
using FrontendUI.WPF.Convert;
using FrontendUI.WPF.Editors;
using FrontendUI.WPF.Extension;
using FrontendUI.WPF.Helper;
using ICSharpCode.WpfDesign.XamlDom;

namespace FrontendUI.WPF.Controls
{
    public class PicBox : ContentControl, ICustomTypeDescriptor, IXamlObjectOwner, IFitSize
    {
        /// <summary>
        /// Empty until it is first derived from Width and Height, set by a resize, or computed on a
        /// render-size change.
        /// </summary>
        private Size _size = Size.Empty;

        /// <summary>
        /// Property names passed to PropertyFilter.FilterProperties; the resulting collection is
        /// built once per instance and cached in _properties.
        /// </summary>
        private static readonly string[] _propertyFilters =
        {
            "Size", "Background", "Margin", "BorderBrush", "BorderThickness", "ImageData",
            "Stretch",
            "FitSize"
        };

        private PropertyDescriptorCollection _properties;
        public static readonly DependencyProperty FitSizeProperty =
          
            DependencyProperty.Register("FitSize", typeof(bool), typeof(PicBox),
                new PropertyMetadata(true));
        public static readonly DependencyProperty UserCostomerProperty = 
            DependencyProperty.Register("UserCostomer", typeof(string), typeof(PicBox),
                new PropertyMetadata(""));
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch",
            typeof(Stretch), typeof(PicBox), new PropertyMetadata(Stretch.Uniform));

        public static readonly DependencyProperty ImageDataProperty =
            DependencyProperty.Register("ImageData", typeof(string), typeof(PicBox), new PropertyMetadata(null));

        public static readonly DependencyProperty ImageDataBindingPathProperty = DependencyProperty.Register(
            "ImageDataBindingPathProperty", typeof(string), typeof(PicBox), new PropertyMetadata(null));

        public static readonly DependencyProperty TextSourceProperty =
            DependencyProperty.Register("DataSource", typeof (object), typeof (PicBox),
                new PropertyMetadata(null, OnDataSourceChanged));

        public bool FitSize
        {
            get { return (bool)GetValue(FitSizeProperty); }
            set { SetValue(FitSizeProperty, value); }
        }

        public string UserCostomer
        {
            get { return (string) GetValue(UserCostomerProperty); }
            set { SetValue(UserCostomerProperty, value); }
        }
        public XamlObject XamlObject { get; set; }

        public Size Size
        {
            get
            {
                // Stays Empty while Width or Height is NaN (Auto); otherwise both are truncated,
                // e.g. 120.7 x 80.2 gives 120 x 80, and the result is cached.
                if (_size == Size.Empty && !double.IsNaN(Width) && !double.IsNaN(Height))
                {
                    _size = new Size((int) Width, (int) Height); //uniform
                }
                return _size;
            }
            set
            {
                //need to transform
                var resized = BaseControl.GenrateRenderSize(value);
                var previousize = _size;
                // With no earlier size, both axes are applied and the method returns early,
                // leaving _size Empty and the XAML untouched; the next read of Size derives the
                // cache from Width and Height.
                if (previousize == Size.Empty)
                {
                    Width = resized.Width;
                    Height = resized.Height;
                    return;
                }
                else
                {
                    // The relative change per axis decides which dimensions are assigned: going
                    // from 100 x 50 to 150 x 50 gives ratiox 0.5 and ratioy 0, so only Width is
                    // set. When both axes moved, both are set, the larger change first; when
                    // neither moved, nothing is assigned.
                    var spanx = Math.Abs(resized.Width - previousize.Width);
                    var ratiox = spanx/previousize.Width;
                    var spany = Math.Abs(resized.Height - previousize.Height);
                    var ratioy = spany/previousize.Height;
                    if (ratiox == 0d && ratioy > 0d)
                    {
                        Height = resized.Height;
                    }
                    else if (ratiox > 0d && ratioy == 0d)
                    {
                        Width = resized.Width;
                    }
                    else if (ratiox > 0d && ratioy > 0d)
                    {
                        if (ratiox > ratioy)
                        {
                            Width = resized.Width;
                            Height = resized.Height;
                        }
                        else
                        {
                            Height = resized.Height;
                            Width = resized.Width;
                        }
                    }
                }
                // The cache is rebuilt from the resulting Width and Height, and both values are
                // copied to the XAML element, which SetValueToXaml does only in design mode.
                _size = new Size((int) Width, (int) Height);
                SetValueToXaml("Width", Width);
                SetValueToXaml("Height", Height);
            }
        }

        public Stretch Stretch
        {
            get { return (Stretch) GetValue(StretchProperty); }
            set { SetValue(StretchProperty, value); }
        }

        [Editor(typeof(ImageDataBindingPathEditor), typeof(string))]
        [TypeConverter(typeof(BinaryConvert))]
        public string ImageData
        {
            get { return (string) GetValue(ImageDataProperty); }
            set { SetValue(ImageDataProperty, value); }
        }

        public string ImageDataBindingPath
        {
            get { return (string)GetValue(ImageDataBindingPathProperty); }
            set { SetValue(ImageDataBindingPathProperty, value); }
        }

        public object DataSource
        {
            get { return GetValue(TextSourceProperty); }
            set { SetValue(TextSourceProperty, value); }
        }

        static PicBox()
        {
            StyleHelper.OverrideMetadata(FrameworkElement.StyleProperty, typeof(PicBox));
        }

        private static void OnDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null DataSource leaves ImageData as it was; any other value is stored through its
            // ToString.
            var targetelement = (PicBox)d;
            var newv = e.NewValue;
            if (newv != null)
                targetelement.ImageData = newv.ToString();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The cache follows every layout pass. On the design surface the new size is also
            // written to the Size attribute, and the property grid is reloaded so its fields match
            // the control.
            _size = BaseControl.GenrateRenderSize(sizeInfo);
            //但在设计模式下
            if (!UIExtern.IsInDesignMode(this) || XamlObject == null) return;
            XamlObject.XmlElement.SetAttribute("Size", string.Empty, _size.ToString());
            FrontendWindowInstanceHelper.GetFrontendWindow()?.GetPropertyGrid()?.PropertyGrid?.Reload();
        }

        /// <summary>
        /// Writes a value as an attribute of the backing XAML element, and a null value removes the
        /// attribute; outside design mode, or with no XamlObject, it does nothing.
        /// </summary>
        protected void SetValueToXaml(string property, object value)
        {
            if (!UIExtern.IsInDesignMode(this) || XamlObject == null) return;
            if (value == null)
            {
                XamlObject.XmlElement.RemoveAttribute(property);
                return;
            }
            XamlObject.XmlElement.SetAttribute(property, string.Empty, value.ToString());
        }

        #region ICustomTypeDescriptor

        /// <summary>
        /// The descriptor methods query TypeDescriptor by type rather than by instance, so the
        /// lookup reads the class metadata instead of calling back into this object.
        /// </summary>
        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(GetType());
        }

        string ICustomTypeDescriptor.GetClassName()
        {
            return TypeDescriptor.GetClassName(GetType());
        }

        string ICustomTypeDescriptor.GetComponentName()
        {
            return TypeDescriptor.GetComponentName(GetType());
        }

        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            return TypeDescriptor.GetConverter(GetType());
        }

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(GetType());
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(GetType());
        }

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(GetType(), editorBaseType);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(GetType(), attributes);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return TypeDescriptor.GetEvents(GetType());
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            return OnGetProperties();
        }

        /// <summary>
        /// Both GetProperties overloads land here and ignore the attribute filter, returning the
        /// same cached, filtered collection.
        /// </summary>
        protected virtual PropertyDescriptorCollection OnGetProperties()
        {
            return _properties ?? (_properties = PropertyFilter.FilterProperties(GetType(), _propertyFilters));
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return OnGetProperties();
        }

        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            // Property values are read from and written to this control itself.
            return this;
        }

        #endregion
    }
}
