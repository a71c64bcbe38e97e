/*
 * Renders a WPF DataGrid as a rolling table. Column 0 shows each row's index, and each further
 * column shows the latest values pushed for one configured DataColumnItem, with the newest value
 * in row 0 and older values shifting down. Column definitions come from ColumnsData, which is
 * base64-encoded XML for the Columns collection. Init deserializes it, BuildItems reconciles the
 * column count and hooks each item's ValueChanged, and UpdateTable rebuilds the grid columns and
 * the DynamicRow list that the cells bind to by name. Values arrive from IVmIO ValueChanged
 * events, from DataColumnItem ValueChanged events, and from a read of global-variable parameters
 * once the system reports it is loaded, and all of these go through UpdateRow under _lock. In
 * design mode every column edit is re-serialized into ColumnsData and the XAML attribute.
 */
using Apps.Localization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Linq;
using System.Xml.Serialization;
using Apps.Data;
using Apps.Log;
using Frontend.Base;
using FrontendUI.WPF.Convert;
using FrontendUI.WPF.Editors;
using FrontendUI.WPF.Helper;
using FrontendUI.WPF.Utility;
using ICSharpCode.WpfDesign.XamlDom;
using VM.Controls;
using VM.Core;
using VM.PlatformSDKCS;
using VM.Utility;
using VMControls.Interface;
namespace FrontendUI.WPF.Controls
{
	/// <summary>
	/// TableControl.xaml 的交互逻辑
	/// </summary>
	public partial class TableControl : BaseControl
	{
		    /// <summary>
		    /// Bound source for the serialized column definitions. OnColumnsDataSourceChanged
		    /// copies its text into ColumnsData and re-runs initialisation.
		    /// </summary>
		    public static readonly DependencyProperty ColumnsDataSourceProperty = DependencyProperty.Register(
            "ColumnsDataSource", typeof (object), typeof (TableControl), new PropertyMetadata(default(object), OnColumnsDataSourceChanged));

        /// <summary>
        /// Bound source for the column count. Its callback writes _columenCount directly, so the
        /// ColumnCout range check and rebuild are bypassed and the value only takes effect at the
        /// next BuildItems.
        /// </summary>
        public static readonly DependencyProperty ColumnCountSourceProperty = DependencyProperty.Register(
            "ColumnCountSource", typeof (object), typeof (TableControl), new PropertyMetadata(default(object), OnColumnCountSourceChanged));

        /// <summary>
        /// Bound source for the row count. Like the column source, its callback writes _rowCount
        /// directly, without validation or a rebuild.
        /// </summary>
        public static readonly DependencyProperty RowCountSourceProperty = DependencyProperty.Register(
            "RowCountSource", typeof (object), typeof (TableControl), new PropertyMetadata(default(object),OnRowCountSourceChanged));
        /// <summary>
        /// The row objects the grid shows as its ItemsSource, where index 0 holds the newest value
        /// for each column. The collection is only replaced or changed inside lock(_lock).
        /// </summary>
        private ObservableCollection<DynamicRow> _rows;
        private object _lock = new object();
        //定义列表最大列数
        private const int MaxColumnOrRowCount = 128;

        /// <summary>
        /// Module ID that GlobalVariableModuleKey searches for and that GetGlobalVarParamUnit
        /// passes to GetParamValue.
        /// </summary>
        private const int _globalVariableModulenNode = 13000;

        /// <summary>
        /// Prefix joined with the variable name to form the parameter key. For a binding path
        /// "M.Speed" the key is "GlobalScipt-Speed".
        /// </summary>
        private const string _globalSciptKey = "GlobalScipt-";

        /// <summary>
        /// Set by Init so that repeated Init calls return at once. OnColumnsDataSourceChanged
        /// clears it to force a fresh initialisation.
        /// </summary>
        private bool _isInit = false;

        public TableControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs DeInit after the base dispose, which drops the subscriptions and disposes the
        /// columns. Afterwards Columns is null.
        /// </summary>
        public override void Dispose(Boolean disposing)
        {
            base.Dispose(disposing);
            DeInit();
        }

        private string _BindingPathTableControlSources;
        /// <summary>
        /// Plain stored string, excluded from XML serialization. TableControlSourcesEditor is
        /// attached as its property editor.
        /// </summary>
        [XmlIgnore]
        [Editor(typeof(TableControlSourcesEditor), typeof(string))]
        public string BindingPathTableControlSources
        {
            get { return _BindingPathTableControlSources; }
            set { _BindingPathTableControlSources = value; }
        }

