/*
 * Shows a modal Windows API Code Pack task dialog owned by a WPF window and returns the button the
 * user chose, turning an integer bit set into standard buttons.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows;
using System.Windows.Interop;

namespace MiteVel.CRM
{
    internal class TaskDialogWrapper
    {
        public static TaskDialogResult Show(Window wnd,string caption,string content,string instruction,int buttonSet,TaskDialogStandardIcon icon)
        {
            TaskDialog dialog = new TaskDialog();
            // With no window given, the application's main window becomes the owner.
            dialog.OwnerWindowHandle = new WindowInteropHelper(wnd ?? Application.Current.MainWindow).Handle;
            
            // Bits map as 1 Ok, 2 Yes, 4 No, 8 Cancel, 0x10 Retry and 0x20 Close; for example, 6
            // gives Yes and No, and 0 selects no standard buttons.
            TaskDialogStandardButtons buttons=0;

            if ((buttonSet & 1)==1)
            {
                buttons|= TaskDialogStandardButtons.Ok;
            }
            if ((buttonSet & 0x08) == 8)
            {
                buttons |= TaskDialogStandardButtons.Cancel;
            }
            if ((buttonSet & 2) == 2)
            {
                buttons |= TaskDialogStandardButtons.Yes;
            }
            if ((buttonSet & 4) == 4)
            {
                buttons |= TaskDialogStandardButtons.No;
            }
            if ((buttonSet & 0x20) == 0x20)
            {
                buttons |= TaskDialogStandardButtons.Close;
            }
            if ((buttonSet & 0x10) == 0x10)
            {
                buttons |= TaskDialogStandardButtons.Retry;
            }
            dialog.Icon = icon;

            dialog.StandardButtons = buttons;
            dialog.InstructionText = instruction;
            dialog.Caption = caption;
            dialog.Text = content;
            // The finally block disposes the dialog whether Show returns or throws.
            try
            {
                return dialog.Show();
            }
            finally
            {
                dialog.Dispose();
            }
            
        }
    }
}
