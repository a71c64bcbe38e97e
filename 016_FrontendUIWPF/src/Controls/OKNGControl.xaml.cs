/*
 * Shows an OK or NG state for a value read from the VM solution, with separate font, text, colour
 * and border settings for each state. BindingPath and DataSource keep each other in step. Setting
 * a path looks up the IVmIO at that path and stores it as DataSource, and a new DataSource writes
 * its FullName back as the path and subscribes to its ValueChanged event through WeakEventManager.
 * Each subscription raises the owner's SubscribeCount and each release lowers it, never below
 * zero. When an "int" value arrives, IsOK becomes true for a non-empty array with at least one
 * non-"0" element, and any other value type sets IsOK to false.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Drawing.Design;
using Drawing = System.Drawing;
using VMControls.Interface;
using VM.Core;
using FrontendUI.WPF.Helper;
using VM.Controls;
using FrontendUI.WPF.Editors;

namespace FrontendUI.WPF.Controls
{
    /// <summary>
    /// OKNGControl.xaml 的交互逻辑
    /// </summary>
    public partial class OKNGControl : BaseControl
    {
        public OKNGControl()
        { 
            InitializeComponent();
            // Declares that this control accepts values whose type name is "int", the same
            // constant that VmIO_OnGetAllData compares incoming values against.
            ValueType = CValueType;
        }

        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Releases the subscription for whatever BindingPath holds at disposal time; a blank
            // path or an unresolved one is skipped.
            this.RemoveImageSource();
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
        }

        protected override void OnUnLoaded()
        {
            base.OnUnLoaded();
        }

        protected override void PreInit()
        {
            base.PreInit();
            // Replaces any filter list set by base.PreInit with the names of the properties this
            // control lists.
            this._propertyFilters = new string[] { "Margin", "BindingPath", "OKFont", "OKContent", "OKBorderThickness", "OKBackColor", "OKBorderColor", "OKForeColor", "NGFont", "NGContent", "NGBorderThickness", "NGBackColor", "NGBorderColor", "NGForeColor", "CornerRadius", "Size", "FitSize" };
        }

        protected override void OnValueChanged()
        {
            base.OnValueChanged();
        }

        #region 属性4个原则
        /// <summary>
        /// 第1步：静态依赖属性声明
        /// </summary>
        public static readonly DependencyProperty TextSourceProperty =
            DependencyProperty.Register(
                "DataSource",
                typeof(IVmIO),
                typeof(OKNGControl),
                new PropertyMetadata(null, OnOKNGControlSourceChanged));

        /// <summary>
        /// IsOK starts false, so the control shows NG until a value or parameter sets it.
        /// </summary>
        public static readonly DependencyProperty IsOKProperty =
            DependencyProperty.Register(
                "IsOK",
                typeof(bool),
                typeof(OKNGControl),
                new PropertyMetadata(false));

        public static readonly DependencyProperty OKContentSourceProperty =
          DependencyProperty.Register(
              "OKContentSource",
              typeof(Object),
              typeof(OKNGControl),
              new PropertyMetadata(null, OnOKContentSourceChanged));

        public static readonly DependencyProperty NGContentSourceProperty =
       DependencyProperty.Register(
           "NGContentSource",
           typeof(Object),
           typeof(OKNGControl),
           new PropertyMetadata(null, OnNGContentSourceChanged));



        /// <summary>
        /// 读取数据源
        /// </summary>
        public IVmIO DataSource
        {
            get
            {
                return (IVmIO)GetValue(TextSourceProperty);
            }
            set
            {
                SetValue(TextSourceProperty, value);
            }
        }

        /// <summary>
        /// A new source is released by the BindingPath setter, which runs below with the new path;
        /// only a cleared source is released here, while BindingPath still holds its path.
        /// </summary>
        private static void OnOKNGControlSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OKNGControl controlThis = (OKNGControl)d;
            IVmIO oldSource = e.OldValue as IVmIO;
            IVmIO newSource = e.NewValue as IVmIO;
            if (oldSource != null && newSource == null)
            {
                controlThis.RemoveImageSource();
            }
            // Writing FullName to BindingPath releases any subscription under a different old path
            // and looks the path up again. Because DataSource usually already holds that same
            // object, the callback does not fire again. UpdateImageSource then subscribes under
            // the new path.
            if (newSource != null)
            {
                controlThis.BindingPath = newSource.FullName;
                controlThis.UpdateImageSource();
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
                // Releasing with the old path has to happen before base.BindingPath is
                // overwritten, because RemoveImageSource(string) finds the subscribed IVmIO only
                // by that path.
                if (base.BindingPath != value)
                {
                    this.RemoveImageSource(base.BindingPath);
                    base.BindingPath = value;
                    if (!string.IsNullOrEmpty(value))
                    {
                        // If no solution is loaded, or the path does not resolve to an IVmIO,
                        // DataSource becomes null.
                        this.DataSource = VmSolution.Instance?[value] as IVmIO;
                    }
                    else
                    {
                        this.DataSource = null;
                    }
                }
            }
        }

        public bool IsOK
        {
            get { return (bool)GetValue(IsOKProperty); }
            set { SetValue(IsOKProperty, value); }
        }

        #endregion

        #region OK图参数

        /// <summary>
        /// The OK and NG fonts start as 23-point bold; the setter disposes the font it replaces, so
        /// callers must not keep using the old instance.
        /// </summary>
        private Drawing.Font _okFont = new Drawing.Font("Microsoft YaHei", 23, Drawing.FontStyle.Bold);
        [Editor(typeof(FontStyleEditor), typeof(Drawing.Font))]
        public Drawing.Font OKFont
        {
            get
            {
                return _okFont;
            }
            set
            {
                if (_okFont != null)
                {
                    _okFont.Dispose();
                }
                _okFont = value;
                OnPropertyChanged("OKFont");
            }
        }

        private string _okcontent = "OK";
        public string OKContent
        {
            get
            {
                return _okcontent;
            }
            set
            {
                // Assigning the current text again returns early and raises no change
                // notification.
                if (_okcontent == value)
                {
                    return;
                }

                // MaxLen is 255, so 254 characters are accepted and 255 are rejected; a rejected
                // value reports a validation failure for OKContent, shows a localized error box,
                // and leaves the old text in place.
                if (!string.IsNullOrEmpty(value) &&value.Length >= MaxLen)
                {
                    ICSharpCode.WpfDesign.XamlDom.XamlPropertyValidationFunc.OnPropertyTransValidate(new object(),new ICSharpCode.WpfDesign.XamlDom.PropertyTransValidateEventArgs("OKContent"));
                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_ContentLong", MessageIcons.Error, true);
                    return;
                }

                _okcontent = value;
                OnPropertyChanged("OKContent");
            }
        }

        private Brush _okforeColor = new SolidColorBrush(Color.FromRgb(254, 254, 254));
        public Brush OKForeColor
        {
            get
            {
                return _okforeColor;
            }
            set
            {
                _okforeColor = value;
                OnPropertyChanged("OKForeColor");
            }
        }

        public object OKContentSource
        {
            get
            {
                return GetValue(OKContentSourceProperty);
            }
            set
            {
                SetValue(OKContentSourceProperty, value);
            }
        }
        /// <summary>
        /// Content bound through OKContentSource goes straight to the field as text, for example 5
        /// becomes "5", skipping the length check; a null source clears the text without a change
        /// notification.
        /// </summary>
        private static void OnOKContentSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OKNGControl controlThis = (OKNGControl)d;
            Object oldStr = e.OldValue;
            Object newStr = e.NewValue;

            if (newStr != null)
            {
                controlThis._okcontent = newStr.ToString();
                controlThis.OnPropertyChanged("OKContent");
            }
            else
            {
                controlThis._okcontent = null;
            }
        }

        /// <summary>
        /// Border thickness is unsigned, so it cannot be negative; OK and NG both start at 3.
        /// </summary>
        private uint _okBorderThickness = 3;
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


        private Brush _okBackColor = new SolidColorBrush(Color.FromRgb(0, 213, 60));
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

        private Brush _okBorderColor = new SolidColorBrush(Color.FromRgb(0, 153, 43));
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
        #endregion

        #region NG图参数

        private Drawing.Font _ngFont = new Drawing.Font("Microsoft YaHei", 23, Drawing.FontStyle.Bold);
        [Editor(typeof(FontStyleEditor), typeof(Drawing.Font))]
        public Drawing.Font NGFont
        {
            get
            {
                return _ngFont;
            }
            set
            {
                if (_ngFont != null)
                {
                    _ngFont.Dispose();
                }
                _ngFont = value;
                OnPropertyChanged("NGFont");
            }
        }

        private string _ngcontent = "NG";
        public string NGContent
        {
            get
            {
                return _ngcontent;
            }
            set
            {
                if (_ngcontent == value)
                {
                    return;
                }

                // Same 255-character limit and rejection path as OKContent, reported under the
                // name NGContent.
                if (!string.IsNullOrEmpty(value) && value.Length >= MaxLen)
                {
                    ICSharpCode.WpfDesign.XamlDom.XamlPropertyValidationFunc.OnPropertyTransValidate(new object(), new ICSharpCode.WpfDesign.XamlDom.PropertyTransValidateEventArgs("NGContent"));
                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_ContentLong", MessageIcons.Error, true);
                    return;
                }

                _ngcontent = value;
                OnPropertyChanged("NGContent");
            }
        }
        public object NGContentSource
        {
            get
            {
                return GetValue(NGContentSourceProperty);
            }
            set
            {
                SetValue(NGContentSourceProperty, value);
            }
        }
        /// <summary>
        /// Mirrors OnOKContentSourceChanged for the NG text.
        /// </summary>
        private static void OnNGContentSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OKNGControl controlThis = (OKNGControl)d;
            Object oldStr = e.OldValue;
            Object newStr = e.NewValue;

            if (newStr != null)
            {
                controlThis._ngcontent = newStr.ToString();
                controlThis.OnPropertyChanged("NGContent");
            }
            else
            {
                controlThis._ngcontent = null;
            }
        }

        private Brush _ngforeColor = new SolidColorBrush(Color.FromRgb(254, 254, 254));
        public Brush NGForeColor
        {
            get
            {
                return _ngforeColor;
            }
            set
            {
                _ngforeColor = value;
                OnPropertyChanged("NGForeColor");
            }
        }

        private uint _ngBorderThickness = 3;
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


        private Brush _ngBackColor = new SolidColorBrush(Color.FromRgb(235, 44, 44));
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
        #endregion

        /// <summary>
        /// Upper bound on OK and NG text: a length of MaxLen or more is rejected.
        /// </summary>
        private const int MaxLen = 255;
        public const String CValueType = @"int";

        private const int NGValue = 0;
        private bool _isFree = true;

        public void RemoveImageSource(string bindingPath)
        {
            // Blank or unresolvable paths, and IO objects without an owner, are skipped, so the
            // owner count only drops for a subscription that could have been counted.
            if (string.IsNullOrWhiteSpace(bindingPath))
            {
                return;
            }
            IVmIO data = VmSolution.Instance?[bindingPath] as IVmIO;
            if (data == null || data.Owner == null)
            {
                return;
            }
            // The guard keeps SubscribeCount from going below zero when releases outnumber
            // subscriptions.
            if (data.Owner.SubscribeCount > 0)
            {
                data.Owner.SubscribeCount--;
            }
            WeakEventManager<IVmIO, EventArgs>.RemoveHandler(data, "ValueChanged", VmIO_OnGetAllData);
        }
        /// <summary>
        /// Same release as RemoveImageSource(string), applied to the current BindingPath.
        /// </summary>
        public void RemoveImageSource()
        {
            if (string.IsNullOrWhiteSpace(BindingPath))
            {
                return;
            }
            IVmIO data = VmSolution.Instance?[BindingPath] as IVmIO;
            if (data == null || data.Owner == null)
            {
                return;
            }
            if (data.Owner.SubscribeCount > 0)
            {
                data.Owner.SubscribeCount--;
            }
            WeakEventManager<IVmIO, EventArgs>.RemoveHandler(data, "ValueChanged", VmIO_OnGetAllData);
        }

        /// <summary>
        /// 获得数据源更新数据
        /// </summary>
        public void UpdateImageSource()
        {
            if (string.IsNullOrWhiteSpace(BindingPath))
            {
                return;
            }
            IVmIO data = VmSolution.Instance?[BindingPath] as IVmIO; 
            // When the path does not resolve to an IVmIO, it is read as module.parameter. For
            // "A.B.C", module "A.B" is looked up and its parameter "C" is read. IsOK becomes true
            // when that parameter's text is not blank. Paths with fewer than three segments are
            // ignored.
            if (data == null)
            {
                try
                {
                    var arr= BindingPath.Split('.');
                    if(arr==null || arr.Length < 3)
                    {
                        return;
                    }
                    var str= arr[0] + "." + arr[1];
                    var obj = VmSolution.Instance?[str];
                    if(obj == null)
                    {
                        return;
                    }
                    // IsOK is a dependency property, so it is set on the control's dispatcher
                    // thread; an exception thrown there, such as when the object is not an
                    // IVmModule, comes back through Invoke and is logged by the catch below.
                    this.Dispatcher.Invoke(()=>
                    { 
                        var paraValue = (obj as IVmModule).Params[arr[2]];
                        IsOK=!string.IsNullOrWhiteSpace(paraValue);
                    });
                }
                catch (Exception ex)
                {
                    Apps.Log.LogHelper.frontedLog.Error(ex);
                }
            }
            else
            {
                if (data.Owner == null)
                {
                    return;
                }
                // Every call raises SubscribeCount by one, even when a handler already exists.
                data.Owner.SubscribeCount++;
                // Removing the handler before adding it leaves only one handler when the same path
                // is subscribed repeatedly.
                WeakEventManager<IVmIO, EventArgs>.RemoveHandler(data, "ValueChanged", VmIO_OnGetAllData);
                WeakEventManager<IVmIO, EventArgs>.AddHandler(data, "ValueChanged", VmIO_OnGetAllData);
                Apps.Log.LogHelper.frontedLog.Info($"Register IVmIO[{data?.FullName}] OK.");
            }
        }

        private void VmIO_OnGetAllData(object sender, EventArgs e)
        {
            // Events whose arguments are not ValueEventArgs are ignored and leave IsOK unchanged.
            ValueEventArgs args = e as ValueEventArgs;

            if (args != null)
            {
                if (args.ValueType == CValueType)
                {
                    // The check is queued to the thread pool and then marshalled back to the
                    // control's dispatcher, so the thread that raised ValueChanged does not wait
                    // for the UI update.
                    Task.Run(() =>
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            var arr = args.Value as Array;
                            // A non-array "int" value leaves IsOK unchanged.
                            if (arr != null)
                            {
                                if (arr == null || arr.Length == 0)
                                {
                                    IsOK = false;
                                    return;
                                }
                                var allZero = true;
                                // Compares each element's text with "0" and stops at the first
                                // that differs. For example, [0, 0, 0] gives NG, and [0, 3] gives
                                // OK once the path check below passes.
                                for (int i = 0; i < arr.Length; i++)
                                {
                                    if (arr.GetValue(i).ToString() != "0")
                                    {
                                        allZero = false;
                                        break;
                                    }
                                }
                                if (allZero)
                                {
                                    IsOK = false;
                                    return;
                                }
                                if (string.IsNullOrEmpty(this.BindingPath))
                                {
                                    IsOK = false;
                                    return;
                                }
                                // The path must still split into at least two dot-separated parts
                                // before OK is shown.
                                string[] strArray2 = this.BindingPath.Split('.');
                                if (strArray2 == null || strArray2.Length < 2)
                                {
                                    IsOK = false;
                                    return;
                                }
                                IsOK = true;
                            }
                        });
                    });
                    return;
                }
                // Any other value type sets NG synchronously on the dispatcher thread.
                this.Dispatcher.Invoke(() => { IsOK = false; });
            }
        }
    }
}
