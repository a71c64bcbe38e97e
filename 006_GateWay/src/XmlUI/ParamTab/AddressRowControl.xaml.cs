/*
 * One row of an address layout grid, with ten cells into which address blocks are placed, laid out
 * by column and checked for overlap. The constructor draws a folded band and a data band of cell
 * buttons. SetAddressInfo places a block: CheckStatus validates the cells, WrapAction pushes any
 * overflow into the next row of Owner.GridItems, and GenerateAddressControl adds the visible
 * control. The button list records which cells are used, and by which AddressId. Deletion, value
 * updates and type updates follow a block across rows by that shared AddressId. Those walks go
 * backward through ResetState and forward through Owner.GridItems[Index + 1].
 */
using GateWay.XmlParser.ParamTab;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Data;
using static GateWay.XmlUI.ParamTab.AddressRowControl;
using GateWayCommonLib;
using GateWay.XmlParser;
using VeldeDor.Controls;
using GateWay.XmlUI.ParamTabControl;

namespace GateWay.XmlUI.ParamTab
{
    public partial class AddressRowControl:UserControl,IComponentConnector
    {

        /// <summary>
        /// Cells per row. With the default ColumnsNum of 12, column 0 holds the row label, columns
        /// 1 to 10 hold these cells, and column 11 is a trailing filler.
        /// </summary>
        public const int MaxGridNum = 10;
        /// <summary>
        /// One button per cell, in cell order, so ButtonItems[i] is cell i. DrawDataRow fills the
        /// list, and IsUsed/AddressID on each entry is the occupancy map that CheckStatus,
        /// SetAddressInfo and ResetState read and write.
        /// </summary>
        public List<AddressButtonControl> ButtonItems = null;
        /// <summary>
        /// Address blocks placed in this row; stays null until GenerateAddressControl adds the
        /// first one.
        /// </summary>
        public List<AddressControl> Items = null;

        /// <summary>
        /// 行首位
        /// </summary>
        public bool IsHead { get; set; } = false;
        /// <summary>
        /// 根据地址块数量添加控件个数
        /// </summary>
        public int ExistAddress { get; set; } = 0;
        /// <summary>
        /// 当前行号
        /// </summary>
        public int Index { get; set; } = 0;

        /// <summary>
        /// 可用的格子数
        /// </summary>
        int realCount = MaxGridNum;
        /// <summary>
        /// realNum is the number of usable cells, and width is the column width passed to address
        /// controls when no Owner is set.
        /// </summary>
        public AddressRowControl(int realNum,double width)
        {
            this.InitializeComponent();
            this.ColumnWidth = width;
            if (this.Owner == null || !this.Owner.isMax)
            {
                // The grid must be drawn before RealCount is assigned, because RealCount's setter
                // indexes ButtonItems to disable cells.
                InitGrid(realNum);
            }
            // The setter does nothing when realNum equals the default of 10. Otherwise it disables
            // cells realNum to 9; for example, 6 disables cells 6, 7, 8 and 9.
            RealCount = realNum;
        }

        /// <summary>
        /// 拥有者控件
        /// </summary>
        public AddressGridControl Owner { get; set; }

        /// <summary>
        /// 列数量
        /// </summary>
        public int ColumnsNum
        {
            get { return (int)GetValue(ColumnsNumProperty); }
            set { SetValue(ColumnsNumProperty, value); }
        }
        /// <summary>
        /// The default of 12 gives one label column, ten cell columns and one trailing column. The
        /// value is read only while the bands are drawn, and the change callback does nothing, so
        /// later changes do not redraw the row.
        /// </summary>
        public static readonly DependencyProperty ColumnsNumProperty =
            DependencyProperty.Register("ColumnsNum", typeof(int), typeof(AddressRowControl), new PropertyMetadata(12, OnColumnsNumChanged));

        /// <summary>
        /// 列宽
        /// </summary>
        public double ColumnWidth
        {
            get { return (double)GetValue(ColumnWidthProperty); }
            set { SetValue(ColumnWidthProperty, value); }
        }
        /// <summary>
        /// The width given to new address controls when the row has no Owner; with an Owner,
        /// Owner.GridWidth is used instead.
        /// </summary>
        public static readonly DependencyProperty ColumnWidthProperty =
            DependencyProperty.Register("ColumnWidth", typeof(double), typeof(AddressRowControl), new PropertyMetadata(58.0));