        /// <summary>
        /// 更新需要显示的数据集合
        /// </summary>
        private void UpdateColumnsSources()
        {
            if (Columns == null)
            {
                return;
            }
            // Subscribes VmIO_OnGetAllData to the ValueChanged event of the IO named by each
            // column's BindingPath. Init calls this after BuildItems, and RemoveColumnsSources
            // undoes it.
            foreach (var item in Columns)
            {
                if (item == null)
                {
                    continue;
                }
                var newItem = item as DataColumnItem;
                if (newItem == null || string.IsNullOrWhiteSpace(newItem.BindingPath))
                {
                    continue;
                }
                // Global-variable columns are skipped here because GetGlobalVarParamUnit fills
                // them. The blank-key check is needed because Contains with an empty string is
                // true for every path.
                if (newItem.BindingPath.Contains(GlobalVariableModuleKey) && !string.IsNullOrWhiteSpace(GlobalVariableModuleKey))
                {
                    continue;
                }
                // Resolves the path through the solution indexer. Paths that don't yield an IVmIO
                // with an Owner are skipped.
                var vmIo = VmSolution.Instance?[newItem.BindingPath] as IVmIO;
                if (vmIo == null || vmIo.Owner == null)
                {
                    continue;
                }
                // Counts this subscription on the owner. The handler is removed before it is
                // added, so calling this again leaves one handler per IO.
                vmIo.Owner.SubscribeCount++;
                WeakEventManager<IVmIO, EventArgs>.RemoveHandler(vmIo, "ValueChanged", VmIO_OnGetAllData);
                WeakEventManager<IVmIO, EventArgs>.AddHandler(vmIo, "ValueChanged", VmIO_OnGetAllData);
            }
        }

        private string _ColumnsData;

        /// <summary>
        /// Upper length limit for RowTitleName.
        /// </summary>
        private const int MaxLen = 28;
        /// <summary>
        /// Allowed RowTitleName characters are CJK unified ideographs, underscore, ASCII letters
        /// and digits, with at least one character required.
        /// </summary>
        private const string NamePattern = @"^[\u4e00-\u9fa5_a-zA-Z0-9]+$";
        /// <summary>
        /// Serialized column definitions as base64 text. Init decodes it, and ColumnsChanged and
        /// ColumnItemChanged rewrite it in design mode.
        /// </summary>
        public string ColumnsData
        {
            get { return this._ColumnsData; }
            set
            {
                if (this._ColumnsData == value)
                    return;
                this._ColumnsData = value;
                // Init returns at once when _isInit is already set. After the first initialisation
                // this setter only stores the text, unless _isInit has been cleared as
                // OnColumnsDataSourceChanged does.
                Init(true);
            }
        }

        private void RemoveColumnsSources()
        {
            if (Columns == null)
            {
                return;
            }
            // Mirrors UpdateColumnsSources with the same skips, so it touches the same IOs. The
            // owner's count is decremented but never below zero.
            foreach (var item in Columns)
            {
                if (item == null)
                {
                    continue;
                }
                var newItem = item as DataColumnItem;
                if (newItem == null || string.IsNullOrWhiteSpace(newItem.BindingPath))
                {
                    continue;
                }
                if (newItem.BindingPath.Contains(GlobalVariableModuleKey) && !string.IsNullOrWhiteSpace(GlobalVariableModuleKey))
                {
                    continue;
                }
                var vmIo = VmSolution.Instance?[newItem.BindingPath] as IVmIO;
                if (vmIo == null || vmIo.Owner == null)
                {
                    continue;
                }
                if(vmIo.Owner.SubscribeCount > 0)
                {
                    vmIo.Owner.SubscribeCount--;
                }
                WeakEventManager<IVmIO, EventArgs>.RemoveHandler(vmIo, "ValueChanged", VmIO_OnGetAllData);
            }
        }

