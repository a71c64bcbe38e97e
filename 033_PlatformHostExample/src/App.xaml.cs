using System.Windows;
using VM.AppData;

namespace PlatformHostExample
{
    public partial class App : Application
    {
        private void App_Startup(object sender, StartupEventArgs e)
        {
            // The platform loads its app data (AppData.dat in the program folder) before any hosted part.
            AppDataFactory.Instance();
        }
    }
}
