using System.Windows;

namespace RalmeTec
{
    /// <summary>
    /// The licence agreement shown before the GUI starts.
    /// </summary>
    public partial class Eula : Window
    {
        public Eula()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the agreement; true when the user accepts it.
        /// </summary>
        public bool GetAcceptance()
        {
            return ShowDialog() == true;
        }

        private void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
