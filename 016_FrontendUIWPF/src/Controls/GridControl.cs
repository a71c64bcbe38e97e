/*
 * Shows a table of live values in a WPF grid that has one extra leading column of row numbers and
 * one extra leading row of column names. Cell definitions are kept as GridDataItem entries, where
 * X is the grid row and Y is the grid column. They are restored from the Base64 XML in GridData,
 * or created empty when GridData is blank, and are then reconciled with RowCount and ColumnCount.
 * Each cell with a BindingPath gets a TextBlock bound to an XYElementItem's ShowValue. Ordinary
 * paths are fed by ValueChanged events from the solution's IO objects, while paths inside the
 * global variable module are polled whenever the work status turns ready.
 */
using Apps.Localization;
using FrontendUI.WPF.Convert;
using FrontendUI.WPF.Editors;
using FrontendUI.WPF.Helper;
using FrontendUI.WPF.Utility;
using VM.Core;
using VM.PlatformSDKCS;
using VMControls.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Threading.Tasks;
using VM.Utility;
using System.Xml.Linq;
using Apps.Data;
using Frontend.Base;
using VM.Controls;
using ICSharpCode.WpfDesign.XamlDom;
using Apps.Log;

namespace FrontendUI.WPF.Controls
{
    /// <summary>
    /// GridControl.xaml 的交互逻辑
    /// </summary>
    public partial class GridControl : BaseControl
    {
        #region 私有变量
        const int COLUMNMAXCOUNT = 20;//列最大数量
        const int ROWMAXCOUNT = 100;//行最大数量
        /// <summary>
        /// All header and value cells of the table in their saved form; UnRegisterSources disposes
        /// it and sets it to null.
        /// </summary>
        private ExpandableCollection<GridDataItem> _gridDataItems;
        //使用UI.xy属性的数据集合
        private List<XYElementItem> _XYElements;
        //列名称信息
        private List<XYElementItem> _XYColumnNameElements;
        //行名称信息
        private List<XYElementItem> _XYRowNameElements;
        /// <summary>
        /// Number of data columns, excluding the leading row-number column; BuildGrid does nothing
        /// while this or _rowCount is zero.
        /// </summary>
        private int _columnCount;
        private int _rowCount;
        private List<string> _BindingPathGrobalNameList; // 根据最后的绑定参数 进行注册时间绑定
        /// <summary>
        /// Each key is a non-global BindingPath that was already subscribed, so a path used by
        /// several cells is hooked to ValueChanged only once. Each value is the time last accepted
        /// by CheckBindingPathTimeSpan.
        /// </summary>
        private Dictionary<string, DateTime> _BindingPathRegisterSingleTimeDic; // 待绑定参数-对应更新事件信息集（防止通过画布拉取集合集的时间免疫对象，导致VmIO多次注册，引起单次刷新事件的多次执行）
        /// <summary>
        /// Count of global-variable polls queued by GridControl_WorkStatusChanged and not yet
        /// finished, changed with Interlocked.
        /// </summary>
        private int _iTaskCount = 0;
        private const int IMAXTASKCOUT = 5;
        #endregion 私有变量

        /// <summary>
        /// 更新全局变量时间时间轴
        /// </summary>
        private DateTime _lastProcessSingleTime = DateTime.Now;

        /// <summary>
        /// 刷新间隔（毫秒）
        /// </summary>
        private int EYESecond = 41;

        #region 公开属性
        private string _BindingPathGridControlSources;
        [Editor(typeof(TableControlSourcesEditor), typeof(string))]
        [XmlIgnore]
        public string BindingPathGridControlSources
        {
            get
            {
                return _BindingPathGridControlSources;
            }
            set
            {
                _BindingPathGridControlSources = value;
            }
        }
        private string _GridData;

        /// <summary>
        /// 用于xaml界面生成的数据Base64String
        /// </summary>
        public string GridData
        {
            get
            {
                return _GridData;
            }
            set
            {
                // Any change rebuilds cells and bindings from the new data; assigning the same
                // string is ignored, so no rebuild runs.
                if (_GridData == value) return;  
                _GridData = value; 
                BuildGridDataItemsFromData();
            }
        }

        public ExpandableCollection<GridDataItem> GridDataItems
        {
            get { return _gridDataItems; }
            set
            {

                // Only the same non-null reference is skipped; null is always stored.
                if (_gridDataItems != null && _gridDataItems == value)
                    return;
                _gridDataItems = value;
            }
        }

        public int RowCount
        {
            get { return _rowCount; }
            set
            {
                // Values outside 1..ROWMAXCOUNT raise the validation callback, show an error box
                // and leave the row count unchanged. For example, 0 and 101 are both rejected and
                // 100 is accepted.
                if (value <= 0)
                {
                    XamlPropertyValidationFunc.OnPropertyTransValidate(new object(), new PropertyTransValidateEventArgs("RowCount"));
                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_OutOfRang", VM.Controls.MessageIcons.MSG_ICON_ERROR, true);
                    return;
                }
                if (value > ROWMAXCOUNT)
                {
                    XamlPropertyValidationFunc.OnPropertyTransValidate(new object(), new PropertyTransValidateEventArgs("RowCount"));
                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_OutOfRang", VM.Controls.MessageIcons.MSG_ICON_ERROR, true);
                    return;
                }
                // Only a real change rebuilds the grid layout and its cells.
                if (_rowCount == value) return;
                _rowCount = value;
                BuildGrid();

            }
        }

