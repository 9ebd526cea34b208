// Stand-in for the maker's reinstall engine class AppsDriversRecovery: it reads the applications and drivers
// from the list file named by the REINSTALL_LIST setting and copies each selected item's source folder into
// the folder named by REINSTALL_TARGET. List format (UTF-8, one line each, '#' starts a comment):
//   bitness=32|64                                   optional: the bitness the list was made for
//   application|<name>|<description>|<source folder>[|<disc number, 1 = first>]
//   driver|<name>|<description>|<source folder>[|<disc number>]
// A relative source folder is taken from the list file's folder.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;

namespace VAIOREAD
{
    public class AppsDriversRecovery : INotifyPropertyChanged, IDisposable
    {
        public delegate bool RecoveryMediaRequiredEventHandler(int discIndex);
        public delegate bool MismatchEventHandler(object sender, MismatchType type);
        public delegate void ShutdownBlockEventHandler(object sender, bool shutdownBlock);
        public delegate void AppDriverListReadyEventHandler(object sender, ListStatus status);
        public delegate void InstallStatusEventHandler(object sender, InstallStatusEventArgs e);
        public delegate void InstallFinishedEventHandler(object sender, InstallFinishedEventArgs e);
        public delegate void SetupFailedEventHandler(object sender, SetupFailedEventArgs e);

        public event RecoveryMediaRequiredEventHandler RecoveryMediaRequiredEvent;
        public event MismatchEventHandler MismatchEvent;
        public event ShutdownBlockEventHandler ShutdownBlockEvent;
        public event AppDriverListReadyEventHandler AppDriverListReadyEvent;
        public event InstallStatusEventHandler InstallStatusEvent;
        public event InstallFinishedEventHandler InstallFinishedEvent;
        public event SetupFailedEventHandler SetupFailedEvent;
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly string shutdownBlockReason;
        private readonly List<ModuleView> applications = new List<ModuleView>();
        private readonly List<ModuleView> drivers = new List<ModuleView>();
        private volatile bool listStarted;
        private volatile GotAppDriverList listState = GotAppDriverList.NOT_OK;
        private double progress;

        public AppsDriversRecovery(string shutdownBlockReason)
        {
            this.shutdownBlockReason = shutdownBlockReason;
        }

        public IEnumerable<ModuleView> Applications
        {
            get { return applications; }
        }

        public IEnumerable<ModuleView> Drivers
        {
            get { return drivers; }
        }

        public double Progress
        {
            get { return progress; }
        }

        /// <summary>
        /// The first call starts reading the list on a worker thread and returns NOT_READY; AppDriverListReadyEvent
        /// follows. Later calls return OK once the list was read, NOT_OK when reading failed.
        /// </summary>
        public GotAppDriverList GetAppDriverList()
        {
            if (!listStarted)
            {
                listStarted = true;
                listState = GotAppDriverList.NOT_READY;
                // The ready event is posted to the caller's context, so a handler attached after NOT_READY is
                // returned still hears it.
                SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext();
                StartWorker(delegate
                {
                    ListStatus status = ReadList();
                    listState = (status == ListStatus.SUCCESS) ? GotAppDriverList.OK : GotAppDriverList.NOT_OK;
                    context.Post(delegate
                    {
                        AppDriverListReadyEventHandler handler = AppDriverListReadyEvent;
                        if (handler != null)
                        {
                            handler(this, status);
                        }
                    }, null);
                });
            }
            return listState;
        }

        /// <summary>
        /// Returns at once; the selected items are installed on a worker thread.
        /// </summary>
        public void Install(InstallFilter filter)
        {
            StartWorker(RunInstall);
        }

        public void Dispose()
        {
            RecoveryMediaRequiredEvent = null;
            MismatchEvent = null;
            ShutdownBlockEvent = null;
            AppDriverListReadyEvent = null;
            InstallStatusEvent = null;
            InstallFinishedEvent = null;
            SetupFailedEvent = null;
            PropertyChanged = null;
        }

        private static void StartWorker(ThreadStart work)
        {
            Thread thread = new Thread(work);
            thread.IsBackground = true;
            thread.Start();
        }