        /// <summary>
        /// 属性变化关联
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VmIO_OnGetAllData(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            // Only a VmIO sender with a non-blank FullName is handled.
            var vmIo = sender as VmIO;
            if (vmIo == null || string.IsNullOrWhiteSpace(vmIo.FullName))
            {
                return;
            }
            if (Columns == null)
            {
                return;
            }
            // Matches columns whose BindingPath equals the IO's full name, either as given or with
            // parentheses removed, so a name "A.(B)" matches the path "A.B". The query is
            // deferred, so it is re-evaluated against Columns each time it is enumerated,
            // including inside the dispatched action.
            var needShowItems =
                Columns.Where(
                    w =>w.BindingPath == vmIo.FullName || w.BindingPath == vmIo.FullName.Replace("(", "").Replace(")", ""));
            if (needShowItems == null || needShowItems.Count() == 0)
            {
                return;
            }
            // Only ValueEventArgs with a non-null value and a non-blank type string go on.
            var realEventArgs = e as ValueEventArgs;
            if (realEventArgs == null)
            {
                return;
            }
            if (realEventArgs == null || realEventArgs.Value == null ||
                string.IsNullOrWhiteSpace(realEventArgs.ValueType))
            {
                return;
            }
            // The work runs later on the UI thread through BeginInvoke, because UpdateRow changes
            // rows that are bound to the grid.
            Action action = () =>
            {
                var value = realEventArgs.Value;
                var valueType = realEventArgs.ValueType;

                if (value == null || valueType == null)
                {
                    return;
                }
                // String values arrive as an array of SDK string structs and each element is
                // pushed in turn, so [p, q] leaves q in row 0 and p in row 1. A value of any other
                // shape under "string" does nothing.
                if (valueType == "string")
                {
                    var stringdata = value as QualavexSdkDefine.QUALAVEX_MODULE_STRING_VALUE_EX[];
                    if (stringdata != null)
                    {
                        foreach (var item in stringdata)
                        {
                            var str = item.strValue.ToString();

                            foreach (var columnItem in needShowItems)
                            {
                                UpdateRow(columnItem.ColumnName, str);
                            }
                        }
                        return;
                    }
                }
                else if (valueType == "int" || valueType == "float")
                {
                    // Numeric values arrive as an array. Each non-null element is pushed into
                    // every matching column.
                    var array = value as System.Array;
                    foreach (var item in array)
                    {
                        if (item == null)
                        {
                            continue;
                        }
                        foreach (var columnItem in needShowItems)
                        {
                            var sv = item.ToString();
                            if (item is float)
                            {
                                var fv = (float)item;
                                // Floats are formatted with the column's FormatToStringKey when a
                                // decimal place count is set (0 or more). Ints and unformatted
                                // floats use ToString.
                                if (columnItem.TheNumberOfDecimalPlaces >= 0)
                                {
                                    sv = fv.ToString(columnItem.FormatToStringKey);
                                }
                            }
                            UpdateRow(columnItem.ColumnName, sv);
                        }
                    }
                    return;
                }
            };
            Dispatcher.BeginInvoke(action);
        }

        protected override void PreInit()
        {
            base.PreInit();
            // Replaces the inherited _propertyFilters with this list of property names.
            _propertyFilters = new[]{"Margin","Size","Background", "BorderBrush", "ColumnCout", "RowCount", "BindingPathTableControlSources",
                "Font","Foreground","FitSize","RowTitleName"};
        }


        /// <summary>
        /// 点击变更列集合后重新生成或列名发生变化时重新生成
        /// </summary>
        /// <param name="isColumenCountChanged"></param>
        /// <param name="isColumnsDataChanged"></param>
        private void BuildItems(bool isColumenCountChanged = false, bool isColumnsDataChanged = false)
        {
            // Makes sure Columns exists, starts a new row collection, reconciles the column count,
            // hooks each column's ValueChanged, and then rebuilds the grid through UpdateTable.
            // Any exception is logged, not thrown.
            try
            {
                if (Columns == null)
                {
                    Columns = new ExpandableCollection<DataColumnItem>();
                }
                lock (_lock)
                {
                    // A fresh collection is created under the lock. UpdateTable fills it and sets
                    // it as the ItemsSource.
                    _rows = new ObservableCollection<DynamicRow>();
                }
                //如果需要重建数据，需要判断列数大小来进行操作
                if (isColumenCountChanged || (this._columenCount == 2 && Columns.Count == 0))
                {
                    //如果不是由于数据导入导致列数发生变化
                    if (!isColumnsDataChanged)
                    {
                        //如果集合列数比小于最新设置列数,增加列
                        while (this._columenCount > this.Columns.Count)
                        {
                            // Adds columns named with the localized prefix plus their position, so
                            // going from 2 to 4 columns adds names ending in 3 and 4. This runs
                            // when ColumnCout changed, or when the default count of 2 meets an
                            // empty collection, but not when the columns came from ColumnsData.
                            this.Columns.Add(new DataColumnItem() { ColumnName = string.Format("{0}{1}", AppLocalizationService.GetLang("列名"), this.Columns.Count + 1) });
                        }
                        //如果集合列数比大于最新设置列数,移除列
                        while (this._columenCount < this.Columns.Count)
                        {
                            // Removes surplus columns from the end and disposes each removed item.
                            var item = this.Columns[this.Columns.Count - 1];
                            this.Columns.RemoveAt(this.Columns.Count - 1);
                            item.Dispose();
                        }
                    }
                }
                foreach (var columnItem in Columns)
                {
                    if (columnItem != null)
                    {
                        // Each item points at the owning collection. Its ValueChanged is hooked
                        // unless the item reports IsRegister.
                        columnItem.Parent = _columns;
                        if (!columnItem.IsRegister)
                        {
                            WeakEventManager<DataColumnItem, DataColumnItem.ColumnArg>.AddHandler(columnItem, "ValueChanged", this.ColumnValueChanged);
                        }
                    }
                }
                //重构列表
                UpdateTable();
            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
            }
        }

