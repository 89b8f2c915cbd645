// Stand-in for AvalonEdit's XmlFoldingStrategy: the plain text box of the TextEditor stand-in
// folds nothing, so no sections are computed.
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Folding
{
    public class XmlFoldingStrategy
    {
        public void UpdateFoldings(FoldingManager manager, TextDocument document)
        {
        }
    }
}
