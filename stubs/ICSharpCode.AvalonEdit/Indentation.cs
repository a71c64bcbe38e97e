// Stand-in for the AvalonEdit text editor's indentation strategies (not served): the C# one
// indents a new line as the line above it, one indent more after an opening brace.
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Indentation
{
    /// <summary>Sets the leading white space of a line.</summary>
    public interface IIndentationStrategy
    {
        void IndentLine(TextDocument document, DocumentLine line);
    }
}

namespace ICSharpCode.AvalonEdit.Indentation.CSharp
{
    public class CSharpIndentationStrategy : IIndentationStrategy
    {
        private readonly TextEditorOptions options;

        public CSharpIndentationStrategy(TextEditorOptions options)
        {
            this.options = options;
        }

        public void IndentLine(TextDocument document, DocumentLine line)
        {
            if (line.LineNumber < 2)
                return;
            string above = document.GetText(document.GetLineByNumber(line.LineNumber - 1));
            string indent = above.Substring(0, above.Length - above.TrimStart(' ', '\t').Length);
            if (above.TrimEnd().EndsWith("{"))
                indent += options.IndentationString;
            string text = document.GetText(line);
            int current = text.Length - text.TrimStart(' ', '\t').Length;
            document.Replace(line.Offset, current, indent);
        }
    }
}
