/*
 * Builds a register-address table inside addressStack as a list of AddressRowControl rows, each
 * with up to AddressRowControl.MaxGridNum cells, sized from Owner.RegisterNum and labelled from
 * Owner.HeadAddress. On Loaded it draws cell borders and, unless isMax is set, builds the rows and
 * repaints them from Owner.AddressList. RePaintGrid clears every row, places each AddressInfo back
 * into the row given by its AddressRow, and recounts Owner.CurAddressNum. It then either folds
 * empty rows or refreshes the hide state. Folding and ResetHead keep one rule: the first row of
 * each run of empty rows is the head, shown as a 10-pixel fold bar, while the other empty rows
 * collapse. RegisterNumChanged grows or shrinks the rows and their enabled cells in place, and
 * stack height is recomputed from 57 pixels per row.
 */
using GateWay.XmlParser.ParamTab;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GateWay.XmlUI.ParamTab
{
    /// <summary>
    /// AddressGridControl.xaml 的交互逻辑
    /// </summary>
    public partial class AddressGridControl : UserControl
    {
        /// <summary>
        /// Base table widths for English and for other languages. GridWidth subtracts 15 pixels for
        /// the row-number column before dividing the rest among the columns.
        /// </summary>
        private readonly double GridENWidth = 745;
        private readonly double GridCHWidth = 642;
        /// <summary>
        /// When true, Loaded only passes the cached width to rows that already exist instead of
        /// building and repainting them, so it must be set before the control loads.
        /// </summary>
        public bool isMax = false;
        /// <summary>
        /// Row controls kept in the same order as addressStack.Children, so list index equals row
        /// index. RegisterNumChanged removes from both at the same index and relies on them staying
        /// aligned.
        /// </summary>
        public List<AddressRowControl> GridItems = null;
        /// <summary>
        /// Cached per-column width; 0 means it has not been computed yet.
        /// </summary>
        private double gridWidth = 0;

        public AddressGridControl()
        {
            this.InitializeComponent();
            this.Loaded += Grid_Loaded;
        }

        /// <summary>
        /// Data set that supplies RegisterNum, HeadAddress and AddressList. It must be assigned
        /// before Loaded fires, because InitGrid and RePaintGrid read it.
        /// </summary>
        public AddressDataSet Owner
        {
            get;
            set;
        }

        public double GridWidth
        {
            get
            {
                // Computed once on first read and cached afterwards. The last column is excluded
                // from the count. Example: English gives 745 - 15 = 730, and with 11 column
                // definitions the width is 730 / 10 = 73.
                if (gridWidth == 0)
                {
                    int realColCount = mainGrid.ColumnDefinitions.Count - 1;
                    double oldWidth = Apps.Localization.AppLocalizationService.GetLang("Language") == "English" ? GridENWidth - 15 : GridCHWidth - 15;//15行号占的宽度
                    gridWidth = oldWidth / realColCount;
                }
                return gridWidth;
            }
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Borders are added on every load, including in max mode.
            InsertFrameForGrid(mainGrid);
            if (!isMax)
            {
                InitGrid();
                RePaintGrid();
            }

            // In max mode the existing rows are only resized to the current column width.
            if (isMax) AddressControlUpdata();
        }

        /// <summary>
        /// 给表格插入边框
        /// </summary>
        /// <param name="grid"></param>
        public void InsertFrameForGrid(Grid grid)
        {
            // Every column except the last gets a light-gray border. Only the first column draws a
            // left edge, so neighbouring cells do not draw a double line. The last column gets no
            // border and a fixed fill color. Grid.Row is never set, so all borders are placed in
            // row 0.
            int rowCount = grid.RowDefinitions.Count;
            int colCount = grid.ColumnDefinitions.Count;
            for (int i = 0; i < rowCount + 1; i++)
            {
                for (int j = 0; j < colCount; j++)
                {

                    if (j != colCount - 1)
                    {
                        Border bor = new Border()
                        {
                            BorderBrush = new SolidColorBrush(Colors.LightGray),
                            BorderThickness = j == 0 ? new Thickness(1, 1, 1, 1) : new Thickness(0, 1, 1, 1)
                        };
                        Grid.SetColumn(bor, j);
                        grid.Children.Add(bor);
                    }
                    else
                    {
                        Border bor = new Border()
                        {
                            BorderBrush = new SolidColorBrush(Colors.LightGray),
                            BorderThickness = new Thickness(0, 0, 0, 0),
                            Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF2F3F5"))
                        };
                        Grid.SetColumn(bor, j);
                        grid.Children.Add(bor);
                    }
                }
            }
        }

        /// <summary>
        /// 初始化表格
        /// </summary>
        public void InitGrid()
        {
            // Creates the list on first use and returns early if rows already exist, so repeated
            // loads do not add duplicate rows.
            if (GridItems == null)
            {
                GridItems = new List<AddressRowControl>();
            }

            if (GridItems.Count > 0)
            {
                return;
            }

            // Ceiling division. For example, if MaxGridNum were 10, a RegisterNum of 25 gives (25
            // + 9) / 10 = 3 rows.
            int RowCount = (Owner.RegisterNum + (AddressRowControl.MaxGridNum - 1)) / AddressRowControl.MaxGridNum;

            for (int i = 0; i < RowCount; i++)
            {
                // Full rows get MaxGridNum cells and the last row gets the remainder: 25 registers
                // give rows of 10, 10 and 5.
                int realCount = Owner.RegisterNum - i * AddressRowControl.MaxGridNum >= AddressRowControl.MaxGridNum ? AddressRowControl.MaxGridNum : Owner.RegisterNum - (i * AddressRowControl.MaxGridNum);
                AddressRowControl childItem = GenerateGridRow(i, realCount);
                // The first row starts as head. ResetHead recomputes head flags later, after any
                // structural change.
                if (i == 0)
                {
                    childItem.IsHead = true;
                }
                GridItems.Add(childItem);
                this.addressStack.Children.Add(childItem);
            }
            //整个Grid注册地址与接收信息相隔1像素
            this.addressStack.Height = RowCount * 57 + 1;
        }

        private AddressRowControl GenerateGridRow(int index, int realCount)
        {
            // Each row's label is HeadAddress plus index × MaxGridNum; for example, head 100 and
            // row 2 give 120 when MaxGridNum is 10.
            AddressRowControl childItem = new AddressRowControl(realCount, GridWidth);
            childItem.Index = index;
            childItem.Owner = this;
            childItem.AddressContent = ((Owner.HeadAddress) + index * AddressRowControl.MaxGridNum).ToString();
            return childItem;
        }

        /// <summary>
        /// 折叠表格行,判断是否存在折叠行
        /// </summary>
        /// <returns></returns>
        public bool FoldAction()
        {
            // Returns false and changes nothing when no row is empty (ExistAddress 0). Otherwise,
            // empty head rows show only the fold bar, other empty rows collapse entirely, and
            // non-empty rows are counted as visible without having their visibility touched.
            bool result = false;
            foreach (AddressRowControl info in GridItems)
            {
                if (info.ExistAddress == 0)
                {
                    result = true;
                    break;
                }
            }
            if (result)
            {
                int CollapsedNum = 0; //折叠的行
                int visibleNum = 0;  //显示的行
                for (int i = 0; i < GridItems.Count; i++)
                {
                    if (GridItems[i].IsHead && GridItems[i].ExistAddress == 0)
                    {

                        GridItems[i].FoldGridVisible = Visibility.Visible;
                        GridItems[i].DataGridVisible = Visibility.Collapsed;
                        CollapsedNum++;
                    }
                    else if (!GridItems[i].IsHead && GridItems[i].ExistAddress == 0)
                    {
                        GridItems[i].FoldGridVisible = Visibility.Collapsed;
                        GridItems[i].DataGridVisible = Visibility.Collapsed;
                    }
                    else
                    {
                        visibleNum++;
                    }
                }
                //折叠的行高度是10，其他行为57
                addressStack.Height = visibleNum * 57 + CollapsedNum * 10 + 1;
            }
            return result;
        }

        /// <summary>
        /// 展开表格行
        /// </summary>
        public void UnfoldAction()
        {
            // Restores the data view on every row and resets the height to the unfolded value.
            for (int i = 0; i < GridItems.Count; i++)
            {
                GridItems[i].FoldGridVisible = Visibility.Collapsed;
                GridItems[i].DataGridVisible = Visibility.Visible;
            }
            this.addressStack.Height = GridItems.Count * 57 + 1;
        }


        /// <summary>
        /// 头行地址发生变化后，每行头地址更改
        /// </summary>
        /// <param name="headAddress"></param>
        internal void HeadAddressChanged(int headAddress)
        {
            // Relabels each row from the new head address; for example, head 200 gives 200, 210,
            // 220 when MaxGridNum is 10. Cell contents are repainted only when address entries
            // exist.
            for (int i = 0; i < GridItems.Count; i++)
            {
                GridItems[i].AddressContent = (headAddress + (i * AddressRowControl.MaxGridNum)).ToString();
            }
            if (Owner.AddressList.Count > 0)
            {
                RePaintGrid();
            }
        }

        /// <summary>
        /// 寄存器地址个数变化
        ///     升高：指向新的按钮，指向新的标签
        ///     降低：折叠行的头行地址需要考虑
        /// </summary>
        /// <param name="isAddGrid"></param>
        /// <param name="registerNum"></param>
        internal void RegisterNumChanged(bool isAddGrid, int registerNum)
        {
            // registerNum is the new register count and isAddGrid gives the direction of the
            // change. Growth that fits in the current last row only enables cells. For example,
            // going from 23 to 27 keeps 3 rows, with end = 7 and start = 3, so cells 3 to 6 are
            // enabled.
            if (isAddGrid)
            {
                int rowCount = (registerNum + (AddressRowControl.MaxGridNum - 1)) / AddressRowControl.MaxGridNum;

                if (rowCount == GridItems.Count)//个数的增加都在原始行内
                {
                    // A remainder of 0 means the last row is now full, so cells up to MaxGridNum
                    // are enabled.
                    int end = registerNum % AddressRowControl.MaxGridNum == 0 ? AddressRowControl.MaxGridNum : registerNum % AddressRowControl.MaxGridNum;
                    int start = GridItems[rowCount - 1].RealCount;
                    for (int i = start; i < end; i++)
                    {
                        GridItems[rowCount - 1].RealCount++;
                        GridItems[rowCount - 1].ButtonItems[i].IsEnable = true;
                    }
                }
                else//生成新的行，原始行最好补满
                {
                    // When new rows are needed, the old last row is first filled to MaxGridNum
                    // enabled cells.
                    if (GridItems[GridItems.Count - 1].RealCount != AddressRowControl.MaxGridNum)//原始行如果不满10 补充完整
                    {
                        int start = GridItems[GridItems.Count - 1].RealCount;
                        for (int i = start; i < AddressRowControl.MaxGridNum; i++)
                        {
                            GridItems[GridItems.Count - 1].RealCount++;
                            GridItems[GridItems.Count - 1].ButtonItems[i].IsEnable = true;
                        }
                    }

                    for (int i = GridItems.Count; i < rowCount; i++)
                    {
                        // New rows are full except the final one, which takes registerNum %
                        // MaxGridNum cells; 27 registers give a third row of 7.
                        int realCount = registerNum - i * AddressRowControl.MaxGridNum >= AddressRowControl.MaxGridNum ? AddressRowControl.MaxGridNum : registerNum % AddressRowControl.MaxGridNum;
                        var controlustom = GenerateGridRow(i, realCount);
                        GridItems.Add(controlustom);
                        addressStack.Children.Add(controlustom);
                    }

                    // Unfolded height is recomputed for the new row count, and head flags are
                    // rebuilt because new rows start empty.
                    addressStack.Height = GridItems.Count * 57 + 1;
                    ResetHead();
                }
            }
            else if (!isAddGrid)
            {
                int rowCount = (registerNum + (AddressRowControl.MaxGridNum - 1)) / AddressRowControl.MaxGridNum;
                if (rowCount == GridItems.Count)//个数的减少都在原始行内
                {
                    // Shrinking within the same row count: row is the index of the last kept row.
                    // For example, 27 registers give row 2 and removeCount 7. If that row has
                    // RealCount 9, then delCount is 2, cells 7 and 8 are deleted and RealCount
                    // drops to 7.
                    int row = registerNum / AddressRowControl.MaxGridNum;
                    int removeCount = registerNum + 1 - row * AddressRowControl.MaxGridNum < 0 ? 0 : registerNum - row * AddressRowControl.MaxGridNum;
                    int delCount = GridItems[row].RealCount - removeCount;
                    int end = GridItems[row].RealCount;
                    int start = GridItems[row].RealCount - delCount;
                    for (int i = start; i < end; i++)
                    {
                        // Each cell is deleted through its AddressID, not its position.
                        int id = GridItems[row].ButtonItems[i].AddressID;
                        GridItems[row].Delete(id);
                    }

                    GridItems[row].RealCount -= delCount;
                }
                else//减少行 地址个数是10的倍数
                {
                    // Trailing rows are cleared and then removed from both GridItems and
                    // addressStack at the same index. Working backwards keeps the lower indices
                    // valid.
                    for (int i = GridItems.Count - 1; i >= rowCount; i--)
                    {
                        GridItems[i].Clear();
                        GridItems.RemoveAt(i);
                        addressStack.Children.RemoveAt(i);
                    }

                    // If the new count is not a multiple of MaxGridNum, the cells past the
                    // remainder in the new last row are disabled. For example, 17 registers leave
                    // cells 7 to 9 disabled and RealCount reduced by 3.
                    if ((registerNum % AddressRowControl.MaxGridNum) != 0)
                    {
                        for (int i = registerNum % AddressRowControl.MaxGridNum; i < AddressRowControl.MaxGridNum; i++)
                        {
                            GridItems[GridItems.Count - 1].RealCount--;
                            GridItems[GridItems.Count - 1].ButtonItems[i].IsEnable = false;
                        }
                    }
                    addressStack.Height = GridItems.Count * 57 + 1;
                    ResetHead();
                }
            }
        }

        /// <summary>
        /// 删除寄存器地址
        /// </summary>
        /// <param name="addressInfo"></param>
        public void DeleteAddress(AddressInfo addressInfo)
        {
            // The target row is AddressRow plus AddressRowSpan - AddressCurrentRow - 1. For
            // example, a span of 2 with current row 0 deletes from AddressRow + 1.
            int row = addressInfo.AddressRowSpan - addressInfo.AddressCurrentRow - 1;
            GridItems[addressInfo.AddressRow + row].Delete(addressInfo.AddressId);
            ResetHead();
        }

        public void ClearAll()
        {
            // Deletes the address of every enabled cell in every row, then recomputes head flags.
            for (int i = 0; i < GridItems.Count; i++)
            {
                for (int j = 0; j < GridItems[i].RealCount; j++)
                {
                    int id = GridItems[i].ButtonItems[j].AddressID;
                    GridItems[i].Delete(id);
                }
            }
            ResetHead();
        }

        /// <summary>
        /// 重新设置头行
        /// </summary>
        private void ResetHead()
        {
            // A row is head only when it is empty and is either the first row or follows a
            // non-empty row. Example: rows empty, empty, filled, empty, empty give heads at rows 0
            // and 3.
            for (int i = 0; i < GridItems.Count; i++)
            {
                if (GridItems[i].ExistAddress == 0)//无地址的行
                {
                    if (i == 0)//第一行就是无地址
                    {
                        GridItems[i].IsHead = true;
                    }
                    else
                    {
                        //若上一行是首行或者无地址行
                        if (GridItems[i - 1].IsHead || GridItems[i - 1].ExistAddress == 0)
                        {
                            GridItems[i].IsHead = false;
                        }
                        else
                        {
                            GridItems[i].IsHead = true;
                        }
                    }
                }
                else
                {
                    GridItems[i].IsHead = false;
                }
            }
        }

        /// <summary>
        /// 更新接收信息
        /// </summary>
        /// <param name="addressInfo"></param>
        /// <param name="isNG"></param>
        public void UpdataRecvMsg(AddressInfo addressInfo, bool isNG)
        {
            // Entries whose AddressRow lies past the last row are ignored.
            if (addressInfo.AddressRow < GridItems.Count)
            {
                GridItems[addressInfo.AddressRow].UpdataRecvMsg(addressInfo.AddressId, addressInfo.AddressRecMsg, isNG, 0);
            }
        }

        /// <summary>
        /// 刷新地址类型
        /// </summary>
        /// <param name="addressInfo"></param>
        public void UpdateAddressType(AddressInfo addressInfo)
        {
            // Same row-range guard as UpdataRecvMsg.
            if (addressInfo.AddressRow < GridItems.Count)
            {
                GridItems[addressInfo.AddressRow].UpdateAddressType(addressInfo.AddressId, addressInfo.AddressType);
            }
        }


        /// <summary>
        /// 寄存器地址个数改变时检测被改变的ID序列
        /// </summary>
        /// <param name="num">改变的个数，正为增加 负为减少</param>
        /// <param name="outId">输出被删除的ID</param>
        /// <returns></returns>
        public bool CheckRegisterChangedID(int num, ref List<int> outId)
        {
            // Scans from row num / MaxGridNum onward. For each row, cells from index num - i ×
            // MaxGridNum (minimum 0) up to RealCount are asked for their IDs. Example: num 17 with
            // rows of 10, 10 and 5 checks cells 7 to 9 of row 1 and cells 0 to 4 of row 2.
            int row = num / AddressRowControl.MaxGridNum;
            for (int i = row; i < GridItems.Count; i++)
            {
                List<int> ids = new List<int>();
                int start = (num - i * AddressRowControl.MaxGridNum) < 0 ? 0 : num - i * AddressRowControl.MaxGridNum;
                int count = GridItems[i].RealCount - start;
                if (GridItems[i].CheckRegisterChangedID(count, ref ids))
                {
                    // Union merges the new IDs into outId without duplicates.
                    outId = outId.Union(ids).ToList();
                }
            }
            // Also returns true when outId already held IDs on entry.
            return outId.Count > 0;
        }


        public void RePaintGrid()
        {
            if (Owner.AddressList != null && Owner.AddressList.Count > 0)
            {
                // Everything is cleared and the count reset first, so the re-placement below
                // starts from empty rows.
                ClearAll();
                Owner.CurAddressNum = 0;
                foreach (AddressInfo item in Owner.AddressList)
                {
                    // Entries pointing outside the current rows are logged and skipped rather than
                    // placed.
                    if (item.AddressRow < 0 || item.AddressRow >= GridItems.Count)
                    {
                        Apps.Log.LogHelper.objLog.Error("info.AddressRow is outofrange:" + item.AddressRow);
                        continue;
                    }

                    // An entry is counted only when SetAddressInfo returns 0 and its
                    // AddressCurrentRow is 0, so an entry spanning several rows is counted once.
                    if (GridItems[item.AddressRow].SetAddressInfo(item) == 0)
                    {
                        if (item.AddressCurrentRow == 0)
                        {
                            Owner.CurAddressNum++;
                        }
                    }
                }
            }

            // Runs even when AddressList is empty. Owner folds when its ShowType matches the
            // localized text for showLang, and otherwise updates whether rows can be hidden.
            if (Owner.ShowType == Apps.Localization.AppLocalizationService.GetLang(AddressDataSetBase.showLang))
            {
                Owner.FoldAction();
            }
            else
            {
                Owner.UpdataCanHide();
            }
        }

        public void AddressControlUpdata()
        {
            foreach (var item in GridItems)
            {
                // Each row is resized to the cached column width.
                item.AddressControlUpdata(GridWidth);
            }
        }
    }
}
