/*
 * Extends the WPF GroupBox for a XAML designer. Size and Font adapt the control's WPF sizing and
 * font properties to System.Drawing-style values that a property grid can edit. In design mode
 * with an attached XamlObject, size changes are written back into the XAML element and the
 * designer's property grid is reloaded. The grid sees only a filtered property list built from
 * _propertyFilters and cached per instance.
 */
using System;
using System.Drawing.Design;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.WpfDesign.XamlDom;
using System.ComponentModel;
using System.Windows.Markup;
using FrontendUI.WPF.Editors;
using FrontendUI.WPF.Extension;
using FrontendUI.WPF.Helper;
namespace FrontendUI.WPF.Controls
{
    public class GroupBox : System.Windows.Controls.GroupBox, ICustomTypeDescriptor, IXamlObjectOwner, IFitSize
    {
        /// <summary>
        /// Names handed to PropertyFilter.FilterProperties when building the descriptor list for
        /// the property grid.
        /// </summary>
        private static readonly string[] _propertyFilters = new [] { "Size", "Background", "Foreground", "Margin", "Header", "Font", "BorderBrush", "FitSize" };
        /// <summary>
        /// Size.Empty marks that no size has been cached yet.
        /// </summary>
        private Size _size = Size.Empty;
        private bool _IsNeedLoadOrUnLoad = true;
        
        /// <summary>
        /// Cached per instance, filled on the first OnGetProperties call.
        /// </summary>
        private PropertyDescriptorCollection _properties;
        private System.Drawing.Font _font;

        static GroupBox()
            {
            // FitSize defaults to true and is registered in the static constructor, before any
            // instance exists.
            FitSizeProperty = DependencyProperty.Register("FitSize", typeof(bool), typeof(GroupBox), new PropertyMetadata(true));
                StyleHelper.OverrideMetadata(FrameworkElement.StyleProperty, typeof(GroupBox));
                }

        public bool FitSize
            {
            get { return (bool)GetValue(FitSizeProperty); }
            set { SetValue(FitSizeProperty, value); }
            }

        public static readonly DependencyProperty FitSizeProperty;
        public XamlObject XamlObject { get; set; }
        /// <summary>
        /// 窗体的大小
        /// </summary>
        public System.Windows.Size Size
        {
            get
            {
                // When Width or Height is NaN (auto-sized), the truncated actual size is returned
                // without caching, so later reads look again. Otherwise Width and Height are
                // truncated and cached, e.g. 120.7 x 80.2 becomes 120 x 80.
                if (_size == Size.Empty)
                {
                    if (double.IsNaN(this.Width) || double.IsNaN(this.Height))
                        return new Size((int)this.ActualWidth, (int)this.ActualHeight);
                    _size = new Size((int)this.Width, (int)this.Height);
                }
                return _size;
            }
            set
            {
                Size size = BaseControl.GenrateRenderSize(value);
                Size renderSize = _size;
                // With no cached size, both dimensions are assigned directly and nothing is
                // written to XAML.
                if (renderSize == Size.Empty)
                {
                    this.Width = size.Width;
                    this.Height = size.Height;
                    return;
                }
                // Relative change per axis against the cached size. Example: cached 200x100, new
                // 300x100 gives w = 0.5 and h = 0, so only Width is assigned.
                var w = Math.Abs(size.Width - renderSize.Width) / renderSize.Width;
                var h = Math.Abs(size.Height - renderSize.Height) / renderSize.Height;
                if (w == 0 && h > 0) this.Height = size.Height;
                else if (w > 0 && h == 0) this.Width = size.Width;
                else if (w > 0 && h > 0)
                {
                    // When both axes change, the one with the larger relative change is assigned
                    // first.
                    if (w > h)
                    {
                        this.Width = size.Width;
                        this.Height = size.Height;
                    }
                    else
                    {
                        this.Height = size.Height;
                        this.Width = size.Width;
                    }
                }


                // Recorded truncated and written to XAML even when neither axis changed.
                _size = new Size((int)this.Width, (int)this.Height);
                SetValueToXaml("Width", Width);
                SetValueToXaml("Height", Height);
            }
        }


        [Editor(typeof(FontStyleEditor), typeof(System.Drawing.Font))]
        public System.Drawing.Font Font
        {
            get
            {
                // Built lazily from the current WPF font settings in pixel units and then cached,
                // so later changes to FontSize or FontFamily do not rebuild it.
                return _font ?? (_font = new System.Drawing.Font(FontFamily.ToString(), (float)FontSize, GetFontStyle(), System.Drawing.GraphicsUnit.Pixel));
            }
            set
            {
                // A different previous font is disposed; the control owns the assigned one from here on.
                if (_font != null && !ReferenceEquals(_font, value)) { _font.Dispose(); }
                _font = value;
                // The font's Size is copied as is, in whatever unit that font uses; bold and
                // italic become WPF weight and style.
                FontSize = _font.Size;
                FontWeight = _font.Bold ? FontWeights.Bold : FontWeights.Normal;
                FontStyle = _font.Italic ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal;
                FontFamily = new System.Windows.Media.FontFamily(_font.FontFamily.Name);
            }
        }

        public bool IsNeedLoadOrUnLoad
        {
            get
            {
                return _IsNeedLoadOrUnLoad;
            }
            set
            {
                _IsNeedLoadOrUnLoad = value;
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Every render size change refreshes the cache, in or out of design mode.
            _size = BaseControl.GenrateRenderSize(sizeInfo);
            // XAML and the property grid are touched only in the designer and only when a
            // XamlObject is attached.
            if (!(Apps.UIHelper.Extern.UIExtern.IsInDesignMode(this)) || (null == this.XamlObject))
                return;
            XamlObject.XmlElement.SetAttribute("Size", string.Empty, _size.ToString());
            // Each step is null-conditional, so no reload happens if any link is missing.
            FrontendWindowInstanceHelper.GetFrontendWindow()?.GetPropertyGrid()?.PropertyGrid?.Reload();
        }

        private System.Drawing.FontStyle GetFontStyle()
        {
            System.Drawing.FontStyle fontStyle = System.Drawing.FontStyle.Regular;

            // Only exactly Bold maps to Bold; any other weight stays Regular. Italic is OR-ed in,
            // so bold italic yields Bold | Italic.
            if (FontWeight == FontWeights.Bold)
            {
                fontStyle = System.Drawing.FontStyle.Bold;
            }

            if (FontStyle == System.Windows.FontStyles.Italic)
            {
                fontStyle |= System.Drawing.FontStyle.Italic;
            }
            return fontStyle;
        }

        #region ICustomTypeDescriptor methods
        protected void SetValueToXaml(string property, object value)
        {
            if (!Apps.UIHelper.Extern.UIExtern.IsInDesignMode(this) || null == this.XamlObject)
                return;
            // A null value removes the attribute instead of writing empty text.
            if (value == null) { XamlObject.XmlElement.RemoveAttribute(property); return; }
            XamlObject.XmlElement.SetAttribute(property, string.Empty, value.ToString());
        }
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

        protected virtual PropertyDescriptorCollection OnGetProperties()
        {
            return _properties ?? (_properties = PropertyFilter.FilterProperties(GetType(),_propertyFilters));
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return OnGetProperties();
        }

        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            // Returning this makes descriptors act on this control.
            return this;
        }
        #endregion
    }
}
