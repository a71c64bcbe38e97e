// Stand-in for the AvalonEdit text editor's document model (not served): the document of a
// TextArea reads and edits the text of that TextBox, lines split at '\n' (a "\r\n" pair ends a
// line too, and is not part of it).
using System;
using System.Windows.Controls;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>A stretch of the text: its first character and its length.</summary>
    public interface ISegment
    {
        int Offset { get; }
        int Length { get; }
    }

    /// <summary>One line of the text, without its line break.</summary>
    public class DocumentLine : ISegment
    {
        internal DocumentLine(int lineNumber, int offset, int length)
        {
            LineNumber = lineNumber;
            Offset = offset;
            Length = length;
        }

        public int LineNumber { get; }
        public int Offset { get; }
        public int Length { get; }
    }

    /// <summary>A line and column, both counted from 1; (0, 0) is no place at all.</summary>
    public struct TextLocation
    {
        public TextLocation(int line, int column)
        {
            Line = line;
            Column = column;
        }

        public int Line { get; }
        public int Column { get; }
        public bool IsEmpty => Line == 0 && Column == 0;
    }

    public class TextDocument
    {
        private readonly TextBox textBox;

        internal TextDocument(TextBox textBox)
        {
            this.textBox = textBox;
        }

        /// <summary>The file the text belongs to; only kept for the editor's owner.</summary>
        public string FileName { get; set; }

        public int LineCount => GetLineByOffset(textBox.Text.Length).LineNumber;

        /// <summary>The line of that number, counted from 1.</summary>
        public DocumentLine GetLineByNumber(int number)
        {
            string text = textBox.Text;
            int offset = 0;
            for (int line = 1; line < number; line++)
            {
                int end = text.IndexOf('\n', offset);
                if (end < 0)
                    throw new ArgumentOutOfRangeException(nameof(number), number, "The document has fewer lines.");
                offset = end + 1;
            }
            return LineAt(text, number, offset);
        }

        /// <summary>The line that holds the character at offset (or ends there).</summary>
        public DocumentLine GetLineByOffset(int offset)
        {
            string text = textBox.Text;
            int number = 1;
            int start = 0;
            for (int i = 0; i < offset && i < text.Length; i++)
            {
                if (text[i] == '\n')
                {
                    number++;
                    start = i + 1;
                }
            }
            return LineAt(text, number, start);
        }

        public string GetText(ISegment segment)
        {
            return textBox.Text.Substring(segment.Offset, segment.Length);
        }

        /// <summary>Replaces the segment by the text, as one undoable edit; the caret goes after the new text.</summary>
        public void Replace(ISegment segment, string text)
        {
            Replace(segment.Offset, segment.Length, text);
        }

        internal void Replace(int offset, int length, string text)
        {
            textBox.Select(offset, length);
            textBox.SelectedText = text;
            textBox.CaretIndex = offset + text.Length;
        }

        private static DocumentLine LineAt(string text, int number, int offset)
        {
            int end = text.IndexOf('\n', offset);
            if (end < 0)
                end = text.Length;
            else if (end > offset && text[end - 1] == '\r')
                end--;
            return new DocumentLine(number, offset, end - offset);
        }
    }
}
