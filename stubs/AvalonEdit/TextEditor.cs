// Stand-in for AvalonEdit's TextEditor: a plain text box with the editor's members the program
// uses (Text, TextChanged, IsReadOnly, Document, TextArea, SyntaxHighlighting, ShowLineNumbers).
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : TextBox
    {
        public TextEditor()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            TextArea = new Editing.TextArea();
        }

        /// <summary>The name of the highlighting, such as "XML"; text is shown without colours.</summary>
        public string SyntaxHighlighting { get; set; }

        public bool ShowLineNumbers { get; set; }

        public Editing.TextArea TextArea { get; }

        public Document.TextDocument Document => new Document.TextDocument();
    }
}
