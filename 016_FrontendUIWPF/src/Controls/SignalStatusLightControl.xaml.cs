/*
 * Shows a status light whose IsRunOK state follows the IsRunOK property of a module in the VM
 * solution. The bound path is a dot-separated string held in both BindingPath and DataSource.
 * Setting either one rebinds IsRunOK one-way to the object found by dropping the path's last
 * segment. The binding is cleared when the control unloads and restored when it loads. Separate OK
 * and NG border and fill settings, and a caption limited to fewer than 255 characters, control the
 * look.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Drawing.Design;
using Drawing = System.Drawing;
using Apps.Localization;
using VMControls.Interface;
using VM.Core;
using FrontendUI.WPF.Helper;
using VM.Controls;
using FrontendUI.WPF.Editors;

namespace FrontendUI.WPF.Controls
{
    /// <summary>
    /// SignalStatusLightControl.xaml 的交互逻辑
    ///  指示灯
    /// </summary>
    public partial class SignalStatusLightControl : BaseControl
    {
        public SignalStatusLightControl()
        {
            this.InitializeComponent();
            // Clearing on Unloaded and rebinding on Loaded means a control removed from and
            // returned to the tree picks up the module again, even if the module object was
            // replaced in the meantime.
            this.Unloaded += (s, e) =>
            {
                RemoveSource();
            };

            this.Loaded += (s, e) =>
            {
                UpdateSource();
            };
        }

        #region 属性4个原则
        /// <summary>
        /// 指示灯控制端口
        /// </summary>
        public static readonly DependencyProperty TextSourceProperty =
           DependencyProperty.Register(
               "DataSource",
               typeof(Object),
               typeof(SignalStatusLightControl),
               new PropertyMetadata(null, OnDataSourceChanged));

        public object DataSource
        {
            get
            {
                return GetValue(TextSourceProperty);
            }
            set
            {
                SetValue(TextSourceProperty, value);
            }
        }
        /// <summary>
        /// Any previous path drops the current binding first. The new path's text is stored
        /// directly in _bingdingPath rather than through the BindingPath setter, so the path and
        /// DataSource do not keep re-setting each other. UpdateSource then binds using that path.
        /// </summary>
        private static void OnDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SignalStatusLightControl controlThis = (SignalStatusLightControl)d;
            Object oldStr = e.OldValue;
            Object newStr = e.NewValue;
            if (oldStr != null)
            {
                controlThis.RemoveSource();
            }

            if (newStr != null)
            {
                controlThis._bingdingPath = newStr.ToString();
                controlThis.UpdateSource();
            }
            else
            {
                controlThis._bingdingPath = null;
            }
        }

        public override string BindingPath
        {
            get
            {
                return base.BindingPath;
            }
            set
            {
                // Only a changed path is pushed to DataSource, whose change callback then rebinds;
                // an empty path sets DataSource to null, and the callback then only clears the
                // binding.
                if (base.BindingPath != value)
                {
                    base.BindingPath = value;
                    if (!string.IsNullOrEmpty(value))
                    {
                        this.DataSource = value;
                    }
                    else
                    {
                        this.DataSource = null;
                    }
                }
            }
        }


        public static readonly DependencyProperty IsRunOKProperty =
          DependencyProperty.Register(
              "IsRunOK",
              typeof(bool?),
              typeof(SignalStatusLightControl),
              new PropertyMetadata(null));

        /// <summary>
        /// 状态是否是成功
        /// true表示Run起来了，false 表示Run失败了，null表示未知
        /// </summary>
        public bool? IsRunOK
        {
            get { return (bool?)GetValue(IsRunOKProperty); }
            set { SetValue(IsRunOKProperty, value); }
        }
        #endregion
        #region 信号灯内容
        private string _signalLightContent;
        private const int MaxLen = 255;
        public string SignalLightContent
        {
            get
            {
                return _signalLightContent;
            }
            set
            {
                if (_signalLightContent == value)
                {
                    return;
                }

                // 255 or more characters are rejected with a validation report and an error box,
                // and the old caption stays.
                if (!string.IsNullOrEmpty(value) && value.Length >= MaxLen)
                {
                    ICSharpCode.WpfDesign.XamlDom.XamlPropertyValidationFunc.OnPropertyTransValidate(new object(), new ICSharpCode.WpfDesign.XamlDom.PropertyTransValidateEventArgs("SignalLightContent"));
                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_ContentLong", MessageIcons.Error, true);
                    return;
                }

                _signalLightContent = value;
                // The value is mirrored into SignalLightContentDataSource, whose callback writes
                // the same text back to the field and raises the SignalLightContent notification.
                SignalLightContentDataSource = value;
                OnPropertyChanged("SignalLightContent");
            }
        }

        public static readonly DependencyProperty SignalLightContentSourceProperty =
      DependencyProperty.Register(
          "SignalLightContentDataSource",
          typeof(Object),
          typeof(SignalStatusLightControl),
          new PropertyMetadata(null, OnSignalLightContentSourceChanged));

        public object SignalLightContentDataSource
        {
            get
            {
                return GetValue(SignalLightContentSourceProperty);
            }
            set
            {
                SetValue(SignalLightContentSourceProperty, value);
            }
        }
        /// <summary>
        /// A caption bound from another source is stored as its text without the length check; a
        /// null source clears the caption without a notification.
        /// </summary>
        private static void OnSignalLightContentSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SignalStatusLightControl controlThis = (SignalStatusLightControl)d;
            Object oldStr = e.OldValue;
            Object newStr = e.NewValue;

            if (newStr != null)
            {
                controlThis._signalLightContent = newStr.ToString();
                controlThis.OnPropertyChanged("SignalLightContent");
            }
            else
            {
                controlThis._signalLightContent = null;
            }
        }
        #endregion

        #region OK图参数
        private Brush _okBorderColor = new SolidColorBrush(Color.FromRgb(6,143, 44));
        public Brush OKBorderColor
        {
            get
            {
                return _okBorderColor;
            }
            set
            {
                _okBorderColor = value;
                OnPropertyChanged("OKBorderColor");
            }
        }

        /// <summary>
        /// OK and NG borders both start at 2, thinner than the OK/NG control's default of 3.
        /// </summary>
        private uint _okBorderThickness = 2;
        public uint OKBorderThickness
        {
            get
            {
                return _okBorderThickness;
            }
            set
            {
                _okBorderThickness = value;
                OnPropertyChanged("OKBorderThickness");
            }
        }


        private Brush _okBackColor = new SolidColorBrush(Color.FromRgb(10,191,61));
        public Brush OKBackColor
        {
            get
            {
                return _okBackColor;
            }
            set
            {
                _okBackColor = value;
                OnPropertyChanged("OKBackColor");
            }
        }

        #endregion

        #region NG图参数

        private Brush _ngBorderColor = new SolidColorBrush(Color.FromRgb(166, 31, 31));
        public Brush NGBorderColor
        {
            get
            {
                return _ngBorderColor;
            }
            set
            {
                _ngBorderColor = value;
                OnPropertyChanged("NGBorderColor");
            }
        }

        private uint _ngBorderThickness = 2;
        public uint NGBorderThickness
        {
            get
            {
                return _ngBorderThickness;
            }
            set
            {
                _ngBorderThickness = value;
                OnPropertyChanged("NGBorderThickness");
            }
        }


        private Brush _ngBackColor = new SolidColorBrush(Color.FromRgb(236, 0, 0));
        public Brush NGBackColor
        {
            get
            {
                return _ngBackColor;
            }
            set
            {
                _ngBackColor = value;
                OnPropertyChanged("NGBackColor");
            }
        }

        #endregion

        /// <summary>
        /// 设备类型
        /// </summary>
        public static readonly String CValueType = @"ModuleStatus";

        protected override void PreInit()
        {
            base.PreInit();
            // Replaces any filter list from base.PreInit with these four property names.
            this._propertyFilters = new string[] { "Margin", "BindingPath", "SignalLightContent", "Size" };
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
        }

        protected override void OnUnLoaded()
        {
            base.OnUnLoaded();
        }


        /// <summary>
        /// 获得数据源获得绑定数据
        /// </summary>
        private void UpdateSource()
        {
            try
            {
                // Nothing is bound in design mode or when the path is blank.
                if (string.IsNullOrWhiteSpace(this.BindingPath) || this.IsDesignMode)
                {
                    return;
                }
                String bindingPath = this.BindingPath;
                var arr = BindingPath.Split('.');
                if (arr == null || arr.Length < 2)
                {
                    return;
                }
                // Joins every segment except the last: "A.B.C" looks up "A.B", and "A.B" looks up
                // "A". A path with no dot returns early.
                int index = arr.Length - 1;
                string str = "";
                for (int i = 0; i < index; i++)
                {
                    str = str + arr[i] + ".";
                }
                str = str.TrimEnd('.');
                if (string.IsNullOrWhiteSpace(str))
                {
                    return;
                }
                var moduleObj = VmSolution.Instance?[str];
                if (moduleObj == null)
                {
                    return;
                }
                // The binding names the property "IsRunOK" by string, so any object with that
                // property can drive the light, and changes flow only from the module to the
                // control.
                Binding bindingParam = new Binding()
                {
                    Source = moduleObj,
                    Path = new PropertyPath("IsRunOK"),
                    Mode = BindingMode.OneWay
                };
                // SetBinding replaces any binding already on IsRunOK, so calling this on every
                // Loaded does not stack bindings.
                this.SetBinding(IsRunOKProperty, bindingParam);
            }
            catch (Exception ex)
            {
                // A failure is logged and leaves the light without a binding instead of breaking
                // the load.
                Apps.Log.LogHelper.frontedLog.Error(ex);
            }
        }
        private void RemoveSource()
        {
            // Drops the link to the module; the light no longer follows the module's IsRunOK until
            // UpdateSource binds it again.
            BindingOperations.ClearBinding(this, IsRunOKProperty);
        }
    }
}
