/*
 * Lazily creates one CRMAgent on the first read of CRMAPIInstance and returns that same object
 * afterwards, using double-checked locking on a private lock object.
 */
using System.Management;
using MiteVel.Utilities;

namespace MiteVel.CRM
{
    class VCAgentInstance
    {
        private static volatile CRMAgent _crmAPIInstance = null;
        private static object _crmObject = new object();

        public static CRMAgent CRMAPIInstance
        {
            get
            {
                if (_crmAPIInstance == null)
                {
                    lock (_crmObject)
                    {
                        // The second check inside the lock stops a thread that was waiting from
                        // creating another agent.
                        if (_crmAPIInstance == null)
                        {
                            _crmAPIInstance = new CRMAgent();
                        }
                    }
                }
                return _crmAPIInstance;
            }
        }
    }
}