        private ListStatus ReadList()
        {
            string listPath = Environment.GetEnvironmentVariable("REINSTALL_LIST");
            if (String.IsNullOrEmpty(listPath))
            {
                return ListStatus.NO_ASSEMBLY;
            }

            string bitness = null;
            try
            {
                // The list lives on the recovery media: ask for it until it is there or the user cancels.
                while (!File.Exists(listPath))
                {
                    if (!AskForMedia(0))
                    {
                        return ListStatus.CANCELLED;
                    }
                }

                string folder = Path.GetDirectoryName(Path.GetFullPath(listPath));
                foreach (string line in File.ReadAllLines(listPath))
                {
                    if (line.Trim().Length == 0 || line.StartsWith("#"))
                    {
                        continue;
                    }
                    if (line.StartsWith("bitness="))
                    {
                        bitness = line.Substring(8).Trim();
                        continue;
                    }

                    string[] fields = line.Split('|');
                    if (fields.Length < 4)
                    {
                        return ListStatus.NO_XPAIR;
                    }
                    string source = Path.GetFullPath(Path.Combine(folder, fields[3].Trim())).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    int discIndex = (fields.Length > 4) ? int.Parse(fields[4]) - 1 : 0;
                    ModuleView item = new ModuleView(fields[1].Trim(), fields[2].Trim(), source, discIndex);

                    switch (fields[0].Trim())
                    {
                        case "application": applications.Add(item); break;
                        case "driver": drivers.Add(item); break;
                        default: return ListStatus.NO_XPAIR;
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.Log(LoggingLevel.ERROR_LOGGING, "Reading the list failed: " + ex.Message);
                return ListStatus.EXCEPTION;
            }

            if (bitness != null && bitness != (Environment.Is64BitOperatingSystem ? "64" : "32"))
            {
                MismatchEventHandler handler = MismatchEvent;
                if (handler != null && !handler(this, MismatchType.BITNESS))
                {
                    return ListStatus.CANCELLED;
                }
            }
            return ListStatus.SUCCESS;
        }

        private void RunInstall()
        {
            List<ModuleView> items = new List<ModuleView>();
            foreach (ModuleView item in applications)
            {
                if (item.IsSelected) items.Add(item);
            }
            foreach (ModuleView item in drivers)
            {
                if (item.IsSelected) items.Add(item);
            }

            string target = Environment.GetEnvironmentVariable("REINSTALL_TARGET");
            InstallStatus status = InstallStatus.Successful;
            VRCException error = null;

            RaiseShutdownBlock(true);
            SetProgress(0);
            for (int i = 0; i < items.Count; i++)
            {
                ModuleView item = items[i];

                // A missing source is on media not inserted yet: ask for it and look again.
                while (status != InstallStatus.Canceled && !Directory.Exists(item.Source))
                {
                    if (!AskForMedia(item.DiscIndex))
                    {
                        status = InstallStatus.Canceled;
                    }
                }
                if (status == InstallStatus.Canceled)
                {
                    break;
                }

                try
                {
                    // Copying stages the item's files beside the target; installing puts them in place.
                    string installed = Path.Combine(target, Path.GetFileName(item.Source));
                    string staging = installed + ".part";
                    RaiseInstallStatus(InstallAction.Copying, item.Name);
                    if (Directory.Exists(staging))
                    {
                        Directory.Delete(staging, true);
                    }
                    Directory.CreateDirectory(staging);
                    string[] files = Directory.GetFiles(item.Source, "*", SearchOption.AllDirectories);
                    for (int f = 0; f < files.Length; f++)
                    {
                        string destination = Path.Combine(staging, files[f].Substring(item.Source.Length + 1));
                        Directory.CreateDirectory(Path.GetDirectoryName(destination));
                        File.Copy(files[f], destination, true);
                        SetProgress((i + (f + 1.0) / files.Length) * 100 / items.Count);
                    }

                    RaiseInstallStatus(InstallAction.Installing, item.Name);
                    if (Directory.Exists(installed))
                    {
                        Directory.Delete(installed, true);
                    }
                    Directory.Move(staging, installed);
                }
                catch (Exception ex)
                {
                    Utility.Log(LoggingLevel.ERROR_LOGGING, "Installing " + item.Name + " failed: " + ex.Message);
                    status = InstallStatus.Failed;
                    error = new VRCException(VRCErrorCodes.CopyFailed, ex);
                    SetupFailedEventHandler failed = SetupFailedEvent;
                    if (failed != null)
                    {
                        failed(this, new SetupFailedEventArgs(item.Name));
                    }
                }
                SetProgress((i + 1) * 100.0 / items.Count);
            }

            if (status != InstallStatus.Canceled)
            {
                RaiseInstallStatus(InstallAction.Finished, null);
            }
            RaiseShutdownBlock(false);

            InstallFinishedEventHandler finished = InstallFinishedEvent;
            if (finished != null)
            {
                finished(this, new InstallFinishedEventArgs(status, error));
            }
        }

        private bool AskForMedia(int discIndex)
        {
            RecoveryMediaRequiredEventHandler handler = RecoveryMediaRequiredEvent;
            return handler != null && handler(discIndex);
        }

        private void RaiseShutdownBlock(bool block)
        {
            Utility.Log(LoggingLevel.INFO_LOGGING, (block ? "Blocking shutdown: " : "Unblocking shutdown: ") + shutdownBlockReason);
            ShutdownBlockEventHandler handler = ShutdownBlockEvent;
            if (handler != null)
            {
                handler(this, block);
            }
        }

        private void RaiseInstallStatus(InstallAction action, string moduleName)
        {
            InstallStatusEventHandler handler = InstallStatusEvent;
            if (handler != null)
            {
                handler(this, new InstallStatusEventArgs(action, moduleName));
            }
        }

        private void SetProgress(double value)
        {
            progress = value;
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs("Progress"));
            }
        }
    }
}
