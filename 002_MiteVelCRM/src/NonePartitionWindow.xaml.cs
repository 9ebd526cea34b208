/*
 * Shows a notice window whose texts come from resource strings, with an inline hyperlink; clicking
 * the link hides the windows, starts an external executable if it exists, and shuts the
 * application down after a two-second timer. On Loaded a message hook is installed and the window
 * rectangle is recorded; the hook reads that rectangle so maximizing cannot resize or move the
 * window, and LocationChanged keeps it current. The OK button, the window's Closing event and the
 * timer tick each end the whole application through ShutDownAll.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Interop;
using MiteVel.Utilities.VCUtilities;
using System.Runtime.InteropServices;
using MiteVelToolkit.Styles;
using Microsoft.Win32;
using System.IO;
using System.Diagnostics;
using System.Windows.Threading;

namespace MiteVel.CRM
{
	public partial class NonePartitionWindow : Window
	{     
		/// <summary>
		/// Command-line argument passed to the launched executable.
		/// </summary>
		private const string CONTACTSONY = "-CONTACTSONY";
		/// <summary>
		/// Relative path, so Path.Combine appends it below the program-files folder instead of
		/// replacing it.
		/// </summary>
		private const string MITEVELPATH = @"Sony\PELVOVAN Care\MiteVel.exe";
        /// <summary>
        /// Zero until Loaded runs; WndProc and LocationChanged rely on it being set there.
        /// </summary>
        private IntPtr _hwnd;
        private DispatcherTimer _closeTimer;
        /// <summary>
        /// Last recorded screen rectangle of this window, read by WndProc to build the maximize
        /// limits.
        /// </summary>
        private MaxWindowStyleType.RECT _rect = new MaxWindowStyleType.RECT();
        private CreateRecoveryMediaBL _crmBL = CreateRecoveryMediaBL.GetInstance();
		private readonly VCCommonFunc _vcCommonFunc = App._VCComm;
        
       

        public NonePartitionWindow()
		{
			this.InitializeComponent();

			// Insert code required on object creation below this point.
		    InitText();
			
		}

        /// <summary>
        /// The sender argument is ignored; construction matches the parameterless overload.
        /// </summary>
        public NonePartitionWindow(object sender)
		{
			this.InitializeComponent();
			// Insert code required on object creation below this point.
		    InitText();
			
		}
 
        /// <summary>
        /// tbACStatus3 is built as text, hyperlink, text, with Contacthyperlink taken from the
        /// markup. A failing resource read stops the sequence, and the catch leaves any later text
        /// blocks empty.
        /// </summary>
        private void InitText()
        {

			string s1 = string.Empty;
			string s1_Link = string.Empty;
			string s2 = string.Empty;
			try 
			{
				tbACStatus.Text = _vcCommonFunc.ReadResourceValue("PELVOVANResource", "18.00_CRM_Install_sub_01");
				
				tbACStatus1.Text = _vcCommonFunc.ReadResourceValue("PELVOVANResource", "18.00_CRM_Desc_01");

				tbACStatus2.Text = _vcCommonFunc.ReadResourceValue("PELVOVANResource", "18.00_CRM_Bul_01");

				s1 = _vcCommonFunc.ReadResourceValue("PELVOVANResource", "18.00_CRM_Bul_02");
                s1_Link = _vcCommonFunc.ReadResourceValue("PELVOVANResource", "18.00_CRM_Link_02a");
                s2 = _vcCommonFunc.ReadResourceValue("PELVOVANResource", "18.00_CRM_Bul_02b");

				Run r1 = new Run(s1);
				Run r1_Link = new Run(s1_Link);
				Run r2 = new Run(s2);
				tbACStatus3.Inlines.Add(r1);
				tbACStatus3.Inlines.Add(Contacthyperlink);
				Contacthyperlink.Inlines.Add(r1_Link);
				tbACStatus3.Inlines.Add(r2);

				Contacthyperlink.TextDecorations = TextDecorations.Underline;
                
			}
			catch 
			{ 
					//no handle
			}
        }

        /// <summary>
        /// Installed as an HwndSource hook in Loaded, so it sees every message sent to this window.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam,
            IntPtr lParam, ref bool handled)
        {
            try
            {
                // On WM_GETMINMAXINFO the maximized size and position are pinned to the
                // last recorded window rectangle, so maximizing cannot grow or move the window.
                if (msg == (int)MsgProp.WM_GETMINMAXINFO)
                {
                    MaxWindowStyleType.MINMAXINFO mmi = (MaxWindowStyleType.MINMAXINFO)Marshal.PtrToStructure(
                        lParam, typeof(MaxWindowStyleType.MINMAXINFO));

                    // Example: a rectangle with left 100, right 600, top 50, bottom 450 gives a
                    // maximum size of 500 by 400 at position (100, 50).
                    mmi.ptMaxSize.x = _rect.right - _rect.left;
                    mmi.ptMaxSize.y = _rect.bottom - _rect.top;

                    mmi.ptMaxPosition.x = _rect.left;
                    mmi.ptMaxPosition.y = _rect.top;

                    Marshal.StructureToPtr(mmi, lParam, true);

                    // Clearing 0x01000000 (WS_MAXIMIZE) keeps the window from
                    // staying flagged as maximized. A zero style means the read failed, so nothing
                    // is written back.
                    int style = MaxWindowStyleType.GetWindowLong(_hwnd, MaxWindowStyleType.GWL_STYLE);
                    if (style != 0)
                    {
                        MaxWindowStyleType.SetWindowLong(_hwnd, MaxWindowStyleType.GWL_STYLE, style & ~0x01000000);
                    }

                    // Marking the message handled keeps later hooks and default handling from
                    // overriding the written limits.
                    handled = true;
                }
            }
            catch (Exception)
            {
                System.Diagnostics.Debug.Assert(false);
            }
            return IntPtr.Zero;
        }

        private void LaunchContactandSupport_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The window handle exists only once the window's source has been created, which
                // is why hooking happens here and not in the constructor.
                _hwnd = new WindowInteropHelper(this).Handle;
                HwndSource hwndSource = HwndSource.FromHwnd(_hwnd);
                hwndSource.AddHook(WndProc);

                MaxWindowStyleType.GetWindowRect(_hwnd, ref _rect);

                AccFunctions accfun = new AccFunctions();
                // The value returned by renderWithSoftware is written back to the same application
                // property.
                App.Current.Properties["renderSWOption"] = 
                    accfun.renderWithSoftware(this, App.Current.Properties["renderSWOption"]);
            }
            catch
            {
                System.Diagnostics.Debug.Assert(false);
            }
        }

        private void LaunchContactandSupport_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void LaunchContactandSupport_LocationChanged(object sender, EventArgs e)
        {
            // A negative Left leaves the previously recorded rectangle in place.
            if (((Window)sender).Left >= 0)
            {
                MaxWindowStyleType.GetWindowRect(_hwnd, ref _rect);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ShutDownAll();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            _crmBL.ClickHelp();
        }

        private void CurrentWindow_KeyDown(object sender, KeyEventArgs e)
        {
			// F1 acts like the Help button and is marked handled so it does not travel further.
			if (e.Key == Key.F1)
            {
                if (null != _crmBL)
                {
                    _crmBL.ClickHelp();
                }
                e.Handled = true;
            }
        }

		private void Contacthyperlink_Click(object sender, RoutedEventArgs e)
        {
			try
			{
				// Hide current window
				this.Visibility = Visibility.Hidden;
				// The main window is hidden as well, so only the launched program remains visible.
				App.Current.MainWindow.Visibility = Visibility.Hidden;


				MiteVelRecoveryToolkit.KnownPath.KnownPathManager kpm = new MiteVelRecoveryToolkit.KnownPath.KnownPathManager();
				
				// Get PELVOVAN Care Client path
                string exeFullPath =  kpm.GetKnownPath(MiteVelRecoveryToolkit.KnownPath.KnownPathManager.PathEnum.ProgramFilesX86);
				exeFullPath = System.IO.Path.Combine(exeFullPath, MITEVELPATH);
                // If the executable is missing nothing is started, but the timer below still shuts
                // the application down.
                if (File.Exists(exeFullPath))
                {
                   Process procStart = new Process();
                   ProcessStartInfo
                       start = new ProcessStartInfo(exeFullPath, CONTACTSONY);
                   procStart.StartInfo = start;
                   procStart.Start();
                }
				// The duration time for showing "Launching Contact and Support" window
				_closeTimer = new DispatcherTimer();
				// Two seconds pass before the application shuts down.
				_closeTimer.Interval = new TimeSpan(0, 0, 2);
				_closeTimer.IsEnabled = true;
				_closeTimer.Tick += new EventHandler(_closeTimer_Tick);
			}
			catch
			{
				// The windows are hidden already and no close timer runs, so end here.
				ShutDownAll();
			}

		}
		private void _closeTimer_Tick(object sender, EventArgs e)
		{
			// Stopping first keeps the timer from firing again while shutdown proceeds.
			_closeTimer.Stop();
			ShutDownAll();
		}

		/// <summary>
		/// Closing this window by any means ends the whole application, not just this window.
		/// </summary>
		private void LaunchContactandSupport_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			ShutDownAll();
		}

		/// <summary>
		/// The single exit point used by every button, timer and close path in this window.
		/// </summary>
		private void ShutDownAll()
		{
			App.Current.Shutdown();
		}
		
	}
}
