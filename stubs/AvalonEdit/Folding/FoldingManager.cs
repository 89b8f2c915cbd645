// Stand-in for AvalonEdit's FoldingManager: keeps the foldable sections of a text area as start
// and end offsets (the plain text box shows them all unfolded).
using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Folding
{
    public class FoldingManager
    {
        private FoldingManager(TextArea textArea)
        {
            TextArea = textArea;
        }

        public TextArea TextArea { get; }

        public List<KeyValuePair<int, int>> Foldings { get; } = new List<KeyValuePair<int, int>>();

        public static FoldingManager Install(TextArea textArea)
        {
            return new FoldingManager(textArea);
        }
    }
}
