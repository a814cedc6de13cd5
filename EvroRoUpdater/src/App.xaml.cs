using System.Windows;

namespace EvroRo.Updater
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The arguments the updater was started with: ProductUIDs of the jobs to remove.
        /// </summary>
        public static string[] CommandLineArgs { get; private set; } = new string[0];

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            CommandLineArgs = e.Args;
        }
    }
}
