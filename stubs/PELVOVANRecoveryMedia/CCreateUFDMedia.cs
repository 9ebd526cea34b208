// Stand-in for the disc and USB recovery-media library: the USB flash drive side. A plain stand-in for a
// device library; USB recovery support comes from the environment variable RECOVERY_MEDIA_UFD_SUPPORTED
// ("1" or "true"), the recovery size from the recovery image folder (see RecoveryImage.cs).
using System;
using System.Threading;

namespace PELVOVANRecoveryMedia
{
    public class CCreateUFDMedia
    {
        public delegate void OnInitializeFinishedEventHandler(object sender, UFDInitFinishedEventArgs e);

        public event OnInitializeFinishedEventHandler InitializeFinishedEvent;

        public static bool IsUFDRecoverySupported()
        {
            string setting = Environment.GetEnvironmentVariable("RECOVERY_MEDIA_UFD_SUPPORTED");
            return setting == "1" || string.Equals(setting, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns at once; the finish event comes from a worker thread, as in CreateRecoveryDiscs.Initialize.
        /// </summary>
        public bool Initialize()
        {
            new Thread(delegate()
            {
                ulong size;
                UFDInitStateEnum state = !IsUFDRecoverySupported() ? UFDInitStateEnum.Prohibited
                    : RecoveryImage.GetSize(out size) ? UFDInitStateEnum.Success : UFDInitStateEnum.UFD_INIT_FAILURE;
                SpinWait.SpinUntil(() => InitializeFinishedEvent != null, 5000);
                OnInitializeFinishedEventHandler handler = InitializeFinishedEvent;
                if (handler != null)
                {
                    handler(this, new UFDInitFinishedEventArgs(state));
                }
            }) { IsBackground = true }.Start();
            return true;
        }

        public bool GetRecoverySize(ref ulong size)
        {
            return RecoveryImage.GetSize(out size);
        }
    }

    public class UFDInitFinishedEventArgs : EventArgs
    {
        public UFDInitFinishedEventArgs(UFDInitStateEnum status)
        {
            Status = status;
        }

        public UFDInitStateEnum Status { get; private set; }
    }
}
