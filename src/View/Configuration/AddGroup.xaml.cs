using OSOT.Common;
using System.Windows;

namespace RalmeTec.View.Configuration
{
    /// <summary>
    /// Asks for a new group's name and description and whether it goes beside or inside the
    /// group selected in Template Management, then adds it there.
    /// </summary>
    public partial class AddGroup : Window
    {
        private readonly TemplateManagement _templateManagement;

        public AddGroup(TemplateManagement templateManagement)
        {
            InitializeComponent();
            _templateManagement = templateManagement;
            Owner = Window.GetWindow(templateManagement);
            txtGroupName.Focus();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            string groupName = txtGroupName.Text.Trim();
            if (groupName.Length == 0)
            {
                MessageBox.Show("Group " + Properties.MessageBox.content_name_cant_be_empty, CAction.StrError, MessageBoxButton.OK, MessageBoxImage.Error);
                txtGroupName.Focus();
                return;
            }
            _templateManagement.AddGroupDetails(groupName, txtGroupDesc.Text, rbSameLevel.IsChecked == true);
            Close();
        }
    }
}
