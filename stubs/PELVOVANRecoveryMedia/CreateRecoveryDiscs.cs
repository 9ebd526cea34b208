// Stand-in for the disc and USB recovery-media library: the optical-disc side. A plain stand-in for a device
// library; every answer is computed from the recovery image folder (see RecoveryImage.cs) and the recorder
// folders (see Devices.cs). The disc in a recorder is the file MEDIA in its folder, holding the media type
// (Dvd, DvdDualLayer, BluRay, BluRayDualLayer or Cd): no file, no disc; a folder holding only MEDIA, a blank
// disc; anything else beside it, a written disc. Burning disc i writes that disc's share of the image (the
// image's files one after another, a disc's capacity each) as disc<i+1>.img into the recorder's folder.
// While initialized, the recorders are looked at every second and changes are raised as events.
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Threading;

namespace PELVOVANRecoveryMedia
{
    public class CreateRecoveryDiscs : INotifyPropertyChanged
    {
        public delegate void InitializeFinishedEventHandler(object sender, InitEventArgs e);
        public delegate void ShutdownBlockEventHandler(object sender, bool shutdownBlock);
        public delegate void MediaStateChangeEventHandler(object sender, MediaStateChangeEventArgs e);
        public delegate void MediaTypeChangeEventHandler(object sender, MediaTypeChangeEventArgs e);
        public delegate void DiscListChangedEventHandler(object sender);
        public delegate void WriteStatusEventHandler(object sender, WriteStatusEventArgs e);
        public delegate void DiscFinishedEventHandler(object sender, DiscFinishedEventArgs e);

        public event InitializeFinishedEventHandler InitializeFinishedEvent;
        public event PropertyChangedEventHandler PropertyChanged;
        public event ShutdownBlockEventHandler ShutdownBlockEvent;
        public event MediaStateChangeEventHandler MediaStateChangeEvent;
        public event MediaTypeChangeEventHandler MediaTypeChangeEvent;
        public event DiscListChangedEventHandler DiscListChangedEvent;
        public event WriteStatusEventHandler WriteStatusEvent;
        public event DiscFinishedEventHandler DiscFinishedEvent;

        private const string MEDIA_FILE = "MEDIA";

        private ulong _recoverySize;
        private volatile bool _watching;

        public CreateRecoveryDiscs()
        {
        }

        /// <summary>
        /// The reason text is for the caller's window: the library only raises ShutdownBlockEvent while it burns.
        /// </summary>
        public CreateRecoveryDiscs(string shutdownBlockReason)
        {
        }

        /// <summary>
        /// The recorders attached (their folders).
        /// </summary>
        public ArrayList RecordersList
        {
            get { return Devices.Folders("RECOVERY_MEDIA_RECORDERS"); }
        }

        public bool IsACPowerOn
        {
            get { return Devices.IsACPowerOn; }
        }

        /// <summary>
        /// Percent of the disc being burned (and verified).
        /// </summary>
        public double Progress { get; private set; }

        public int SelectedRecorder { private get; set; }

        public bool DoDiscVerification { private get; set; }

        /// <summary>
        /// Returns at once; the finish event comes from a worker thread. Callers may subscribe only after
        /// Initialize returns, so the event waits a few seconds at most for a subscriber, as a device search would.
        /// </summary>
        public void Initialize()
        {
            _watching = true;
            new Thread(delegate()
            {
                InitState state = RecoveryImage.GetSize(out _recoverySize) ? InitState.Success : InitState.SupportNothing;
                SpinWait.SpinUntil(() => InitializeFinishedEvent != null, 5000);
                InitializeFinishedEventHandler handler = InitializeFinishedEvent;
                if (handler != null)
                {
                    handler(this, new InitEventArgs(state));
                }
                Watch();
            }) { IsBackground = true }.Start();
        }

        public void UnInitialize()
        {
            _watching = false;
        }

        public void CleanupForVC()
        {
            _watching = false;
        }

        public void Dispose()
        {
            _watching = false;
        }

        /// <summary>
        /// The recorder's folder, or null when no recorder has this index.
        /// </summary>
        private string Recorder(int index)
        {
            ArrayList recorders = RecordersList;
            return index >= 0 && index < recorders.Count ? (string)recorders[index] : null;
        }

