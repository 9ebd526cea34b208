/*
 * Draws a small black triangle near the right edge of an element to show a sort direction, and
 * shows a Windows API Code Pack task dialog from plain arguments. SortAdorner keeps the direction
 * given to its constructor and reads it on each render. TaskDialogWrapper copies a few chosen bits
 * of an integer button set into the dialog, shows it modally over a window, and disposes it
 * afterwards.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace VCREAD
{
    public class SortAdorner : Adorner
    {
        /// <summary>
        /// A triangle 10 wide and 5 high, with its flat edge on top and its point at the bottom.
        /// </summary>
        private static readonly Geometry _AscGeometry =
            Geometry.Parse("M 0,0 L 10,0 L 5,5 Z");

        /// <summary>
        /// The same triangle flipped, with its point at the top and its flat edge at the bottom.
        /// </summary>
        private static readonly Geometry _DescGeometry =
            Geometry.Parse("M 0,5 L 10,5 L 5,0 Z");

        public ListSortDirection Direction { get; private set; }

        public SortAdorner(UIElement element, ListSortDirection dir) :
            base(element)
        {
            this.Direction = dir;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            Size cSize = AdornedElement.RenderSize;

            // Elements narrower than 20 units get no glyph, because the 10-wide triangle placed 15
            // from the right edge would crowd or overlap the content.
            if (cSize.Width < 20) return;

            // This places the glyph 15 units from the right and centres its 5-unit height. For
            // example, a 100×25 element gives an offset of (85, 10), so the triangle covers x
            // 85–95 and y 10–15.
            drawingContext.PushTransform(
                new TranslateTransform(
                    AdornedElement.RenderSize.Width - 15,
                    (AdornedElement.RenderSize.Height - 5) / 2));
            drawingContext.DrawGeometry(Brushes.Black, null,
                this.Direction == ListSortDirection.Ascending ? 
                    _AscGeometry : _DescGeometry);
            // This pops the translation so that later drawing on this context is not shifted.
            drawingContext.Pop();
        }
    }

    class TaskDialogWrapper
    {
        public static Microsoft.WindowsAPICodePack.Dialogs.TaskDialogResult Show(
            Window wnd, string caption,
            string content, string instruction,
            int buttonSet,
            Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardIcon icon)
        {
            Microsoft.WindowsAPICodePack.Dialogs.TaskDialog dialog =
                new Microsoft.WindowsAPICodePack.Dialogs.TaskDialog();

            // A null window falls back to the application's main window, so the dialog always gets
            // an owner handle.
            dialog.OwnerWindowHandle =
                new System.Windows.Interop.WindowInteropHelper(
                    wnd != null ? wnd :
                    System.Windows.Application.Current.MainWindow).Handle;

            // Only the Ok, Cancel, Yes, No, Close and Retry bits are copied, and any other bits in
            // buttonSet are ignored. A buttonSet of 0 leaves None. Ok|Cancel yields exactly those
            // two buttons.
            Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons buttons =
                    Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.None;

            if ((buttonSet & (int)Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.Ok) ==
                (int)Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.Ok)
            {
                buttons |= Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.Ok;
            }

            if ((buttonSet & (int)Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.Cancel) ==
                (int)Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.Cancel)
            {
                buttons |= Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.Cancel;
            }

            if ((buttonSet & (int)Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.Yes) ==
                (int)Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.Yes)
            {
                buttons |= Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.Yes;
            }

            if ((buttonSet & (int)Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.No) ==
                (int)Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.No)
            {
                buttons |= Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.No;
            }

            if ((buttonSet & (int)Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.Close) ==
                (int)Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.Close)
            {
                buttons |= Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.Close;
            }

            if ((buttonSet & (int)Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.Retry) ==
                (int)Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.Retry)
            {
                buttons |= Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.Retry;
            }

            dialog.Icon = icon;
            dialog.StandardButtons = buttons;
            dialog.InstructionText = instruction;
            dialog.Caption = caption;
            dialog.Text = content;

            // The finally block disposes the dialog whether Show returns normally or throws.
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
