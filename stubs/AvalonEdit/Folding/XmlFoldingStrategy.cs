// Stand-in for AvalonEdit's XmlFoldingStrategy: every element that spans several lines becomes a
// foldable section, from its start tag to the end of its end tag.
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Folding
{
    public class XmlFoldingStrategy
    {
        public void UpdateFoldings(FoldingManager manager, TextDocument document)
        {
            manager.Foldings.Clear();
            string text = document.Text;
            var lineStarts = new List<int> { 0 };
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\n')
                {
                    lineStarts.Add(i + 1);
                }
            }

            var open = new Stack<KeyValuePair<int, int>>();
            try
            {
                using (var reader = new XmlTextReader(new StringReader(text)))
                {
                    while (reader.Read())
                    {
                        // Positions are 1-based; a start tag's position is after its '<'.
                        int offset = lineStarts[reader.LineNumber - 1] + reader.LinePosition - 2;
                        if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                        {
                            open.Push(new KeyValuePair<int, int>(offset, reader.LineNumber));
                        }
                        else if (reader.NodeType == XmlNodeType.EndElement && open.Count > 0)
                        {
                            var start = open.Pop();
                            if (reader.LineNumber > start.Value)
                            {
                                int end = text.IndexOf('>', offset) + 1;
                                manager.Foldings.Add(new KeyValuePair<int, int>(start.Key, end));
                            }
                        }
                    }
                }
            }
            catch (XmlException)
            {
                // Text that is not well-formed keeps the sections found so far.
            }
        }
    }
}