        /// <summary>
        /// 更新一行数据
        /// </summary>
        /// <param name="clname"></param>
        /// <param name="value"></param>
        private void UpdateRow(string clname, object value)
        {
            // Pushes a value onto the top of one column: row 0 gets the new value and each lower
            // row takes the old value of the row above. The old values are read into ts before
            // anything is written, so with RowCount 3 and column values [a, b, c], pushing x gives
            // [x, a, b]. The oldest value falls off.
            lock (_lock)
            {
                if (_rows == null || _rows.Count == 0)
                {
                    return;
                }
                var firstDynamicRow = _rows[0];
                var ts = _rows.Select(p => p.GetPropertyValue(clname)).ToList();
                firstDynamicRow.SetPropertyValue(clname, value);
                //需要刷新的列数
                for (int i = 0; i < RowCount - 1; i++)
                {
                    _rows[i + 1].SetPropertyValue(clname, ts[i]);
                }
            }
        }

        /// <summary>
        /// Backing field of Columns. UpdateTable, AutoSizeColumn and ColumnsChanged read it
        /// directly.
        /// </summary>
        private ExpandableCollection<DataColumnItem> _columns = new ExpandableCollection<DataColumnItem>();

        /// <summary>
        /// 根据自定义集合和行列数更新表格
        /// </summary>
        private void UpdateTable()
        {
            // Rebuilds the grid columns and rows from _columns and RowCount while holding _lock.
            // This discards every displayed value.
            try
            {
                lock (_lock)
                {
                    //为列表格重新赋值
                    this.DataGrid.Columns.Clear();
                    // Column 0 shows the row index and is bound to the row property named by the
                    // row title.
                    this.DataGrid.Columns.Add(new DataGridTextColumn()
                    {
                        Header = _rowTitleName,
                        Binding = new Binding(_rowTitleName),
                    });
                    if (_columns == null)
                    {
                        return;
                    }

                    for (int i = 0; i < _columns.Count; i++)
                    {
                        var dataColumnItem = _columns[i];
                        // Each data column is a TextBlock template whose Text and Foreground both
                        // bind to the row property named after the column, and TableColorConverter
                        // receives the DataColumnItem as its parameter. Because the column name is
                        // the property key, two columns with the same name share one value.
                        var dataGridTemplateColumn = new DataGridTemplateColumn();
                        dataGridTemplateColumn.Header = dataColumnItem.ColumnName;
                        var forgroundBinding = new Binding()
                        {
                            Path = new PropertyPath(dataColumnItem.ColumnName),
                            Mode = BindingMode.OneWay,
                            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                            Converter = new TableColorConverter(),
                            ConverterParameter = dataColumnItem
                        };
                        var dataTemplate = new DataTemplate();
                        var faw = new FrameworkElementFactory(typeof(TextBlock));
                        faw.SetBinding(TextBlock.ForegroundProperty, forgroundBinding);
                        var binding = new Binding()
                        {
                            Path = new PropertyPath(dataColumnItem.ColumnName),
                            Mode = BindingMode.OneWay
                        };
                        faw.SetBinding(TextBlock.TextProperty, binding);
                        dataTemplate.VisualTree = faw;
                        dataGridTemplateColumn.CellTemplate = dataTemplate;
                        this.DataGrid.Columns.Add(dataGridTemplateColumn);
                    }
                    //清空行集合数据
                    this._rows.Clear();

                    //给行集合赋值
                    for (int i = 0; i < this.RowCount; i++)
                    {
                        // Each row starts with its 0-based index under the row title and an empty
                        // string for every column, so each binding resolves from the start.
                        var dynamicRow = new DynamicRow();
                        dynamicRow.SetPropertyValue(_rowTitleName, i);
                        for (int j = 0; j < _columns.Count; j++)
                        {
                            dynamicRow.SetPropertyValue(_columns[j].ColumnName, string.Empty);
                        }
                        this._rows.Add(dynamicRow);
                    }
                    // The grid displays the same collection that UpdateRow later changes in place.
                    this.DataGrid.ItemsSource = _rows;
                    AutoSizeColumn();
                }
            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
            }
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            // A non-empty ColumnsData has already triggered Init through its setter, so loading
            // only initialises an empty table.
            if (string.IsNullOrEmpty(ColumnsData))
            {
                Init(false);
            }
        }

