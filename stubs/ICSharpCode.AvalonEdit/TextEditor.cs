// Stand-in for the AvalonEdit text editor's TextEditor control, which no registry serves. The
// text, caret and editing are a WPF TextBox's (the TextArea); beside it a margin of line numbers.
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : ContentControl
    {
        private readonly TextBlock lineNumbers = new TextBlock { Padding = new Thickness(4, 2, 6, 0), TextAlignment = TextAlignment.Right };
        private int numberedLines;

        public TextEditor()
        {
            TextArea = new TextArea();
            Options = new TextEditorOptions();
            lineNumbers.FontFamily = TextArea.FontFamily;
            lineNumbers.FontSize = TextArea.FontSize;
            lineNumbers.Visibility = Visibility.Collapsed;
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(lineNumbers, Dock.Left);
            panel.Children.Add(lineNumbers);
            panel.Children.Add(TextArea);
            Content = panel;
            UpdateLineNumbers();
            TextArea.TextChanged += (sender, e) =>
            {
                UpdateLineNumbers();
                TextChanged?.Invoke(this, EventArgs.Empty);
            };
        }

        /// <summary>Raised after every change of the text, typed or set.</summary>
        public event EventHandler TextChanged;

        public TextArea TextArea { get; }

        public TextDocument Document => TextArea.Document;

        public TextEditorOptions Options { get; }

        public string Text
        {
            get { return TextArea.Text; }
            set { TextArea.Text = value; }
        }

        public bool ShowLineNumbers
        {
            get { return lineNumbers.Visibility == Visibility.Visible; }
            set { lineNumbers.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>The encoding Save writes with; UTF-8 with its byte order mark unless set.</summary>
        public Encoding Encoding { get; set; } = Encoding.UTF8;

        /// <summary>
        /// The highlighting loaded for this editor. It is kept, but a TextBox draws its text in one
        /// colour, so nothing is coloured.
        /// </summary>
        public IHighlightingDefinition SyntaxHighlighting { get; set; }

        /// <summary>Writes the text to the file in Encoding.</summary>
        public void Save(string fileName)
        {
            File.WriteAllText(fileName, Text, Encoding);
        }

        private void UpdateLineNumbers()
        {
            int count = TextArea.Document.LineCount;
            if (count == numberedLines)
                return;
            StringBuilder numbers = new StringBuilder();
            for (int i = 1; i <= count; i++)
                numbers.Append(i).Append(i < count ? "\n" : "");
            lineNumbers.Text = numbers.ToString();
            numberedLines = count;
        }
    }

    /// <summary>Settings of an editor; the indentation strategy reads the text of one indent.</summary>
    public class TextEditorOptions
    {
        public string IndentationString { get; set; } = "    ";
    }
}
