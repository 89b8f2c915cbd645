// Stand-in for AvalonEdit's FoldingManager: the plain text box of the TextEditor stand-in shows
// every section unfolded, so there is nothing to manage.
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Folding
{
    public class FoldingManager
    {
        private FoldingManager()
        {
        }

        public static FoldingManager Install(TextArea textArea)
        {
            return new FoldingManager();
        }
    }
}
