/*
 * Starts the application as a single instance: it reads a region folder from the first
 * command-line argument, builds the shared VCCommonFunc from the language path plus that folder,
 * and hands startup to VCCRMBootstrapper. The constructor must run before anything reads _VCComm,
 * and both OnSessionEnding and StartupContentUri read it. When the Windows session is ending, the
 * app registers a shutdown block reason on its main window and cancels the ending. OnExit removes
 * that registration and releases the CD/DVD lock, but only if this instance took it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities;
using MiteVelToolkit.App;
using MiteVelToolkit;

namespace MiteVel.CRM
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Main window handle captured when the session ends; zero means no window was found, so
        /// OnExit skips destroying the block reason.
        /// </summary>
        private int _hWnd = 0;

        /// <summary>
        /// True only when the block reason was registered, so OnExit destroys only what was
        /// actually created.
        /// </summary>
        private bool _bShutdownCreateSuccess = false;

        /// <summary>
        /// Copied from the bootstrapper so that OnExit releases the CD/DVD lock only if this
        /// instance acquired it.
        /// </summary>
        private bool _isGetLock = false;

        /// <summary>
        /// The startup content URI for rk or flash localized model
        /// </summary>
        private static Uri _startupContentUri;

        /// <summary>
        ///  select region folder
        /// </summary>
        private static string _regionFolderCRM = string.Empty;

        /// <summary>
        /// VCComm
        /// </summary>
        public static VCCommonFunc _VCComm;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var bootstrapper = new VCCRMBootstrapper(e.Args);
            bootstrapper.Run();
            _isGetLock = bootstrapper.IsGetLock;
        }

        protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
        {
            base.OnSessionEnding(e);

            // Any failure reading the handle or the localized resource string is swallowed, so the
            // shutdown parameters and the cancel below are still applied.
            try
            {
                _hWnd = Process.GetCurrentProcess().MainWindowHandle.ToInt32();
                if (0 != _hWnd)
                {
                    _bShutdownCreateSuccess = CreateRecoveryMediaBL.ShutdownBlockReasonCreate(_hWnd, _VCComm.ReadResourceValue("PELVOVANResource", "RecoveryWindowsShutdown"));
                }
            }
            catch
            {
            }

            CreateRecoveryMediaBL.SetProcessShutdownParameters(0x300, 0x1);

            // Setting Cancel asks Windows not to end the session while this app is running.
            e.Cancel = true;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            if (_hWnd != 0 && _bShutdownCreateSuccess)
            {
                CreateRecoveryMediaBL.ShutdownBlockReasonDestroy(_hWnd);
            }

            if (AppCore.StateManager != null)
            {
                // The lock is released only when this instance acquired it and it is still held.
                if (_isGetLock &&
                AppCore.StateManager.IsLocked(MiteVelToolkit.StateManager.LockType.CDDVDopeation))
                {
                    AppCore.StateManager.ReleaseLock(MiteVelToolkit.StateManager.LockType.CDDVDopeation);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="App" /> class.
        /// </summary>
        public App()
        {
            Process[] processlist = Process.GetProcessesByName("VCCreatRecoveryMedia");
            // Exits silently with code 0 when more than one process with this name is running.
            if (processlist.Length > 1)
            {
                Environment.Exit(0);
            }

            GetCommandLine();
            string languagepath = VCPathManager.LangRegionFolderPath;
            System.Text.StringBuilder languagestringbuilder = new System.Text.StringBuilder();
            languagestringbuilder.Append(languagepath);
            // The region folder is concatenated directly onto the language path, with no separator
            // added.
            languagestringbuilder.Append(_regionFolderCRM);
            _VCComm = new VCCommonFunc(languagestringbuilder.ToString(), false);
        }

        private static void GetCommandLine()
        {
            string[] cmdArgs = Environment.GetCommandLineArgs();
            // cmdArgs[0] is the executable path, so at least one real argument is required;
            // without it the app exits with code 0.
            if (cmdArgs.Length < 2)
            {
                Environment.Exit(0);
            }
            else
            {
                _regionFolderCRM = cmdArgs[1];
            }
        }

        /// <summary>
        /// The main function for CRM
        /// </summary>
        [STAThread]
        public static void Main()
        {
            var app = new App();
            app.InitializeComponent();
            app.Run();
        }

        /// <summary>
        /// Gets the startup content URI for rk or flash localized model.
        /// </summary>
        /// <value>
        /// The startup content URI.
        /// </value>
        public static Uri StartupContentUri
        {
            get
            {
                // Built once on first read and then cached; it relies on _VCComm having been set
                // by the constructor.
                return _startupContentUri ?? (_startupContentUri = new Uri((_VCComm.LanguagePath + "\\startup_content.xml"), UriKind.Absolute));
            }
        }
    }
}
