/*
 * A templated control that shows a numeric calculator parameter in a NumbericTextBox and keeps it
 * in step with the solution. Setting BindingPath looks the path up in VmSolution and stores the
 * result in DataSource, whose change callback records the IO's full name and calls
 * UpdateImageSource. UpdateImageSource reads the current value through a GetValueCommand on the
 * module's CalculatorPro node and picks an int or float input pattern from the IO's type name. It
 * also subscribes weakly to the IO's ValueChanged event, so later values reach Text through
 * VmIO_OnGetAllData. Loaded and Unloaded add and remove that subscription, while OnLoaded and
 * OnUnLoaded wire the text box's key, focus and Text binding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Frontend.Base;
using System.Windows.Markup;
using System.Windows.Input;
using VMControls.Interface;
using VM.Controls;
using VMControls.BaseInterface;
using Apps.Data;
using Apps.Interface;
using VM.Core;

using VMControls.RenderInterface;
using Frontend.Base.Utility;
using Apps.Localization;
using Apps.Log;
using ICSharpCode.WpfDesign.XamlDom;

namespace FrontendUI.WPF.Controls
{
    [TemplatePart(Name = nameof(NumbericTextBox), Type = typeof(CalculatorParamControl))]
    public partial class CalculatorParamControl : BaseControl
    {
        /// <summary>
        /// Assigned to ValueType in the constructor.
        /// </summary>
        public const string CValueType = "calculator";

        /// <summary>
        /// Found by name in OnApplyTemplate and null before that, so the methods that use it return
        /// early while it is missing.
        /// </summary>
        private NumbericTextBox NumbericTextBox;

        private IParamItem _paramItem;

        /// <summary>
        /// 覆盖父级的Width属性
        /// </summary>
        public double OverRideWidth
        {
            get
            {
                return Width;
            }
            set
            {
                // Widths below 1 are rejected: a validation notice is raised, an error box is
                // shown and Width keeps its old value, e.g. setting 0.5 changes nothing.
                if (value < 1f)
                {
                    XamlPropertyValidationFunc.OnPropertyTransValidate(new object(), new ICSharpCode.WpfDesign.XamlDom.PropertyTransValidateEventArgs(nameof(OverRideWidth)));
                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_OutOfRang", MessageIcons.Error, true);
                    return;
                }
                Width = value;
            }
        }

        public object DataSource
        {
            get { return GetValue(TextSourceProperty); }
            set { SetValue(TextSourceProperty, value); }
        }

        /// <summary>
        /// 数据源
        /// </summary>
        public static readonly DependencyProperty TextSourceProperty =
            DependencyProperty.Register(nameof(DataSource),
            typeof(object), typeof(CalculatorParamControl), new PropertyMetadata(null, OnDataSourceChanged));

        private static void OnDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tb = (CalculatorParamControl)d;
            // Values that are not IVmIO are treated as null, which clears the stored path below.
            var oldvalue = e.OldValue as IVmIO;
            var newvalue = e.NewValue as IVmIO;

            if (oldvalue != null)
            {
                // Only the old handler is removed here; the new subscription is made inside
                // UpdateImageSource.
                WeakEventManager<IVmIO, EventArgs>.RemoveHandler(oldvalue, "ValueChanged", tb.VmIO_OnGetAllData);
            }

            if (newvalue != null)
            {
                tb._bingdingPath = newvalue.FullName;
                tb.UpdateImageSource();
            }
            else
            {
                tb._bingdingPath = null;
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
                // Only a real change triggers the solution lookup, so assigning the same path
                // again does nothing.
                if (base.BindingPath != value)
                {
                    base.BindingPath = value;

                    if (!string.IsNullOrEmpty(value))
                    {
                        DataSource = VmSolution.Instance?[value];
                    }
                    else
                    {
                        DataSource = null;
                    }
                }
            }
        }

        public CalculatorParamControl()
        {
            InitializeComponent();
            // Starts at "0" until a value is read from the bound parameter.
            Text = "0";
            ValueType = CValueType;

            // Loaded subscribes and Unloaded unsubscribes, so a control removed from the tree
            // stops receiving value updates.
            Loaded += (s, e) =>
            {
                UpdateImageSource();
            };

            Unloaded += (s, e) =>
            {
                RemoveImageSource();
            };
        }

        private void text_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Moving focus to the control itself makes the box lose keyboard focus, which
                // commits the value through Text_LostFocus.
                Focus();
            }
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            if (NumbericTextBox == null)
            {
                return;
            }

            NumbericTextBox.KeyUp += text_KeyUp;
            NumbericTextBox.LostKeyboardFocus += Text_LostFocus;

            // TextBox.Text binds two-way by default, so edits in the box flow back into this
            // control's Text.
            Binding b = new Binding("Text");
            b.Source = this;
            NumbericTextBox.SetBinding(TextBox.TextProperty, b);
        }

        protected override void OnUnLoaded()
        {
            base.OnUnLoaded();
            if (NumbericTextBox == null)
            {
                return;
            }

            NumbericTextBox.KeyUp -= text_KeyUp;
            NumbericTextBox.LostKeyboardFocus -= Text_LostFocus;
            // The binding is cleared on unload so it can be set up again on the next load without
            // duplicating it.
            BindingOperations.ClearBinding(NumbericTextBox, TextBox.TextProperty);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var ct = Template;
            NumbericTextBox = (NumbericTextBox)ct.FindName(nameof(NumbericTextBox), this);
        }


        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text), typeof(string), typeof(CalculatorParamControl));

        protected override void PreInit()
        {
            base.PreInit();

            // Assigned after base.PreInit, so this list is the one in place once initialization
            // finishes.
            _propertyFilters = new string[] { "Foreground", "Margin", "Font", "Background", "BindingPath", "OverRideWidth", "FitSize" };
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // A width below 1 is set to _size.Width only when that is exactly 1; setting Height to
            // NaN keeps the height automatic.
            if (Width < 1 && _size.Width == 1)
            {
                Width = _size.Width;
            }

            Height = double.NaN;
        }

        public void RemoveImageSource()
        {
            if (string.IsNullOrWhiteSpace(BindingPath))
            {
                return;
            }

            // Resolves the same path as UpdateImageSource, so the handler is removed from the IO
            // it was added to.
            IVmIO temp = VmSolution.Instance?[BindingPath] as IVmIO;
            if (temp == null)
            {
                return;
            }

            WeakEventManager<IVmIO, EventArgs>.RemoveHandler(temp, "ValueChanged", VmIO_OnGetAllData);
        }

        public void UpdateImageSource()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(BindingPath))
                {
                    return;
                }

                IVmIO temp = VmSolution.Instance?[BindingPath] as IVmIO;
                // When the path does not resolve to an IVmIO, only the module lookup runs, and the
                // method returns without setting the pattern or subscribing.
                if (temp == null)
                {
                    var bindingsPath = BindingPath;
                    //modules.[2].params.cameraParams.calculator100
                    string[] arry = bindingsPath.Split('.');
                    if (arry == null || arry.Length < 3)
                    {
                        return;
                    }
                    int iCount = arry.Length - 1;
                    string modulePath = "";
                    for (int i = 0; i < iCount; i++)
                    {
                        modulePath = modulePath + arry[i] + ".";
                    }
                    modulePath = modulePath.TrimEnd('.');
                    if (string.IsNullOrWhiteSpace(modulePath))
                    {
                        return;
                    }

                    var module = VmSolution.Instance?[modulePath];
                    if (module == null)
                    {
                        return;
                    }

                    this.Dispatcher.Invoke(() =>
                    {
                        var tmp1 = ((module as IVmModule).Params as IUserStringData)[$@"{Frontend.Base.Utility.DataSourceHelper.Convert100SignValue(Frontend.Base.Utility.DataSourceHelper.RemoveExternParentheses(arry[arry.Length - 1]))}"];
                    });
                    return;
                }

                if (NumbericTextBox == null)
                {
                    return;
                }

                // Only a type name of exactly "int" gives the integer pattern; every other type
                // uses the float pattern.
                NumbericTextBox.CurrentPattern = (temp as ITypeName).TypeName == "int" ? Frontend.Base.Utility.Resource.Pattern.Int : Frontend.Base.Utility.Resource.Pattern.Float;

                if (string.IsNullOrWhiteSpace(BindingPath))
                {
                    return;
                }
                var bindingsPath2 = BindingPath;
                //modules.[2].params.cameraParams.calculator100
                string[] arry2 = bindingsPath2.Split('.');
                if (arry2 == null || arry2.Length < 3)
                {
                    return;
                }
                int iCount2 = arry2.Length - 1;
                string modulePath2 = "";
                for (int i = 0; i < iCount2; i++)
                {
                    modulePath2 = modulePath2 + arry2[i] + ".";
                }
                modulePath2 = modulePath2.TrimEnd('.');
                if (string.IsNullOrWhiteSpace(modulePath2))
                {
                    return;
                }

                var module2 = VmSolution.Instance?[modulePath2];
                if (module2 == null)
                {
                    return;
                }


                var algorTab2 = new Apps.XmlParser.ParamTab.AlgorithmTabRoot((IParamsConfig)(module2 as VM.Core.VmModule).Params);

                var calculatorModel2 = algorTab2.FindBaseNodeByName("CalculatorPro") as Apps.XmlParser.ParamTab.IBottomCommand;
                //获取参数信息
                string[] resultStr2 = { "GetValueCommand", $"{Frontend.Base.Utility.DataSourceHelper.Convert100SignValue(Frontend.Base.Utility.DataSourceHelper.RemoveExternParentheses(arry2[arry2.Length - 1]))}" };
                var result2 = calculatorModel2?.ExecuteFunction(resultStr2);
                // Only string results update Text; a null or non-string result leaves the current
                // text in place.
                if (result2 != null)
                {
                    if (result2 is string str)
                    {
                        Text = Str2DStr(str);
                    }
                }

                // Removing before adding keeps a single subscription, even though this method runs
                // on every Loaded and on every DataSource change.
                WeakEventManager<IVmIO, EventArgs>.RemoveHandler(temp, "ValueChanged", VmIO_OnGetAllData);
                WeakEventManager<IVmIO, EventArgs>.AddHandler(temp, "ValueChanged", VmIO_OnGetAllData);
            }
            catch (Exception ex)
            {
                // Errors are logged rather than thrown, including a parse failure from Str2DStr.
                LogHelper.frontedLog.Error(ex);
            }
        }

        private string Str2DStr(string inputStr)
        {
            if (string.IsNullOrWhiteSpace(inputStr))
            {
                return string.Empty;
            }
            // Parses with the current culture and formats back, so "3.50" becomes "3.5". Blank
            // input gives an empty string, and input that cannot be parsed throws FormatException.
            return System.Convert.ToDouble(inputStr).ToString();
        }

        private void VmIO_OnGetAllData(object sender, EventArgs e)
        {
            string result = null;

            // Events whose arguments are not ValueEventArgs are ignored and leave Text unchanged.
            ValueEventArgs arg = e as ValueEventArgs;
            if (arg != null)
            {
                result = GetVmIOValue(arg.Value, arg.ValueType);
                // Text is a dependency property, so it is set through the Dispatcher, which lets
                // the event be raised from a thread other than the UI thread.
                this.Dispatcher.Invoke(() =>
                {
                    Text = result;
                });
            }
        }
    }
}