        /// <summary>
        /// Runs once per _isInit cycle: it loads Columns from ColumnsData, hooks the collection
        /// events, builds the table, subscribes the data sources and listens for work-status
        /// changes.
        /// </summary>
        private void Init(bool isReset = false)
        {
            if (_isInit)
            {
                return;
            }
            _isInit = true;
            try
            {
                if (string.IsNullOrEmpty(this.ColumnsData))
                {
                    this.Columns = new ExpandableCollection<DataColumnItem>();
                }
                else
                {
                    // The base64 text is decoded, its first character is dropped, and the rest is
                    // parsed as XML and deserialized into the column collection. Any failure falls
                    // back to an empty collection.
                    this.Columns = SerializationHelper.DeSerialization<ExpandableCollection<DataColumnItem>>(XElement.Parse(Base64Helper.Base64StringToString(this.ColumnsData).Substring(1)));
                }
            }
            catch
            {
                this.Columns = new ExpandableCollection<DataColumnItem>();
            }
            if (Columns == null)
            {
                Columns = new ExpandableCollection<DataColumnItem>();
            }
            // Removing each handler before adding it keeps exactly one when Init runs again on the
            // same collection.
            Columns.PropertyChanged -= ColumnItemChanged;
            Columns.PropertyChanged += ColumnItemChanged;

            Columns.CollectionChanged -= ColumnsChanged;
            Columns.CollectionChanged += ColumnsChanged;
            //构建列表
            if (isReset)
            {
                // With isReset the columns came from ColumnsData, so BuildItems keeps their count
                // instead of matching it to ColumnCout.
                BuildItems(false, isReset);
            }
            else
            {
                BuildItems(false);
            }

            //根据属性绑定相应的数据
            UpdateColumnsSources();

            // Removed first so that a repeated Init does not register the handler twice.
            WorkStatusChanged -= TableControl_WorkStatusChanged;
            WorkStatusChanged += TableControl_WorkStatusChanged;
        }

        protected override void OnUnLoaded()
        {
            base.OnUnLoaded();
        }

        private void DeInit()
        {
            // Reverses Init: it unsubscribes work status, the IO sources and the collection
            // events, then disposes the items.
            WorkStatusChanged -= TableControl_WorkStatusChanged;
            if(Columns == null)
            {
                return;
            }
            RemoveColumnsSources();
            Columns.PropertyChanged -= ColumnItemChanged;
            Columns.CollectionChanged -= ColumnsChanged;
            // Each item is disposed, then the collection, and Columns is set to null.
            foreach (var item in Columns)
            {
                var i = item as DataColumnItem;
                if (i != null)
                {
                    item.Dispose();
                }
            }
            Columns.Dispose();
            Columns = null;
        }

        /// <summary>
        /// 当前列值发生变化
        /// </summary>
        /// <param name="sender">发布者</param>
        /// <param name="arg">列的值，有可能是string，也有可能是其他类型如int float bool array</param>
        private void ColumnValueChanged(object sender, DataColumnItem.ColumnArg arg)
        {
            // Invoke runs synchronously on the UI thread, so the caller raising the event waits
            // until the rows are updated.
            this.Dispatcher.Invoke(() =>
            {
                var value = arg.Value;
                var sourceItem = sender as DataColumnItem;
                if (sourceItem != null)
                {
                    if (this._rows == null)
                    {
                        return;
                    }
                    // Null pushes an empty string, and an InvalidValue is pushed as the object
                    // itself. Any other value that isn't an array is ignored.
                    if (value == null)
                    {
                        UpdateRow(sourceItem.ColumnName, string.Empty);
                        return;
                    }
                    if (value is InvalidValue)
                    {
                        UpdateRow(sourceItem.ColumnName, value);
                        return;
                    }
                    var array = value as Array;
                    if (array == null)
                    {
                        return;
                    }
                    var length = array.Length;
                    //判断需要刷新的列数
                    for (var i = 0; i < length; i++)
                    {
                        // Array elements are pushed in order and nulls are skipped, so [1, 2, 3]
                        // leaves 3 in row 0, 2 in row 1 and 1 in row 2 when RowCount is at least
                        // 3.
                        var val = array.GetValue(i);
                        if (val == null)
                        {
                            continue;

                        }
                        UpdateRow(sourceItem.ColumnName, val);
                    }
                }
            });
        }


