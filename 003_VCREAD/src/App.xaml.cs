/*
 * Starts the tool as a single-instance process. The constructor exits if another VCREAD process is
 * running or if no command-line argument is given. Otherwise it builds the shared common-functions
 * object from the language-region base path plus the first argument. Because the constructor runs
 * before OnStartup, App._VCComm is set before ReinstallApp and the windows read it.
 */
using System;
using System.Linq;
using System.Windows;
using MiteVel.Utilities;
using System.Diagnostics;
using VCF = MiteVel.Utilities.VCUtilities.VCCommonFunc;


namespace VCREAD
{
    public partial class App : Application
    {
        static Uri _startupContentUri = null;
        private static string _regionFolderCRM = String.Empty;
        public static VCF _VCComm = null;
        /// <summary>
        /// Built on first access from the language path and then cached, so a later language change
        /// does not alter it.
        /// </summary>
        public static Uri StartupContentUri
        {
            get
            {
                if (_startupContentUri == null)
                {
                    _startupContentUri =
                        new Uri(_VCComm.LanguagePath +
                        "\\startup_content.xml",
                        UriKind.Absolute);
                }

                return _startupContentUri;
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Run shows the wizard window; the application ends when it closes.
            ReinstallApp app = new ReinstallApp();
            app.Run();
        }

        private void GetCommandLine()
        {
            String[] arguments = Environment.GetCommandLineArgs();

            // arguments[0] is the executable itself, so the region folder must be supplied as the
            // first real argument.
            if (arguments.Length < 2)
            {
                Environment.Exit(0);
                return;
            }
            _regionFolderCRM = arguments[1];
        }

        public App()
        {
            Process[] vcreadProcesses = Process.GetProcessesByName("VCREAD");
            // The process list includes this process, so a count above one means another instance
            // is already running.
            if (vcreadProcesses.Length > 1)
            {
                Environment.Exit(0);
            }
            GetCommandLine();
            System.Text.StringBuilder pathbuff = new System.Text.StringBuilder();
            pathbuff.Append(VCPathManager.LangRegionFolderPath); 
            // The two parts are joined without adding a separator, so LangRegionFolderPath must
            // already end with one.
            pathbuff.Append(_regionFolderCRM);
            _VCComm = new VCF(pathbuff.ToString(), false);
        }
    }
}
