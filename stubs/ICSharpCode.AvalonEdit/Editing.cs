// Stand-in for the AvalonEdit text editor's editing area, caret and text view (not served): the
// TextArea is a WPF TextBox, the caret its CaretIndex, and Enter indents the new line through the
// area's indentation strategy.
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Indentation;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea : TextBox
    {
        public TextArea()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            FontFamily = new FontFamily("Consolas");
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            Document = new TextDocument(this);
            TextView = new TextView(Document);
            Caret = new Caret(this);
        }

        public TextDocument Document { get; }

        public TextView TextView { get; }

        public Caret Caret { get; }

        /// <summary>Indents the line Enter starts; none keeps the TextBox's plain line break.</summary>
        public IIndentationStrategy IndentationStrategy { get; set; }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter && Keyboard.Modifiers == ModifierKeys.None && IndentationStrategy != null && !IsReadOnly)
            {
                Document.Replace(SelectionStart, SelectionLength, Environment.NewLine);
                IndentationStrategy.IndentLine(Document, Document.GetLineByOffset(CaretIndex));
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }
    }

    /// <summary>The caret of a TextArea: its offset in the text, and its line and column from 1.</summary>
    public class Caret
    {
        private readonly TextArea textArea;

        internal Caret(TextArea textArea)
        {
            this.textArea = textArea;
            textArea.SelectionChanged += (sender, e) => PositionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Raised when the caret moves or the selection changes.</summary>
        public event EventHandler PositionChanged;

        public int Offset
        {
            get { return textArea.CaretIndex; }
            set { textArea.CaretIndex = value; }
        }

        public int Line => Position.Location.Line;

        public int Column => Position.Location.Column;

        public TextViewPosition Position
        {
            get
            {
                int offset = Offset;
                DocumentLine line = textArea.Document.GetLineByOffset(offset);
                return new TextViewPosition(new TextLocation(line.LineNumber, offset - line.Offset + 1), offset == line.Offset + line.Length);
            }
        }
    }

    /// <summary>Where the caret is, and whether nothing of its line follows it.</summary>
    public struct TextViewPosition
    {
        public TextViewPosition(TextLocation location, bool isAtEndOfLine)
        {
            Location = location;
            IsAtEndOfLine = isAtEndOfLine;
        }

        public TextLocation Location { get; }
        public bool IsAtEndOfLine { get; }
    }
}

namespace ICSharpCode.AvalonEdit.Rendering
{
    /// <summary>The view of a TextArea's document.</summary>
    public class TextView
    {
        internal TextView(TextDocument document)
        {
            Document = document;
        }

        public TextDocument Document { get; }
    }
}
