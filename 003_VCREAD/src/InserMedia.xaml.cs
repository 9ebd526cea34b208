/*
 * Shows a dialog that asks the user to insert a recovery disc, numbered from one. Clicking OK
 * closes the dialog with DialogResult true, and F1 opens a fixed help topic. On load it applies
 * the cached software-rendering choice and writes it back to the application properties, so later
 * windows skip the device scan. It also hooks the window procedure and records the window
 * rectangle. Each WM_GETMINMAXINFO then sets the maximized size and position to that recorded
 * rectangle, so maximizing leaves the window where it is, and clears the maximize style bit.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Management;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.Styles;
using System.Runtime.InteropServices;

namespace VCREAD
{
    public partial class InserMedia : Window
    {
        AccFunctions acc;
        /// <summary>
        /// Uses the shared singleton instance for resource text, not App._VCComm.
        /// </summary>
        readonly VCCommonFunc VCComm = VCCommonFunc.Instance;
        #region Constant

        private const int WM_GETMINMAXINFO = 0x0024;
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZE = 0x01000000;
        #endregion

        #region Variable

        IntPtr _hwnd;
        /// <summary>
        /// Last recorded screen bounds of the window, used as the maximize size and position.
        /// </summary>
        MaxWindowStyleType.RECT _rect = new MaxWindowStyleType.RECT();

        #endregion

        #region Constructor

        /// <summary>
        /// discIndex is zero-based. For example, 0 shows "1" in the message with the
        /// InsertRecoveryMedia header, and 1 shows "2" with the ChangeDisc header.
        /// </summary>
        public InserMedia(int discIndex)
        {
            acc = new AccFunctions();
            InitializeComponent();

            // Pressing the left button anywhere on the window drags it.
            this.MouseLeftButtonDown += (
                (sender, e) => DragMove());

            //set msg for ui
            tbMessage.Text = string.Format(VCComm.ReadResourceValue(
                "VAIOResource", "InsertDiscOfMediaRecovery"),
                (discIndex + 1).ToString());
            tbHeader.Text = string.Format(VCComm.ReadResourceValue(
                "VAIOResource", discIndex == 0 ?
                "InsertRecoveryMedia" : "ChangeDisc"));
        }

        #endregion

        #region Event
        private void CurrentWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                if (acc != null)
                {
                    acc.ShowREADHelpByPressF1();
                }
                // Marking the key handled stops F1 from routing further once help has been
                // requested.
                e.Handled = true;
            }
        }
        /// <summary>
        /// OK button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and returns true to the
            // caller.
            this.DialogResult = true;
        }
        //Prevent the maximization window from showing the TaskBar.
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AccFunctions _acc = new AccFunctions();
                // Reads the cached option and stores the result back, so the first window to load
                // does the device scan and later ones reuse its answer.
                Application.Current.Properties["renderSWOption"] = _acc.renderWithSoftware(this, Application.Current.Properties["renderSWOption"]);
                this._hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                System.Windows.Interop.HwndSource.FromHwnd(this._hwnd).AddHook(new System.Windows.Interop.HwndSourceHook(WndProc));
                // The starting bounds are captured before any WM_GETMINMAXINFO arrives, so the
                // hook never uses an empty rectangle after load.
                MaxWindowStyleType.GetWindowRect(this._hwnd, ref this._rect);
            }
            catch
            { }
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // A position with a negative Left leaves the last recorded rectangle unchanged.
            if ((sender as Window).Left >= 0)
            {
                MaxWindowStyleType.GetWindowRect(this._hwnd, ref this._rect);
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                if (msg == WM_GETMINMAXINFO)
                {
                    // The structure is copied out of lParam, edited, and copied back, because
                    // changes to the managed copy alone would not reach the system.
                    MaxWindowStyleType.MINMAXINFO mmi = (MaxWindowStyleType.MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MaxWindowStyleType.MINMAXINFO));

                    // For example, a rectangle from left 100 to right 700 gives a maximum width of
                    // 600 and a maximized x of 100.
                    mmi.ptMaxSize.x = this._rect.right - this._rect.left;
                    mmi.ptMaxSize.y = this._rect.bottom - this._rect.top;
                    mmi.ptMaxPosition.x = this._rect.left;
                    mmi.ptMaxPosition.y = this._rect.top;

                    Marshal.StructureToPtr(mmi, lParam, true);

                    // Clear the maximized style
                    int style = MaxWindowStyleType.GetWindowLong(this._hwnd, GWL_STYLE);
                    if (style != 0)
                    {
                        MaxWindowStyleType.SetWindowLong(this._hwnd, GWL_STYLE, style & ~WS_MAXIMIZE);
                    }

                    // Marking the message handled makes WPF return this result and skip default
                    // processing of WM_GETMINMAXINFO.
                    handled = true;
                }
            }
            catch (System.Exception)
            {

            }

            return (IntPtr)0;
        }

        #endregion

    }
}