        /// <summary>
        /// 网格线画刷
        /// </summary>
        public Brush GridLineBrush
        {
            get { return (Brush)GetValue(GridLineBrushProperty); }
            set { SetValue(GridLineBrushProperty, value); }
        }
        public static readonly DependencyProperty GridLineBrushProperty =
            DependencyProperty.Register("GridLineBrush", typeof(Brush), typeof(AddressRowControl), new PropertyMetadata(new SolidColorBrush(Colors.Gray)));

        private static void OnColumnsNumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AddressRowControl control = (AddressRowControl)d;
        }

        private static void OnAddressInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AddressRowControl control = (AddressRowControl)d;
        }
        public Visibility DataGridVisible
        {
            get { return (Visibility)GetValue(DataGridVisibleProperty); }
            set { SetValue(DataGridVisibleProperty, value); }
        }
        /// <summary>
        /// InitGrid binds this property to dataGrid's visibility.
        /// </summary>
        public static readonly DependencyProperty DataGridVisibleProperty =
            DependencyProperty.Register("DataGridVisible", typeof(Visibility), typeof(AddressRowControl), new PropertyMetadata(Visibility.Visible));

        //折叠的地址格显示
        public Visibility FoldGridVisible
        {
            get { return (Visibility)GetValue(FoldGridVisibleProperty); }
            set { SetValue(FoldGridVisibleProperty, value); }
        }
        /// <summary>
        /// InitGrid binds this property to foldGrid's visibility; by default the folded band is
        /// hidden and the data band is shown.
        /// </summary>
        public static readonly DependencyProperty FoldGridVisibleProperty =
            DependencyProperty.Register("FoldGridVisible", typeof(Visibility), typeof(AddressRowControl), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// The number of usable cells, counted from cell 0.
        /// </summary>
        public int RealCount
        {
            get
            {
                return realCount;
            }
            set
            {
                // Assigning the same value skips RealCountChanged.
                if (value == realCount)
                    return;
                realCount = value;
                RealCountChanged(realCount);
            }
        }


        public string AddressContent
        {
            get { return (string)GetValue(AddressContentProperty); }
            set { SetValue(AddressContentProperty, value); }
        }
        /// <summary>
        /// The text of the label in column 0 of the data band.
        /// </summary>
        public static readonly DependencyProperty AddressContentProperty =
            DependencyProperty.Register("AddressContent", typeof(string), typeof(AddressRowControl), new PropertyMetadata("0"));
        /// <summary>
        /// 设置地址数组
        /// </summary>
        /// <param name="info"></param>
        public int SetAddressInfo(AddressInfo info)
        {
            // A missing block or a zero-length block is reported as overflow, and nothing is
            // placed.
            if (info == null || info.AddressNum == 0)
                return (int)GridErrorType.GridOverFlow;
            // CheckStatus also checks the continuation rows, so a wrapped block is either placed
            // in full or not at all.
            int check = CheckStatus(info);
            if (check != 0)
                return check;
            // For example, a block starting at index 7 with 5 cells ends at 12, which is past 10,
            // so 2 cells continue in the next row.
            if (info.AddressIndex + info.AddressNum > MaxGridNum)//有换行情况
            {
                int currentRow = info.AddressCurrentRow + 1;
                // WrapAction reads the untrimmed AddressNum, so it must run before the trim below.
                WrapAction(info, currentRow);
                // This shortens the block to the cells left in this row, 10 - AddressIndex; in the
                // example above, 5 becomes 3, covering cells 7 to 9. The caller's info object is
                // changed in place.
                info.AddressNum -= info.AddressIndex + info.AddressNum - MaxGridNum;
            }
            GenerateAddressControl(info);
            // After the trim, this bound is always AddressIndex + AddressNum.
            int num = info.AddressNum + info.AddressIndex > MaxGridNum ? MaxGridNum : info.AddressNum + info.AddressIndex;
            for (int i = info.AddressIndex; i < num; i++)
            {
                ButtonItems[i].IsUsed = true;
                ButtonItems[i].AddressID = info.AddressId;
            }
            // Counts the blocks in this row; Delete and Clear count it back down.
            ExistAddress++;
            IsHead = false;
            // A following row that is still empty is flagged as a head row.
            if (Index + 2 <= Owner.GridItems.Count)//保留并行属性，防止后面的元素覆盖 到并行元素所占格子上
            {
                if (Owner.GridItems[Index + 1].ExistAddress == 0 && !Owner.GridItems[Index + 1].IsHead)
                {
                    Owner.GridItems[Index + 1].IsHead = true;
                }
            }
            // 0 means success; any other value is a GridErrorType code.
            return 0;
        }

        /// <summary>
        /// 初始化背景网格
        /// </summary>
        public void InitGrid(int realNum)
        {
            //绑定可视属性
            this.dataGrid.SetBinding(Grid.VisibilityProperty, new Binding("DataGridVisible") { Source = this });
            // Both bands are bound to this control itself, so the visibility properties switch
            // between the folded and the expanded view.
            this.foldGrid.SetBinding(Grid.VisibilityProperty, new Binding("FoldGridVisible") { Source = this });          
            //绘制折叠的格子
            DrawFoldRow();
            //绘制数据格子
            DrawDataRow(realNum);
        }

        /// <summary>
        /// 绘制折叠的背景格子
        /// </summary>
        public void DrawFoldRow()
        {
            // The folded band has a "…" label in column 0, a filler spanning the cell columns, and
            // a cell in the last column.
            Border border = new Border()
            {
                BorderBrush = new SolidColorBrush(Colors.LightGray),
                BorderThickness = new Thickness(1, 0, 0, 1)              
            };
            border.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFDEE6D7"));
            TextBlock txtDesc = new TextBlock();
            txtDesc.Text = "…";
            txtDesc.FontFamily = new FontFamily("宋体");
            txtDesc.FontSize = 16;
            txtDesc.TextAlignment = TextAlignment.Center;
            txtDesc.HorizontalAlignment = HorizontalAlignment.Center;
            txtDesc.VerticalAlignment = VerticalAlignment.Center;
            txtDesc.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF8B8B8B"));
            border.Child=txtDesc;
            border.SetValue(Grid.RowProperty, 0);
            border.SetValue(Grid.ColumnProperty, 0);
            this.foldGrid.Children.Add(border);
            Border border1 = new Border()
            {
                BorderBrush = new SolidColorBrush(Colors.LightGray),
                BorderThickness = new Thickness(0, 0, 1, 1)              
            };
            border1.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFDEE6D7"));

            border1.SetValue(Grid.RowProperty, 0);
            border1.SetValue(Grid.ColumnProperty, 1);
            // ColumnsNum - 2 spans columns 1 to ColumnsNum - 2; with 12 columns, that is all ten
            // cell columns.
            border1.SetValue(Grid.ColumnSpanProperty, ColumnsNum - 2);
            this.foldGrid.Children.Add(border1);
     
            Border Button = new Border()
            {
                BorderBrush = new SolidColorBrush(Colors.LightGray),
                BorderThickness = new Thickness(0, 0, 0, 0),
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF2F3F5"))
            };

            Button.SetValue(Grid.RowProperty, 0);
            Button.SetValue(Grid.ColumnProperty, ColumnsNum - 1);
            Button.SetValue(Grid.ColumnSpanProperty, 1);

            this.foldGrid.Children.Add(Button);
        }


        /// <summary>
        /// 绘制数据的背景格子
        /// </summary>
        /// <param name="realNum">可用格子数量</param>
        public void DrawDataRow(int realNum)
        {
            // ButtonItems is reused if it already exists, so calling this again appends more
            // buttons instead of replacing them.
            if (ButtonItems == null)
            {
                ButtonItems = new List<AddressButtonControl>();
            }
            // The band's rows come from the RowDefinitions declared in the XAML.
            int row = dataGrid.RowDefinitions.Count;
            Border border = new Border()
            {
                BorderBrush = new SolidColorBrush(Colors.LightGray),
                BorderThickness = new Thickness(1, 0, 1, 1)
            };
            TextBlock txtDesc = new TextBlock();

            txtDesc.VerticalAlignment = VerticalAlignment.Center;
            txtDesc.HorizontalAlignment = HorizontalAlignment.Center;
            txtDesc.FontSize = 14;
            txtDesc.FontFamily = new FontFamily("Microsoft YaHei");
            txtDesc.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF666666"));
            txtDesc.SetBinding(TextBlock.TextProperty, new Binding("AddressContent") { Source = this });
            border.Child = txtDesc;
            border.SetValue(Grid.RowProperty, 0);
            border.SetValue(Grid.ColumnProperty, 0);
            // The label spans the first two rows, matching the two-row span that
            // GenerateAddressControl gives each address block.
            border.SetValue(Grid.RowSpanProperty, 2);
            this.dataGrid.Children.Add(border);

            for (int r = 0; r < row; r++)
            {
                // Even rows are a plain shaded strip across the cell columns. Odd rows hold the
                // clickable cells.
                if ((r) % 2 == 0)
                {
                    Border border1 = new Border()
                    {
                        BorderBrush = new SolidColorBrush(Colors.LightGray),
                        BorderThickness = new Thickness(0, 0, 1, 1),
                        Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF1F1F1"))
                    };
                    border1.SetValue(Grid.RowProperty, r);
                    border1.SetValue(Grid.ColumnProperty, 1);
                    border1.SetValue(Grid.ColumnSpanProperty, ColumnsNum - 2);
                    this.dataGrid.Children.Add(border1);

                    Border Button = new Border()
                    {
                        BorderBrush = new SolidColorBrush(Colors.LightGray),
                        BorderThickness = new Thickness(0, 0, 0, 0),
                        Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF2F3F5"))
                    };

                    Button.SetValue(Grid.RowProperty, r);
                    Button.SetValue(Grid.ColumnProperty, ColumnsNum - 1);
                    Button.SetValue(Grid.ColumnSpanProperty, 1);
                    this.dataGrid.Children.Add(Button);
                }
                else
                {
                    // Columns 1 to ColumnsNum - 2 get a cell button each, and the last column gets
                    // a filler.
                    for (int c = 1; c < ColumnsNum; c++)
                    {
                        if (c != ColumnsNum - 1)
                        {
                            Border border1 = new Border()
                            {
                                BorderBrush = new SolidColorBrush(Colors.LightGray),
                                BorderThickness = new Thickness(0, 0, 1, 1),
                            };

                            AddressButtonControl btn = new AddressButtonControl();
                            btn.Owner = this;
                            // The button index is the column minus one, because column 0 holds the
                            // label.
                            btn.Index = c - 1;
                            // Cells past the usable count start disabled; with realNum 6, columns
                            // 7 to 10, which are cells 6 to 9, are disabled.
                            btn.IsEnable = c <= realNum;
                            border1.Child = btn;
                            border1.SetValue(Grid.RowProperty, r);
                            border1.SetValue(Grid.ColumnProperty, c);
                            ButtonItems.Add(btn);
                            this.dataGrid.Children.Add(border1);
                        }
                        else
                        {
                            Border border1 = new Border()
                            {
                                BorderBrush = new SolidColorBrush(Colors.LightGray),
                                BorderThickness = new Thickness(0, 0, 0, 0),
                                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF2F3F5"))
                            };
                            border1.SetValue(Grid.RowProperty, r);
                            border1.SetValue(Grid.ColumnProperty, c);
                            this.dataGrid.Children.Add(border1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 换行行为
        /// </summary>
        /// <param name="info"></param>
        /// <param name="row"></param>
        public void WrapAction(AddressInfo info, int row)
        {
            // Cells that do not fit in this row; for index 7 with 5 cells, this is 2.
            int tmpNum = info.AddressIndex + info.AddressNum - MaxGridNum;//临时创建剩余的地址个数
            // Without a next row, nothing is carried over. CheckStatus has already reported
            // GridOverFlow for this case.
            if (Owner.GridItems.Count < Index + 2)//处理并行关系
                return;
            // The continuation starts at cell 0 of the next row, keeps the same AddressId, and
            // gets an empty name.
            AddressInfo temInfo = new AddressInfo
            {
                AddressNum = tmpNum,
                AddressIndex = 0,
                AddressName = "",
                AddressToolTips = info.AddressToolTips,
                AddressRow = this.Index + 1,
                AddressId = info.AddressId,
                AddressCurrentRow = row,
                AddressRowSpan = info.AddressRowSpan,
                AddressType = info.AddressType,
                RegisterAddress = info.RegisterAddress + MaxGridNum - info.AddressIndex
            };
            // The continuation is also added to the owner's owner's address list.
            Owner.Owner.AddressList.Add(temInfo);
            // The call to SetAddressInfo may wrap again if the carried-over part is still longer
            // than 10. Its return value is not checked here.
            Owner.GridItems[this.Index + 1].SetAddressInfo(temInfo);
        }


        /// <summary>
        /// 返回该地址块是否可用,每次只能添加一个地址块
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public int CheckStatus(AddressInfo info)
        {
            //检查原有格是否存在
            int num = info.AddressIndex + info.AddressNum > MaxGridNum ? MaxGridNum : info.AddressIndex + info.AddressNum;
            // Each cell the block would cover in this row is checked; cells already held by the
            // same AddressId count as free.
            for (int i = info.AddressIndex; i < num; i++)
            {
                // A cell used by another block gives GridConflict. A conflict found at an earlier
                // cell is reported before any disabled cell found later.
                if (ButtonItems[i].IsUsed && ButtonItems[i].AddressID != info.AddressId) // 地址和已使用，但是地址ID 不相同则是地址冲突
                    return (int)GridErrorType.GridConflict;
                // A disabled cell, one past the usable count, gives GridOverFlow.
                if (!ButtonItems[i].IsEnable)
                    return (int)GridErrorType.GridOverFlow;
            }
            if (info.AddressIndex + info.AddressNum > MaxGridNum)//有溢出，检查下一行是否可以添加
            {
                // A block that overflows the last row of the grid cannot wrap.
                if (Index + 1 > Owner.GridItems.Count - 1)
                    return (int)GridErrorType.GridOverFlow;
                AddressInfo tempInfo = new AddressInfo
                {
                    AddressIndex = 0,
                    AddressNum = (info.AddressIndex + info.AddressNum) - MaxGridNum,
                    AddressName = "",
                    AddressToolTips = info.AddressToolTips,
                    AddressRow = this.Index + 1,
                    AddressId = info.AddressId,
                };
                // The leftover part is checked against the next row the same way, so a long block
                // is checked across every row it would reach.
                return Owner.GridItems[this.Index + 1].CheckStatus(tempInfo);
            }
            return 0;
        }
        /// <summary>
        /// 通过地址信息生成一个地址控件
        /// </summary>
        /// <param name="addressInfo"></param>
        public void GenerateAddressControl(AddressInfo addressInfo)
        {
            // The width comes from Owner.GridWidth when there is an Owner, and from ColumnWidth
            // otherwise.
            double width = Owner == null ? ColumnWidth : Owner.GridWidth;
            AddressControl AddressCtrl = new AddressControl(width);
            AddressCtrl.AddressName = addressInfo.AddressName;
            AddressCtrl.AddressToolTips = addressInfo.AddressToolTips;
            AddressCtrl.AddressMode = addressInfo.AddressType;

            // Columns are offset by one past the label column. The span is the block's cell count
            // in this row, after any trim by SetAddressInfo.
            AddressCtrl.SetValue(Grid.ColumnProperty, addressInfo.AddressIndex + 1);
            AddressCtrl.SetValue(Grid.RowProperty, 0);
            AddressCtrl.SetValue(Grid.ColumnSpanProperty, addressInfo.AddressNum);
            AddressCtrl.SetValue(Grid.RowSpanProperty, 2);
            // The control's button is hidden unless this piece is the last row of the block's row
            // span.
            if (addressInfo.AddressCurrentRow != addressInfo.AddressRowSpan - 1)
            {
                AddressCtrl.isBtnVisible = false;
            }
            AddressCtrl.DataContext = Owner.DataContext;//如果地址控件的源数据上下文为空，绑定它个数据上下文，绑定失效，这里也可以选择在AddressControl的VM中创建一个空值的绑定目标
            AddressCtrl.DataSource = addressInfo;
            dataGrid.Children.Add(AddressCtrl);
            // Values received earlier are shown again. Otherwise the control shows one "0000" per
            // cell.
            if (addressInfo.AddressRecMsg != null && addressInfo.AddressRecMsg.Count > 0)
            {
                AddressCtrl.AddressValue = addressInfo.AddressRecMsg;
            }
            else
            {
                List<string> count = new List<string>();
                for (int i = 0; i < addressInfo.AddressNum; i++)
                {
                    count.Add("0000");
                }
                AddressCtrl.AddressValue = count;
            }
            if (Items == null)
                Items = new List<AddressControl>();
            Items.Add(AddressCtrl);

        }

        /// <summary>
        /// 删除该行列表中一个组件
        /// </summary>
        /// <param name="addressID"></param>
        public void Delete(int addressID)
        {
            List<FrameworkElement> frameworks = new List<FrameworkElement>();

            // Only the first control with this AddressId in the row is removed.
            foreach (FrameworkElement fe in this.dataGrid.Children)
            {
                if (fe is AddressControl) //实际控件类型的可判断控件
                {                   
                    AddressControl addressControl = (AddressControl)fe;
                    if (addressControl.DataSource.AddressId == addressID)
                    {
                        this.dataGrid.Children.Remove(fe);
                        ExistAddress--;
                        Items.Remove(addressControl);
                        ResetState(addressControl.DataSource);
                        // The loop ends here because the Children collection has just been
                        // changed, and continuing the foreach over it would throw.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 重置地址布局的状态
        /// </summary>
        /// <param name="info"></param>
        public void ResetState(AddressInfo info)
        {
            int num = info.AddressIndex + info.AddressNum > MaxGridNum ? MaxGridNum : info.AddressIndex + info.AddressNum;
            // Frees the cells this piece covered and sets their AddressID to -1.
            for (int i = info.AddressIndex; i < num; i++)
            {
                ButtonItems[i].IsUsed = false;
                ButtonItems[i].AddressID = -1;
            }
            // A continuation piece, where AddressCurrentRow is not 0, also deletes the piece in
            // the row before it. That deletion runs ResetState again, so the removal walks back
            // toward the block's first row.
            if (info.AddressCurrentRow != 0 && Owner.GridItems.Count > info.AddressRow - 1)
            {
                Owner.GridItems[info.AddressRow - 1].Delete(info.AddressId);
            }
        }


        /// <summary>
        /// 更新接收区域接受到的消息
        /// </summary>
        /// <param name="id"></param>
        /// <param name="msg"></param>
        public void UpdataRecvMsg(int id, List<string> msg, bool isNG, int num = 0)
        {
            // The work runs synchronously on the UI dispatcher so that it can touch the controls
            // from any calling thread.
            CurrentUIHelper.Instance.GetDispatcher.Invoke(new Action(() => {
                bool breakLoop = false;
                foreach (FrameworkElement fe in this.dataGrid.Children)
                {
                    if (fe is AddressControl)
                    {
                        AddressControl addressControl = fe as AddressControl;

                        if (addressControl.DataSource.AddressId == id)
                        {
                            // isNG clears the shown value and the stored received values.
                            // Otherwise the control takes its slice of msg, starting at offset
                            // num.
                            addressControl.AddressValue = "";
                            if (isNG)
                            {
                                addressControl.DataSource.AddressRecMsg.Clear();
                                addressControl.AddressValue = "";
                            }
                            else
                            {
                                // The slice is skipped when msg is too short, but the offset still
                                // advances.
                                if (msg.Count >= num + addressControl.DataSource.AddressNum)
                                {
                                    addressControl.AddressValue = msg.GetRange(num, addressControl.DataSource.AddressNum);
                                    addressControl.DataSource.AddressRecMsg = msg.GetRange(num, addressControl.DataSource.AddressNum);
                                }
                                // For example, a 5-cell block split 3 + 2 takes msg[0..2] in this
                                // row and msg[3..4] in the next.
                                num += addressControl.DataSource.AddressNum;
                            }
                            // The walk stops at the piece that is the last row of the block's
                            // span.
                            if (addressControl.DataSource.AddressCurrentRow == addressControl.DataSource.AddressRowSpan - 1)
                            {
                                breakLoop = true;
                            }
                            break;
                        }
                    }
                }
                // If this row has no piece with the id, or this piece is not the last one, the
                // call moves on to the next row with the updated offset.
                if (!breakLoop)
                {
                    Owner.GridItems[Index + 1].UpdataRecvMsg(id, msg, isNG, num);
                }
            }));
        }

        /// <summary>
        /// 更新该地址的类型
        /// </summary>
        /// <param name="id">地址id</param>
        /// <param name="type">类型</param>
        public void UpdateAddressType(int id, int type)
        {
            // Runs on the UI dispatcher and follows the block's pieces row by row, in the same way
            // as UpdataRecvMsg.
            CurrentUIHelper.Instance.GetDispatcher.Invoke(new Action(() => {
                bool breakLoop = false;
                foreach (FrameworkElement fe in this.dataGrid.Children)
                {
                    if (fe is AddressControl)
                    {
                        AddressControl addressControl = fe as AddressControl;
                        if (addressControl.DataSource.AddressId == id)
                        {
                            // Only types 0 to 3 index the color table. Any other value leaves the
                            // color and the type unchanged, but the walk to the next rows still
                            // goes on.
                            if (type >= 0 && type < 4)
                            {
                                addressControl.AddressColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(AddressDataSetBase.gridColorArray[type]));
                                addressControl.DataSource.AddressType = type;
                            }
                            if (addressControl.DataSource.AddressCurrentRow == addressControl.DataSource.AddressRowSpan - 1)
                            {
                                breakLoop = true;
                            }
                            break;
                        }
                    }
                }
                if (!breakLoop)
                {
                    Owner.GridItems[Index + 1].UpdateAddressType(id, type);
                }
            }));
        }

        /// <summary>
        /// 清除当前行所包含的地址控件
        /// </summary>
        public void Clear()
        {
            List<AddressControl> addressControls = new List<AddressControl>();
            // The controls are collected first and removed in a second loop, because removing from
            // Children inside its own foreach would throw.
            foreach (FrameworkElement fe in this.dataGrid.Children)
            {
                if (fe is AddressControl) //实际控件类型的可判断控件
                {
                    AddressControl addressControl = (AddressControl)fe;
                    addressControls.Add(addressControl);
                }
            }
            foreach (var item in addressControls)
            {
                this.dataGrid.Children.Remove(item);
                ExistAddress--;
                // ResetState frees the cells, and for a continuation piece it also deletes the
                // earlier pieces in the previous rows.
                this.ResetState(item.DataSource);
            }
        }

        /// <summary>
        /// Collects, without duplicates, the AddressIds that occupy the last subNum usable cells
        /// [RealCount - subNum, RealCount). For example, RealCount 8 and subNum 2 checks cells 6
        /// and 7. The result is true whenever outId is not empty, including ids it already held on
        /// entry.
        /// </summary>
        public bool CheckRegisterChangedID(int subNum, ref List<int> outId)
        {
            for (int i = this.RealCount - subNum; i < this.RealCount; i++)
            {

                if (ButtonItems[i].IsUsed)
                {

                    if (!outId.Contains(ButtonItems[i].AddressID))
                        outId.Add(ButtonItems[i].AddressID);
                }
            }
            return outId.Count > 0;
        }

        public void RealCountChanged(int count)
        {

            // A count of 0 leaves every cell as it is.
            if (count == 0)
                return;
            // Cells from count to 9 are only disabled. Raising the count later does not re-enable
            // them here.
            for (int i = count; i < MaxGridNum; i++)
            {
                ButtonItems[i].IsEnable = false;
            }
        }

        /// <summary>
        /// 模板更新地址块控件
        /// </summary>
        /// <param name="width"></param>
        public void AddressControlUpdata(double width)
        {
            // Applies a new column width to every placed block; does nothing while no block has
            // been placed.
            if (Items == null)
                return;
            foreach (AddressControl item in Items)
            {
                item.ColumnWidth = width;
            }
        }

        /// <summary>
        /// Return codes of SetAddressInfo and CheckStatus, where 0 means success.
        /// </summary>
        public enum GridErrorType : int
        {
            GridConflict = 1,//起始地址重叠
            GridOverFlow = 2,//溢出
        }
    }
}