        public int ColumnCount
        {
            get { return _columnCount; }
            set
            {
                // Same range rule as RowCount, with COLUMNMAXCOUNT as the upper bound, so 21 is
                // rejected.
                if (value <= 0)
                {
                    XamlPropertyValidationFunc.OnPropertyTransValidate(new object(), new PropertyTransValidateEventArgs("ColumnCount"));
                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_OutOfRang", VM.Controls.MessageIcons.MSG_ICON_ERROR, true);
                    return;
                }
                if (value > COLUMNMAXCOUNT)
                {
                    XamlPropertyValidationFunc.OnPropertyTransValidate(new object(), new PropertyTransValidateEventArgs("ColumnCount"));
                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_OutOfRang", VM.Controls.MessageIcons.MSG_ICON_ERROR, true);
                    return;
                }
                if (_columnCount == value) return;
                _columnCount = value;

                BuildGrid();
            }
        }
        #endregion 公开属性


        private const int GLOBALVARIABLEMODULENNODE = 13000;//全局变量模块ID
        private const string GLOBALSCIPTKEY = "GlobalScipt-";//业务模块参数-规则运行所需全局变量key
        /// <summary>
        ///  全局变量 模块索引值
        /// </summary>
        private string _globalVariableModuleKey = string.Empty;
        public string GlobalVariableModuleKey
        {
            get
            {
                // The name is looked up lazily and cached once it is found. While no module has
                // the ID GLOBALVARIABLEMODULENNODE, the key stays empty and every read repeats the
                // search over all modules.
                if (string.IsNullOrWhiteSpace(_globalVariableModuleKey))
                {
                    //通过模块ID查找全局变量模块
                    IVmModule vmItem = VmSolution.Instance.GetAllModule().FirstOrDefault(f => f.ID == GLOBALVARIABLEMODULENNODE);
                    if (vmItem != null)
                        _globalVariableModuleKey = vmItem.Name;
                }

                return _globalVariableModuleKey;
            }
        }

        private const int MINROWHEIGHT = 28;//最小行高

        public string ColumnNameData
        {
            get { return _ColumnNameData; }
            set
            {
                // The new '$'-separated list is applied at once to the header items and header
                // TextBlocks; SetColumnNames returns early when GridData is blank.
                _ColumnNameData = value;
                SetColumnNames();

            }
        }


        public string RowNameData
        {
            get { return _RowNameData; }
            set
            {
                // Same as ColumnNameData but for the row header cells.
                _RowNameData = value;
                SetRowNames();
            }
        }

        private string _ColumnNameData;
        private string _RowNameData;



        public GridControl()
        {
            InitializeComponent();
            Init();

        }
        /// <summary>
        /// The base is disposed first, and then the event handlers and IO subscriptions of this
        /// control are released.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            DeInit();
        }

        protected override void PreInit()
        {
            base.PreInit();
            #region 20231030 支持一级分组的设计属性
            // Names of the properties kept in _propertyFilters for the design-time property group
            // of this control.
            _propertyFilters = new string[] { "Margin", "Size", "Background", "BorderBrush", "ColumnCount", "RowCount", "BindingPathGridControlSources", "Font", "Foreground", "FitSize" };
            #endregion 20231030 支持一级分组的设计属性
        }

        #region 界面初始化和反初始化
        /// <summary>
        /// The collections must exist before RowCount and ColumnCount are set below, because those
        /// setters rebuild the grid and fill these lists.
        /// </summary>
        private void Init()
        {
            _XYElements = new List<XYElementItem>();
            _XYColumnNameElements = new List<XYElementItem>();
            _XYRowNameElements = new List<XYElementItem>();
            _gridDataItems = new ExpandableCollection<GridDataItem>();

            WorkStatusChanged -= GridControl_WorkStatusChanged;
            WorkStatusChanged += GridControl_WorkStatusChanged;

            _BindingPathRegisterSingleTimeDic = new Dictionary<string, DateTime>();
            _BindingPathGrobalNameList = new List<string>();

            // When RowCount is set first, _columnCount is still 0, so BuildGrid returns early. The
            // grid is actually built when ColumnCount becomes 1, which gives a 2×2 layout
            // including the headers.
            RowCount = 1;
            ColumnCount = 1;

        }

        private void DeInit()
        {

            WorkStatusChanged -= GridControl_WorkStatusChanged;

            // Drops event subscriptions and module subscribe counts, then disposes and nulls
            // GridDataItems.
            UnRegisterSources();
            _BindingPathRegisterSingleTimeDic.Clear();
            _BindingPathRegisterSingleTimeDic = null;
            _BindingPathGrobalNameList.Clear();

        }

