/*
 * Holds the settings of one image slot in a multi-image display: a name, a data type, binding
 * paths for the image, a shape object and three overlay layers, plus cross-line and offset values.
 * Each item finds its display control by looking up its own position in Parent and using that
 * position as the key into DictPanel. Path setters then push the new value straight into that
 * ImageControl2, so the item and its panel stay in step. Commands open modal pickers (a
 * binding-path tree view or a shapes dialog) and write the chosen paths back through those
 * setters. The overlay pickers require that the panel already has an image path, so the image must
 * be chosen first; clearing runs the other way, removing overlays and shape before the image.
 */
using GateWay.Util;
using System;
using System.Linq;
using System.Windows.Input;
using VM.Utility;
using Mvvm.Commands;
using System.ComponentModel;
using System.Drawing.Design;
using System.Text.RegularExpressions;
using FrontendUI.WPF.Convert;
using FrontendUI.WPF.Editors;
using FrontendUI.WPF.Utility;
using System.Collections.Generic;
using FrontendUI.WPF.Helper;
using VM.Controls;
using System.Windows.Controls;

namespace FrontendUI.WPF.Controls
{
    /// <summary>
    /// Lets a property grid show an item as an expandable node with its own sub-properties.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DataMultiImageItem : INotifyPropertyChanged, IDisposable, INotifyPropertyChanging, ICustomTypeDescriptor
    {
        /// <summary>
        /// The collection that owns this item. Setters and commands use Parent.IndexOf(this) as the
        /// panel key, and when Parent is null the item is treated as position 0. ImageName also
        /// checks it for duplicate names.
        /// </summary>
        internal ExpandableCollection<DataMultiImageItem> Parent;

        /// <summary>
        /// The default name is a fresh Guid in "N" format (32 hexadecimal digits), assigned
        /// directly without the setter's length and pattern checks.
        /// </summary>
        private string _imageName = Guid.NewGuid().ToString("N");
        /// <summary>
        /// The starting data type handed to the binding-path pickers; changing it later clears
        /// BindingPath.
        /// </summary>
        private string _valueType = "image";

        /// <summary>
        /// Filled from outside this class. The guards below compare the item's position with Count,
        /// so they treat the keys as the contiguous positions 0 to Count-1.
        /// </summary>
        internal Dictionary<int, ImageControl2> DictPanel;//key：序号，value：imageItem
        /// <summary>
        /// Set by the first cleanup so that later calls, including the finalizer's, return early.
        /// </summary>
        private bool _mdispose;

        public void Dispose()
        {
            // Runs the shared cleanup, then suppresses finalization so the finalizer does not
            // repeat it.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [Browsable(false)]
        public bool IsRegister
        {
            // True only when ValueChanged has at least one handler attached.
            get { return (ValueChanged != null && ValueChanged.GetInvocationList().Length != 0); }
        }

        ~DataMultiImageItem()
        {
            // The finalizer runs the same cleanup path as Dispose().
            Dispose(false);
        }

        /// <summary>
        /// Shared by Dispose and the finalizer. The flag parameter is not read, so both paths do
        /// identical work: mark the instance as disposed, then pass it to
        /// ReleaseHelper.RemoveEvents.
        /// </summary>
        void Dispose(bool dispose)
        {
            if (_mdispose)
                return;
            _mdispose = true;
            ReleaseHelper.RemoveEvents(this);
        }

        /// <summary>
        /// NonSerialized on the backing field keeps subscriber delegates out of any serialized copy
        /// of the item; the same applies to the events below.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        [field: NonSerialized]
        public event PropertyChangingEventHandler PropertyChanging;
        [field: NonSerialized]
        public event EventHandler BindingDataContextChanged;
        [field: NonSerialized]
        public event EventHandler<ColumnArg> ValueChanged;

        /// <summary>
        /// Event payload carrying a single value, set once in the constructor and read-only
        /// afterwards.
        /// </summary>
        public class ColumnArg : EventArgs
        {
            public ColumnArg(object value)
            {
                Value = value;
            }

            public object Value { get; private set; }
        }

        private static readonly char[] InvalidChar = { '^', '(', ')', '.', '/', '[', ']', '{', '}' };
        /// <summary>
        /// 绑定路径
        /// </summary>
        public override string ToString()
        {
            // Can return null, for example right after ValueType changes and clears the path.
            return _bindpath;
        }

        /// <summary>
        /// Read-only mirror of ImageName, hidden from the property grid.
        /// </summary>
        [Browsable(false)]
        public string Name => ImageName;

        public string ImageName
        {
            get { return _imageName; }
            // Invalid input is dropped rather than thrown, and in every rejected case the old name
            // stays. Empty names are ignored silently, too-long or badly formed names show a
            // message box, and an unchanged or already-used name is ignored silently.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                // Example: a 29-character name exceeds MaxLen (28) and is rejected with an error
                // box, while exactly 28 characters pass this check.
                if (value.Length > MaxLen)
                {
                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_OutOfRang", MessageIcons.Error, true);
                    return;
                }
                // NamePattern allows only CJK ideographs from U+4E00 to U+9FA5, underscore, ASCII
                // letters and digits, at least one character. "Cam_1" passes; "Cam.1" or "Cam 1"
                // fails with a warning.
                if (!Regex.IsMatch(value, NamePattern))
                {
                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_IlgChar", MessageIcons.Warning, true);
                    return;
                }
                if (_imageName == value)
                {
                    return;
                }
                // Uniqueness is checked only among siblings in Parent, using case-sensitive
                // comparison, so "cam" and "Cam" can coexist. A duplicate is dropped with no
                // message.
                if (Parent != null && Parent.Any((p) => p.ImageName == value))
                {
                    return;
                }
                // An empty property name in the event arguments signals that any property may have
                // changed, so bound views refresh every value.
                PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(""));
                _imageName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(""));
            }
        }

        private const int MaxLen = 28;

        [DisplayName("数据类型")]
        [Editor(typeof(ValueTypeEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(BindPathConvert))]
        [Browsable(false)]
        public string ValueType
        {
            get { return _valueType; }

            set
            {
                // Only a real change proceeds. When the stored type is null, any value, even null,
                // goes through.
                if (_valueType != null && _valueType == value)
                {
                    return;
                }

                // The path is cleared before the type changes, so an old path never sits alongside
                // a new type. This assignment raises its own changing and changed events ahead of
                // the type's.
                BindingPath = null;
                PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(""));
                _valueType = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(""));
            }
        }

        private string _bindpath;

        [DisplayName("绑定路径")]
        public string BindingPath
        {
            get { return _bindpath; }

            set
            {
                // There is no equality check here, so assigning the same path still raises both
                // events.
                PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(""));
                _bindpath = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(""));
            }
        }

        private const string NamePattern = @"^[\u4e00-\u9fa5_a-zA-Z0-9]+$";

        private bool _ShowCross;
        public bool ShowCross
        {
            get
            {
                return _ShowCross;
            }
            set
            {
                // Only PropertyChanged is raised for this property and the two offsets below,
                // never PropertyChanging.
                if (_ShowCross == value)
                {
                    return;
                }
                _ShowCross = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(""));
            }
        }

        private double _CrossThickness = 1;
        [TypeConverter(typeof(CrossWidthConverter))]
        public double CrossThickness
        {
            get
            {
                return _CrossThickness;
            }
            set
            {
                // The comparison uses the raw value before clamping.
                if (_CrossThickness == value)
                {
                    return;
                }
                // Values are held between 0.6 and 999: assigning 1500 stores 999, and assigning
                // 0.2 stores 0.6.
                if (value > MaxThickness)
                {
                    value = MaxThickness;
                }
                if (value < MinThickness)
                {
                    value = MinThickness;
                }
                _CrossThickness = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(""));
            }
        }

        private const double MinThickness = 0.6;
        private const int MaxThickness = 999;

        private double _HorizontalOffset;
        public double HorizontalOffset
        {
            get
            {
                return _HorizontalOffset;
            }
            set
            {
                if (_HorizontalOffset == value)
                {
                    return;
                }
                _HorizontalOffset = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(""));
            }
        }

        private double _VerticalOffset;
        public double VerticalOffset
        {
            get
            {
                return _VerticalOffset;
            }
            set
            {
                if (_VerticalOffset == value)
                {
                    return;
                }
                _VerticalOffset = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(""));
            }
        }

        #region ICustomTypeDescriptor

        public AttributeCollection GetAttributes()
        {
            // These descriptor members forward to TypeDescriptor with this object's runtime type,
            // so they report type-level metadata rather than anything specific to this instance.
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
            // The attribute filter is not used; both GetProperties overloads return the same
            // cached collection.
            return OnGetProperties();
        }

        /// <summary>
        /// Subclasses can override this to supply their own property list.
        /// </summary>
        protected virtual PropertyDescriptorCollection OnGetProperties()
        {

            // The first call builds the list through PropertyFilter.Properties and stores it.
            // Later calls from any instance reuse that stored list.
            return _properties ?? (_properties = PropertyFilter.Properties(GetType()));
        }

        /// <summary>
        /// Static, so a single collection is shared by every DataMultiImageItem instance.
        /// </summary>
        private static PropertyDescriptorCollection _properties;

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return OnGetProperties();
        }

        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            // Every descriptor reports this item as its owner, so property-grid edits land on this
            // instance.
            return this;
        }
        #endregion

        private string _ImageSourceInfo;

        public string ImageSourceInfo
        {
            get { return _ImageSourceInfo; }
            set
            {
                // After storing and notifying, the new path is copied into the matching panel as
                // both its BindingPath and its ImageSourceInfo. If the item is no longer in
                // Parent, or no panel exists for its position, only the item changes.
                if (_ImageSourceInfo == value)
                {
                    return;
                }
                _ImageSourceInfo = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ImageSourceInfo"));
                // Without a Parent the item targets the first panel, key 0.
                int index = 0;
                if (Parent != null)
                {
                    index = Parent.IndexOf(this);
                    if (index == -1)
                    {
                        return;
                    }
                }
                // Example: an item at position 2 with only two panels (keys 0 and 1) stops here,
                // so nothing reaches a panel.
                if (DictPanel == null || DictPanel.Count <= index)
                {
                    return;
                }
                var panel = DictPanel[index];
                panel.BindingPath = ImageSourceInfo;
                panel.ImageSourceInfo = _ImageSourceInfo;
            }
        }

        private string _ShapeObjectPath;
        public string ShapeObjectPath
        {
            get
            {
                return _ShapeObjectPath;
            }
            set
            {
                if (_ShapeObjectPath == value)
                {
                    return;
                }
                // Uses the same lookup as ImageSourceInfo, but only the panel's ShapeObjectPath is
                // updated.
                _ShapeObjectPath = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShapeObjectPath"));
                int index = 0;
                if (Parent != null)
                {
                    index = Parent.IndexOf(this);
                    if (index == -1)
                    {
                        return;
                    }
                }
                if (DictPanel == null || DictPanel.Count <= index)
                {
                    return;
                }
                var panel = DictPanel[index];
                panel.ShapeObjectPath = _ShapeObjectPath;
            }
        }

        private string layerOverlayInfo1;
        public string LayerOverlayInfo1
        {
            get
            {
                return layerOverlayInfo1;
            }
            set
            {
                if (layerOverlayInfo1 == value)
                {
                    return;
                }
                layerOverlayInfo1 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LayerOverlayInfo1"));
                // Pushes the value to the panel's first overlay slot, using the same position
                // lookup as ImageSourceInfo.
                int index = 0;
                if (Parent != null)
                {
                    index = Parent.IndexOf(this);
                    if (index == -1)
                    {
                        return;
                    }
                }
                if (DictPanel == null || DictPanel.Count <= index)
                {
                    return;
                }
                var panel = DictPanel[index];
                panel.LayerOverlayInfo1 = layerOverlayInfo1;
            }
        }

        private string layerOverlayInfo2;
        public string LayerOverlayInfo2
        {
            get
            {
                return layerOverlayInfo2;
            }
            set
            {
                if (layerOverlayInfo2 == value)
                {
                    return;
                }
                layerOverlayInfo2 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LayerOverlayInfo2"));
                // Same lookup, writing the panel's second overlay slot.
                int index = 0;
                if (Parent != null)
                {
                    index = Parent.IndexOf(this);
                    if (index == -1)
                    {
                        return;
                    }
                }
                if (DictPanel == null || DictPanel.Count <= index)
                {
                    return;
                }
                var panel = DictPanel[index];
                panel.LayerOverlayInfo2 = layerOverlayInfo2;
            }
        }

        private string layerOverlayInfo3;
        public string LayerOverlayInfo3
        {
            get
            {
                return layerOverlayInfo3;
            }
            set
            {
                if (layerOverlayInfo3 == value)
                {
                    return;
                }
                layerOverlayInfo3 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LayerOverlayInfo3"));
                // Same lookup, writing the panel's third overlay slot.
                int index = 0;
                if (Parent != null)
                {
                    index = Parent.IndexOf(this);
                    if (index == -1)
                    {
                        return;
                    }
                }
                if (DictPanel == null || DictPanel.Count <= index)
                {
                    return;
                }
                var panel = DictPanel[index];
                panel.LayerOverlayInfo3 = layerOverlayInfo3;
            }
        }

        private DelegateCommand _ImageBindingPathCommand;
        public ICommand ImageBindingPathCommand
        {
            get
            {
                // Each command property builds its DelegateCommand on first read and then returns
                // that instance on every later read.
                if (_ImageBindingPathCommand == null)
                {
                    _ImageBindingPathCommand = new DelegateCommand(ImageBindingPathCmdExecute);
                }
                return _ImageBindingPathCommand;
            }
        }

        private void ImageBindingPathCmdExecute()
        {
            // The picker is filtered by the current ValueType.
            BindingPathCollectionTreeView view = new BindingPathCollectionTreeView(ValueType, true, false, false, false, false);
            var result = view.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit false counts as cancel, so
            // a null result is handled like acceptance.
            if (result != false)
            {
                // With no selected item this writes null, which also clears the image path on the
                // panel.
                ImageSourceInfo = view.SelectedItem?.BindingPathString;
                string objectName = string.Empty;
                // The object name is the text before the first dot; for "Flow1.Tool.Out.Image" it
                // is "Flow1". A path without a dot yields no name, and nothing below is cleared.
                int num = ImageSourceInfo?.IndexOf('.') ?? -1;
                if (num > -1)
                {
                    objectName = ImageSourceInfo.Substring(0, num);
                }
                if (!string.IsNullOrWhiteSpace(objectName))
                {
                    // Shape and overlay paths that do not begin with the new object name are
                    // cleared, each through its own setter, so the panel is cleared as well.
                    if (!string.IsNullOrWhiteSpace(ShapeObjectPath) && !ShapeObjectPath.StartsWith(objectName))
                    {
                        ShapeObjectPath = null;
                    }
                    if (!string.IsNullOrWhiteSpace(LayerOverlayInfo1) && !LayerOverlayInfo1.StartsWith(objectName))
                    {
                        LayerOverlayInfo1 = null;
                    }
                    if (!string.IsNullOrWhiteSpace(LayerOverlayInfo2) && !LayerOverlayInfo2.StartsWith(objectName))
                    {
                        LayerOverlayInfo2 = null;
                    }
                    if (!string.IsNullOrWhiteSpace(LayerOverlayInfo3) && !LayerOverlayInfo3.StartsWith(objectName))
                    {
                        LayerOverlayInfo3 = null;
                    }
                }

            }
        }

        private DelegateCommand _ImageClearPathCommand;
        public ICommand ImageClearPathCommand
        {
            get
            {
                if (_ImageClearPathCommand == null)
                {
                    _ImageClearPathCommand = new DelegateCommand(ImageClearPathCmdExecute);
                }
                return _ImageClearPathCommand;
            }
        }

        private void ImageClearPathCmdExecute()
        {
            // Dependants are cleared first (overlays 3, 2 and 1, then the shape), and the image
            // path goes last. Each setter also clears the matching value on the panel.
            LayerOverlayInfo3ClearPathCmdExecute();
            LayerOverlayInfo2ClearPathCmdExecute();
            LayerOverlayInfo1ClearPathCmdExecute();
            ShapeClearPathCmdExecute();
            if (!string.IsNullOrEmpty(ImageSourceInfo))
            {
                ImageSourceInfo = null;
            }
        }

        private DelegateCommand _ShapeBindingPathCommand;
        public ICommand ShapeBindingPathCommand
        {
            get
            {
                if (_ShapeBindingPathCommand == null)
                {
                    _ShapeBindingPathCommand = new DelegateCommand(ShapeBindingPathCmdExecute);
                }
                return _ShapeBindingPathCommand;
            }
        }

        private void ShapeBindingPathCmdExecute()
        {
            int index = 0;
            if (Parent != null)
            {
                index = Parent.IndexOf(this);
                if (index == -1)
                {
                    return;
                }
            }
            // Without a panel for this position the shapes dialog is never opened.
            if (DictPanel == null || DictPanel.Count <= index)
            {
                return;
            }
            var panel = DictPanel[index];
            if (panel == null)
            {
                return;
            }
            // If the panel has no image yet but the item does, the item's path is pushed first so
            // the shapes dialog works against the current image.
            if (string.IsNullOrWhiteSpace(panel?.ImageSourceInfo) && !string.IsNullOrWhiteSpace(ImageSourceInfo))
            {
                panel.BindingPath = ImageSourceInfo;
                panel.ImageSourceInfo = ImageSourceInfo;
            }
            ShapesConfig shapesConfig = new ShapesConfig();
            // Both bindings resolve against the panel set as DataContext below, using its
            // ShapesConfigCommand and ShapeSourceList properties.
            shapesConfig.SetBinding(ShapesConfig.ConfigCommandProperty, "ShapesConfigCommand");
            shapesConfig.SetBinding(ShapesConfig.ItemsSourceProperty, "ShapeSourceList");
            shapesConfig.DataContext = panel;
            // The dialog result is ignored. The panel's shape path is always read back, and the
            // setter then pushes that same value to the panel again.
            shapesConfig.ShowDialog();
            ShapeObjectPath = panel?.ShapeObjectPath;
        }

        private void ShapeClearPathCmdExecute()
        {
            // Assigns null only when a non-blank path exists, so a blank path raises no events.
            if (!string.IsNullOrWhiteSpace(ShapeObjectPath))
            {
                ShapeObjectPath = null;
            }
        }

        private DelegateCommand _LayerOverlayInfo1BindingPathCommand;
        public ICommand LayerOverlayInfo1BindingPathCommand
        {
            get
            {
                if (_LayerOverlayInfo1BindingPathCommand == null)
                {
                    _LayerOverlayInfo1BindingPathCommand = new DelegateCommand(LayerOverlayInfo1BindingPathCmdExecute);
                }
                return _LayerOverlayInfo1BindingPathCommand;
            }
        }

        private void LayerOverlayInfo1BindingPathCmdExecute()
        {
            // There are three gates. The panel must already have an image path, and the picked
            // path must be non-empty and must not match a Uid in the panel's checkImageList. It
            // must also come from the same flow as the image. Any failure leaves LayerOverlayInfo1
            // unchanged.
            if (!CheckBindingPath())
            {
                return;
            }
            BindingPathCollectionTreeView view = new BindingPathCollectionTreeView(ValueType, true, false, false, false, false);
            var result = view.ShowDialog();
            if (result != false)
            {
                string bindingPath = view.SelectedItem?.BindingPathString;
                // The name check runs first; when it fails, the flow check is skipped and only one
                // message is shown.
                if (CheckNameRepeat(bindingPath) && CheckDataUnderTheSameFlow(bindingPath))
                {
                    LayerOverlayInfo1 = bindingPath;
                }
            }
        }

        private DelegateCommand _LayerOverlayInfo2BindingPathCommand;
        public ICommand LayerOverlayInfo2BindingPathCommand
        {
            get
            {
                if (_LayerOverlayInfo2BindingPathCommand == null)
                {
                    _LayerOverlayInfo2BindingPathCommand = new DelegateCommand(LayerOverlayInfo2BindingPathCmdExecute);
                }
                return _LayerOverlayInfo2BindingPathCommand;
            }
        }

        private void LayerOverlayInfo2BindingPathCmdExecute()
        {
            // Same gates and picker as the first overlay, with the result written to
            // LayerOverlayInfo2.
            if (!CheckBindingPath())
            {
                return;
            }
            BindingPathCollectionTreeView view = new BindingPathCollectionTreeView(ValueType, true, false, false, false, false);
            var result = view.ShowDialog();
            if (result != false)
            {
                string bindingPath = view.SelectedItem?.BindingPathString;
                if (CheckNameRepeat(bindingPath) && CheckDataUnderTheSameFlow(bindingPath))
                {
                    LayerOverlayInfo2 = bindingPath;
                }
            }
        }

        private DelegateCommand _LayerOverlayInfo3BindingPathCommand;
        public ICommand LayerOverlayInfo3BindingPathCommand
        {
            get
            {
                if (_LayerOverlayInfo3BindingPathCommand == null)
                {
                    _LayerOverlayInfo3BindingPathCommand = new DelegateCommand(LayerOverlayInfo3BindingPathCmdExecute);
                }
                return _LayerOverlayInfo3BindingPathCommand;
            }
        }

        private void LayerOverlayInfo3BindingPathCmdExecute()
        {
            // Same gates and picker as the first overlay, with the result written to
            // LayerOverlayInfo3.
            if (!CheckBindingPath())
            {
                return;
            }
            BindingPathCollectionTreeView view = new BindingPathCollectionTreeView(ValueType, true, false, false, false, false);
            var result = view.ShowDialog();
            if (result != false)
            {
                string bindingPath = view.SelectedItem?.BindingPathString;
                if (CheckNameRepeat(bindingPath) && CheckDataUnderTheSameFlow(bindingPath))
                {
                    LayerOverlayInfo3 = bindingPath;
                }
            }
        }

        /// <summary>
        /// 检查是否选择了图像绑定数据
        /// </summary>
        /// <returns></returns>
        private bool CheckBindingPath()
        {
            // Returns false without a message when the item's panel cannot be found. An error is
            // shown only when the panel exists but has no BindingPath.
            bool result = true;
            int index = 0;
            if (Parent != null)
            {
                index = Parent.IndexOf(this);
                if (index == -1)
                {
                    return false;
                }
            }
            if (DictPanel == null || DictPanel.Count <= index)
            {
                return false;
            }
            // The panel's BindingPath decides here, not the item's ImageSourceInfo; the two match
            // once ImageSourceInfo has been pushed to the panel.
            if (string.IsNullOrWhiteSpace(DictPanel[index].BindingPath))
            {
                DorderixMessageBox.Show("Lang_InfoTips", "Lang_CheckImageEmptyTip", MessageIcons.Error, true);
                return false;
            }
            return result;
        }

        /// <summary>
        /// 检查是否有重复的数据源名称
        /// </summary>
        /// <param name="inputName">输入的名称</param>
        /// <returns></returns>
        private bool CheckNameRepeat(string inputName)
        {
            // Empty input, such as a picker closed without a selection, returns false with no
            // message, so the caller silently keeps the old value.
            if (string.IsNullOrWhiteSpace(inputName))
            {
                return false;
            }
            bool result = true;
            int index = 0;
            if (Parent != null)
            {
                index = Parent.IndexOf(this);
                if (index == -1)
                {
                    return false;
                }
            }
            if (DictPanel == null || DictPanel.Count <= index)
            {
                return false;
            }
            // Matching is exact against each Uid of the panel's checkImageList, and a match
            // rejects the path with a message.
            if (DictPanel[index].checkImageList.Any(a => a.Uid == inputName))
            {
                DorderixMessageBox.Show("Lang_InfoTips", "Lang_NameRepeat", MessageIcons.Error, true);
                return false;
            }
            return result;
        }

        /// <summary>
        /// 检查是否是同一个流程的数据
        /// </summary>
        /// <param name="inputName"></param>
        /// <returns></returns>
        private bool CheckDataUnderTheSameFlow(string inputName)
        {
            if (string.IsNullOrWhiteSpace(inputName))
            {
                return false;
            }
            bool result = true;
            int index = 0;
            if (Parent != null)
            {
                index = Parent.IndexOf(this);
                if (index == -1)
                {
                    return false;
                }
            }
            if (DictPanel == null || DictPanel.Count <= index)
            {
                return false;
            }
            // Both paths are split on dots, and the check applies only when each has exactly four
            // segments. Example: "F1.a.b.c" against image path "F2.x.y.z" differs in the first
            // segment and is rejected, while "F1.a.b" has three segments and passes unchecked.
            var checkImagePaths = DictPanel[index].BindingPath?.Split('.');
            var currentNodePaths = inputName?.Split('.');
            if (checkImagePaths != null && checkImagePaths.Count() == 4 &&
                currentNodePaths != null && currentNodePaths.Count() == 4 && checkImagePaths[0] != currentNodePaths[0])
            {
                DorderixMessageBox.Show("Lang_InfoTips", "Lang_DataUnderTheSameFlow", MessageIcons.Error, true);
                return false;
            }
            return result;
        }

        private DelegateCommand _LayerOverlayInfo1ClearPathCommand;
        public ICommand LayerOverlayInfo1ClearPathCommand
        {
            get
            {
                if (_LayerOverlayInfo1ClearPathCommand == null)
                {
                    _LayerOverlayInfo1ClearPathCommand = new DelegateCommand(LayerOverlayInfo1ClearPathCmdExecute);
                }
                return _LayerOverlayInfo1ClearPathCommand;
            }
        }

        private void LayerOverlayInfo1ClearPathCmdExecute()
        {
            // Assigns null only when the overlay has a value, so an empty overlay raises no
            // events; the setter also clears the panel's first overlay slot.
            if (!string.IsNullOrEmpty(LayerOverlayInfo1))
            {
                LayerOverlayInfo1 = null;
            }
        }
        private DelegateCommand _LayerOverlayInfo2ClearPathCommand;
        public ICommand LayerOverlayInfo2ClearPathCommand
        {
            get
            {
                if (_LayerOverlayInfo2ClearPathCommand == null)
                {
                    _LayerOverlayInfo2ClearPathCommand = new DelegateCommand(LayerOverlayInfo2ClearPathCmdExecute);
                }
                return _LayerOverlayInfo2ClearPathCommand;
            }
        }

        private void LayerOverlayInfo2ClearPathCmdExecute()
        {
            // Same guard for the second overlay.
            if (!string.IsNullOrEmpty(LayerOverlayInfo2))
            {
                LayerOverlayInfo2 = null;
            }
        }
        private DelegateCommand _LayerOverlayInfo3ClearPathCommand;
        public ICommand LayerOverlayInfo3ClearPathCommand
        {
            get
            {
                if (_LayerOverlayInfo3ClearPathCommand == null)
                {
                    _LayerOverlayInfo3ClearPathCommand = new DelegateCommand(LayerOverlayInfo3ClearPathCmdExecute);
                }
                return _LayerOverlayInfo3ClearPathCommand;
            }
        }

        private void LayerOverlayInfo3ClearPathCmdExecute()
        {
            // Same guard for the third overlay.
            if (!string.IsNullOrEmpty(LayerOverlayInfo3))
            {
                LayerOverlayInfo3 = null;
            }
        }
    }
}
