using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace RalmeTec.UserControls
{
    /// <summary>
    /// Interaction logic for Loading.xaml
    /// </summary>
    public partial class Loading : UserControl
    {
        private readonly Storyboard _story;

        public Loading()
        {
            InitializeComponent();          
            // Null when the resource is missing or not a Storyboard; Start and Stop then only
            // toggle visibility.
            _story = Resources["Loading"] as Storyboard;           
        }

        private void Image_Loaded(object sender, RoutedEventArgs e)
        {
            // Hidden once the image has loaded, so the spinner stays out of sight until Start; a
            // spinner already started stays shown.
            if (_story == null || _story.GetCurrentState(image) != ClockState.Active)
                Visibility = Visibility.Collapsed;
        }

        public void Start()
        {
            // Queued on the UI thread so Start and Stop can be called from worker threads; calls
            // run in the order made.
            Dispatcher?.BeginInvoke(new Action(() =>
            {
                Visibility = Visibility.Visible;
                // Controllable = true is needed so Pause can act on this storyboard later.
                _story?.Begin(image,true);
            }));
        }

        public void Stop()
        {
            Dispatcher?.BeginInvoke(new Action(() =>
            {
                _story?.Pause(image);
                Visibility = Visibility.Collapsed;
            }));
        }
    }
}