        #endregion 界面初始化和反初始化


        /// <summary>
        /// Resizes userGrid to _rowCount + 1 rows and _columnCount + 1 columns, then refills the
        /// cells. For example, RowCount 3 and ColumnCount 2 give 4 row definitions and 3 column
        /// definitions.
        /// </summary>
        private void BuildGrid()
        {
            // Guards the state during Init, where one count is set while the other is still 0.
            if (_columnCount <= 0 || _rowCount <= 0) return;
            try
            {
                userGrid.ColumnDefinitions.Clear();
                userGrid.RowDefinitions.Clear();
                // Column 0 holds the row numbers; its minimum width reuses the row-height constant
                // MINROWHEIGHT.
                var column = new ColumnDefinition() { MinWidth = MINROWHEIGHT };//行号所在列
                userGrid.ColumnDefinitions.Add(column);

                var row = new RowDefinition() { MinHeight = MINROWHEIGHT };//列名信息所在行
                userGrid.RowDefinitions.Add(row);

                // The clear-and-add above already leaves one definition of each kind. These loops
                // grow or shrink the lists to count + 1, and the shrink loops can only run if
                // Clear had thrown.
                while (_columnCount + 1 > userGrid.ColumnDefinitions.Count)
                {
                    userGrid.ColumnDefinitions.Add(new ColumnDefinition() { MinWidth = MINROWHEIGHT });
                }
                while (_columnCount + 1 < userGrid.ColumnDefinitions.Count)
                {
                    userGrid.ColumnDefinitions.RemoveAt(userGrid.ColumnDefinitions.Count - 1);
                }

                while (_rowCount + 1 > userGrid.RowDefinitions.Count)
                {
                    var rowItem = new RowDefinition() { MinHeight = MINROWHEIGHT };
                    userGrid.RowDefinitions.Add(rowItem);
                }

                while (_rowCount + 1 < userGrid.RowDefinitions.Count)
                {
                    userGrid.RowDefinitions.RemoveAt(userGrid.RowDefinitions.Count - 1);
                }
            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
            }

            // Without saved data, a default table is created; otherwise the saved items are
            // restored and resized to the new counts.
            if (string.IsNullOrWhiteSpace(GridData))
            {
                BuildGridDataItems();
            }
            else
            {
                BuildGridDataItemsFromData();
            }
        }

        /// <summary>
        /// Creates one empty GridDataItem per grid position, including the corner, and header
        /// TextBlocks for row numbers and default column names. It does not create value TextBlocks
        /// or subscriptions.
        /// </summary>
        private void BuildGridDataItems()
        {
            if (GridDataItems == null)
            {
                GridDataItems = new ExpandableCollection<GridDataItem>();
            }
            else
            {
                GridDataItems.Clear();
            }

            userGrid.Children.Clear();

            for (int x = 0; x < userGrid.ColumnDefinitions.Count; x++)
            {
                for (int y = 0; y < userGrid.RowDefinitions.Count; y++)
                {
                    // The loop variable x walks columns and y walks rows, so each item is stored
                    // with X = y and Y = x, that is, X as the row and Y as the column.
                    if (x == 0 && y == 0)
                        GridDataItems.Add(new GridDataItem() { X = y, Y = x });
                    else if (x == 0 && y > 0)
                    { //行号
                        TextBlock textBlock = new TextBlock();
                        textBlock.Text = y.ToString();
                        userGrid.Children.Add(textBlock);
                        Grid.SetRow(textBlock, y);
                        Grid.SetColumn(textBlock, x);
                        GridDataItems.Add(new GridDataItem() { X = y, Y = x, RowName = y.ToString() });
                    }
                    else if (x > 0 && y == 0)
                    {//列号
                        TextBlock textBlock = new TextBlock();
                        // The default header text is the localized word for column name followed
                        // by the column number, for example the localized word plus "2" for column
                        // 2.
                        textBlock.Text = AppLocalizationService.GetLang("列名") + x.ToString();
                        userGrid.Children.Add(textBlock);
                        Grid.SetRow(textBlock, y);
                        Grid.SetColumn(textBlock, x);
                        GridDataItems.Add(new GridDataItem() { X = y, Y = x, ColumnName = AppLocalizationService.GetLang("列名") + x.ToString() });
                    }
                    else
                        GridDataItems.Add(new GridDataItem() { X = y, Y = x });
                }

            }

        }

