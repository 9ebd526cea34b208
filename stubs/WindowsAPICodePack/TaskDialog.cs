// Stand-in for the task dialog of Microsoft.WindowsAPICodePack.Dialogs: shows a Windows Forms message box
// with the asked buttons, icon, caption and texts and returns the button pressed.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    [Flags]
    public enum TaskDialogStandardButtons
    {
        None = 0,
        Ok = 0x1,
        Yes = 0x2,
        No = 0x4,
        Cancel = 0x8,
        Retry = 0x10,
        Close = 0x20
    }

    public enum TaskDialogStandardIcon
    {
        None,
        Warning,
        Error,
        Information
    }

    public enum TaskDialogResult
    {
        Ok,
        Yes,
        No,
        Cancel,
        Retry
    }

    public class TaskDialog : IDisposable
    {
        public IntPtr OwnerWindowHandle { get; set; }
        public TaskDialogStandardIcon Icon { get; set; }
        public TaskDialogStandardButtons StandardButtons { get; set; }
        public string InstructionText { get; set; }
        public string Caption { get; set; }
        public string Text { get; set; }

        public TaskDialogResult Show()
        {
            // Instruction above the text, as the task dialog shows its main instruction.
            string text = string.IsNullOrEmpty(InstructionText) ? Text
                : string.IsNullOrEmpty(Text) ? InstructionText : InstructionText + Environment.NewLine + Environment.NewLine + Text;

            MessageBoxButtons buttons;
            TaskDialogStandardButtons b = StandardButtons;
            // The real task dialog shows each flagged button, but this stub picks one message-box
            // set, so Close alone, Yes alone or No alone each show only OK.
            if ((b & TaskDialogStandardButtons.Yes) != 0 && (b & TaskDialogStandardButtons.No) != 0)
                buttons = (b & TaskDialogStandardButtons.Cancel) != 0 ? MessageBoxButtons.YesNoCancel : MessageBoxButtons.YesNo;
            else if ((b & TaskDialogStandardButtons.Retry) != 0)
                buttons = MessageBoxButtons.RetryCancel;
            else if ((b & TaskDialogStandardButtons.Cancel) != 0)
                buttons = MessageBoxButtons.OKCancel;
            else
                buttons = MessageBoxButtons.OK;

            MessageBoxIcon icon;
            switch (Icon)
            {
                case TaskDialogStandardIcon.Warning: icon = MessageBoxIcon.Warning; break;
                case TaskDialogStandardIcon.Error: icon = MessageBoxIcon.Error; break;
                case TaskDialogStandardIcon.Information: icon = MessageBoxIcon.Information; break;
                default: icon = MessageBoxIcon.None; break;
            }

            IWin32Window owner = OwnerWindowHandle == IntPtr.Zero ? null : new Owner(OwnerWindowHandle);
            DialogResult result = MessageBox.Show(owner, text ?? string.Empty, Caption ?? string.Empty, buttons, icon);

            switch (result)
            {
                case DialogResult.OK: return TaskDialogResult.Ok;
                case DialogResult.Yes: return TaskDialogResult.Yes;
                case DialogResult.No: return TaskDialogResult.No;
                case DialogResult.Retry: return TaskDialogResult.Retry;
                // Any other result comes back as Cancel; the real TaskDialogResult also has Close,
                // which this stub never returns.
                default: return TaskDialogResult.Cancel;
            }
        }

        /// <summary>The message box holds nothing once it has closed.</summary>
        public void Dispose()
        {
        }

        private class Owner : IWin32Window
        {
            public Owner(IntPtr handle) { Handle = handle; }
            public IntPtr Handle { get; private set; }
        }
    }
}
