using System.Windows;
using System.Windows.Controls;

namespace Amazon.Auth.Map.Windows
{
    /// <summary>
    /// Interaction logic for Spinner.xaml
    /// </summary>
    public partial class Spinner : UserControl
    {
        private System.Windows.Media.Animation.Storyboard _storyBoard;

        public Spinner()
        {
            InitializeComponent();

            // Add the animated rotateTransform to the storyboard
            this._storyBoard = this.FindResource("SpinStoryboard") as System.Windows.Media.Animation.Storyboard;
            this.IsVisibleChanged += Spinner_IsVisibleChanged;
        }

        /// <summary>
        /// Add handler for visibility to start/stop animation
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void Spinner_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
             if (this.IsVisible)
             {
                 this._storyBoard.Begin();
             }
             else
             {
                 this._storyBoard.Stop();
             }
         } 
    }
}
