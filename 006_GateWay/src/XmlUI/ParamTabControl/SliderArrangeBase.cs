/*
 * A WPF UserControl base class for two-thumb range sliders, in five arrangements: min2value,
 * value2max, between, outside and bothWay. The arrangement type sets the isBeside and isBetween
 * flags and the left and right symbols, and InitUI turns those flags into label and slider
 * visibility and three star-sized column widths. The thumb handlers clamp and order StartValue and
 * EndValue on the dispatcher, then call ClipSilder. ClipSilder sets the StartRectClip and
 * EndRectClip geometries, splitting them at the pixel midpoint between the two values. Thumb
 * releases, repeat-button clicks, numeric-box focus loss and type buttons reach subscribers
 * through four public events.
 */
using GateWay.Control;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace GateWay.XmlUI.ParamTabControl
{
    /// <summary>
    /// Exposes its settings two ways. Dependency properties carry the values, limits and styling.
    /// Plain CLR properties raise INotifyPropertyChanged for the layout state (symbols,
    /// visibilities, grid lengths, clip geometries), which a template can bind to through the
    /// control as its DataContext or source.
    /// </summary>
    public class SliderArrangeBase : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        #region Event
        /// <summary>
        /// All four delegates take RoutedPropertyChangedEventArgs&lt;double&gt;, but the Do*Change
        /// raisers below always pass null for it, so handlers must read StartValue or EndValue from
        /// the sender.
        /// </summary>
        public delegate void StartValueChange(object sender, RoutedPropertyChangedEventArgs<double> e);
        public delegate void EndValueChange(object sender, RoutedPropertyChangedEventArgs<double> e);
        public delegate void LeftTypeChange(object sender, RoutedPropertyChangedEventArgs<double> e);
        public delegate void RightTypeChange(object sender, RoutedPropertyChangedEventArgs<double> e);
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the non-dependency layout properties; a null check guards the
        /// case of no subscribers.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Attribute
        //区分ToolTipRight和ToolTipLeft的值和显示逻辑
        protected bool isBeside = true;
        //区分滑块中间是否添加字符滑块的标签
        protected bool isBetween = false;
        // 是否倒挂
        protected bool IsThrough = false;
        /// <summary>
        /// Set once by the Loaded handler and never cleared; until then ClipSilder returns without
        /// doing anything, so clips stay at their initial full rectangles.
        /// </summary>
        protected bool LoadAlready = false;
        /// <summary>
        /// Pixel inset at each end of the track that ClipSilder subtracts from SilderWidth before
        /// mapping a value to a pixel x.
        /// </summary>
        protected int trackInset = 5;
        /// <summary>
        /// Filled in by T1_Loaded and T2_Loaded from the numeric controls in the template; null
        /// until those controls load.
        /// </summary>
        protected NumericControl T1 = null;
        protected NumericControl T2 = null;
        /// <summary>
        /// Symbols start at None; OnTypeChange sets Less and Greater only for the outside and
        /// bothWay types.
        /// </summary>
        private SymbolType _LeftSymbol = SymbolType.None;
        private SymbolType _RightSymbol = SymbolType.None;
        private Visibility _isLeftSliderVisible = Visibility.Visible;
        private Visibility _isRightSliderVisible = Visibility.Visible;
        private Visibility _isVisibleOfChild = Visibility.Visible;
        private Visibility _isVisibleOfLable = Visibility.Visible;
        /// <summary>
        /// Initial column weights of 0:100:0 give the whole width to the middle column until InitUI
        /// replaces them.
        /// </summary>
        private GridLength _Gr0 = new GridLength(0, GridUnitType.Star);
        private GridLength _Gr1 = new GridLength(100, GridUnitType.Star);
        private GridLength _Gr2 = new GridLength(0, GridUnitType.Star);
        /// <summary>
        /// Initial clips cover the whole default 150 by 40 area. This relies on the static _width
        /// and _height below, which are set before any instance field initializer runs.
        /// </summary>
        private Geometry _StartRectClip = new RectangleGeometry(new Rect(0, 0, _width, _height));
        private Geometry _EndRectClip = new RectangleGeometry(new Rect(0, 0, _width, _height));
        #endregion

        #region Constructor
        /// <summary>
        /// Only hooks Loaded; all layout work waits until the control is in the visual tree.
        /// </summary>
        public SliderArrangeBase()
        {
            this.Loaded += SliderArrangeBase_Loaded;
        }
        /// <summary>
        /// Runs the one-time setup in a fixed order: mark loaded, lay out the UI from the current
        /// flags, correct isBeside, let subclasses adjust visibility, then compute the clips.
        /// </summary>
        private void SliderArrangeBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Must come before ClipSilder, which is a no-op while LoadAlready is false.
            LoadAlready = true;
            InitUI();
            // Applies the rule the subscribe callbacks keep: with exactly one side subscribed, the
            // sliders sit side by side. This runs after InitUI, so only ClipSilder and later
            // InitUI calls see the corrected flag.
            if (!isBeside && !(IsSubscribeRight == IsSubscribeLeft))
            {
                isBeside = true;
            }
            ChangedSliderVisibility();
            ClipSilder();
        }
        /// <summary>
        /// Hook for subclasses, called from Loaded after InitUI and before the first ClipSilder;
        /// the base does nothing.
        /// </summary>
        protected virtual void ChangedSliderVisibility() { }

        #endregion

        #region Event

        // StartValue ValueChanged事件
        public event StartValueChange OnStartValueChange;
        // EndValue ValueChanged事件
        public event EndValueChange OnEndValueChange;
        // 左侧类型切换事件
        public event LeftTypeChange OnLeftTypeChange;
        // 右侧类型切换事件
        public event RightTypeChange OnRightTypeChange;
        #endregion

        #region Properties
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public string TBtnBgNormal
        {
            get { return (string)GetValue(TBtnBgNormalProperty); }
            set { SetValue(TBtnBgNormalProperty, value); }
        }


        public string TBtnBgHover
        {
            get { return (string)GetValue(TBtnBgHoverProperty); }
            set { SetValue(TBtnBgHoverProperty, value); }
        }
        public Brush TBorderBrush
        {
            get { return (Brush)GetValue(TBorderBrushProperty); }
            set { SetValue(TBorderBrushProperty, value); }
        }

        public Brush TBackground
        {
            get { return (Brush)GetValue(TBackgroundProperty); }
            set { SetValue(TBackgroundProperty, value); }
        }

        // 开始值滑块点击区域范围的设置
        public Rect StartRect
        {
            get { return (Rect)GetValue(StartRectProperty); }
            set { SetValue(StartRectProperty, value); }
        }

        // 终止值滑块点击区域范围的设置 
        public Rect EndRect
        {
            get { return (Rect)GetValue(EndRectProperty); }
            set { SetValue(EndRectProperty, value); }
        }
        public double SliderTickFrequency
        {
            get { return (double)GetValue(SliderTickFrequencyProperty); }
            set { SetValue(SliderTickFrequencyProperty, value); }
        }
        /// <summary>
        /// Reading this property also refreshes SilderHeightE as a side effect. Through that
        /// setter's doubling, a height of 40 stores 80 there.
        /// </summary>
        public int SilderHeight
        {
            get
            {
                SilderHeightE = (int)GetValue(SilderHeightProperty);
                return SilderHeightE;
            }
            set { SetValue(SilderHeightProperty, value); }
        }
        /// <summary>
        /// Stores twice whatever is assigned: setting 40 stores 80. Its registered default is 40,
        /// so it reads 40 only until SilderHeight is first read.
        /// </summary>
        public int SilderHeightE
        {
            get
            {
                return (int)GetValue(SilderHeightEProperty);
            }
            set { SetValue(SilderHeightEProperty, value * 2); }
        }
        public int SilderWidth
        {
            get { return (int)GetValue(SilderWidthProperty); }
            set { SetValue(SilderWidthProperty, value); }
        }
        public Visibility SliderVisibility
        {
            get { return (Visibility)GetValue(SliderVisibilityProperty); }
            set { SetValue(SliderVisibilityProperty, value); }
        }
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
        /// <summary>
        /// Re-clips whenever Maximum changes, since the midpoint pixel depends on the range.
        /// Minimum has no such callback, and before Loaded the call returns at once.
        /// </summary>
        private static void MaxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
           
            SliderArrangeBase thumb = d as SliderArrangeBase;
            thumb.ClipSilder();
        }
        /// <summary>
        /// Per-thumb limits, separate from Minimum and Maximum. SL_Bat1_ValueChanged clamps
        /// StartValue to the Left pair and SL_Bat2_ValueChanged clamps EndValue to the Right pair,
        /// but only for the between, outside and bothWay types.
        /// </summary>
        public double MinimumLeft
        {
            get { return (double)GetValue(MinimumLeftProperty); }
            set { SetValue(MinimumLeftProperty, value); }
        }
        public double MaximumLeft
        {
            get { return (double)GetValue(MaximumLeftProperty); }
            set { SetValue(MaximumLeftProperty, value); }
        }
        public double MinimumRight
        {
            get { return (double)GetValue(MinimumRightProperty); }
            set { SetValue(MinimumRightProperty, value); }
        }
        public double MaximumRight
        {
            get { return (double)GetValue(MaximumRightProperty); }
            set { SetValue(MaximumRightProperty, value); }
        }
        public bool IsNeedCheckExtremumByXML
        {
            get { return (bool)GetValue(IsNeedCheckExtremumByXMLProperty); }
            set { SetValue(IsNeedCheckExtremumByXMLProperty, value); }
        }

        // 滑动条的订阅属性
        public bool IsSubscribeLeft
        {
            get { return (bool)GetValue(IsSubscribeLeftProperty); }
            set { SetValue(IsSubscribeLeftProperty, value); }
        }
        /// <summary>
        /// Forwards a changed IsSubscribeLeft value to the instance method; a non-bool new value is
        /// ignored.
        /// </summary>
        private static void SubscribeLeftCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool)
            {
                bool value = (bool)e.NewValue;
                SliderArrangeBase thumb = d as SliderArrangeBase;
                thumb.DoSubscribeLeftCallBack(value);
            }
        }
        /// <summary>
        /// Subscribing the left side hides its slider. In the between layout, isBeside ends up true
        /// exactly when one side is subscribed and the other is not, for example left true and
        /// right false gives true, and both true gives false. Neither this nor the right callback
        /// re-runs InitUI or ClipSilder.
        /// </summary>
        private void DoSubscribeLeftCallBack(bool value)
        {
            if (value)
            {
                // Hidden keeps the left slider's layout space, unlike the right side, which is
                // Collapsed.
                IsLeftSliderVisible = Visibility.Hidden;
                //当滑块中间是字符标签时对两种场景进行区分
                if (isBetween)
                {
                    if (IsSubscribeRight)
                    {
                        isBeside = false;
                    }
                    else
                    {
                        isBeside = true;
                    }
                }
            }
            else
            {
                IsLeftSliderVisible = Visibility.Visible;
                //当滑块中间是字符标签时对两种场景进行区分
                if (isBetween)
                {
                    if (IsSubscribeRight)
                    {
                        isBeside = true;
                    }
                    else
                    {
                        isBeside = false;
                    }
                }
            }
        }
        public bool IsSubscribeRight
        {
            get { return (bool)GetValue(IsSubscribeRightProperty); }
            set { SetValue(IsSubscribeRightProperty, value); }
        }
        private static void SubscribeRightCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool)
            {
                bool value = (bool)e.NewValue;
                SliderArrangeBase thumb = d as SliderArrangeBase;
                thumb.DoSubscribeRightCallBack(value);
            }
        }
        /// <summary>
        /// Acts only when isBetween is set. It hides or shows the right slider and applies the same
        /// one-side-subscribed rule for isBeside as the left callback.
        /// </summary>
        private void DoSubscribeRightCallBack(bool value)
        {
            if (isBetween)
            {
                if (value)
                {
                    IsRightSliderVisible = Visibility.Collapsed;
                    if (IsSubscribeLeft)
                    {
                        isBeside = false;
                    }
                    else
                    {
                        isBeside = true;
                    }
                }
                else
                {
                    IsRightSliderVisible = Visibility.Visible;
                    if (IsSubscribeLeft)
                    {
                        isBeside = true;
                    }
                    else
                    {
                        isBeside = false;
                    }
                }
            }

        }
        public DataTemplate SubscribeTemplate
        {
            get { return (DataTemplate)GetValue(SubscribeTemplateProperty); }
            set { SetValue(SubscribeTemplateProperty, value); }
        }
        public object SubscribeDataLeft
        {
            get { return GetValue(SubscribeDataLeftProperty); }
            set { SetValue(SubscribeDataLeftProperty, value); }
        }
        public object SubscribeDataRight
        {
            get { return GetValue(SubscribeDataRightProperty); }
            set { SetValue(SubscribeDataRightProperty, value); }
        }
        public Visibility IsSubscribeVisible
        {
            get { return (Visibility)GetValue(IsSubscribeVisibleProperty); }
            set { SetValue(IsSubscribeVisibleProperty, value); }
        }
        /// <summary>
        /// The getter also refreshes the four derived E and F values, so any read of StartValue
        /// re-syncs them with the current isBetween mode.
        /// </summary>
        public double StartValue
        {
            get
            {
                double v = (double)GetValue(StartValueProperty);
                StartValueE = v;
                StartValueF = v;
                return v;
            }
            set { SetValue(StartValueProperty, value); }
        }
        /// <summary>
        /// Every StartValue change, including the clamps made by the thumb handlers, passes through
        /// here.
        /// </summary>
        private static void StartValueChangeCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SliderArrangeBase).DoStartValueChangeCallBack();
        }
        /// <summary>
        /// For a SliderArrange instance, the value is rounded with Math.Round's default banker's
        /// rounding, so 2.5 becomes 2 and 3.5 becomes 4. Assigning the rounded value re-enters this
        /// callback once; the second pass sees no change, so it stops.
        /// </summary>
        private void DoStartValueChangeCallBack()
        {
            // 如果是间断滑块则取整
            if (this is SliderArrange)
            {
                StartValue = Math.Round(StartValue);
            }
            StartValueE = StartValue;
            StartValueF = StartValue;
        }
        /// <summary>
        /// The getter re-syncs the E and F values the same way the StartValue getter does.
        /// </summary>
        public double EndValue
        {
            get
            {
                double v = (double)GetValue(EndValueProperty);
                EndValueF = v;
                EndValueE = v;
                return v;
            }
            set { SetValue(EndValueProperty, value); }
        }
        private static void EndValueChangeCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SliderArrangeBase).DoEndValueChangeCallBack();
        }
        /// <summary>
        /// Same rounding and syncing as the start value, applied to EndValue.
        /// </summary>
        private void DoEndValueChangeCallBack()
        {
            // 如果是间断滑块则取整
            if (this is SliderArrange)
            {
                EndValue = Math.Round(EndValue);
            }
            EndValueF = EndValue;
            EndValueE = EndValue;
        }
        /// <summary>
        /// In between mode this mirrors StartValue. Otherwise it is pinned to Minimum, so the E
        /// pair spans Minimum to StartValue and the F pair spans EndValue to Maximum, as the
        /// outside ranges need.
        /// </summary>
        private double StartValueE
        {
            get
            {
                return (double)GetValue(StartValueEProperty);
            }
            set
            {
                if (isBetween)
                    SetValue(StartValueEProperty, value);
                else SetValue(StartValueEProperty, Minimum);
            }
        }
        /// <summary>
        /// Outside between mode this takes the current StartValue, closing the low segment that
        /// begins at Minimum.
        /// </summary>
        private double EndValueE
        {
            get { return (double)GetValue(EndValueEProperty); }
            set
            {
                if (isBetween)
                    SetValue(EndValueEProperty, value);
                else
                    SetValue(EndValueEProperty, (double)GetValue(StartValueProperty));
            }
        }
        /// <summary>
        /// Outside between mode this takes the current EndValue, opening the high segment that ends
        /// at Maximum.
        /// </summary>
        private double StartValueF
        {
            get { return (double)GetValue(StartValueFProperty); }
            set
            {
                if (isBetween)
                    SetValue(StartValueFProperty, value);
                else SetValue(StartValueFProperty, (double)GetValue(EndValueProperty));
            }
        }
        /// <summary>
        /// Outside between mode this is pinned to Maximum.
        /// </summary>
        private double EndValueF
        {
            get { return (double)GetValue(EndValueFProperty); }
            set
            {
                if (isBetween)
                    SetValue(EndValueFProperty, value);
                else SetValue(EndValueFProperty, Maximum);
            }
        }
        /// <summary>
        /// Splits the control between the two sliders at the value midpoint so each slider's
        /// visible part, and so its clickable area, covers only its own half.
        /// </summary>
        protected void ClipSilder()
        {
            // Width and value bindings are not settled before load, so nothing is clipped until
            // then.
            if (!LoadAlready) return;

            // Halving each value before adding keeps the sum in range for values near double's
            // limits. Start 20 and end 60 give a midpoint of 40.
            double sep = EndValue / 2 + StartValue / 2;
            double width = Maximum - Minimum;
            // This is the pixel x of that midpoint, with a trackInset-pixel inset at both ends. Width 150,
            // range 0 to 100 and midpoint 40 give (150 - 10) * 40 / 100 + 5 = 61. Maximum must
            // differ from Minimum; equal limits make p infinite or NaN.
            double p = (SilderWidth - 2 * trackInset) * (sep - Minimum) / width + trackInset;
            // In the normal order the start slider owns the left part and the end slider the right
            // part. When the values have crossed in bothWay mode, the two parts are swapped.
            if (!IsThrough)
            {
                if (!isBeside)
                {
                    // The start slider shows only pixels 0 to p.
                    StartRectClip = new RectangleGeometry(new Rect(0, 0, p, SilderHeight));
                }
                else
                {
                    StartRectClip = new RectangleGeometry(new Rect(0, 0, SilderWidth, SilderHeight));
                }
                if (isBeside)
                {
                    EndRectClip = new RectangleGeometry(new Rect(0, 0, SilderWidth, SilderHeight));
                }
                else
                {
                    // The end slider shows from p rightward; its width of SilderWidth runs past
                    // the right edge, which simply covers the rest.
                    EndRectClip = new RectangleGeometry(new Rect(p, 0, SilderWidth, SilderHeight));
                }
            }
            else
            {
                if (!isBeside)
                {
                    // With the values crossed, the start slider takes the right part.
                    StartRectClip = new RectangleGeometry(new Rect(p, 0, SilderWidth, SilderHeight));
                }
                else
                {
                    StartRectClip = new RectangleGeometry(new Rect(0, 0, SilderWidth, SilderHeight));
                }
                // With the values crossed, the end slider always takes the left part, even when
                // isBeside is set.
                EndRectClip = new RectangleGeometry(new Rect(0, 0, p, SilderHeight));
            }

        }
        /// <summary>
        /// Registered under the name "SilderArrangeTypeProperty", which is the name used by any
        /// lookup by string; the CLR wrapper is SliderType.
        /// </summary>
        public SliderArrangeType SliderType
        {
            get { return (SliderArrangeType)GetValue(SilderArrangeTypeProperty); }
            set { SetValue(SilderArrangeTypeProperty, value); }
        }
        /// <summary>
        /// Maps the arrangement type to the flags and symbols, then re-runs InitUI. This can happen
        /// before Loaded, and ClipSilder is not called here.
        /// </summary>
        private static void OnTypeChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SliderArrangeBase box = d as SliderArrangeBase;
            if (box != null)
            {
                switch ((SliderArrangeType)e.NewValue)
                {
                    // Single-value layouts (min2value and value2max) set isBeside and clear only
                    // LeftSymbol; RightSymbol keeps its previous value.
                    case SliderArrangeType.min2value:
                        box.LeftSymbol = SymbolType.None;
                        box.isBeside = true;
                        box.isBetween = false;
                        break;
                    case SliderArrangeType.value2max:
                        box.LeftSymbol = SymbolType.None;
                        box.isBeside = true;
                        box.isBetween = true;
                        break;
                    // Two thumbs with labels between them and no comparison symbols.
                    case SliderArrangeType.between:
                        box.LeftSymbol = SymbolType.None;
                        box.RightSymbol = SymbolType.None;
                        box.isBeside = false;
                        box.isBetween = true;
                        break;
                    case SliderArrangeType.outside:
                        box.LeftSymbol = SymbolType.Less;
                        box.RightSymbol = SymbolType.Greater;
                        box.isBeside = false;
                        box.isBetween = false;
                        break;
                    // Same flags and symbols as outside. The two differ only in the thumb
                    // handlers, where bothWay lets the values cross and sets IsThrough instead of
                    // clamping.
                    case SliderArrangeType.bothWay:
                        box.LeftSymbol = SymbolType.Less;
                        box.RightSymbol = SymbolType.Greater;
                        box.isBeside = false;
                        box.isBetween = false;
                        break;

                }
                // Re-applies the columns and visibility for the new flags.
                box.InitUI();
            }
        }
        #region MyRegion
        /// <summary>
        /// Notifies only on a real change. The template can bind to it to show a comparison symbol.
        /// </summary>
        public SymbolType LeftSymbol
        {
            get { return _LeftSymbol; }
            set
            {
                if (_LeftSymbol != value)
                {
                    _LeftSymbol = value;
                    OnPropertyChanged("LeftSymbol");
                }
            }
        }
        public SymbolType RightSymbol
        {
            get { return _RightSymbol; }
            set
            {
                if (_RightSymbol != value)
                {
                    _RightSymbol = value;
                    OnPropertyChanged("RightSymbol");
                }
            }
        }
        /// <summary>
        /// Written by both the subscribe callbacks and InitUI; the one that runs last decides the
        /// visibility.
        /// </summary>
        public Visibility IsLeftSliderVisible
        {
            get { return _isLeftSliderVisible; }
            set
            {
                if (_isLeftSliderVisible != value)
                {
                    _isLeftSliderVisible = value;
                    OnPropertyChanged("IsLeftSliderVisible");
                }
            }
        }
        public Visibility IsRightSliderVisible
        {
            get { return _isRightSliderVisible; }
            set
            {
                if (_isRightSliderVisible != value)
                {
                    _isRightSliderVisible = value;
                    OnPropertyChanged("IsRightSliderVisible");
                }
            }
        }
        public Visibility IsVisibleOfChild
        {
            get { return _isVisibleOfChild; }
            set
            {
                if (_isVisibleOfChild != value)
                {
                    _isVisibleOfChild = value;
                    OnPropertyChanged("IsVisibleOfChild");
                }
            }
        }
        public Visibility IsVisibleOfLable
        {
            get { return _isVisibleOfLable; }
            set
            {
                if (_isVisibleOfLable != value)
                {
                    _isVisibleOfLable = value;
                    OnPropertyChanged("IsVisibleOfLable");
                }
            }
        }
        /// <summary>
        /// The three column weights are star sizes, so only their ratios matter: 45:10:45 splits
        /// 100 units the same way as 9:2:9.
        /// </summary>
        public GridLength Gr0
        {
            get { return _Gr0; }
            set
            {
                if (_Gr0 != value)
                {
                    _Gr0 = value;
                    OnPropertyChanged("Gr0");
                }
            }
        }
        public GridLength Gr1
        {
            get { return _Gr1; }
            set
            {
                if (_Gr1 != value)
                {
                    _Gr1 = value;
                    OnPropertyChanged("Gr1");
                }
            }
        }
        public GridLength Gr2
        {
            get { return _Gr2; }
            set
            {
                if (_Gr2 != value)
                {
                    _Gr2 = value;
                    OnPropertyChanged("Gr2");
                }
            }
        }

        /// <summary>
        /// Unlike the other notifying properties, this raises PropertyChanged on every set.
        /// ClipSilder always assigns a new geometry object anyway.
        /// </summary>
        public Geometry StartRectClip
        {
            get
            {
                return _StartRectClip;
            }
            set
            {
                _StartRectClip = value;
                OnPropertyChanged("StartRectClip");
            }
        }
        public Geometry EndRectClip
        {
            get
            {
                return _EndRectClip;
            }
            set
            {
                _EndRectClip = value;
                OnPropertyChanged("EndRectClip");
            }
        }
        #endregion
        #endregion

        #region UI
        /// <summary>
        /// Derives the layout from isBetween, isBeside and the subscribe flags. The isBeside block
        /// runs second and overrides the column weights and label visibility set first. It only
        /// ever hides the sliders; showing them again is left to the subscribe callbacks.
        /// </summary>
        public void InitUI()
        {
            // 在间断滑块的情况下显示滑块上方的字符标签
            if (!isBetween)
            {
                // Without labels between the thumbs, the middle column is 10 of 100 star units;
                // with labels, 8 of 88.
                IsVisibleOfLable = Visibility.Collapsed;
                Gr0 = new GridLength(45, GridUnitType.Star);
                Gr1 = new GridLength(10, GridUnitType.Star);
                Gr2 = new GridLength(45, GridUnitType.Star);
            }
            else
            {
                IsVisibleOfLable = Visibility.Visible;
                Gr0 = new GridLength(40, GridUnitType.Star);
                Gr1 = new GridLength(8, GridUnitType.Star);
                Gr2 = new GridLength(40, GridUnitType.Star);
            }
            // 在旁边的情况下屏蔽滑块底部的Numeric控件
            if (isBeside)
            {
                // Side-by-side mode gives the first column all the width and hides the labels, the
                // numeric boxes and the right slider.
                IsVisibleOfLable = Visibility.Collapsed;
                IsVisibleOfChild = Visibility.Collapsed;
                IsRightSliderVisible = Visibility.Collapsed;
                Gr0 = new GridLength(100, GridUnitType.Star);
                Gr1 = new GridLength(0, GridUnitType.Star);
                Gr2 = new GridLength(0, GridUnitType.Star);
            }
            else
            {
                // Numeric boxes show in the other layouts, but a subscribed right side stays
                // collapsed.
                IsVisibleOfChild = Visibility.Visible;
                if (IsSubscribeRight)
                {
                    IsRightSliderVisible = Visibility.Collapsed;
                }
            }
            // Applied last so a subscribed left side is hidden in every layout.
            if (IsSubscribeLeft)
            {
                IsLeftSliderVisible = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Handles value changes on the start thumb. The work is queued with BeginInvoke, so it
        /// runs after the current change has finished, and it reads the captured e.NewValue rather
        /// than the live value.
        /// </summary>
        protected void SL_Bat1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // In bothWay mode, crossing is allowed and only recorded, so ClipSilder can swap
                // the clip halves.
                if (SliderType == SliderArrangeType.bothWay)
                {
                    if (e.NewValue > EndValue)
                        IsThrough = true;
                    else
                        IsThrough = false;
                }
                else if (SliderType != SliderArrangeType.min2value &&
                    SliderType != SliderArrangeType.value2max)
                {
                    // For between and outside, the start value may not pass the end value.
                    if (e.NewValue > EndValue)
                        StartValue = EndValue;
                }
                if (SliderType != SliderArrangeType.min2value &&
                        SliderType != SliderArrangeType.value2max)
                {
                    // The clamp tests e.NewValue rather than the already clamped StartValue, so it
                    // can override the step above. With EndValue 60, MaximumLeft 50 and a new
                    // value of 70, StartValue becomes 60 and then 50.
                    if (e.NewValue < MinimumLeft)
                    {
                        StartValue = MinimumLeft;
                    }
                    if (e.NewValue > MaximumLeft)
                    {
                        StartValue = MaximumLeft;
                    }
                }
                // Re-clips on every change, including crossing and uncrossing in bothWay mode.
                ClipSilder();
            }));
        }

        /// <summary>
        /// Mirror of the start handler for the end thumb, also queued on the dispatcher.
        /// </summary>
        protected void SL_Bat2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (SliderType == SliderArrangeType.bothWay)
                {
                    if (e.NewValue < StartValue)
                        IsThrough = true;
                    else
                        IsThrough = false;
                }
                else if (SliderType != SliderArrangeType.min2value &&
                    SliderType != SliderArrangeType.value2max)
                {
                    // Unlike the start handler, this compares the live EndValue with StartValue.
                    // When the end is below the start, the end is pushed up to the start.
                    if (EndValue < StartValue)
                    {
                        EndValue = StartValue;
                    }
                }
                if (SliderType != SliderArrangeType.min2value &&
                        SliderType != SliderArrangeType.value2max)
                {
                    // The range clamp tests e.NewValue against the right-hand limits and can
                    // override the push-up just above.
                    if (e.NewValue < MinimumRight)
                    {
                        EndValue = MinimumRight;
                    }
                    if (e.NewValue > MaximumRight)
                    {
                        EndValue = MaximumRight;
                    }
                }
                ClipSilder();
            }));
        }

        /// <summary>
        /// Passes null event args to subscribers, as do the other three raisers.
        /// </summary>
        protected void DoStartValueChange()
        {
            if (OnStartValueChange != null)
                OnStartValueChange.Invoke(this, null);
        }

        protected void DoEndValueChange()
        {
            if (OnEndValueChange != null)
                OnEndValueChange.Invoke(this, null);
        }
        protected void DoLeftTypeChange()
        {
            if (OnLeftTypeChange != null)
                OnLeftTypeChange.Invoke(this, null);
        }
        protected void DoRightTypeChange()
        {
            if (OnRightTypeChange != null)
                OnRightTypeChange.Invoke(this, null);
        }
        /// <summary>
        /// Releasing a thumb reports the final value right away, without the dispatcher delay the
        /// repeat buttons use.
        /// </summary>
        protected void Thumb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DoValueChange(sender);
        }
        /// <summary>
        /// Queued so the slider has applied the step before the event fires.
        /// </summary>
        protected void RepeatButton_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // No event is raised from repeat buttons when both isBetween and isBeside are set,
                // such as value2max or between with one side subscribed.
                if (isBetween && isBeside)
                    return;
                DoValueChange(sender);
            }));
        }
        /// <summary>
        /// Finds out which slider was touched through the sender's Tag, which must refer to the
        /// slider element. Only the name SL_Bat1 means the start value; any other named slider
        /// raises the end event.
        /// </summary>
        private void DoValueChange(object sender)
        {
            FrameworkElement slider = (sender as FrameworkElement).Tag as FrameworkElement;
            if (slider != null)
            {
                if (slider.Name == "SL_Bat1")
                {
                    DoStartValueChange();
                }
                else
                {
                    DoEndValueChange();
                }
            }
        }
        /// <summary>
        /// Virtual so subclasses can add setup. Keeps a reference only when the sender is a
        /// NumericControl.
        /// </summary>
        protected virtual void T1_Loaded(object sender, RoutedEventArgs e)
        {
            NumericControl num = sender as NumericControl;
            if (num != null)
            {
                T1 = num;
            }
        }
        protected virtual void T2_Loaded(object sender, RoutedEventArgs e)
        {
            NumericControl num = sender as NumericControl;
            if (num != null)
            {
                T2 = num;
            }
        }
        /// <summary>
        /// When a typed start value passes the end in between mode, the start is pulled down to the
        /// end before the event fires. In other modes it is passed on unchanged.
        /// </summary>
        protected void T1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (isBetween && StartValue > EndValue)
            {
                StartValue = EndValue;
            }
            DoStartValueChange();
        }
        /// <summary>
        /// When a typed end value falls below the start in between mode, the end is pushed up to
        /// meet the start.
        /// </summary>
        protected void T2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (isBetween && StartValue > EndValue)
            {
                EndValue = StartValue;
            }
            DoEndValueChange();
        }
        /// <summary>
        /// Same ordering rule as T1_LostFocus, applied when the numeric control's own click changes
        /// the value.
        /// </summary>
        private void T1_OnNumericClick(object sender, EventArgs e)
        {
            if (isBetween && StartValue > EndValue)
            {
                StartValue = EndValue;
            }
            DoStartValueChange();
        }

        /// <summary>
        /// Same ordering rule as T2_LostFocus, applied for the end value.
        /// </summary>
        private void T2_OnNumericClick(object sender, EventArgs e)
        {
            if (isBetween && StartValue > EndValue)
            {
                EndValue = StartValue;
            }
            DoEndValueChange();
        }
        /// <summary>
        /// Only forwards the click as OnLeftTypeChange; switching the type is up to subscribers.
        /// </summary>
        protected void TypeChangeLeft_Click(object sender, RoutedEventArgs e)
        {
            DoLeftTypeChange();
        }
        protected void TypeChangeRight_Click(object sender, RoutedEventArgs e)
        {
            DoRightTypeChange();
        }
        #endregion

        #region Attribute 
        /// <summary>
        /// These statics supply the dependency property defaults. They must stay above the
        /// registrations, because static initializers run in text order and any later field would
        /// still be 0 or null when registered.
        /// </summary>
        protected static int _width = 150;
        protected static int _height = 40;
        private static double _min = 0, _max = 100;
        protected static double _freq = 1;
        protected static SliderArrangeType _SliderType = SliderArrangeType.min2value;
        /// <summary>
        /// One shared Rect that serves as the default for both StartRect and EndRect.
        /// </summary>
        protected static Rect _rect = new Rect(0, 0, _width, _height);
        #endregion

        #region DependencyProperty
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(SliderArrangeBase), new PropertyMetadata(false));
        public static readonly DependencyProperty TBtnBgNormalProperty =
            DependencyProperty.Register("TBtnBgNormal", typeof(string), typeof(SliderArrangeBase), new PropertyMetadata("/GateWay.Xml;component/Resources/combo_ic_top_normal.png"));
        public static readonly DependencyProperty TBtnBgHoverProperty =
            DependencyProperty.Register("TBtnBgHover", typeof(string), typeof(SliderArrangeBase), new PropertyMetadata("/GateWay.Xml;component/Resources/combo_ic_top_click.png"));
        /// <summary>
        /// The brush is parsed from a hex string once and is the default for every instance.
        /// </summary>
        public static readonly DependencyProperty TBorderBrushProperty =
            DependencyProperty.Register("TBorderBrush", typeof(Brush), typeof(SliderArrangeBase), new PropertyMetadata((Brush)new BrushConverter().ConvertFromString("#CCCCCC")));
        public static readonly DependencyProperty TBackgroundProperty =
            DependencyProperty.Register("TBackground", typeof(Brush), typeof(SliderArrangeBase), new PropertyMetadata((Brush)new BrushConverter().ConvertFromString("#FCFCFC")));
        public static readonly DependencyProperty StartRectProperty =
            DependencyProperty.Register("StartRect", typeof(Rect), typeof(SliderArrangeBase), new PropertyMetadata(_rect));
        public static readonly DependencyProperty EndRectProperty =
            DependencyProperty.Register("EndRect", typeof(Rect), typeof(SliderArrangeBase), new PropertyMetadata(_rect));
        public static readonly DependencyProperty SliderTickFrequencyProperty =
            DependencyProperty.Register("SliderTickFrequency", typeof(double), typeof(SliderArrangeBase), new PropertyMetadata(_freq));
        public static readonly DependencyProperty SilderHeightProperty =
            DependencyProperty.Register("SilderHeight", typeof(int), typeof(SliderArrangeBase), new PropertyMetadata(_height));
        /// <summary>
        /// Starts at the plain height of 40 even though the SilderHeightE setter doubles what it is
        /// given.
        /// </summary>
        public static readonly DependencyProperty SilderHeightEProperty =
            DependencyProperty.Register("SilderHeightE", typeof(int), typeof(SliderArrangeBase), new PropertyMetadata(_height));
        public static readonly DependencyProperty SilderWidthProperty =
            DependencyProperty.Register("SilderWidth", typeof(int), typeof(SliderArrangeBase), new PropertyMetadata(_width));
        public static readonly DependencyProperty SliderVisibilityProperty =
            DependencyProperty.Register("SliderVisibility", typeof(Visibility), typeof(SliderArrangeBase), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(SliderArrangeBase), new PropertyMetadata(_min));
        /// <summary>
        /// The only range property with a change callback, which re-clips through MaxChanged.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(SliderArrangeBase), new PropertyMetadata(_max, MaxChanged));
        public static readonly DependencyProperty MinimumLeftProperty =
            DependencyProperty.Register("MinimumLeft", typeof(double), typeof(SliderArrangeBase), new PropertyMetadata(_min));
        public static readonly DependencyProperty MaximumLeftProperty =
            DependencyProperty.Register("MaximumLeft", typeof(double), typeof(SliderArrangeBase), new PropertyMetadata(_max));
        public static readonly DependencyProperty MinimumRightProperty =
            DependencyProperty.Register("MinimumRight", typeof(double), typeof(SliderArrangeBase), new PropertyMetadata(_min));
        public static readonly DependencyProperty MaximumRightProperty =
            DependencyProperty.Register("MaximumRight", typeof(double), typeof(SliderArrangeBase), new PropertyMetadata(_max));
        public static readonly DependencyProperty IsNeedCheckExtremumByXMLProperty =
            DependencyProperty.Register("IsNeedCheckExtremumByXML", typeof(bool), typeof(SliderArrangeBase), new PropertyMetadata(false));
        /// <summary>
        /// Both subscribe flags default to false, so the callbacks first run only when a true value
        /// is set.
        /// </summary>
        public static readonly DependencyProperty IsSubscribeLeftProperty =
            DependencyProperty.Register("IsSubscribeLeft", typeof(bool), typeof(SliderArrangeBase), new PropertyMetadata(false, SubscribeLeftCallBack));
        public static readonly DependencyProperty IsSubscribeRightProperty =
            DependencyProperty.Register("IsSubscribeRight", typeof(bool), typeof(SliderArrangeBase), new PropertyMetadata(false, SubscribeRightCallBack));
        public static readonly DependencyProperty SubscribeTemplateProperty =
            DependencyProperty.Register("SubscribeTemplate", typeof(DataTemplate), typeof(SliderArrangeBase), new PropertyMetadata(null));
        public static readonly DependencyProperty SubscribeDataLeftProperty =
            DependencyProperty.Register("SubscribeDataLeft", typeof(object), typeof(SliderArrangeBase), new PropertyMetadata(null));
        public static readonly DependencyProperty SubscribeDataRightProperty =
            DependencyProperty.Register("SubscribeDataRight", typeof(object), typeof(SliderArrangeBase), new PropertyMetadata(null));
        public static readonly DependencyProperty IsSubscribeVisibleProperty =
            DependencyProperty.Register("IsSubscribeVisible", typeof(Visibility), typeof(SliderArrangeBase), new PropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty StartValueProperty =
            DependencyProperty.Register("StartValue", typeof(double), typeof(SliderArrangeBase), new PropertyMetadata(0d, StartValueChangeCallBack));
        /// <summary>
        /// With StartValue at 0 and EndValue at 100, the default range spans the whole 0 to 100
        /// scale.
        /// </summary>
        public static readonly DependencyProperty EndValueProperty =
            DependencyProperty.Register("EndValue", typeof(double), typeof(SliderArrangeBase), new PropertyMetadata(_max, EndValueChangeCallBack));
        /// <summary>
        /// Private registrations for the derived values; only the E and F setters write them. The
        /// start ones default to 0 and the end ones to 100.
        /// </summary>
        private static readonly DependencyProperty StartValueEProperty =
            DependencyProperty.Register("StartValueE", typeof(double), typeof(SliderArrangeBase));
        private static readonly DependencyProperty EndValueEProperty =
            DependencyProperty.Register("EndValueE", typeof(double), typeof(SliderArrangeBase), new PropertyMetadata(_max));
        private static readonly DependencyProperty StartValueFProperty =
            DependencyProperty.Register("StartValueF", typeof(double), typeof(SliderArrangeBase));
        private static readonly DependencyProperty EndValueFProperty =
            DependencyProperty.Register("EndValueF", typeof(double), typeof(SliderArrangeBase), new PropertyMetadata(_max));
        /// <summary>
        /// Starts as min2value, the default of _SliderType. OnTypeChange fires only on a change
        /// away from it, so a control left at min2value keeps the field defaults: isBeside true,
        /// isBetween false.
        /// </summary>
        public static readonly DependencyProperty SilderArrangeTypeProperty =
            DependencyProperty.Register("SilderArrangeTypeProperty", typeof(SliderArrangeType), typeof(SliderArrangeBase), new PropertyMetadata(_SliderType, OnTypeChange));
        #endregion
    }
}
