// Stand-in for the disc and USB recovery-media library: the USB flash drive side. A plain stand-in for a
// device library; USB recovery support comes from the environment variable RECOVERY_MEDIA_UFD_SUPPORTED
// ("1" or "true"), the recovery size from the recovery image folder (see RecoveryImage.cs), the USB drives
// and the power line from Devices.cs. A drive's capacity is the free space of its folder's file system, a
// read-only folder is a write-protected drive, and creating a drive empties its folder ("format") and copies
// the image's files into it. While initialized, the drives are looked at every second and changes are
// raised as events. The power line is a setting, fixed while the program runs, so it never changes.
using System;
using System.Collections;
using System.IO;
using System.Threading;

namespace PELVOVANRecoveryMedia
{
    public class CCreateUFDMedia
    {
        public delegate void OnInitializeFinishedEventHandler(object sender, UFDInitFinishedEventArgs e);
        public delegate void OnPowerChangedEventHandler(object sender, PowerChangedEventArgs e);
        public delegate void OnUFDListChangedHandler(object sender);
        public delegate void OnUFDStateChangedEventHandler(object sender, UFDStateChangedEventArgs e);
        public delegate void OnUFDFinishedEventHandler(object sender, UFDFinishedEventArgs e);
        public delegate void OnUFDWriteStatusEventHandler(object sender, UFDWriteStatusEventArgs e);
        public delegate void OnUpdateProgressHandler(object sender, UpdateProgressEventArgs e);

        public event OnInitializeFinishedEventHandler InitializeFinishedEvent;
        // The power line never changes here (see above), so subscribers are never called.
        public event OnPowerChangedEventHandler PowerChangedEvent { add { } remove { } }
        public event OnUFDListChangedHandler UFDListChangedEvent;
        public event OnUFDStateChangedEventHandler UFDStateChangedEvent;
        public event OnUFDFinishedEventHandler UFDFinishedEvent;
        public event OnUFDWriteStatusEventHandler UFDWriteStatusEvent;
        public event OnUpdateProgressHandler UpdateProgressEvent;

        private volatile bool _watching;
        private int _progress = -1;

        public bool IsACPowerOn
        {
            get { return Devices.IsACPowerOn; }
        }

        /// <summary>
        /// The USB drives attached (their folders).
        /// </summary>
        public ArrayList UFDList
        {
            get { return Devices.Folders("RECOVERY_MEDIA_USB_DRIVES"); }
        }

