namespace GUI
{
    public partial class App : System.Windows.Application
    {
    }
}
