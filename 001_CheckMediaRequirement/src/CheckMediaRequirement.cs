using System;
using System.Threading;

namespace CheckMediaRequirement
{
    static class CheckMediaRequirement
    {
        static CheckMediaRequirementBL _crmInstance;
        [MTAThread]
        static int Main()
        {
            try
            {
                // The instance is created on a worker thread; its callbacks may run on other
                // threads, and Main only waits for the handle.
                Thread workThread = new Thread(delegate()
                {
                    try
                    {
                        _crmInstance = new CheckMediaRequirementBL();
                        _crmInstance.OnCheckRequirementFinished +=
                                        new CheckMediaRequirementBL.CheckRequirementFinshedHandler(CheckRequirementFinished);

                    }
                    catch (Exception)
                    {
                        // No finish event will come, so Main is released here.
                        _eventHandle.Set();
                    }
                })
                {
                    // Background thread, so it cannot keep the process alive once Main returns.
                    IsBackground = true
                };
                workThread.Start();
                // Blocks until the first finish event, or until building the instance fails. Exit
                // code is always 0.
                _eventHandle.WaitOne();
            }
            catch (Exception) { }
            return 0 ;
        }

        /// <summary>
        /// The first outcome rewrites the settings file before the handle is released. The handler
        /// is detached first, so a failed write, which raises EXCEPTION again, cannot re-enter it.
        /// </summary>
        private static void CheckRequirementFinished(CheckRequirementFinshedArgs e)
        {
            _crmInstance.OnCheckRequirementFinished -= CheckRequirementFinished;
            switch (e)
            {
                case CheckRequirementFinshedArgs.SUCCESS:
                    _crmInstance.WriteDataToXML(false);
                    break;
                case CheckRequirementFinshedArgs.FAILED:
                case CheckRequirementFinshedArgs.EXCEPTION:
                    _crmInstance.WriteDataToXML(true);
                    break;
            }
            _eventHandle.Set();
        }

        private static EventWaitHandle _eventHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

    }

}
