// Stand-in for the maker's toolkit class BaseBootstrapper: starts a program's main window. Run() builds
// the MEF container over the catalogs the program adds, lets the program configure itself, takes the shell
// it creates and shows it as the main window (no shell: the application shuts down). Run(window) shows a
// window the program already has.
using System.ComponentModel.Composition.Hosting;
using System.Windows;

namespace MiteVelToolkit.App
{
    public class BaseBootstrapper
    {
        public BaseBootstrapper()
        {
        }

        /// <summary>
        /// The command line is the program's own business; nothing here reads it.
        /// </summary>
        protected BaseBootstrapper(string[] commandLineArguments)
        {
        }

        protected CompositionContainer Container { get; private set; }

        public void Run()
        {
            AggregateCatalog catalog = new AggregateCatalog();
            ConfigureHostCatalogs(catalog);
            Container = new CompositionContainer(catalog);
            ConfigureHost();
            Run(CreateShell());
        }

        public void Run(Window shell)
        {
            if (shell == null)
            {
                Application.Current.Shutdown();
                return;
            }
            Application.Current.MainWindow = shell;
            shell.Show();
        }

        protected virtual void ConfigureHostCatalogs(AggregateCatalog aggregateCatalog)
        {
        }

        protected virtual void ConfigureHost()
        {
        }

        protected virtual Window CreateShell()
        {
            return null;
        }
    }
}
