// Stand-in for the maker's toolkit class AccFunction: keeps Windows from sleeping or hibernating while
// media is written (the thread execution state of the Win32 power API).
using System.Runtime.InteropServices;

namespace MiteVel.Utilities.VCUtilities
{
    public class AccFunction
    {
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// true: the system stays awake until called again with false.
        /// </summary>
        public void disableStandbyHibernate(bool disable)
        {
            SetThreadExecutionState(disable ? ES_CONTINUOUS | ES_SYSTEM_REQUIRED : ES_CONTINUOUS);
        }
    }
}
