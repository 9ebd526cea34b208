// Stand-in for the maker's toolkit class StateManager: locks shared between the maker's programs, as named
// mutexes; a lock is taken while a mutex of its name exists.
using System.Collections.Generic;
using System.Threading;

namespace MiteVelToolkit.StateManager
{
    public enum LockType
    {
        CDDVDopeation
    }

    public class StateManager
    {
        private readonly Dictionary<LockType, Mutex> _held = new Dictionary<LockType, Mutex>();

        private static string MutexName(LockType lockType)
        {
            return "MiteVelToolkit.StateManager." + lockType;
        }

        public bool IsLocked(LockType lockType)
        {
            if (_held.ContainsKey(lockType))
            {
                return true;
            }
            Mutex mutex;
            if (Mutex.TryOpenExisting(MutexName(lockType), out mutex))
            {
                mutex.Dispose();
                return true;
            }
            return false;
        }

        /// <summary>
        /// true when the lock was free and is now held by this process (until ReleaseLock).
        /// </summary>
        public bool RequestLock(object owner, LockType lockType)
        {
            bool createdNew;
            Mutex mutex = new Mutex(true, MutexName(lockType), out createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
                return false;
            }
            _held[lockType] = mutex;
            return true;
        }

        public void ReleaseLock(LockType lockType)
        {
            Mutex mutex;
            if (_held.TryGetValue(lockType, out mutex))
            {
                _held.Remove(lockType);
                mutex.ReleaseMutex();
                mutex.Dispose();
            }
        }
    }
}