        // A recorder index that names no recorder has no disc: NotPresent, Unknown.
        public MediaState GetMediaState(int recorder)
        {
            MediaType type;
            return ReadMedia(Recorder(recorder), out type);
        }

        public MediaType GetMediaType(int recorder)
        {
            MediaType type;
            ReadMedia(Recorder(recorder), out type);
            return type;
        }

        public HDDState IsEnoughHDDSpace(int recorder, out double needed)
        {
            return IsEnoughHDDSpaceForMediaType(GetMediaType(recorder), out needed);
        }

        /// <summary>
        /// Returns at once; the burn of the selected recorder's disc runs on a worker thread and reports through
        /// ShutdownBlockEvent, WriteStatusEvent, the Progress property and DiscFinishedEvent.
        /// </summary>
        public void BurnDisc(int discIndex)
        {
            int recorder = SelectedRecorder;
            bool verify = DoDiscVerification;
            new Thread(delegate() { Burn(recorder, discIndex, verify); }) { IsBackground = true }.Start();
        }

        private void Burn(int recorder, int discIndex, bool verify)
        {
            DiscStatus status = DiscStatus.COMPLETE;
            VRCException error = null;
            RaiseShutdownBlock(true);
            try
            {
                string folder = (string)RecordersList[recorder];
                MediaType type;
                if (ReadMedia(folder, out type) != MediaState.Available)
                {
                    throw new VRCException(VRCErrorCodes.InvalidArg);
                }
                if (!RecoveryImage.GetSize(out _recoverySize))
                {
                    throw new VRCException(VRCErrorCodes.NoRecoveryPartition);
                }
                ulong offset = (ulong)discIndex * Capacity(type);
                if (offset >= _recoverySize)
                {
                    throw new VRCException(VRCErrorCodes.InvalidArg);
                }
                ulong count = Math.Min(Capacity(type), _recoverySize - offset);
                double work = verify ? 2.0 * count : count;
                double done = 0;
                string disc = Path.Combine(folder, "disc" + (discIndex + 1) + ".img");

                RaiseWriteStatus(WriteAction.CREATE_IMAGE);
                RaiseWriteStatus(WriteAction.WRITE_TO_MEDIA);
                using (FileStream output = File.Create(disc))
                {
                    foreach (byte[] chunk in RecoveryImage.Read(offset, count))
                    {
                        output.Write(chunk, 0, chunk.Length);
                        done += chunk.Length;
                        SetProgress(done * 100 / work);
                    }
                }
                if (verify)
                {
                    RaiseWriteStatus(WriteAction.VERIFY_MEDIA);
                    using (FileStream written = File.OpenRead(disc))
                    {
                        if (!RecoveryImage.Same(written, RecoveryImage.Read(offset, count)))
                        {
                            status = DiscStatus.VERIFY_ERROR;
                            error = new VRCException(VRCErrorCodes.MissingOrCorruptedFiles);
                        }
                    }
                    SetProgress(100);
                }
            }
            catch (VRCException ex)
            {
                status = DiscStatus.ERROR;
                error = ex;
            }
            catch (UnauthorizedAccessException)
            {
                status = DiscStatus.ERROR;
                error = new VRCException(VRCErrorCodes.AccessDenied);
            }
            catch (Exception)
            {
                status = DiscStatus.ERROR;
                error = new VRCException(VRCErrorCodes.CopyFailed);
            }
            Utility.Log(error == null ? LoggingLevel.Info : LoggingLevel.Error, "disc " + (discIndex + 1) + ": " + status);
            RaiseShutdownBlock(false);
            DiscFinishedEventHandler handler = DiscFinishedEvent;
            if (handler != null)
            {
                handler(this, new DiscFinishedEventArgs(status, error));
            }
        }

