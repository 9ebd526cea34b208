// Stand-in for the disc and USB recovery-media library: the optical-disc side. A plain stand-in for a device
// library; every answer is computed from the recovery image folder (see RecoveryImage.cs).
using System;
using System.Collections;
using System.IO;
using System.Threading;

namespace PELVOVANRecoveryMedia
{
    public class CreateRecoveryDiscs
    {
        public delegate void InitializeFinishedEventHandler(object sender, InitEventArgs e);

        public event InitializeFinishedEventHandler InitializeFinishedEvent;

        private ulong _recoverySize;

        public CreateRecoveryDiscs()
        {
        }

        /// <summary>
        /// Returns at once; the finish event comes from a worker thread. Callers may subscribe only after
        /// Initialize returns, so the event waits a few seconds at most for a subscriber, as a device search would.
        /// </summary>
        public void Initialize()
        {
            new Thread(delegate()
            {
                InitState state = RecoveryImage.GetSize(out _recoverySize) ? InitState.Success : InitState.SupportNothing;
                SpinWait.SpinUntil(() => InitializeFinishedEvent != null, 5000);
                InitializeFinishedEventHandler handler = InitializeFinishedEvent;
                if (handler != null)
                {
                    handler(this, new InitEventArgs(state));
                }
            }) { IsBackground = true }.Start();
        }

        public ArrayList GetSupportedMediaTypes()
        {
            return new ArrayList { MediaType.Dvd, MediaType.DvdDualLayer, MediaType.BluRay, MediaType.BluRayDualLayer };
        }

        public int GetRecoveryDiscsCount(MediaType type)
        {
            ulong capacity = Capacity(type);
            return (int)((_recoverySize + capacity - 1) / capacity);
        }

        /// <summary>
        /// Compares the free space of the drive that holds the temp folder with the recovery image that is
        /// staged there before burning; needed is what is still missing.
        /// </summary>
        public HDDState IsEnoughHDDSpaceForMediaType(MediaType type, out double needed)
        {
            double free = new DriveInfo(Path.GetTempPath()).AvailableFreeSpace;
            needed = Math.Max(0, _recoverySize - free);
            return needed > 0 ? HDDState.SpaceNotEnough : HDDState.SpaceEnough;
        }

        internal static ulong Capacity(MediaType type)
        {
            switch (type)
            {
                case MediaType.Dvd: return 4700000000;
                case MediaType.DvdDualLayer: return 8500000000;
                case MediaType.BluRay: return 25000000000;
                case MediaType.BluRayDualLayer: return 50000000000;
                default: throw new ArgumentException("unsupported media type", "type");
            }
        }
    }

    public class InitEventArgs : EventArgs
    {
        public InitEventArgs(InitState state)
        {
            State = state;
        }

        public InitState State { get; private set; }
    }
}