        public bool DoUFDVerification { private get; set; }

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
            _watching = true;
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
                Watch();
            }) { IsBackground = true }.Start();
            return true;
        }

        public bool GetRecoverySize(ref ulong size)
        {
            return RecoveryImage.GetSize(out size);
        }

        public void UnInitialize()
        {
            _watching = false;
        }

        public void CleanupForVC()
        {
            _watching = false;
        }

        /// <summary>
        /// The drive's folder, or null when no drive has this index.
        /// </summary>
        private string Drive(int index)
        {
            ArrayList drives = UFDList;
            return index >= 0 && index < drives.Count ? (string)drives[index] : null;
        }

        // The drive queries return 0, or 1 when no drive has the index.
        public int GetUFDDeviceName(int index, ref string deviceName)
        {
            string drive = Drive(index);
            if (drive == null)
            {
                return 1;
            }
            deviceName = new DirectoryInfo(drive).FullName;
            return 0;
        }

        public int GetUFDVolumeName(int index, ref string volumeName)
        {
            string drive = Drive(index);
            if (drive == null)
            {
                return 1;
            }
            volumeName = new DirectoryInfo(drive).Name;
            return 0;
        }

        public int GetUFDCapacity(int index, ref ulong capacity)
        {
            string drive = Drive(index);
            if (drive == null)
            {
                return 1;
            }
            capacity = (ulong)new DriveInfo(Path.GetFullPath(drive)).AvailableFreeSpace;
            return 0;
        }

        public int IsUFDUsable(ulong ufdSize, ulong recoverySize, ref bool usable)
        {
            usable = ufdSize >= recoverySize;
            return 0;
        }

        public int IsUFDWriteProtected(int index, ref bool writeProtected)
        {
            string drive = Drive(index);
            if (drive == null)
            {
                return 1;
            }
            writeProtected = (new DirectoryInfo(drive).Attributes & FileAttributes.ReadOnly) != 0;
            return 0;
        }

        /// <summary>
        /// Nothing holds a drive once it is created, so it is ejected when it is still attached.
        /// </summary>
        public int EjectUFDMedia(int index)
        {
            return Drive(index) == null ? 1 : 0;
        }

        /// <summary>
        /// Creates the recovery drive and reports through UFDWriteStatusEvent, UpdateProgressEvent and, at the
        /// end, UFDFinishedEvent. It runs on the caller's thread.
        /// </summary>
        public void CreateUFD(int index)
        {
            UFDFinishedStatus status = UFDFinishedStatus.COMPLETED;
            UFDFinishedResultValue result = UFDFinishedResultValue.CREATEUFDMEDIA_ERROR_UNKNOWN_ERROR;
            _progress = -1;
            try
            {
                string drive = (string)UFDList[index];
                ulong size;
                if (!RecoveryImage.GetSize(out size))
                {
                    throw new VRCException(VRCErrorCodes.NoRecoveryPartition);
                }
                double work = DoUFDVerification ? 2.0 * size : size;
                double done = 0;
                RaiseWriteStatus(UFDWriteAction.PREPARED);

                result = UFDFinishedResultValue.CREATEUFDMEDIA_ERROR_FORMAT_DISK_FAILED;
                RaiseWriteStatus(UFDWriteAction.FORMAT_DISK);
                if ((new DirectoryInfo(drive).Attributes & FileAttributes.ReadOnly) != 0)
                {
                    throw new VRCException(VRCErrorCodes.AccessDenied);
                }
                foreach (string folder in Directory.GetDirectories(drive))
                {
                    Directory.Delete(folder, true);
                }
                foreach (string file in Directory.GetFiles(drive))
                {
                    File.Delete(file);
                }

                result = UFDFinishedResultValue.CREATEUFDMEDIA_ERROR_UNKNOWN_ERROR;
                RaiseWriteStatus(UFDWriteAction.COPYING_FILE);
                string[] files = RecoveryImage.GetFiles();
                foreach (string file in files)
                {
                    string target = Target(drive, file);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (FileStream input = File.OpenRead(file))
                    using (FileStream output = File.Create(target))
                    {
                        foreach (byte[] chunk in RecoveryImage.Chunks(input, ulong.MaxValue))
                        {
                            output.Write(chunk, 0, chunk.Length);
                            done += chunk.Length;
                            RaiseProgress(done * 100 / work);
                        }
                    }
                }

                if (DoUFDVerification)
                {
                    result = UFDFinishedResultValue.CREATEUFDMEDIA_ERROR_REDDOT_VERIFYFINISHED_VERIFYFAILED;
                    RaiseWriteStatus(UFDWriteAction.VERIFY);
                    foreach (string file in files)
                    {
                        using (FileStream input = File.OpenRead(file))
                        using (FileStream written = File.OpenRead(Target(drive, file)))
                        {
                            if (!RecoveryImage.Same(written, RecoveryImage.Chunks(input, ulong.MaxValue)))
                            {
                                throw new VRCException(VRCErrorCodes.MissingOrCorruptedFiles);
                            }
                            done += input.Length;
                            RaiseProgress(done * 100 / work);
                        }
                    }
                }
                RaiseWriteStatus(UFDWriteAction.NOTIFY_COMPLETED);
                result = (UFDFinishedResultValue)UFDFinishedEventArgs.ResultValueEnum.RESULTVALUE_SUCCESS;
            }
            catch (Exception)
            {
                status = UFDFinishedStatus.ERROR;
            }
            Utility.Log(status == UFDFinishedStatus.COMPLETED ? LoggingLevel.Info : LoggingLevel.Error, "USB drive " + index + ": " + status + " " + result);
            OnUFDFinishedEventHandler handler = UFDFinishedEvent;
            if (handler != null)
            {
                handler(this, new UFDFinishedEventArgs(status, result));
            }
        }

        private static string Target(string drive, string imageFile)
        {
            return Path.Combine(drive, imageFile.Substring(RecoveryImage.Folder.Length).TrimStart('\\', '/'));
        }

        private void RaiseWriteStatus(UFDWriteAction action)
        {
            OnUFDWriteStatusEventHandler handler = UFDWriteStatusEvent;
            if (handler != null)
            {
                handler(this, new UFDWriteStatusEventArgs(action));
            }
        }

        private void RaiseProgress(double percent)
        {
            OnUpdateProgressHandler handler = UpdateProgressEvent;
            if ((int)percent != _progress && handler != null)
            {
                _progress = (int)percent;
                handler(this, new UpdateProgressEventArgs(_progress));
            }
        }

        /// <summary>
        /// Looks at the drives every second until uninitialized: a drive attached or detached raises
        /// UFDListChangedEvent, a drive that becomes usable or unusable (its capacity against the recovery size)
        /// UFDStateChangedEvent.
        /// </summary>
        private void Watch()
        {
            ArrayList drives = UFDList;
            bool[] usable = Usable(drives);
            while (_watching)
            {
                Thread.Sleep(1000);
                try
                {
                    ArrayList now = UFDList;
                    bool[] nowUsable = Usable(now);
                    if (!Devices.SameList(now, drives))
                    {
                        OnUFDListChangedHandler listChanged = UFDListChangedEvent;
                        if (listChanged != null)
                        {
                            listChanged(this);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < now.Count; i++)
                        {
                            OnUFDStateChangedEventHandler stateChanged = UFDStateChangedEvent;
                            if (nowUsable[i] != usable[i] && stateChanged != null)
                            {
                                stateChanged(this, new UFDStateChangedEventArgs(i, nowUsable[i] ? UFDStateEnum.Usable : UFDStateEnum.Unusable));
                            }
                        }
                    }
                    drives = now;
                    usable = nowUsable;
                }
                catch (IOException)
                {
                    // A drive changed while it was read: it is looked at again in a second.
                }
                catch (UnauthorizedAccessException)
                {
                    // As above.
                }
            }
        }

        private bool[] Usable(ArrayList drives)
        {
            ulong size;
            RecoveryImage.GetSize(out size);
            bool[] usable = new bool[drives.Count];
            for (int i = 0; i < drives.Count; i++)
            {
                usable[i] = (ulong)new DriveInfo(Path.GetFullPath((string)drives[i])).AvailableFreeSpace >= size;
            }
            return usable;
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

    public class PowerChangedEventArgs : EventArgs
    {
        public PowerChangedEventArgs(bool isACPowerOn)
        {
            bIsACPowerOn = isACPowerOn;
        }

        public bool bIsACPowerOn { get; private set; }
    }

    public class UFDStateChangedEventArgs : EventArgs
    {
        public UFDStateChangedEventArgs(int index, UFDStateEnum status)
        {
            Index = index;
            Status = status;
        }

        public int Index { get; private set; }

        public UFDStateEnum Status { get; private set; }
    }

    public class UFDWriteStatusEventArgs : EventArgs
    {
        public UFDWriteStatusEventArgs(UFDWriteAction action)
        {
            Action = action;
        }

        public UFDWriteAction Action { get; private set; }
    }

    public class UpdateProgressEventArgs : EventArgs
    {
        public UpdateProgressEventArgs(int progress)
        {
            iProgress = progress;
        }

        public int iProgress { get; private set; }
    }

    public class UFDFinishedEventArgs : EventArgs
    {
        public enum ResultValueEnum
        {
            RESULTVALUE_SUCCESS
        }

        public UFDFinishedEventArgs(UFDFinishedStatus status, UFDFinishedResultValue resultValue)
        {
            Status = status;
            ResultValue = resultValue;
        }

        public UFDFinishedStatus Status { get; private set; }

        public UFDFinishedResultValue ResultValue { get; private set; }
    }
}