        /// <summary>
        /// Restores the items from GridData, fits them to the current counts, and rebuilds every
        /// header and value TextBlock. It then applies the saved names and subscribes to value
        /// sources. Any error is logged and leaves the grid partly built.
        /// </summary>
        private void BuildGridDataItemsFromData()
        {

            #region 异常提示
            try
            {
                if (_columnCount <= 0 || _rowCount <= 0) return;
                try
                {

                    // GridData is Base64 text; after decoding, the first character is dropped
                    // before the remainder is parsed as XML. A decode or parse failure gives an
                    // empty collection, which UpdateGridDataItems then fills with blank cells.
                    GridDataItems = !string.IsNullOrEmpty(GridData) ? SerializationHelper.DeSerialization<ExpandableCollection<GridDataItem>>(XElement.Parse(Base64Helper.Base64StringToString(GridData).Substring(1))) : new ExpandableCollection<GridDataItem>();
                }
                catch
                {
                    GridDataItems = new ExpandableCollection<GridDataItem>();
                }

                if (GridDataItems == null)
                    GridDataItems = new ExpandableCollection<GridDataItem>();
                // The old TextBlocks and element lists are discarded, so UpdateResult only finds
                // the elements built below.
                userGrid.Children.Clear();
                _XYElements.Clear();
                _XYColumnNameElements.Clear();
                _XYRowNameElements.Clear();

                // Adds or removes items so that they match _rowCount and _columnCount before
                // TextBlocks are created from them.
                UpdateGridDataItems();


                for (int x = 0; x < userGrid.ColumnDefinitions.Count; x++)
                {
                    for (int y = 0; y < userGrid.RowDefinitions.Count; y++)
                    {
                        // The corner cell stays empty.
                        if (x == 0 && y == 0)
                        { }
                        else
                        {
                            if (x == 0 && y > 0)
                            {


                                //行号
                                TextBlock textBlock = new TextBlock();
                                textBlock.Text = y.ToString();
                                textBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                                textBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                                userGrid.Children.Add(textBlock);
                                Grid.SetRow(textBlock, y);
                                Grid.SetColumn(textBlock, x);
                                // Row header TextBlocks are collected in row order because the
                                // inner loop walks rows; SetRowNames relies on this order.
                                _XYRowNameElements.Add(new XYElementItem() { X = y, Y = x, ElementItem = textBlock });
                            }
                            else if (x > 0 && y == 0)
                            {

                                //列号
                                TextBlock textBlock = new TextBlock();
                                textBlock.Text = AppLocalizationService.GetLang("列名") + x.ToString();
                                textBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                                textBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                                userGrid.Children.Add(textBlock);

                                Grid.SetRow(textBlock, y);
                                Grid.SetColumn(textBlock, x);

                                // Column header TextBlocks are collected one per outer loop step,
                                // so they are in column order for SetColumnNames.
                                _XYColumnNameElements.Add(new XYElementItem() { X = y, Y = x, ElementItem = textBlock });
                            }
                            else
                            {
                                // Only cells with a non-blank BindingPath get a TextBlock. If two
                                // items share a position, the first one with a path is used.
                                var dataItem = GridDataItems.FirstOrDefault(f => f.X == y && f.Y == x && !string.IsNullOrWhiteSpace(f.BindingPath));
                                if (dataItem != null)
                                {
                                    //显示的结果值
                                    TextBlock textBlock = new TextBlock();
                                    textBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                                    textBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                                    userGrid.Children.Add(textBlock);
                                    Grid.SetRow(textBlock, y);
                                    Grid.SetColumn(textBlock, x);

                                    XYElementItem element = new XYElementItem() { X = y, Y = x, ElementItem = textBlock };

                                    _XYElements.Add(element);

                                    // The foreground comes from TableColorConverter applied to
                                    // ShowValue, using the cell's value type and colour
                                    // conditions. It is re-evaluated each time ShowValue changes.
                                    Binding bindings = new Binding()
                                    {
                                        Source = element,
                                        Path = new System.Windows.PropertyPath("ShowValue"),
                                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                                        Converter = new TableColorConverter(),
                                        ConverterParameter = new DataColumnItem() { ValueType = dataItem.ValueType, ColorConditionList = dataItem.ColorConditionList
                                        }
                                    };

                                    textBlock.SetBinding(TextBlock.ForegroundProperty, bindings);

                                    // The text is ShowValue itself, so UpdateResult only has to
                                    // set ShowValue on the element.
                                    Binding bindings2 = new Binding()
                                    {
                                        Source = element,
                                        Path = new System.Windows.PropertyPath("ShowValue")
                                    };
                                    textBlock.SetBinding(TextBlock.TextProperty, bindings2);
                                }
                            }

                        }

                    }
                }

                // Names are applied after the header TextBlocks exist, so both the items and the
                // visible headers get the saved names.
                SetColumnNames();
                SetRowNames();

                // Subscriptions are made only after _XYElements is filled, so early value events
                // find their TextBlocks.
                RegisterSources();



            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
            }
            #endregion 异常提示
        }

