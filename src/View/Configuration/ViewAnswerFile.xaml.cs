using RalmeTec.Common;
using RalmeTec.Properties;
using OSOT.Common;
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Folding;
using FD = System.Windows.Forms;

namespace RalmeTec.View.Configuration
{
    /// <summary>
    /// Interaction logic for ViewAnswerFile.xaml
    /// </summary>
    public partial class ViewAnswerFile : System.Windows.Window
    {
        /// <summary>
        /// Installed on the editor's text area in InitializeXmlEditor; it is null until then and is
        /// refreshed on every text change.
        /// </summary>
        private FoldingManager FoldingManager;
        private ICSharpCode.AvalonEdit.Folding.XmlFoldingStrategy FoldingStrategy = new ICSharpCode.AvalonEdit.Folding.XmlFoldingStrategy();
        private XmlDocument EditedSysprepDoc;
        private bool cbEnableEditorChecked;

        public ViewAnswerFile(XmlDocument sysprepDoc)
        {
            UnitTestHelper.LoadResources(this);
            InitializeComponent();
            InitializeXmlEditor(sysprepDoc);
        }

        private void FormatXML(object sender, System.Windows.RoutedEventArgs e)
        {
            DocumentChanging(sender, e);
        }

        /// <summary>
        /// Returns an empty string when the input is not well-formed XML, so the editor opens blank
        /// instead of throwing.
        /// </summary>
        public string FormatXML(string xml)
        {
            string Result = "";

            MemoryStream MS = new MemoryStream();
            // Writes UTF-16 with a byte order mark, which StreamReader detects when reading the
            // stream back.
            XmlTextWriter W = new XmlTextWriter(MS, Encoding.Unicode);
            XmlDocument D = new XmlDocument();
            try
            {
                // Load the XmlDocument with the XML.
                D.LoadXml(xml);

                W.Formatting = Formatting.Indented;

                // Write the XML into a formatting XmlTextWriter
                D.WriteContentTo(W);
                W.Flush();
                MS.Flush();

                // Have to rewind the MemoryStream in order to read
                // its contents.
                MS.Position = 0;

                // Read MemoryStream contents into a StreamReader.
                StreamReader SR = new StreamReader(MS);

                // Extract the text from the StreamReader.
                string FormattedXML = SR.ReadToEnd();

                Result = FormattedXML;
            }
            catch (XmlException)
            {
            }

            // The writer flushes into the stream when closed, so it is closed first.
            W.Close();
            MS.Close();

            return Result;
        }

        private void DocumentChanging(object sender, object e)
        {
            FoldingStrategy.UpdateFoldings(FoldingManager, XmlEditor.Document);
        }

        private void InitializeXmlEditor(XmlDocument sysprepDoc)
        {
            // Shows an indented copy; sysprepDoc itself is changed only when an edited text is
            // saved back in GeneralizeBtn_Click.
            XmlEditor.Text = FormatXML(sysprepDoc.OuterXml);

            XmlEditor.TextChanged += DocumentChanging;
            FoldingManager = FoldingManager.Install(XmlEditor.TextArea);
            FoldingStrategy.UpdateFoldings(FoldingManager, XmlEditor.Document);

            //By default, editor is read only, if user re-enable editor, it also need save it into backend
            XmlEditor.IsReadOnly = true;
            // Keeps a reference to the caller's document, so LoadXml later replaces the contents
            // the caller holds.
            EditedSysprepDoc = sysprepDoc;
        }

        private bool IsXMLSyntaxValidate()
        {
            try
            {
                XElement xml = XElement.Parse(XmlEditor.Text);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A null check state counts as unchecked, which leaves the editor read-only.
        /// </summary>
        private void Enable_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            bool? result = (sender as System.Windows.Controls.CheckBox).IsChecked;
            if (result == null) cbEnableEditorChecked = false;
            else cbEnableEditorChecked = result.Value;

            XmlEditor.IsReadOnly = cbEnableEditorChecked ? false : true;
        }

        private void GeneralizeBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            //validate xml syntax
            if (!IsXMLSyntaxValidate())
            {
                ErrInfo.Visibility = Visibility.Visible;
                return;
            }

            //save the modified sysprep.xml
            if (cbEnableEditorChecked)
            {
                // Edits are written back only while the enable box is checked, so unchecking it
                // before OK discards them.
                EditedSysprepDoc.LoadXml(XmlEditor.Text);
                FD.MessageBox.Show(Properties.MessageBox.content_view_answerfile, CAction.StrInformation, FD.MessageBoxButtons.OK);
            }
            Close();
        }
    }
}
