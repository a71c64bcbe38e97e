// Stand-in for the vision platform's CodeTextEditor (VM.CodeCompletion, not served): the text
// editor with a completion list. Ctrl+Space (cmdCtrlSpace) lists what Completion offers for the
// word before the caret; Enter or a double click puts the chosen name in place of the typed part,
// Escape closes the list.
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ICSharpCode.AvalonEdit;

namespace VM.CodeCompletion
{
    public class CodeTextEditor : TextEditor
    {
        public static readonly RoutedCommand cmdCtrlSpace = new RoutedCommand("CtrlSpace", typeof(CodeTextEditor),
            new InputGestureCollection { new KeyGesture(Key.Space, ModifierKeys.Control) });

        private readonly ListBox completionList = new ListBox { MaxHeight = 200, MinWidth = 180 };
        private readonly Popup completionPopup;
        private int wordStart;

        public CodeTextEditor()
        {
            CommandBindings.Add(new CommandBinding(cmdCtrlSpace, (sender, e) => ShowCompletion()));
            completionPopup = new Popup { Child = completionList, PlacementTarget = TextArea, Placement = PlacementMode.Relative, StaysOpen = false };
            completionList.MouseDoubleClick += (sender, e) => InsertCompletion();
            completionList.PreviewKeyDown += (sender, e) =>
            {
                if (e.Key == Key.Enter)
                    InsertCompletion();
                else if (e.Key == Key.Escape)
                    CloseCompletion();
                else
                    return;
                e.Handled = true;
            };
        }

        /// <summary>Where the names of the list come from; no list without it.</summary>
        public CSharpCompletion Completion { get; set; }

        private void ShowCompletion()
        {
            if (Completion == null || !TextArea.IsEnabled || TextArea.IsReadOnly)
                return;
            string text = TextArea.Text;
            int caret = TextArea.CaretIndex;
            int start = caret;
            while (start > 0 && (char.IsLetterOrDigit(text[start - 1]) || text[start - 1] == '_' || text[start - 1] == '.'))
                start--;
            string word = text.Substring(start, caret - start);
            List<string> names = Completion.GetCompletions(word);
            if (names.Count == 0)
                return;
            wordStart = start + word.LastIndexOf('.') + 1;
            completionList.ItemsSource = names;
            completionList.SelectedIndex = 0;
            var place = TextArea.GetRectFromCharacterIndex(caret);
            completionPopup.HorizontalOffset = place.Left;
            completionPopup.VerticalOffset = place.Bottom;
            completionPopup.IsOpen = true;
            completionList.Focus();
        }

        private void InsertCompletion()
        {
            if (completionList.SelectedItem is string name && wordStart <= TextArea.CaretIndex)
            {
                TextArea.Select(wordStart, TextArea.CaretIndex - wordStart);
                TextArea.SelectedText = name;
                TextArea.CaretIndex = wordStart + name.Length;
            }
            CloseCompletion();
        }

        private void CloseCompletion()
        {
            completionPopup.IsOpen = false;
            TextArea.Focus();
        }
    }
}
