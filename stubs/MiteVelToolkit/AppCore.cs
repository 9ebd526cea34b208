// Stand-in for the maker's toolkit class AppCore: what the host program shares with the toolkit (its state
// manager, which program it is, its UI dispatcher).
using System.Windows.Threading;

namespace MiteVelToolkit.App
{
    public enum VCHostProcess
    {
        CreateRecoveryMedia
    }

    public static class AppCore
    {
        public static MiteVelToolkit.StateManager.StateManager StateManager { get; set; }

        public static VCHostProcess HostProcess { get; set; }

        public static Dispatcher UIDispatcher { get; set; }
    }
}
