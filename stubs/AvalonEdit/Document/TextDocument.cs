// Stand-in for AvalonEdit's TextDocument: the text of the editor.
namespace ICSharpCode.AvalonEdit.Document
{
    public class TextDocument
    {
        public TextDocument(string text)
        {
            Text = text ?? string.Empty;
        }

        public string Text { get; }
    }
}