        private static MediaState ReadMedia(string folder, out MediaType type)
        {
            type = MediaType.Unknown;
            string media = folder == null ? null : Path.Combine(folder, MEDIA_FILE);
            if (!File.Exists(media))
            {
                return MediaState.NotPresent;
            }
            if (!Enum.TryParse(File.ReadAllText(media).Trim(), out type) || !Enum.IsDefined(typeof(MediaType), type))
            {
                type = MediaType.Unknown;
                return MediaState.Invalid;
            }
            return Directory.GetFileSystemEntries(folder).Length == 1 ? MediaState.Available : MediaState.Invalid;
        }

        /// <summary>
        /// Looks at the recorders every second until uninitialized: a recorder attached or detached raises
        /// DiscListChangedEvent; a disc inserted, removed or written raises MediaStateChangeEvent, then
        /// MediaTypeChangeEvent.
        /// </summary>
        private void Watch()
        {
            ArrayList recorders = RecordersList;
            MediaState[] states = new MediaState[recorders.Count];
            MediaType[] types = new MediaType[recorders.Count];
            for (int i = 0; i < recorders.Count; i++)
            {
                states[i] = ReadMedia((string)recorders[i], out types[i]);
            }
            while (_watching)
            {
                Thread.Sleep(1000);
                try
                {
                    ArrayList now = RecordersList;
                    if (!Devices.SameList(now, recorders))
                    {
                        recorders = now;
                        states = new MediaState[recorders.Count];
                        types = new MediaType[recorders.Count];
                        for (int i = 0; i < recorders.Count; i++)
                        {
                            states[i] = ReadMedia((string)recorders[i], out types[i]);
                        }
                        DiscListChangedEventHandler listChanged = DiscListChangedEvent;
                        if (listChanged != null)
                        {
                            listChanged(this);
                        }
                        continue;
                    }
                    for (int i = 0; i < recorders.Count; i++)
                    {
                        MediaType type;
                        MediaState state = ReadMedia((string)recorders[i], out type);
                        if (state != states[i] || type != types[i])
                        {
                            states[i] = state;
                            types[i] = type;
                            MediaStateChangeEventHandler stateChanged = MediaStateChangeEvent;
                            if (stateChanged != null)
                            {
                                stateChanged(this, new MediaStateChangeEventArgs(state, i));
                            }
                            MediaTypeChangeEventHandler typeChanged = MediaTypeChangeEvent;
                            if (typeChanged != null)
                            {
                                typeChanged(this, new MediaTypeChangeEventArgs(type, i));
                            }
                        }
                    }
                }
                catch (IOException)
                {
                    // A folder changed while it was read: it is looked at again in a second.
                }
                catch (UnauthorizedAccessException)
                {
                    // As above.
                }
            }
        }

        private void SetProgress(double progress)
        {
            Progress = progress;
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs("Progress"));
            }
        }

        private void RaiseWriteStatus(WriteAction action)
        {
            WriteStatusEventHandler handler = WriteStatusEvent;
            if (handler != null)
            {
                handler(this, new WriteStatusEventArgs(action));
            }
        }

        private void RaiseShutdownBlock(bool block)
        {
            ShutdownBlockEventHandler handler = ShutdownBlockEvent;
            if (handler != null)
            {
                handler(this, block);
            }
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

    public class MediaStateChangeEventArgs : EventArgs
    {
        public MediaStateChangeEventArgs(MediaState newState, int recorder)
        {
            NewState = newState;
            Recorder = recorder;
        }

        public MediaState NewState { get; private set; }

        public int Recorder { get; private set; }
    }

    public class MediaTypeChangeEventArgs : EventArgs
    {
        public MediaTypeChangeEventArgs(MediaType newType, int recorder)
        {
            NewType = newType;
            Recorder = recorder;
        }

        public MediaType NewType { get; private set; }

        public int Recorder { get; private set; }
    }

    public class WriteStatusEventArgs : EventArgs
    {
        public WriteStatusEventArgs(WriteAction action)
        {
            Action = action;
        }

        public WriteAction Action { get; private set; }
    }

    public class DiscFinishedEventArgs : EventArgs
    {
        public DiscFinishedEventArgs(DiscStatus status, VRCException error)
        {
            Status = status;
            Error = error;
        }

        public DiscStatus Status { get; private set; }

        public VRCException Error { get; private set; }
    }
}