        /// <summary>
        /// 保证显示和数据条目中对应数目一致：选项属性中更新时需要
        /// </summary>
        private void UpdateGridDataItems()
        {
            // Xcount is the number of row headers (X > 0, Y == 0) and Ycount is the number of
            // column headers (X == 0, Y > 0) present in the items.
            int Xcount = GridDataItems.Where(w => w.X > 0 && w.Y == 0).Count();
            int Ycount = GridDataItems.Where(w => w.X == 0 && w.Y > 0).Count();

            // Each missing column gets a header item and one empty cell for each existing row. For
            // example, going from 2 to 3 columns with 2 rows adds (0,3), (1,3) and (2,3).
            if (_columnCount > Ycount)
            {

                for (int i = 0; i < _columnCount - Ycount; i++)
                {
                    // New column indexes continue after the highest counted one; if Ycount is 2,
                    // the first new column is 3.
                    int Y = Ycount + i + 1;//原先的索引后面再跟着i+1
                    GridDataItems.Add(new GridDataItem() { X = 0, Y = Y, ColumnName = AppLocalizationService.GetLang("列名") + Y.ToString() });

                    for (int j = 0; j < Xcount; j++)
                    {
                        GridDataItems.Add(new GridDataItem() { X = j + 1, Y = Y });
                    }
                }
            }

            // New rows get cells for every column present after the block above; the columns
            // added just above already created their cells for the old rows only.
            if (_rowCount > Xcount)
            {

                for (int i = 0; i < _rowCount - Xcount; i++)
                {
                    int X = Xcount + i + 1;//原先的索引后面再跟着i+1
                    // Each missing row gets a header whose default name is its number, plus cells
                    // for max(Ycount, _columnCount) columns. For example, growing from 2 to 4 rows
                    // with 3 columns adds (3,0) to (3,3) and (4,0) to (4,3).
                    GridDataItems.Add(new GridDataItem() { Y = 0, X = X, RowName = X.ToString() });

                    for (int j = 0; j < Math.Max(Ycount, _columnCount); j++)
                    {
                        GridDataItems.Add(new GridDataItem() { X = X, Y = j + 1 });
                    }
                }
            }

            // Shrinking removes every item whose column is beyond the new count, including its
            // header. For example, going from 3 to 2 columns removes every item with Y == 3.
            if (_columnCount < Ycount)
            {
                //变小
                foreach (var item in GridDataItems.Where(w => w.Y > _columnCount).ToList())//从这个索引开是需要舍弃的内容
                {
                    GridDataItem data = GridDataItems.FirstOrDefault(f => f.X == item.X && f.Y == item.Y);
                    if (data != null)
                        GridDataItems.Remove(data);
                }
            }
            // The row shrink works the same way on X, so items beyond the new row count are
            // removed together with their row header.
            if (_rowCount < Xcount)
            {
                //变小
                foreach (var item in GridDataItems.Where(w => w.X > _rowCount).ToList())//从这个索引开是需要舍弃的内容
                {
                    GridDataItem data = GridDataItems.FirstOrDefault(f => f.X == item.X && f.Y == item.Y);
                    if (data != null)
                        GridDataItems.Remove(data);
                }
            }
        }
        /// <summary>
        /// 注册参数属性数据源
        /// </summary>
        private void RegisterSources()
        {
            // Both the per-path dictionary and the global list are rebuilt from scratch from the
            // current items.
            if (GridDataItems == null) return;

            _BindingPathRegisterSingleTimeDic.Clear();

            _BindingPathGrobalNameList.Clear();

            foreach (var item in GridDataItems)
            {
                if (item == null)
                    continue;
                GridDataItem data = item;
                // Header items (X or Y equal to 0) never carry a value source.
                if (data != null && data.X != 0 && data.Y != 0)
                {
                    // A path that contains the global module name goes to the polled list. If that
                    // name is empty, Contains would always match, so the non-blank check sends
                    // such paths to the event branch instead.
                    if (string.IsNullOrWhiteSpace(data.BindingPath)) continue;

                    // 全局变量
                    if (data.BindingPath.Contains(GlobalVariableModuleKey) && !string.IsNullOrWhiteSpace(GlobalVariableModuleKey))
                    {
                        if (!_BindingPathGrobalNameList.Contains(data.BindingPath))
                            _BindingPathGrobalNameList.Add(data.BindingPath);
                    }

                    //通讯参数
                    else if (!_BindingPathRegisterSingleTimeDic.ContainsKey(data.BindingPath))
                    {
                        // The path is recorded before the lookup, so a path that does not resolve
                        // to an IVmIO is still treated as handled and is not looked up again.
                        _BindingPathRegisterSingleTimeDic.Add(data.BindingPath, DateTime.Now);

                        var item2 = VmSolution.Instance?[data.BindingPath] as IVmIO;
                        if (item2 == null) continue;
                        var mdl = item2.Owner;
                        if (mdl == null) continue;


                        if (mdl != null)
                        {
                            // Counts this control as a subscriber of the owning module;
                            // UnRegisterSources decrements it for items flagged IsRegister2.
                            mdl.SubscribeCount += 1;
                            // The handler is removed before it is added, so at most one weak
                            // handler for this control exists on the IO. WeakEventManager does not
                            // keep the control alive through the IO.
                            System.Windows.WeakEventManager<IVmIO, EventArgs>.RemoveHandler(item2, "ValueChanged", VmIO_OnGetAllData);
                            System.Windows.WeakEventManager<IVmIO, EventArgs>.AddHandler(item2, "ValueChanged", VmIO_OnGetAllData);

                            // Only the first item with a given path is flagged, because later
                            // items with the same path are skipped by the dictionary check.
                            data.IsRegister2 = true;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// 反注册参数属性数据源
        /// </summary>
        private void UnRegisterSources()
        {
            if (GridDataItems == null) return;

            foreach (var item in GridDataItems)
            {
                if (item == null)
                    continue;
                GridDataItem data = item;
                if (data != null && data.X != 0 && data.Y != 0 && !string.IsNullOrWhiteSpace(data.BindingPath))
                {

                    //参数集群的注册
                    if (!data.BindingPath.Contains(GlobalVariableModuleKey) || string.IsNullOrWhiteSpace(GlobalVariableModuleKey))
                    {
                        // Only items flagged at registration undo the subscribe count and handler.
                        // Global-variable items are not disposed here.
                        if (data.IsRegister2)
                        {
                            var vmItem = VmSolution.Instance?[data.BindingPath] as IVmIO;
                            if (vmItem == null) continue;
                            var mdl = vmItem.Owner;
                            if (mdl == null) continue;

                            // The count is not decremented below zero.
                            if (mdl.SubscribeCount > 0)
                                mdl.SubscribeCount -= 1;

                            System.Windows.WeakEventManager<IVmIO, EventArgs>.RemoveHandler(vmItem, "ValueChanged", VmIO_OnGetAllData);

                            data.IsRegister2 = false;

                        }
                        item.Dispose();
                    }
                }
            }
            // After this call GridDataItems is null; the methods that read it check for null
            // first.
            GridDataItems.Dispose();
            GridDataItems = null;
        }
        /// <summary>
        /// 保存图信息，在用户保存时同时调用保存图信息
        /// </summary>
        private void SaveDataToDesinger()
        {
            // Saving is only possible in design mode.
            if (!IsDesignMode) return;

            // Assigning GridData with a changed string triggers its setter, which rebuilds the
            // grid from the freshly serialized items before the value is written to the XAML.
            GridData = Base64Helper.String2Base64(SerializationHelper.ToXml(GridDataItems, true));
            SetValueToXaml("GridData", GridData);

        }

        /// <summary>
        /// 对外开放的保存输入
        /// </summary>
        public void SaveData()
        {
            // Names are saved first because SaveDataToDesinger reassigns GridData, and that
            // rebuild applies ColumnNameData and RowNameData again.
            SaveColumnNames();
            SaveRowNames();
            SaveDataToDesinger();
        }


        /// <summary>
        /// 设置要显示的值内容
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="result"></param>
        private void UpdateResult(GridDataItem dataItem, string result)
        {
            // X is checked against the row definitions and Y against the column definitions, so
            // items left over from a larger grid are ignored.
            if (dataItem.X >= userGrid.RowDefinitions.Count) return;
            if (dataItem.Y >= userGrid.ColumnDefinitions.Count) return;
            XYElementItem uiItem = _XYElements.FirstOrDefault(f => f.X == dataItem.X && f.Y == dataItem.Y);
            if (uiItem != null)
            {
                if (uiItem.ElementItem is TextBlock)
                {
                    // Values arrive from the thread pool or from IO events, so ShowValue is set
                    // through the dispatcher to keep the bound UI updates on the control's thread.
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        uiItem.ShowValue = result;

                    }));
                }
            }
        }


        /// <summary>
        /// 刷新全局变量参数项
        /// </summary>
        private void GetGlobalVarParamUnit()
        {
            try
            {
                // Without a global module, a list of paths or any items, there is nothing to poll.
                if (string.IsNullOrWhiteSpace(GlobalVariableModuleKey))
                {
                    return;
                }
                if (GridDataItems == null)
                {
                    return;
                }
                if (_BindingPathGrobalNameList == null)
                {
                    return;
                }

                foreach (var globalVariable in _BindingPathGrobalNameList)
                {
                    if (string.IsNullOrWhiteSpace(globalVariable)) continue;

                    // Only paths of exactly two dot-separated parts are polled; the second part is
                    // appended to GLOBALSCIPTKEY to form the parameter key. For example,
                    // "Module.Name" asks for "GlobalScipt-Name" on module
                    // GLOBALVARIABLEMODULENNODE.
                    string[] nameArr = globalVariable.Split(new char[] { '.' });
                    if (nameArr != null && nameArr.Length == 2)
                    {
                        string result = string.Empty;
                        ServerSDKManager.serverSDKManager.mModuleManager.GetParamValue(GLOBALVARIABLEMODULENNODE, GLOBALSCIPTKEY + nameArr[1], ref result, false);
                        var list = GridDataItems.Where(w => w.BindingPath == globalVariable);
                        if (list != null)
                        {
                            foreach (var dataItem in list)
                            {
                                var value = result;
                                double tDouble;
                                // A float cell with a non-negative number of decimal places is
                                // reformatted with FormatToStringKey when the text parses as a
                                // double. Otherwise the raw text is shown.
                                if (dataItem.ValueType == "float" && dataItem.TheNumberOfDecimalPlaces >= 0
                                    && double.TryParse(value, out tDouble) ) 
                                {
                                    value = tDouble.ToString(dataItem.FormatToStringKey);
                                }

                                UpdateResult(dataItem, value);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
            }
        }

        /// <summary>
        /// 通过参数更新数据
        /// </summary>
        private void SetColumnNames()
        {

            #region 临时变量

            string[] columnNameArr = null;
            #endregion 临时变量

            #region 数据条件检查 并 数据填充
            // Names are only applied to restored data; without GridData or items this does
            // nothing.
            if (string.IsNullOrWhiteSpace(GridData) || GridDataItems == null || GridDataItems.Count == 0)
                return;
            if (string.IsNullOrWhiteSpace(ColumnNameData))
                return;

            // Names are matched by position: the i-th name goes to the i-th column header item in
            // collection order, and any surplus is ignored. For example, "A$B$C" on a 2-column
            // grid uses only A and B.
            columnNameArr = ColumnNameData.Split(new char[] { '$' });
            int ColumnNameCount = columnNameArr.Length;
            var gridItems = GridDataItems.Where(w => w.X == 0 && w.Y > 0).ToList();

            for (int i = 0; i < ColumnNameCount; i++)
            {
                if (i < gridItems.Count)
                {
                    gridItems[i].ColumnName = columnNameArr[i];
                }
                else
                    break;
            }
            #endregion 数据条件检查 并 数据填充

            #region 画面刷新
            // The visible headers are renamed in the same positional way; the lists can differ in
            // length, so each loop stops at its own count.
            if (_XYColumnNameElements != null)
            {
                int Count = _XYColumnNameElements.Count;
                for (int i = 0; i < ColumnNameCount; i++)
                {
                    if (i < Count)
                    {
                        if (_XYColumnNameElements[i].ElementItem is TextBlock tObj)
                        {
                            tObj.Text = columnNameArr[i];
                        }
                    }
                    else
                        break;
                }
            }

        }
        #endregion 画面刷新


        /// <summary>
        /// Joins the column header names in collection order with '$', which is the format
        /// SetColumnNames splits.
        /// </summary>
        private void SaveColumnNames()
        {
            if (!IsDesignMode)
                return;

            if (GridDataItems == null || GridDataItems.Count == 0)
                return;
            IEnumerable<GridDataItem> gridItems = null;

            gridItems = (from gridItem in GridDataItems
                         where gridItem.X == 0 && gridItem.Y > 0
                         select gridItem);

            string columnNames = string.Empty;
            foreach (var gridItem in gridItems)
            {
                // For example, headers "A" and "B" give "A$B$" here, and the trailing separator is
                // removed below.
                columnNames += gridItem.ColumnName + "$";
            }

            columnNames = columnNames.Remove(columnNames.Length - 1, 1);
            if (!string.IsNullOrWhiteSpace(columnNames))
            {
                // The backing field is set instead of the property, so SetColumnNames is not run
                // again before the value is written to the XAML.
                _ColumnNameData = columnNames;
                SetValueToXaml("ColumnNameData", ColumnNameData);
            }


        }

        /// <summary>
        /// 通过参数更新数据
        /// </summary>
        private void SetRowNames()
        {

            #region 临时变量

            // Mirrors SetColumnNames for row headers: names from RowNameData are split on '$' and
            // applied by position to row header items and TextBlocks.
            string[] rowNameArr = null;
            #endregion 临时变量

            #region 数据条件检查 并 数据填充
            if (string.IsNullOrWhiteSpace(GridData) || GridDataItems == null || GridDataItems.Count == 0)
                return;
            if (string.IsNullOrWhiteSpace(RowNameData))
                return;

            rowNameArr = RowNameData.Split(new char[] { '$' });
            int RowNameCount = rowNameArr.Length;
            var gridItems = GridDataItems.Where(w => w.X > 0 && w.Y == 0).ToList();

            for (int i = 0; i < RowNameCount; i++)
            {
                if (i < gridItems.Count)
                {
                    gridItems[i].RowName = rowNameArr[i];
                }
                else
                    break;
            }
            #endregion 数据条件检查 并 数据填充

            #region 画面刷新
            if (_XYRowNameElements != null)
            {
                int Count = _XYRowNameElements.Count;
                for (int i = 0; i < RowNameCount; i++)
                {
                    if (i < Count)
                    {
                        if (_XYRowNameElements[i].ElementItem is TextBlock tObj)
                        {
                            tObj.Text = rowNameArr[i];
                        }
                    }
                    else
                        break;
                }
            }

        }
        #endregion 画面刷新


        /// <summary>
        /// Joins row header names with '$' in collection order and writes them to the XAML without
        /// going through the RowNameData setter.
        /// </summary>
        private void SaveRowNames()
        {
            if (!IsDesignMode) return;

            if (GridDataItems == null || GridDataItems.Count == 0)
                return;
            IEnumerable<GridDataItem> gridItems = null;

            gridItems = (from gridItem in GridDataItems
                         where gridItem.X > 0 && gridItem.Y == 0
                         select gridItem);

            string rowNames = string.Empty;
            foreach (var gridItem in gridItems)
            {
                rowNames += gridItem.RowName + "$";
            }

            rowNames = rowNames.Remove(rowNames.Length - 1, 1);
            if (!string.IsNullOrWhiteSpace(rowNames))
            {
                _RowNameData = rowNames;
                SetValueToXaml("RowNameData", RowNameData);
            }


        }

        /// <summary>
        /// The check work status.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private bool CheckWorkStatusTimeSapn()
        {
            // Returns true and moves the timestamp only when more than EYESecond (41 ms) have
            // passed since the last accepted call. For example, a call 50 ms after the last one is
            // accepted and a call 30 ms after is rejected.
            DateTime now = DateTime.Now;

            if ((now - _lastProcessSingleTime).TotalMilliseconds > EYESecond)
            {
                _lastProcessSingleTime = now;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 检查参数时间轴
        /// </summary>
        /// <param name="vmIOFullName"></param>
        /// <returns></returns>
        private bool CheckBindingPathTimeSpan(string vmIOFullName)
        {
            // Unknown paths are rejected. For a known path, a call within EYESecond of the last
            // accepted time is rejected; otherwise the stored time is moved to now.
            if (_BindingPathRegisterSingleTimeDic.ContainsKey(vmIOFullName))
            {
                DateTime now = DateTime.Now;
                if ((now - _BindingPathRegisterSingleTimeDic[vmIOFullName]).TotalMilliseconds <= EYESecond)
                {
                    return false;
                }
                _BindingPathRegisterSingleTimeDic[vmIOFullName] = now;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Receives ValueChanged from subscribed IO objects. It turns the first element of the
        /// value array into a display value and pushes it to every cell bound to that IO's full
        /// name.
        /// </summary>
        private void VmIO_OnGetAllData(object sender, EventArgs e)
        {
            if (sender == null)
                return;
            VmIO vmIO = sender as VmIO;
            if (vmIO == null)
                return;
            if (string.IsNullOrWhiteSpace(vmIO.FullName))
                return;

            if (GridDataItems == null) return;


            // Several cells can share one path and all of them are updated from a single event.
            var datas = GridDataItems.Where(w => w.BindingPath == vmIO.FullName);
            if (datas == null || datas.Count() == 0) return;

            if (!(e is ValueEventArgs))
                return;
            var e2 = e as ValueEventArgs;
            if (e2 == null || e2.Value == null || string.IsNullOrWhiteSpace(e2.ValueType))
                return;

            object o = null;
            var o2 = e2.Value;
            var type2 = e2.ValueType;
            try
            {
                // Strings and ints are converted to text at once. A float is kept as a float so
                // that each cell can apply its own decimal format below. Other value types produce
                // nothing.
                if (type2 == "string")
                {
                    QualavexSdkDefine.QUALAVEX_MODULE_STRING_VALUE_EX[] objValue = (o2 as QualavexSdkDefine.QUALAVEX_MODULE_STRING_VALUE_EX[]);
                    if (objValue != null)
                    {
                        // Only the first element of the array is used.
                        o = objValue[0].strValue.ToString();
                    }
                }
                else if (type2 == "int")
                {
                    Nullable<int>[] objValue = (o2 as Nullable<int>[]);
                    if (objValue != null)
                    {
                        o = objValue[0].ToString();
                    }
                }
                else if (type2 == "float")
                {
                    Nullable<float>[] objValue = (o2 as Nullable<float>[]);
                    if (objValue != null)
                    {
                        o = objValue[0];
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
                return;
            }
            if (o == null)
                return;


            foreach (var item in datas)
            {
                var value = o.ToString();
                // For example, 3.14159f in a cell whose FormatToStringKey gives two decimals is
                // shown as 3.14; with a negative decimal count the default float text is used.
                if (o is float tfloat)
                {
                    if (item.TheNumberOfDecimalPlaces >= 0)
                        value = tfloat.ToString(item.FormatToStringKey);

                }

                if (item != null)
                {
                    var data = item as GridDataItem;
                    UpdateResult(data, value);
                }
            }
        }

        /// <summary>
        /// Global variables are not subscribed, so they are refreshed by a poll on the thread pool
        /// whenever the work status becomes WORKSTATUS_READY.
        /// </summary>
        private void GridControl_WorkStatusChanged(object sender, ProcessStatusArgs e)
        {
            WORKSTATUS workstatus = e.Workstatus;
            if (workstatus != WORKSTATUS.WORKSTATUS_READY)
                return;

            // A new poll is queued only while fewer than IMAXTASKCOUT polls are counted as
            // running, so bursts of ready events do not pile up tasks.
            if (_iTaskCount < IMAXTASKCOUT)
            {
                System.Threading.Interlocked.Increment(ref _iTaskCount);
                Task.Run(() =>
                {

                    GetGlobalVarParamUnit();
                    System.Threading.Interlocked.Decrement(ref _iTaskCount);

                });
            }
        }

        private void GridControl_StopRunProcessStatusChanged(QualavexSdkDefine.QUALAVEX_STATUS_PROCESS_STOP_INFO statusInfo)
        {
        }
    }
}
