// Stand-in for AvalonEdit's TextDocument: the document of a TextEditor.
namespace ICSharpCode.AvalonEdit.Document
{
    public class TextDocument
    {
        internal TextDocument()
        {
        }
    }
}
