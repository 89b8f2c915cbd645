/*
 * Code-behind for a window that names a copy of a template. The text box gets focus on opening,
 * and pressing Enter passes its text to the CopyEditViewModel in the DataContext and asks it to
 * copy, handing over this window.
 */
namespace RalmeTec.View.Configuration
{
    
    using RalmeTec.Properties;
    using RalmeTec.ViewModel;
    using MyTemplateViewModel = RalmeTec.ViewModel.MyTemplateViewModel;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for CopyAndEdit.xaml
    /// </summary>
    public partial class CopyAndEdit : Window
    {
        public CopyAndEdit()
        {
            InitializeComponent();
            TextBox_Template.Focus();
        }

        private void Template_KeyDown(object sender, KeyEventArgs e)
        {
            if (!e.Key.Equals(Key.Return)) return;
            var viewmodel = this.DataContext as MyTemplateViewModel.CopyEditViewModel;
            if (viewmodel == null) return;

            viewmodel.Name = TextBox_Template.Text;

            viewmodel.Copy(this);
        }
    }
}
