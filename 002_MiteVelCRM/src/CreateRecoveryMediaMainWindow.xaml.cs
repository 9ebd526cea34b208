using System;
using System.Threading;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using PELVOVANRecoveryMedia;
using MiteVelToolkit.Styles;

namespace MiteVel.CRM
{
    /// <summary>
    /// CreateRecovery media window
    /// </summary>
    [System.ComponentModel.Composition.Export]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public partial class CreateRecoveryMediaMainWindow : System.Windows.Navigation.NavigationWindow, IDisposable
    {
        #region Private Declaration
        const String CAPTION = "PELVOVAN Care";
        private const int WM_GETMINMAXINFO = 0x0024;
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZE = 0x01000000;

        [DllImport("Shell32.dll", EntryPoint = "SetCurrentProcessExplicitAppUserModelID")]
        private static extern IntPtr SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)]string appID);

        private bool _disposed = false;
        private CreateRecoveryMediaBL _crmBL = CreateRecoveryMediaBL.GetInstance();
        private WaitWindow _waitWindow;
        private bool _firstRenderDone = false;
        private bool _bCancelStrike = false;
        private IntPtr _hwnd;
        private MaxWindowStyleType.RECT _rect = new MaxWindowStyleType.RECT();
        #endregion

        #region Public Method

        /// <summary>
        /// Dispose this instance
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose this instance
        /// </summary>
        /// <param name="disposing">has disposing</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls do nothing, and both Dispose and the finalizer remove the handler.
            if (!_disposed)
            {
                // remove UserPreferenceChanged event handler       
                SystemEvents.UserPreferenceChanged -= new UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
            }

            _disposed = true;
        }
        /// <summary>
        /// Finalize this instance
        /// </summary>
        ~CreateRecoveryMediaMainWindow()
        {
            Dispose(false);

        }

        #endregion

        #region Initialization
        /// <summary>
        /// Create RecoveryMediaMainWindow
        /// </summary>
        public CreateRecoveryMediaMainWindow()
        {
            try
            {
                //App User Model ID. App User Model ID based on PID for the purposes of TaskBar pining.
                SetCurrentProcessExplicitAppUserModelID("Sony.MiteVel");
                this.InitializeComponent();

                // Set before Init so UI work marshalled by the toolkit uses this window's
                // dispatcher.
                MiteVelToolkit.App.AppCore.UIDispatcher = this.Dispatcher;
                _crmBL.OnInitFinished += new CreateRecoveryMediaBL.InitFinshedHandler(InitializeFinished);
                _crmBL.OnPopupTaskDialog += new CreateRecoveryMediaBL.TaskDialogHandler(PopupTaskDialog);
                _crmBL.OnStartBurningDisc += new CreateRecoveryMediaBL.StartBurningDiscHanlder(StartBurningDisc);
                _crmBL.OnStartBurningUSB += new CreateRecoveryMediaBL.StartBurningUSBHanlder(StartBurningUSB);
                _crmBL.OnCloseMainWindow += new CreateRecoveryMediaBL.CloseMainWindowHanlder(CloseMainWindow);
                _crmBL.UIDispatcher = this.Dispatcher;
                // Init runs only after every handler and the dispatcher are set, so events it
                // raises reach this window.
                _crmBL.Init();
                // The pages are built here, so the BL's picture events have subscribers before
                // the library reports anything.
                this.Navigate(_01IntroPage.GetInstance());
            }
            catch (Exception e)
            {
                CreateRecoveryMediaBL.LogException(e);
                // Rethrown after logging, so a failed setup never yields a half-built window.
                throw;
            }
        }

        /// <summary>
        /// Runs once, before the first instance is created.
        /// </summary>
        static CreateRecoveryMediaMainWindow()
        {
            CreateRecoveryMediaBL.InitDataItemStateStrings();
        }
        #endregion

        #region Event Handle
        /// <summary>
        /// Show waiting window
        /// </summary>
        private void ShowWaitWindow()
        {
            // Show wait window
            _waitWindow = new WaitWindow();
            // An owned window stays above its owner and is closed together with it.
            _waitWindow.Owner = this;
            _waitWindow.Show();

            // Force refresh wait window
            MiteVel.Sleep sp = new MiteVel.Sleep();
            sp.Sleeper(10);
        }

        /// <summary>
        /// Close waiting window
        /// </summary>
        private void CloseWaitWindow()
        {
            // Close wait window
           if (_waitWindow != null)
           {
               _waitWindow.Close();
               _waitWindow = null;
           }
        }

        /// <summary>
        /// Fix Win7 maximize issue
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // Save window size as maximized size when the left of window larger than 0
            if (((Window)sender).Left >= 0)
                MaxWindowStyleType.GetWindowRect(_hwnd, ref _rect);
        }

        /// <summary>
        /// Fix Win7 maximize issue
        /// </summary>
        /// <param name="hwnd">IntPtr</param>
        /// <param name="msg">Window message</param>
        /// <param name="wParam">WParam</param>
        /// <param name="lParam">LParam</param>
        /// <param name="handled">message has handled</param>
        /// <returns>IntPtr</returns>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try{
                switch (msg)
                {
                    //WM_GETMINMAXINFO
                    case WM_GETMINMAXINFO:
                        // lParam points to the MINMAXINFO that the system reads back after this
                        // hook, so the copy is edited and then written back with StructureToPtr.
                        // For example, with _rect at left 100, top 50, right 900, bottom 650, a
                        // maximize keeps the window at (100,50) with a size of 800x600.
                        MaxWindowStyleType.MINMAXINFO mmi = (MaxWindowStyleType.MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MaxWindowStyleType.MINMAXINFO));
                        // Set size
                        mmi.ptMaxSize.x = _rect.right - _rect.left;    
                        mmi.ptMaxSize.y = _rect.bottom - _rect.top;
                        // Set position
                        mmi.ptMaxPosition.x = _rect.left; 
                        mmi.ptMaxPosition.y = _rect.top;
                        Marshal.StructureToPtr(mmi, lParam, true);
                        // Get window style
                        int style = MaxWindowStyleType.GetWindowLong(_hwnd, GWL_STYLE);
                        // GetWindowLong returns 0 when the read fails, so the style is rewritten
                        // only after a successful read and a failed read can't clear every style
                        // bit.
                        if (style != 0)
                        {   // Remove the maximized style
                            MaxWindowStyleType.SetWindowLong(_hwnd, GWL_STYLE, style & ~WS_MAXIMIZE);
                        }
                        // Marking the message handled stops WPF's own processing, so the sizes set
                        // above are what the system uses.
                        handled = true;
                        break; 
                }
            }
            catch (Exception)
            {
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// The user preferences changed event handler.
        /// </summary>
        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            Common.Framework.LoadResources.LoadNormalOrHighContrastResources(Common.Framework.LoadResources.Mode.NormalContrast);
        }

        /// <summary>
        /// when Main window rendered
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void ucCreateRecovery_ContentRendered(object sender, EventArgs e)
        {
            // ContentRendered can be raised more than once on a NavigationWindow, so the flag
            // makes the setup below run only on the first render.
            if (_firstRenderDone)
                return;

            _firstRenderDone = true;
            ShowWaitWindow();

            // Subscribe event is move here to fix vcrm 494.
            VCAgentInstance.CRMAPIInstance.SubscribeToVCIEventsForCreate();
            // Events were subscribed just before this, so none raised by InitializeForDVD are
            // missed.
            try
            {
                // Thread start VCIAPI init 
                Thread threadInit = new Thread(delegate() { VCAgentInstance.CRMAPIInstance.InitializeForDVD(); });
                // As a background thread it doesn't keep the process alive after the window
                // closes.
                threadInit.IsBackground = true;
                threadInit.Start();

            }
            catch (Exception ex)
            {
                // Only a failure to start the thread lands here, because exceptions inside
                // InitializeForDVD happen on the new thread.
                CreateRecoveryMediaBL.LogException(ex);
            }
        }
        /// <summary>
        /// when window will close, do clear
        /// </summary>
        /// <param name="e">CancelEventArgs</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Do clear
            _crmBL.MainWindowExit();
            // Each delegate wraps the same method as in the constructor, so -= removes that
            // subscription and the BL no longer calls into a closed window.
            _crmBL.OnInitFinished -= new CreateRecoveryMediaBL.InitFinshedHandler(InitializeFinished);
            _crmBL.OnStartBurningDisc -= new CreateRecoveryMediaBL.StartBurningDiscHanlder(StartBurningDisc);
            _crmBL.OnPopupTaskDialog -= new CreateRecoveryMediaBL.TaskDialogHandler(PopupTaskDialog);
            _crmBL.OnStartBurningUSB -= new CreateRecoveryMediaBL.StartBurningUSBHanlder(StartBurningUSB);
            _crmBL.OnCloseMainWindow -= new CreateRecoveryMediaBL.CloseMainWindowHanlder(CloseMainWindow);

            base.OnClosing(e);
        }
        /// <summary>
        /// event handler, handle if the window is unloaded
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void ucCreateRecovery_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Load Main window
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void ucCreateRecovery_Loaded(object sender, RoutedEventArgs e)
        {
            // Any failure here is swallowed, which leaves the hook uninstalled or the render
            // option unchanged while the window still opens.
            try
            {
                // Fix Win7 maximize issue
                _hwnd = new WindowInteropHelper(this).Handle;
                // The hook is added in Loaded because the interop handle and HwndSource exist by
                // then, and WndProc uses _hwnd.
                HwndSource.FromHwnd(_hwnd).AddHook(new HwndSourceHook(WndProc));
                // Seeds _rect with the current bounds so a maximize before any move still gets a
                // size and position.
                MaxWindowStyleType.GetWindowRect(_hwnd, ref _rect);

                AccFunctions ACF = new AccFunctions();
                // The stored option is passed in and then replaced by the result.
                Application.Current.Properties["renderSWOption"] = ACF.renderWithSoftware(this, Application.Current.Properties["renderSWOption"]);
            }
            catch
            {
                // do nothing
            }
        }
        #endregion


        #region Provides To BL process
        /// <summary>
        /// Show a task dialog owned by this window.
        /// </summary>
        /// <param name="content">dialog content</param>
        /// <param name="instruction">dialog instruction</param>
        /// <param name="buttonSet">button set</param>
        /// <param name="icon">dialog icon</param>
        /// <returns>Dialog result.</returns>
        public TaskDialogResult PopupTaskDialog(string content, string instruction, int buttonSet, TaskDialogStandardIcon icon)
        {
            // Every prompt from the BL is owned by this window and shows the same caption.
            return TaskDialogWrapper.Show(this, CAPTION, content, instruction, buttonSet, icon);
        }

        /// <summary>
        /// Close the waiting window when initialization has finished
        /// </summary>
        public void InitializeFinished(object sender)
        {
            // This can be raised from the init thread. Invoke marshals to the UI thread and blocks
            // the caller until the wait window is closed.
            this.Dispatcher.Invoke(DispatcherPriority.Send, new Action(delegate()
            {
                CloseWaitWindow();
                // When a cancel was flagged during init, the window closes only now that init has
                // finished, and the override cursor is cleared first.
                if (_bCancelStrike)
                {
                    // Clear cursor
                    Mouse.OverrideCursor = null;
                    _bCancelStrike = false;
                    // Close window
                    this.Close();
                }
            }));
        }
        /// <summary>
        /// Start Burninng disc
        /// </summary>
        /// <param name="oc">disc data collection</param>
        /// <param name="media">media type</param>
        /// <param name="verify">set verify or not</param>
        /// <param name="drive">drive</param>
        public void StartBurningDisc(ObservableCollection<CreateRecoveryMediaBL.DiscDataItem> oc, MediaType media, bool verify, int drive)
        {
            // ShowDialog blocks until the burning dialog closes, and the main window closes
            // afterwards.
            BurningRecoveryDisc modal = new BurningRecoveryDisc(null, oc, media, verify, drive);
            modal.Owner = this;
            modal.ShowDialog();
            System.Threading.Thread.Sleep(500);
            this.Close();
        }

        /// <summary>
        /// Start Burninng USB
        /// </summary>
        /// <param name="verify">set verify or not</param>
        /// <param name="index">usb index</param>
        public void StartBurningUSB(bool verify, int index)
        {
            // As with disc burning, the main window closes once the USB dialog returns.
            BurningRecoveryDisc modal = new BurningRecoveryDisc(null, verify, index);
            modal.Owner = this;
            modal.ShowDialog();
            this.Close();
        }

        /// <summary>
        /// Close main window
        /// </summary>
        public void CloseMainWindow()
        {
            this.Close();
        }
        #endregion
    }
}
