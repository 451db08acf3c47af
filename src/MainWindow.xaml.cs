/*
 * Main window code-behind: the constructor creates a MainWindowViewModel, passing the window, and
 * makes it the DataContext. The Loaded and drive-list selection handlers run the view model's
 * commands with no parameter.
 */
using System.Windows;
using System.Windows.Controls;
using FileRecovery.ViewModels;

namespace FileRecovery
{
    public partial class MainWindow : Window
    {
        private readonly MainWindowViewModel _viewModel;

        public MainWindow()
        {
            InitializeComponent();
            DataContext = _viewModel = new MainWindowViewModel(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel.LoadedCommand.Execute(null);
        }

        private void DiskList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _viewModel.DiskSelectionChangedCommand.Execute(null);
        }
    }
}
