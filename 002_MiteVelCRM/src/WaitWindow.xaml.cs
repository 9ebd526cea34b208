using System.Windows;

namespace MiteVel.CRM
{
    /// <summary>
    /// Interaction logic for WaitWindow.xaml
    /// </summary>
    public partial class WaitWindow : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WaitWindow" /> class.
        /// </summary>
        public WaitWindow()
        {
            // Builds the window from its XAML; the window has no logic of its own.
            InitializeComponent();
        }
    }
}
