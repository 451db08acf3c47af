using System.Globalization;
using System.Windows;
using FileRecovery.Controls;

namespace FileRecovery
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Set before the main window opens: ProductService reads Language when it is built.
            SettingService.Instance.Language = CultureInfo.CurrentUICulture.Name;
            base.OnStartup(e);
        }
    }
}
