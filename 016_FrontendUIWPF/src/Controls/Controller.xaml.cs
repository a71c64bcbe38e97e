/*
 * Implements a run-control widget that acts on a solution object picked by path. DataSourceInfo
 * holds the path string; setting it looks the object up in VmSolution.Instance and stores it in
 * DataSource, whose change callback writes that object's path back into the field. The key
 * AllProcess stands for the empty path and is applied on load when no path is set. The click
 * handlers either start one run on a worker task or toggle continuous running, and both run a
 * solution's pre-run check before starting. ControlTypeSource chooses which buttons show, and
 * ControllerTypeToWidthCvt turns that choice into column widths.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VM.Controls;
using VM.Core;
using VM.PlatformSDKCS;
using VMControls.Interface;
using Apps.Log;
using System.Threading.Tasks;
using FrontendUI.WPF.Editors;
namespace FrontendUI.WPF.Controls
{
    public sealed partial class Controller : BaseControl
    {

        #region Members
        public object ControlTypeSource
        {
            get { return (object)GetValue(ControlTypeSourceProperty); }
            set { SetValue(ControlTypeSourceProperty, value); }
        }
        public static readonly DependencyProperty ControlTypeSourceProperty = DependencyProperty.Register(nameof(ControlTypeSource), typeof(object), typeof(Controller), new PropertyMetadata(null, OnControlTypeSourceChanged));
        /// <summary>
        /// Null, or any string other than the two known names, gives Both.
        /// </summary>
        private static void OnControlTypeSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var controller = (Controller)d;
            var oldValue = e.OldValue;
            var newValue = e.NewValue; 
            if (e.NewValue != null)
            {
                controller.ControlType = StringToControllerTypeConverts(newValue.ToString());
            }
            else
            {
                controller.ControlType = ControllerType.Both;
            }
        }

        public object DataSource
        {
            get { return (object)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(nameof(DataSource), typeof(object), typeof(Controller), new PropertyMetadata(null, OnDataSourceChanged));
        /// <summary>
        /// Stores the new object's FullPath, with an empty path mapped to _AllProcessKey. A
        /// non-null source is cast to IVmFullPath, so it must implement that interface.
        /// </summary>
        private static void OnDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Controller controller = (Controller)d;
            object oldValue = e.OldValue;
            object newValue = e.NewValue; //当前工位
            if (newValue != null)
            {
                controller.dataSourceInfo = (newValue as IVmFullPath).FullPath == "" ? _AllProcessKey : (newValue as IVmFullPath).FullPath;
            }
            else
            {
                controller.dataSourceInfo = null;
            }
        }
        /// <summary>
        /// Written both by the DataSourceInfo setter and by OnDataSourceChanged. The callback
        /// writes the field directly, so it does not look DataSource up again and no loop forms.
        /// </summary>
        private string dataSourceInfo;
        /// <summary>
        /// 字符串形式表示的DataSource
        /// </summary>
        [Editor(typeof(CurProcessInfoEditor), typeof(string))]
        public string DataSourceInfo
        {
            get { return dataSourceInfo; }
            // Lookup exceptions are swallowed, which leaves DataSource unchanged while the field
            // already holds the new string. If VmSolution.Instance is null, DataSource becomes
            // null; if it was non-null before, the change callback then clears this field as well.
            set
            {
                dataSourceInfo = value;
                if (dataSourceInfo != null)
                {
                    try
                    {
                        DataSource = VmSolution.Instance?[(dataSourceInfo == _AllProcessKey ? "" : dataSourceInfo)];
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    DataSource = null;
                }
            }
        }

        public ControllerType ControlType
        {
            get { return (ControllerType)GetValue(ControlTypeProperty); }
            set { SetValue(ControlTypeProperty, value); }
        }
        public static readonly DependencyProperty ControlTypeProperty = DependencyProperty.Register("ControlType", typeof(ControllerType), typeof(Controller), new PropertyMetadata(ControllerType.Both));

        public Brush ButtonColor
        {
            get { return (Brush)GetValue(ButtonColorProperty); }
            set { SetValue(ButtonColorProperty, value); }
        }
        public static readonly DependencyProperty ButtonColorProperty = DependencyProperty.Register("ButtonColor", typeof(Brush), typeof(Controller), new PropertyMetadata(null));

        public Brush IconColor
        {
            get { return (Brush)GetValue(IconColorProperty); }
            set { SetValue(IconColorProperty, value); }
        }
        public static readonly DependencyProperty IconColorProperty = DependencyProperty.Register("IconColor", typeof(Brush), typeof(Controller), new PropertyMetadata((Brush)null));
        #region 兼容旧工程，加一个可见性属性
        /// <summary>
        /// 控件是否可见
        /// </summary>
        public bool ButtonVisible
        {
            get { return (bool)GetValue(ButtonVisibleProperty); }
            set { SetValue(ButtonVisibleProperty, value); }
        }
        public static readonly DependencyProperty ButtonVisibleProperty = DependencyProperty.Register("ButtonVisible", typeof(bool), typeof(Controller), new PropertyMetadata(false));
        #endregion
        /// <summary>
        /// Stands for the empty lookup path in DataSourceInfo and the data-source callback.
        /// </summary>
        public const string _AllProcessKey = "AllProcess";

        #endregion

        #region Constructor

        public Controller()
        {
            InitializeComponent();
            Loaded += Controller_Loaded;
        }



        #endregion

        #region Method


        /// <summary>
        /// Limits the property grid to these names. It runs from the base constructor, before
        /// InitializeComponent.
        /// </summary>
        protected override void PreInit()
        {
            base.PreInit();

            _propertyFilters = new[] { "Margin", "ButtonColor", "IconColor", "BorderBrush", "Size", "FitSize", "CurProcessInfo", "DataSourceInfo", "ControlType" };
        }

        /// <summary>
        /// When nothing was configured, the key for the empty path is used, which sets DataSource
        /// through the property setter.
        /// </summary>
        private void Controller_Loaded(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(DataSourceInfo))
            {
                DataSourceInfo = _AllProcessKey;
            }
        }

        /// <summary>
        /// Runs once on a thread-pool task so the UI thread is not blocked. Exceptions thrown
        /// inside the task are not caught by this handler's try block.
        /// </summary>
        private void RunOnce_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IVMRun run = DataSource as IVMRun;
                if (run != null)
                {
                    if (CheckRun(DataSource))
                    {
                        Task.Run(() => { run.Run(); });
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only IVmSolution sources are checked; any other source passes. A failed check shows the
        /// reason in a warning box and returns false.
        /// </summary>
        private bool CheckRun(object DataSource)
        {
            string sReason = "";
            if ((DataSource is VMControls.Interface.IVmSolution) && (!(DataSource as VMControls.Interface.IVmSolution).CheckBeforeRun(ref sReason)))
            {
                DorderixMessageBox.Show(sReason, MessageIcons.Warning, false);
                return false;
            }
            return true;
        }

        private void ContinueAndStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IVMRun run = DataSource as IVMRun;
                if (run != null)
                {
                    // The check guards only starting, so a failing check leaves continuous
                    // running off; stopping is always allowed.
                    if (run.ContinuousRunEnable || CheckRun(DataSource))
                        run.ContinuousRunEnable = !run.ContinuousRunEnable;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "onlyRunOnce" gives Both.
        /// </summary>
        public static ControllerType StringToControllerTypeConverts(string controllerType)
        {
            ControllerType Type = ControllerType.Both;
            switch (controllerType)
            {
                case "OnlyRunOnce":
                    Type = ControllerType.OnlyRunOnce;
                    break;
                case "OnlyContinueAndStop":
                    Type = ControllerType.OnlyContinueAndStop;
                    break;
                default:
                    break;
            }
            return Type;
        }

        #endregion
    }


    /// <summary>
    /// 将ControlType转换为对应的Width
    /// </summary>
    public class ControllerTypeToWidthCvt : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Returns a grid length string for the column named by parameter: "*" shows it and "0"
        /// collapses it. With Both, the RunOnce and ContinueAndStop columns get "*" and any other
        /// column, such as Boder, gets "0.1*". Values that are not ControllerType are returned
        /// unchanged.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ControllerType)
            {
                switch ((ControllerType)value)
                {
                    case ControllerType.OnlyRunOnce:
                        return parameter?.ToString() == RunOnce ? "*" : "0";
                    case ControllerType.OnlyContinueAndStop:
                        return parameter?.ToString() == ContinueAndStop ? "*" : "0";
                    case ControllerType.Both:
                        if (parameter?.ToString() == RunOnce)
                        {
                            return "*";
                        }
                        else if (parameter?.ToString() == ContinueAndStop)
                        {
                            return "*";
                        }
                        else
                        {
                            return "0.1*";
                        }
                }
            }
            return value;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion works in one direction only; values are never written back.
            return System.Windows.Data.Binding.DoNothing;
        }

        public const string RunOnce = "RunOnce";
        public const string Boder = "Boder";
        public const string ContinueAndStop = "ContinueAndStop";
        /// <summary>
        /// A shared instance that XAML can reference without creating its own.
        /// </summary>
        public static ControllerTypeToWidthCvt Cvt = new ControllerTypeToWidthCvt();
    }
}
