/*
 * A dialog that edits a caller-supplied list of color conditions in place. The constructor stores
 * the list and a value type. The add button appends a default condition stamped with that value
 * type, and each row's delete button removes the condition held in its Tag. Edits go straight into
 * the shared collection, so the caller sees them whether or not Apply is pressed. Apply only sets
 * DialogResult to true and closes the window.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Apps.Localization;
using FrontendUI.WPF.Controls;
using VM.Controls;

namespace FrontendUI.WPF.Editors
{
    /// <summary>
    /// colorConditionEditorDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ColorConditionEditorDialog : BaseWindow
    {
        /// <summary>
        /// Cap checked before each add: with 10 items already in the list, pressing add shows the
        /// limit message instead of adding.
        /// </summary>
        private int MaxCount = 10;
        private ObservableCollection<ColorConditionInfo> _colorConditionList;
        /// <summary>
        /// Copied into each new condition's ValueType; it stays "string" when the parameterless
        /// constructor is used.
        /// </summary>
        private string InputValueType = "string";
        public ColorConditionEditorDialog()
        {
            InitializeComponent();
        }

        public ColorConditionEditorDialog(ObservableCollection<ColorConditionInfo> colorConditionList,string valueType)
        {
            InitializeComponent();
            ColorConditionList = colorConditionList;
            InputValueType = valueType;
        }

        public ObservableCollection<ColorConditionInfo> ColorConditionList
        {
            get { return _colorConditionList; }
            set
            {
                _colorConditionList = value;
                OnPropertyChanged("ColorConditionList");
            }
        }
        private void Apply_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;

            Close();
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // With no list set, for example after the parameterless constructor, pressing add does
            // nothing.
            if (ColorConditionList == null)
            {
                return;
            }

            // The check is Count >= MaxCount, so adding can grow the list to at most 10 items; a
            // longer list handed in is kept but cannot grow.
            if (ColorConditionList.Count >= MaxCount)
            {
                DorderixMessageBox.Show(
                    $"{AppLocalizationService.GetLang("添加")}{AppLocalizationService.GetLang("超限")}:{MaxCount.ToString()}",
                    MessageButtons.OK, MessageIcons.Information);
                return;
            }
            // New rows start with a fixed color, an equality comparison and an empty compare
            // value.
            var colorCondition = new ColorConditionInfo
            {
                ColorValue = "#F0F8FF",
                CompareType = "==",
                CompareValue = "",
                ValueType = InputValueType
            };
            AddNewItem(colorCondition);
        }

        private void AddNewItem(ColorConditionInfo item)
        {
            if (item == null)
            {
                return;
            }
            ColorConditionList.Add(item);

        }

        private void DeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            if (sender == null)
                return;

            var btn = sender as Button;
            // Each delete button carries its row's condition in Tag; a button without one does
            // nothing.
            if (btn?.Tag == null)
                return;

            var colorConditionInfo = btn.Tag as ColorConditionInfo;
            if (colorConditionInfo == null)
            {
                return;
            }

            // If the condition is not found in the list, Remove returns false and the list is left
            // unchanged.
            ColorConditionList.Remove(colorConditionInfo);
        }
    }
}