        /// <summary>
        /// 增删列事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_columns == null)
            {
                return;
            }
            // Added items get the same Parent and ValueChanged wiring that BuildItems gives them.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                var coutn = e.NewItems.Count;
                for (int i = 0; i < coutn; i++)
                {
                    var columnItem = e.NewItems[i] as DataColumnItem;
                    if (columnItem != null)
                    {
                        columnItem.Parent = _columns;
                        if (!columnItem.IsRegister)
                        {
                            WeakEventManager<DataColumnItem, DataColumnItem.ColumnArg>.AddHandler(columnItem, "ValueChanged", this.ColumnValueChanged);
                        }
                    }
                }
            }
            // Outside design mode nothing is persisted.
            if (!IsDesignMode)
            {
                return;
            }
            // Re-serializes all columns into ColumnsData and writes that text to the XAML
            // element's attribute. The ColumnsData setter calls Init(true), which returns at once
            // here because initialisation is done.
            this.ColumnsData = Base64Helper.String2Base64(SerializationHelper.ToXml(Columns, true));
            if (XamlObject != null)
                XamlObject.XmlElement.SetAttribute("ColumnsData", string.Empty, ColumnsData);
        }

        /// <summary>
        /// 集合项属性改变事件 修改列名和列宽相当于修改属性项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColumnItemChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any item property change, such as a renamed or resized column, rebuilds the whole
            // table and clears the displayed values. It then persists the columns the same way
            // ColumnsChanged does.
            UpdateTable();
            if (!IsDesignMode)
            {
                return;
            }
            this.ColumnsData = Base64Helper.String2Base64(SerializationHelper.ToXml(Columns, true));
            if (XamlObject != null)
                XamlObject.XmlElement.SetAttribute("ColumnsData", string.Empty, ColumnsData);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            AutoSizeColumn();
        }

        /// <summary>
        /// 单张表格自适应
        /// </summary>
        private void AutoSizeColumn()
        {
            try
            {
                // Splits ActualWidth equally across all grid columns, then gives each data column
                // its own ColumnWith, where i + 1 skips the row-index column. With ActualWidth 300
                // and three grid columns, each column first gets 100 and only the row-index column
                // keeps it. Errors, such as _columns and the grid columns not matching, are
                // logged.
                var columenCount = DataGrid.Columns.Count;
                if (columenCount == 0)
                {
                    return;
                }
                DataGrid.Width = ActualWidth;
                var normalTemp = ActualWidth / columenCount;
                for (int i = 0; i < DataGrid.Columns.Count; i++)
                {
                    DataGrid.Columns[i].Width = new DataGridLength(normalTemp);
                }
                if (_columns == null)
                {
                    return;
                }
                for (int i = 0; i < _columns.Count; i++)
                {
                    DataGrid.Columns[i + 1].Width = new DataGridLength(_columns[i].ColumnWith);
                }
            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
            }
        }

        private void TableControl_WorkStatusChanged(object sender, ProcessStatusArgs e)
        {
            // Only SYSTEM_LOADED_OPENED triggers a read of the global variables. Every other state
            // returns at once.
            switch (e.Workstatus)
            {
                case WORKSTATUS.SYSTEM_LOADED_OPENED:
                    break;
                default:
                    {
                        return;
                    }
            }
            GetGlobalVarParamUnit();
        }

        /// <summary>
        /// 获取全局变量值
        /// </summary>
        private void GetGlobalVarParamUnit()
        {
            try
            {
                if (Columns == null)
                {
                    return;
                }
                // Iterates a snapshot list, so changes to Columns during the loop don't affect it.
                var item = Columns.ToList();
                if (item == null)
                {
                    return;
                }
                foreach (var columnItem in item)
                {
                    if (columnItem.BindingPath == null)
                    {
                        continue;
                    }
                    // As in UpdateColumnsSources, the blank-key check stops an empty key from
                    // matching every path.
                    if(columnItem.BindingPath.Contains(GlobalVariableModuleKey) && !string.IsNullOrWhiteSpace(GlobalVariableModuleKey))
                    {
                        // The path must split into exactly two dot-separated parts, and the second
                        // part names the variable, so "M.Speed" reads parameter
                        // "GlobalScipt-Speed" from module 13000.
                        var path = columnItem.BindingPath.Split('.');
                        if(path != null && path.Length == 2)
                        {
                            var strTmp = string.Empty;
                            ServerSDKManager.serverSDKManager.mModuleManager.GetParamValue(_globalVariableModulenNode, _globalSciptKey + path[1], ref strTmp, false);
                            double fValue;
                            // Float text that parses is reformatted with the column's format, and
                            // anything else is pushed as read, into row 0 by way of UpdateRow.
                            if (columnItem.ValueType == "float" && columnItem.TheNumberOfDecimalPlaces >= 0 && double.TryParse(strTmp, out fValue))
                            {
                                strTmp = fValue.ToString(columnItem.FormatToStringKey);
                            }
                            UpdateRow(columnItem.ColumnName, strTmp);
                        }
                    }
                }
                item = null;
            }
            catch(Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
            }
        }

        /// <summary>
        /// Row title, defaulting to a localized label. It is both the first column's header and the
        /// row property key that holds the row index.
        /// </summary>
        private string _rowTitleName = AppLocalizationService.GetLang("行号");

        /// <summary>
        /// 获取或设置列集合
        /// </summary>
        public ExpandableCollection<DataColumnItem> Columns
        {
            get { return this._columns; }
            set
            {
                // Assigning the same non-null instance is ignored. Null is accepted, and DeInit
                // relies on that.
                if (this._columns != null && this._columns == value)
                    return;
                this._columns = value;
            }
        }

        /// <summary>
        /// Default row count of 2. RowCount accepts values from 1 to MaxColumnOrRowCount.
        /// </summary>
        private int _rowCount = 2;
        /// <summary>
        /// 定义表格行数
        /// </summary>
        public int RowCount
        {
            get { return this._rowCount; }
            set
            {
                // A value outside 1..128 raises a validation notice and an error box and leaves
                // the count unchanged.
                if (value <= 0)
                {
                    XamlPropertyValidationFunc.OnPropertyTransValidate(new object(),
                        new PropertyTransValidateEventArgs("RowCount"));
                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_OutOfRang", MessageIcons.Error);
                    return;
                }
                if (value > MaxColumnOrRowCount)
                {
                    XamlPropertyValidationFunc.OnPropertyTransValidate(new object(),
                        new PropertyTransValidateEventArgs("RowCount"));
                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_OutOfRang", MessageIcons.Error);
                    return;
                }
                if (this._rowCount == value)
                    return;
                this._rowCount = value;
                // BuildItems without arguments keeps the columns and rebuilds the rows to the new
                // count.
                BuildItems();
            }
        }

        /// <summary>
        /// Default column count of 2. BuildItems uses this value, together with an empty
        /// collection, to create the first two columns.
        /// </summary>
        private int _columenCount = 2;
        /// <summary>
        /// 定义表格列数
        /// </summary>
        public int ColumnCout
        {
            get { return this._columenCount; }
            set
            {
                if (value <= 0)
                {
                    XamlPropertyValidationFunc.OnPropertyTransValidate(new object(),
                        new PropertyTransValidateEventArgs("ColumnCout"));
                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_OutOfRang", MessageIcons.Error);
                    return;
                }
                if (value > MaxColumnOrRowCount)
                {
                    XamlPropertyValidationFunc.OnPropertyTransValidate(new object(),
                        new PropertyTransValidateEventArgs("ColumnCout"));
                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_OutOfRang", MessageIcons.Error);
                    return;
                }
                if (this._columenCount == value)
                    return;
                this._columenCount = value;
                // Passing true makes BuildItems add or remove columns to match the new count.
                BuildItems(true);
            }
        }
        /// <summary>
        /// 设置行标题
        /// </summary>
        public string RowTitleName
        {
            get { return this._rowTitleName; }
            set
            {
                if (this._rowTitleName == value)
                    return;
                // Empty, too long (over 28 characters) or disallowed names are rejected, and the
                // current title is kept.
                if (string.IsNullOrEmpty(value))
                {
                    XamlPropertyValidationFunc.OnPropertyTransValidate(new object(),
                        new PropertyTransValidateEventArgs("RowTitleName"));
                    DorderixMessageBox.Show("Lang_InfoTips", "Lang_PmValueEptErr", MessageIcons.Error);
                    return;
                }

                if (value.Length > MaxLen)
                {
                    XamlPropertyValidationFunc.OnPropertyTransValidate(new object(),
                        new PropertyTransValidateEventArgs("RowTitleName"));
                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_OutOfRang", MessageIcons.Error);
                    return;
                }

                if (!Regex.IsMatch(value, NamePattern))
                {
                    XamlPropertyValidationFunc.OnPropertyTransValidate(new object(),
                        new PropertyTransValidateEventArgs("RowTitleName"));
                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_IlgChar", MessageIcons.Warning);
                    return;
                }
                this._rowTitleName = value;
                // The rebuild recreates the first column and every row under the new key.
                BuildItems();
            }
        }

        private string _globalVariableModuleKey = string.Empty;

        /// <summary>
        /// 全局变量模块 key
        /// </summary>
        public string GlobalVariableModuleKey
        {
            get
            {
                // Looks up the name of the module with ID 13000 and caches it. While no such
                // module is found, the property returns an empty string and searches again on the
                // next read.
                if (string.IsNullOrWhiteSpace(_globalVariableModuleKey))
                {
                    var globalVariableModule = (VmSolution.Instance as IVmSolution).GetAllModule().FirstOrDefault(f => f.ID == _globalVariableModulenNode);
                    if (globalVariableModule != null)
                    {
                        _globalVariableModuleKey = globalVariableModule.Name;
                    }
                }
                return _globalVariableModuleKey;
            }
        }

        /// <summary>
        /// 表格数据源
        /// </summary>
        public Object ColumnsDataSource
        {
            get { return (Object)GetValue(ColumnsDataSourceProperty); }
            set { SetValue(ColumnsDataSourceProperty, value); }
        }

        

        /// <summary>
        /// 表格数据源发生变化
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnColumnsDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as TableControl;
            var newValue = e.NewValue;
            // A null source clears ColumnsData. _isInit is not reset, so the existing table stays
            // as it is.
            if (newValue == null)
            {
                control.ColumnsData = null;
                return;
            }
            // Clearing _isInit lets the ColumnsData setter run Init(true) again, after which
            // OnLoaded sees non-empty ColumnsData and does nothing. If the text equals the current
            // ColumnsData, the setter returns early and no initialisation happens.
            control._isInit = false;
            control.ColumnsData = newValue.ToString();
            control.OnLoaded();
        }


        /// <summary>
        /// 列数源
        /// </summary>
        public Object ColumnCountSource
        {
            get { return (Object)GetValue(ColumnCountSourceProperty); }
            set { SetValue(ColumnCountSourceProperty, value); }
        }



        /// <summary>
        /// 列数源发生变化
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnColumnCountSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as TableControl;
            var newValue = e.NewValue;
            if (newValue == null)
            {
                control._columenCount = 2;
                return;
            }
            // int.Parse throws for text that isn't an integer. A null source restores the default
            // of 2.
            control._columenCount = int.Parse(newValue.ToString());
        }

        /// <summary>
        /// 行数源
        /// </summary>
        public Object RowCountSource
        {
            get { return (Object)GetValue(RowCountSourceProperty); }
            set { SetValue(RowCountSourceProperty, value); }
        }



        /// <summary>
        /// 行数源发生变化
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnRowCountSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as TableControl;
            var newValue = e.NewValue;
            if (newValue == null)
            {
                control._rowCount = 2;
                return;
            }
            // As with the column source, the parsed count is stored without a range check or a
            // rebuild.
            control._rowCount = int.Parse(newValue.ToString());
        }
    }

    /// <summary>
    /// <see cref="http://stackoverflow.com/questions/4943835/wpf-datagrid-dynamically-add-columns-and-rows"/>
    /// 添加一个较灵活的数据源类型
    /// </summary>
    public class DynamicRow : DynamicObject, INotifyPropertyChanged
    {
        /// <summary>
        /// NonSerialized on the backing field keeps the event's handlers out of binary
        /// serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Holds each row's values, keyed by column name or row title.
        /// </summary>
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public DynamicRow()
        { }

        /// <summary>
        /// Returns null for a name that was never set.
        /// </summary>
        public object GetPropertyValue(string propertyName)
        {
            object result;
            if (_properties.TryGetValue(propertyName, out result) == true)
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Adds or replaces the value and raises PropertyChanged in both cases, which refreshes the
        /// bound cell.
        /// </summary>
        public void SetPropertyValue(string propertyName, object value)
        {
            if (_properties.ContainsKey(propertyName))
            {
                _properties[propertyName] = value;
                NotifyPropertyChanged(propertyName);
            }
            else
            {
                _properties.Add(propertyName, value);
                NotifyPropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// </summary>
        /// <returns>
        /// 一个用来格式化输出每列数据的字符串 
        /// </returns>
        public override string ToString()
        {
            // Joins all values, each followed by a space, so a row with values 0 and "a" gives "0
            // a ".
            return _properties.Values.Aggregate("", (current, value) => current + string.Format("{0} ", value));
        }

        /// <summary>
        /// 为行属性赋值
        /// </summary>
        /// <param name="binder"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            // Dynamic assignment only adds new names and stores value.ToString(). An existing name
            // keeps its old value, no PropertyChanged is raised, and true is returned either way.
            if (!_properties.Keys.Contains(binder.Name))
            {
                _properties.Add(binder.Name, value.ToString());
            }
            return true;
        }

        /// <summary>
        /// </summary>
        /// <param name="binder"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // Dynamic reads, including WPF bindings by column name, resolve through the same
            // dictionary and fail for an unknown name.
            return _properties.TryGetValue(binder.Name, out result);
        }
    }
}
