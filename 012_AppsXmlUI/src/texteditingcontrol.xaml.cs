/*
 * An expression editor in which double-clicking a node in the subtree view inserts a reference
 * into ExpressBox. The handler picks one of three modes. When the popup was opened from
 * ExpressBox, it replaces the text between the square brackets around the caret with "<name>".
 * When the caret sits inside angle brackets, it replaces their content with the bare name.
 * Otherwise it inserts the node's full dotted path from the root inside angle brackets.
 * GetIncludedStringInfo finds the bracket span, and the InsertText and RemoveText helpers edit the
 * text, move the caret and give focus back to the box.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Apps.UIHelper.Extern;
using Apps.Data.Common;

namespace Apps.XmlUI
{
    /// <summary>
    /// TextEditingControl.xaml 的交互逻辑
    /// </summary>
    public partial class TextEditingControl : UserControl
    {
        public TextEditingControl()
        {
            InitializeComponent();
        }

        private void SubTreeView_OnOnTreeNodeDoubleClick(object sender, ObjectEventArgs e)
        {
            SubTreeNode node = e.Param as SubTreeNode;
            if (node != null)
            {
                string tempParam = node.DisplayNameA;
                int startIndex = 0;
                int length;
                // In this branch the popup stays open after the insert; the other two branches
                // close it.
                if (Popup.PlacementTarget == ExpressBox && Popup.IsOpen) // 弹出框由输入框打开时，替换 "[" "]" 中的内容
                {
                    length = GetIncludedStringInfo(ExpressBox.Text, ExpressBox.CaretIndex, "[", "]", ref startIndex); // 当前的光标位置是否在 "["和"]"中
                    if (length > 0)
                    {
                        ExpressBox.Select(startIndex, length);
                        RemoveText();
                    }

                    InsertText(string.Format("<{0}>", tempParam));
                    return;
                }

                // 参数 类型
                length = GetIncludedStringInfo(ExpressBox.Text, ExpressBox.CaretIndex, "<", ">", ref startIndex); // 当前的光标位置是否在 "<"和">"中
                // A result of 0 (empty "<>") still counts as inside the brackets: nothing is
                // removed and the name goes in at the caret.
                if (length >= 0)
                {
                    if (length > 0)
                    {
                        ExpressBox.Select(startIndex, length);
                        RemoveText();
                    }
                    InsertText(tempParam);
                    Popup.IsOpen = false;
                    return;
                }

                // 1和2 之外的
                StringBuilder tempResult = new StringBuilder();
                object parentNode = node.ParentNode;
                tempResult.Append(string.Format("{0}", tempParam));
                //  一直向上取到 最顶层 
                SubTreeNode tempNode;
                // Prepends each SubTreeNode ancestor until the parent is not a SubTreeNode. For
                // example, C under B under A builds "A.B.C" and inserts "<A.B.C>".
                while ((tempNode = parentNode as SubTreeNode) != null)
                {
                    tempResult.Insert(0, string.Format("{0}.", tempNode.DisplayNameA));
                    parentNode = tempNode.ParentNode;
                }

                InsertText(string.Format("<{0}>", tempResult));

                Popup.IsOpen = false;
            }
        }

        /// <summary>
        /// 判断当前光标位置是否被包围在 left 和 right中
        /// </summary>
        /// <param name="input">原始字符串</param>
        /// <param name="currentIndex">当前光标位置</param>
        /// <param name="left">左包围</param>
        /// <param name="right">右包围</param>
        /// <param name="startIndex">输出参数，加上左包围之后的位置</param>
        /// <returns>
        /// <para> 返回值 大于0 表示 left right 之间内容的长度 </para>
        /// <para> 返回值 等于0 表示 left right 之间为空 </para>
        /// <para> 返回值 小于0 表示当前位置不在 left right 之间 </para>
        /// </returns>
        public static int GetIncludedStringInfo(string input, int currentIndex, string left, string right, ref int startIndex)
        {
            try
            {
                // The caret must be after the first character and before the last; a caret at 0 or
                // at the very end returns -1.
                if (currentIndex <= 0) return -1;
                if (string.IsNullOrEmpty(input)) return -1;
                if (currentIndex > input.Length - 1) return -1;

                // Searches backward from the character just before the caret over all preceding
                // characters, so the nearest left delimiter to the left of the caret is found.
                int leftIndex = input.LastIndexOf(left, currentIndex - 1, currentIndex, StringComparison.Ordinal);
                if (leftIndex < 0) return -1;

                // 取得 左包围在 原始字符串的合法位置 , 用作右包围查找的开始位置
                startIndex = startIndex + (leftIndex + left.Length);
                int rightIndex = input.IndexOf(right, startIndex, StringComparison.Ordinal);
                if (rightIndex < 0) return -1;
                // Continuing the trace, "]" is found at 4, which is not before the caret, so 4 - 2
                // = 2 is returned and covers "xy". A closing delimiter before the caret, as in
                // "[a] b" with caret 4, returns -1.
                if (rightIndex < currentIndex) return -1;

                return rightIndex - startIndex;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        ///  插入到尾部
        /// </summary>
        public void InsertTextToEnd(string input)
        {
            if (string.IsNullOrEmpty(ExpressBox.Text))
                ExpressBox.Text = input;
            else
                ExpressBox.Text += input;
            ExpressBox.CaretIndex = ExpressBox.Text.Length;
            ExpressBox.Focus();
        }

        /// <summary>
        /// 指定位置插入字符串
        /// </summary>
        public void InsertText(int index, string input)
        {
            // An empty input, or an index past the last character, appends at the end. A caret at
            // the end is therefore handled by InsertTextToEnd.
            if (string.IsNullOrEmpty(input) || index > ExpressBox.Text.Length - 1)
                InsertTextToEnd(input);
            else
            {
                ExpressBox.Text = ExpressBox.Text.Insert(index, input);
                // Leaves the caret right after the inserted text, so repeated inserts chain in
                // order.
                ExpressBox.CaretIndex = index + input.Length;
                ExpressBox.Focus();
            }
        }

        /// <summary>
        /// 当前光标位置插入文本
        /// </summary>
        /// <param name="input"></param>
        public void InsertText(string input)
        {
            InsertText(ExpressBox.CaretIndex, input);
        }

        /// <summary>
        /// 指定位置删除文本
        /// </summary>
        public void RemoveText(int index)
        {
            if (string.IsNullOrEmpty(ExpressBox.Text)) return;
            if (index < 0) return;
            // Clamps an out-of-range index to the last character, so exactly one character is
            // always removed from non-empty text.
            if (index > ExpressBox.Text.Length - 1)
                index = ExpressBox.Text.Length - 1;
            ExpressBox.Text = ExpressBox.Text.Remove(index, 1);
            ExpressBox.CaretIndex = index;
            ExpressBox.Focus();
        }

        /// <summary>
        /// 删除文本
        /// </summary>
        public void RemoveText()
        {
            if (string.IsNullOrEmpty(ExpressBox.Text)) return;
            // With a selection, removes the whole selected span and puts the caret at its start.
            if (ExpressBox.SelectedText.Length > 0)
            {
                int index = ExpressBox.SelectionStart;
                ExpressBox.Text = ExpressBox.Text.Remove(ExpressBox.SelectionStart, ExpressBox.SelectionLength);
                ExpressBox.CaretIndex = index;
                ExpressBox.Focus();
            }
            else
                RemoveText(ExpressBox.CaretIndex - 1);
        }
    }
}
