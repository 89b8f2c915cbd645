using System.Windows;

namespace RalmeTec
{
    /// <summary>
    /// Lets a window be opened without the running application, as unit tests do.
    /// </summary>
    public static class UnitTestHelper
    {
        /// <summary>
        /// Creates the application first when there is none, so the element's XAML finds the
        /// application's resources.
        /// </summary>
        public static void LoadResources(FrameworkElement element)
        {
            if (Application.Current == null)
            {
                new App().InitializeComponent();
            }
        }
    }
}
