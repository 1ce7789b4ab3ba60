using System.Windows;

namespace GUI
{
    /// <summary>
    /// The program: sets up the proxy, the language and the main window
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            ProxyUtils.Set();
            LanguageManager.Instance.SetLanguage(Resources);

            GUI.MainWindow window = new GUI.MainWindow();
            MainWindow = window;
            window.Show();
            // after the window, which shows what the answer tells
            Configuration.GlobalConfiguration.Instance.LoadConfigAsync();
        }
    }
}
