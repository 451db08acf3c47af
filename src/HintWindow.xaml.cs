using System.Windows;

namespace FileRecovery
{
    /// <summary>
    /// A modal question: OK sets DialogResult true, Cancel false.
    /// </summary>
    public partial class HintWindow : Window
    {
        public HintWindow(string message)
        {
            InitializeComponent();
            MessageText.Text = message;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
