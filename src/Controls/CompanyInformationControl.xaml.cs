/*
 * Binds the view to a new SettingService.ProductService. When a button is clicked, its Tag and
 * then its Content are joined with no separator and passed to SettingService.LinkService.Link.
 */
using System.Windows;
using System.Windows.Controls;

namespace FileRecovery.Controls
{
    /// <summary>
    /// Interaction logic for CompanyInformationControl.xaml
    /// </summary>
    public partial class CompanyInformationControl : UserControl
    {
        public CompanyInformationControl()
        {
            InitializeComponent();
            this.DataContext = new SettingService.ProductService();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button link = sender as Button;

            new SettingService.LinkService().Link($"{link.Tag}{link.Content}");
        }
    }
}
