// Stand-in for AvalonEdit's TextArea: the editing surface of a TextEditor.
namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea
    {
        internal TextArea()
        {
        }
    }
}
