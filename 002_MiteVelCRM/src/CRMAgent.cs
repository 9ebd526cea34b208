/*
 * Bridges two recovery-media objects, createRecoveryDiscs for optical discs and createUFDMedia for
 * USB flash drives, to a CRMCallBack instance. Library events arrive in the private handlers,
 * which add data such as per-recorder HDD-space flags, drive lists and per-media-type disc counts
 * before calling the matching callback method. Callers create the instances, subscribe either the
 * "ForCreate" or the "ForBurn" handler set, and then start initialization. When USB recovery is
 * supported, the disc initialize-finished handler wires and starts the USB side. Most handlers
 * take _SyncRoot, so callbacks from library threads run one at a time, and _bDecteHDD turns off
 * HDD checks after a disc fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Management;

namespace MiteVel.CRM
{
    /// <summary>
    /// Holds the two media objects, the callback target and a few flags. The public methods are
    /// thin forwards to those objects; the private handlers turn library events into callback
    /// calls.
    /// </summary>
    internal class CRMAgent : INotifyPropertyChanged
    {
        private const string LOGGING_LEVEL = "LoggingLevel";

        /// <summary>
        /// The only strings VCIEnableLog accepts. The switch compares them ordinally, so "debug" in
        /// lower case matches nothing.
        /// </summary>
        private const string LOGGING_DEBUG = "Debug";
        private const string LOGGING_WARNING = "Warning";
        private const string LOGGING_INFO = "Info";
        private const string LOGGING_ERROR = "Error";

        /// <summary>
        /// Written by SetDriveIndex and reset to 0 by InitialCRMAgnet.
        /// </summary>
        private int _driveIndex = 0;
        /// <summary>
        /// The recorder whose HDD check fills the "selected target" flag in the media-change
        /// handlers. Set by SetDiscDriverIndex.
        /// </summary>
        private int _iSelectedIndex = 0;
        //ODD disc exist flag
        private bool _bDriverDiscExist = false;
        /// <summary>
        /// Filled on every disc initialize-finished event from IsUFDRecoverySupported. Decides
        /// whether USB initialization is started and is passed on to the callback.
        /// </summary>
        private bool ufdSupported;
        //UFD disc exist flag
        private bool _bDriverUFDExist = false;
        private bool disposed = false;
        /// <summary>
        /// While false, JundgeIsEnoughHDDSpace and the media-change handlers report enough space
        /// without asking createRecoveryDiscs. OnDiscFinished clears it after a non-OK disc, and
        /// InitialCRMAgnet sets it again.
        /// </summary>
        private bool _bDecteHDD = true; //true: check
        /// <summary>
        /// Shared lock object. Nearly every handler holds it while building data and calling
        /// _callBack, because events can arrive on different library threads.
        /// </summary>
        private object _SyncRoot = new object();
        /// <summary>
        /// Decimal divisor used to show USB capacity in gigabytes.
        /// </summary>
        const int GBYTES = 1000000000;
        //reg key metric
        private const string REGISTRY_METRICE = "SOFTWARE\\Sony Corporation\\Metrics";

        /// <summary>
        /// Null until CreateRecoveryDiscsInstance succeeds. Set back to null by CleanUpForVC.
        /// </summary>
        PELVOVANRecoveryMedia.CreateRecoveryDiscs createRecoveryDiscs = null;
        /// <summary>
        /// Null until CreateRecoverUFDInstance succeeds. Set back to null by CleanUpForVC.
        /// OnInitializeFinished uses it, so it must exist before disc initialization finishes.
        /// </summary>
        PELVOVANRecoveryMedia.CCreateUFDMedia createUFDMedia = null;

        /// <summary>
        /// Created by CreateRecoveryDiscsInstance. Every handler calls into it, so that method must
        /// run before any handler set is subscribed.
        /// </summary>
        private CRMCallBack _callBack = null;

        /// <summary>
        /// Builds one DriveDataItem per entry of RecordersList and sends the array to the callback.
        /// Name, media state and media type are queried by the same index. With two recorders, the
        /// callback receives items 0 and 1.
        /// </summary>
        private void OnDiscListChangedEvent(object sender)
        {
            lock (_SyncRoot)
            {
                ArrayList recordersList = createRecoveryDiscs.RecordersList;
                DriveDataItem[] driveDataItem = new DriveDataItem[recordersList.Count];

                for (int i = 0; i < recordersList.Count; i++)
                {
                    driveDataItem[i] = new DriveDataItem();
                }

                if (driveDataItem != null)
                {
                    for (int i = 0; i < recordersList.Count; i++)
                    {
                        // Each RecordersList entry is cast to string. An entry of another type
                        // would throw here.
                        driveDataItem[i].driveName = (string)recordersList[i];
                        driveDataItem[i].mediaStateId = createRecoveryDiscs.GetMediaState(i);
                        driveDataItem[i].mediaType = createRecoveryDiscs.GetMediaType(i);
                    }
                }

                _callBack.OnDiscListChangedEventCallBack(driveDataItem);
            }
        }

        /// <summary>
        /// Sends the changed property name together with the current AC-power state, which is read
        /// fresh on each event.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            lock (_SyncRoot)
            {
                bool isACPowerOn = createRecoveryDiscs.IsACPowerOn;

                    _callBack.OnPropertyChangedCallBack(e.PropertyName, isACPowerOn);    
            }
        }

        /// <summary>
        /// Burn-phase version of OnPropertyChanged. It also sends the current write Progress, so
        /// the caller can update a progress display from any property change.
        /// </summary>
        private void OnPropertyChangedForBurn(object sender, PropertyChangedEventArgs e)
        {
            lock (_SyncRoot)
            {
                bool isACPowerOn = createRecoveryDiscs.IsACPowerOn;

                _callBack.OnPropertyChangedCallBackForBurn(e.PropertyName, createRecoveryDiscs.Progress, isACPowerOn);
            }
        }

        /// <summary>
        /// Passes the write action of the running disc burn on to the callback.
        /// </summary>
        private void OnWriteStatusChanged(object sender, PELVOVANRecoveryMedia.WriteStatusEventArgs wse)
        {
            lock (_SyncRoot)
            {
                _callBack.OnWriteStatusChangedCallBack(wse.Action);
                
            }
        }

        private void OnDiscFinished(object sender, PELVOVANRecoveryMedia.DiscFinishedEventArgs dfe)
        {
            lock (_SyncRoot)
            {
                //if the result is not ok,_bDecteHDD flag close
                if (dfe.Status != PELVOVANRecoveryMedia.DiscStatus.DiscStatusOK)
                {
                    // From now on, every HDD-space check answers "enough" until InitialCRMAgnet
                    // runs.
                    _bDecteHDD = false;
                }

                //callback
                if (null != dfe.Error)
                {
                    // Sends the error code from the event when the event carries an error object.
                    _callBack.OnDiscFinishedCallBack(dfe.Error.ErrorCode, dfe.Status);
                }
                else
                {
                    // When the event has no error object, VRC_ERR_ACCESS_DENIED is sent as the
                    // code, so the callback always gets a code together with the status.
                    _callBack.OnDiscFinishedCallBack(PELVOVANRecoveryMedia.VRCErrorCodes.VRC_ERR_ACCESS_DENIED, dfe.Status);
                }
            }
        }

        private void OnShutdownBlock(object sender, bool bShutdownBlock)
        {
            lock (_SyncRoot)
            {
                _callBack.OnShutdownBlockCallBack(bShutdownBlock);
            } 
        }

        /// <summary>
        /// Unlike its create-phase counterpart, this handler calls the callback without taking
        /// _SyncRoot.
        /// </summary>
        private void OnShutdownBlockForBurn(object sender, bool bShutdownBlock)
        {
            _callBack.OnShutdownBlockCallBackForBurn(bShutdownBlock);
        }

        /// <summary>
        /// Works out two kinds of "not enough space" flags and sends them with the new state. The
        /// first is for _iSelectedIndex. The second is an array with one entry per recorder. No
        /// query is made when the new state is STATE_UNKNOWN or _bDecteHDD is false, so those flags
        /// stay false.
        /// </summary>
        private void OnMediaStateChange(object sender, PELVOVANRecoveryMedia.MediaStateChangeEventArgs args)
        {
            lock (this._SyncRoot)
            {
                // Receives the amount to clear from each query. It is not passed on to the
                // callback.
                double iNeedToClear = 0;
                bool bIsNotEnoughHDDSpaceBySelectTarget = false;
                ArrayList recorderslist = createRecoveryDiscs.RecordersList;
                bool[] bIsNotEnoughHDDSpaceByDriver = new bool[recorderslist.Count];

                // A throwing query leaves the selected-target flag false and does not stop the
                // per-recorder loop.
                try
                {
                    if (_bDecteHDD)
                    {
                        if (args.NewState != PELVOVANRecoveryMedia.MediaState.STATE_UNKNOWN)
                        {
                            // The flag is true when space is NOT enough; the
                            // callback layer receives it in that sense.
                            bIsNotEnoughHDDSpaceBySelectTarget = (createRecoveryDiscs.IsEnoughHDDSpace(_iSelectedIndex, out iNeedToClear) == PELVOVANRecoveryMedia.HDDState.HDD_NOTENOUGH_SPACE);
                        }
                    }
                }
                catch { }

                // Each recorder is checked in its own try, so one failing query leaves only that
                // entry false. Example: with three recorders where only recorder 1 is short of
                // space, the array is {false, true, false}.
                for (int i = 0; i < recorderslist.Count; i++)
                {
                    try
                    {
                        if (this._bDecteHDD)
                        {
                            PELVOVANRecoveryMedia.HDDState hddState = PELVOVANRecoveryMedia.HDDState.HDD_ENOUGH_SPACE;
                            if (args.NewState != PELVOVANRecoveryMedia.MediaState.STATE_UNKNOWN)
                            {
                                hddState = createRecoveryDiscs.IsEnoughHDDSpace(i, out iNeedToClear);
                            }

                            if (hddState == PELVOVANRecoveryMedia.HDDState.HDD_NOTENOUGH_SPACE)
                            {
                                bIsNotEnoughHDDSpaceByDriver[i] = true;
                            }
                            else
                            {
                                bIsNotEnoughHDDSpaceByDriver[i] = false;
                            }
                        }
                        else
                        {
                            bIsNotEnoughHDDSpaceByDriver[i] = false;
                        }
                    }
                    catch
                    {
                    }
                }

                _callBack.OnMediaStateChangeCallBack(args.NewState, args.Recorder,
                                                    bIsNotEnoughHDDSpaceByDriver, bIsNotEnoughHDDSpaceBySelectTarget);
            }
        }

        /// <summary>
        /// Burn-phase version. It passes only the new state and recorder, with no HDD checks.
        /// </summary>
        private void OnMediaStateChangeForBurn(object sender, PELVOVANRecoveryMedia.MediaStateChangeEventArgs args)
        {
            lock (_SyncRoot)
            {
                _callBack.OnMediaStateChangeCallBackForBurn(args.NewState, args.Recorder); 
            }
        }

        /// <summary>
        /// Same flag logic as OnMediaStateChange, except that no STATE_UNKNOWN test is made. Every
        /// media-type change runs the HDD queries while _bDecteHDD is true.
        /// </summary>
        private void OnMediaTypeChange(object sender, PELVOVANRecoveryMedia.MediaTypeChangeEventArgs args)
        {
            lock (this._SyncRoot)
            {
                double iNeedToClear = 0;
                bool bIsNotEnoughHDDSpaceBySelectTarget = false;
                ArrayList recordersList = createRecoveryDiscs.RecordersList;
                bool[] bIsNotEnoughHDDSpaceByDriver = new bool[recordersList.Count];

                try
                {
                    if (_bDecteHDD)
                    {
                        bIsNotEnoughHDDSpaceBySelectTarget = (createRecoveryDiscs.IsEnoughHDDSpace(_iSelectedIndex, out iNeedToClear) == PELVOVANRecoveryMedia.HDDState.HDD_NOTENOUGH_SPACE);    
                    }
                }
                catch { }

                // Per-recorder flags. A query that throws leaves that entry at its default of
                // false.
                for (int i = 0; i < recordersList.Count; i++)
                {
                    try
                    {
                        if (_bDecteHDD)
                        {
                            PELVOVANRecoveryMedia.HDDState hddState = createRecoveryDiscs.IsEnoughHDDSpace(i, out iNeedToClear);

                            if (hddState == PELVOVANRecoveryMedia.HDDState.HDD_NOTENOUGH_SPACE)
                            {
                                bIsNotEnoughHDDSpaceByDriver[i] = true;
                            }
                            else
                            {
                                bIsNotEnoughHDDSpaceByDriver[i] = false;
                            }
                        }
                        else
                        {
                            bIsNotEnoughHDDSpaceByDriver[i] = false;
                        }
                    }
                    catch
                    {

                    }
                }

                _callBack.OnMediaTypeChangeCallBack(args.NewType, args.Recorder,
                                                        bIsNotEnoughHDDSpaceByDriver, bIsNotEnoughHDDSpaceBySelectTarget);
            }            
        }

        /// <summary>
        /// Burn-phase version. It passes only the new type and recorder.
        /// </summary>
        private void OnMediaTypeChangeForBurn(object sender,PELVOVANRecoveryMedia.MediaTypeChangeEventArgs args)
        {
            lock (_SyncRoot)
            {
                _callBack.OnMediaTypeChangeCallBackForBurn(args.NewType, args.Recorder);
            }    
        }

        /// <summary>
        /// Finishes disc initialization and chooses how the result is reported. If USB recovery is
        /// supported, it wires the USB create handlers and starts createUFDMedia.Initialize. It
        /// then calls the callback with null media info and false power flags, and
        /// createUFDMedia_InitializeFinishedEvent later sends the full data. Otherwise it collects
        /// the power flags and per-type disc counts here.
        /// </summary>
        private void OnInitializeFinished(object sender, PELVOVANRecoveryMedia.InitEventArgs args)
        {
            lock (_SyncRoot)
            {
                ufdSupported = PELVOVANRecoveryMedia.CCreateUFDMedia.IsUFDRecoverySupported();

                bool bIsUFDACPowerOn = false;
                bool bIsACPowerOn = false;
                MediaDVDInfo[] mediaDVDInfos = null;

                ArrayList typeList = null;

                // bRet true means "report the full disc result from here". It starts as the
                // inverse of ufdSupported.
                bool bRet = !ufdSupported;
                if (!bRet)
                {
                    // Detached first, so a second initialize-finished event attaches no copies.
                    UnsubscribeFromUFDMediaEventsForCreate();
                    createUFDMedia.PowerChangedEvent += createUFDMedia_PowerChangedEvent;
                    createUFDMedia.UFDListChangedEvent += createUFDMedia_UFDListChangedEvent;
                    createUFDMedia.UFDStateChangedEvent += createUFDMedia_UFDStateChangedEvent;
                    createUFDMedia.InitializeFinishedEvent += createUFDMedia_InitializeFinishedEvent;

                    try
                    {
                        // If Initialize throws, the exception is logged and bRet is set, so the
                        // full disc result is reported from this handler instead.
                        createUFDMedia.Initialize();
                    }
                    catch (Exception ex)
                    {
                        LogException(ex);

                        //Set return is true when initialize abnormal!
                        bRet = true;
                    }
                }

                if (bRet)
                {
                    // One try covers all queries. Any failure turns the reported state into
                    // INIT_FAIL, and mediaDVDInfos may then be null or partly filled.
                    try
                    {
                        bIsUFDACPowerOn = createUFDMedia.IsACPowerOn;

                        typeList = createRecoveryDiscs.GetSupportedMediaTypes();
                        bIsACPowerOn = createRecoveryDiscs.IsACPowerOn;
                        // One entry per supported media type, each with the number of discs that
                        // type needs. For example, a list of two types gives two entries with
                        // counts from GetRecoveryDiscsCount.
                        mediaDVDInfos = new MediaDVDInfo[typeList.Count];

                        for (int i = 0; i < typeList.Count; i++)
                        {
                            mediaDVDInfos[i] = new MediaDVDInfo();
                        }

                        int nMediaIndex = 0;
                        foreach (PELVOVANRecoveryMedia.MediaType mediaType in typeList)
                        {
                            mediaDVDInfos[nMediaIndex].mediaType = mediaType;
                            mediaDVDInfos[nMediaIndex].nCount = createRecoveryDiscs.GetRecoveryDiscsCount(mediaType);
                            nMediaIndex++;
                        }
                    }
                    catch
                    {
                        args = new PELVOVANRecoveryMedia.InitEventArgs(PELVOVANRecoveryMedia.InitState.INIT_FAIL);
                    }
                }

                // Runs on both paths. When USB initialization was started, mediaDVDInfos is still
                // null and both power flags are false at this point.
                _callBack.OnInitializeFinishedCallBack(args.State, ufdSupported, bIsUFDACPowerOn, bIsACPowerOn, mediaDVDInfos);    
            } 
        }

        /// <summary>
        /// Passes the AC-power state of the USB side on to the callback during the create phase.
        /// </summary>
        private void createUFDMedia_PowerChangedEvent(object sender, PELVOVANRecoveryMedia.PowerChangedEventArgs args)
        {
            lock (_SyncRoot)
            {
                _callBack.createUFDMedia_PowerChangedEventCallBack(args.bIsACPowerOn);
                 
            }
        }

        /// <summary>
        /// Burn-phase version of the USB power-change handler.
        /// </summary>
        private void createUFDMedia_PowerChangedEventForBurn(object sender, PELVOVANRecoveryMedia.PowerChangedEventArgs args)
        {
            lock (_SyncRoot)
            {
                _callBack.createUFDMedia_PowerChangedEventCallBackForBurn(args.bIsACPowerOn);
            }
        }

        /// <summary>
        /// Builds one USBDriveDataItem per entry of UFDList and sends the array. Each item holds
        /// the device name, a label such as "(E:) Volume", a usable flag and a capacity string. Any
        /// exception drops the whole update, and the callback is not called.
        /// </summary>
        private void createUFDMedia_UFDListChangedEvent(object sender)
        {
            lock (this._SyncRoot)
            {
                ArrayList ufdList;
                string drivePath = string.Empty;

                try
                {
                    ufdList = createUFDMedia.UFDList;
                    drivePath = string.Empty;
                    USBDriveDataItem[] usbDriveDataItem = new USBDriveDataItem[ufdList.Count];

                    for (int i = 0; i < ufdList.Count; i++)
                    {
                        usbDriveDataItem[i] = new USBDriveDataItem();
                    }

                    if (ufdList != null)
                    {
                        for (int i = 0; i < ufdList.Count; i++)
                        {
                            ulong fUFDSize = 0;
                            ulong fRecoverySize = 0;
                            createUFDMedia.GetUFDDeviceName(i, ref usbDriveDataItem[i].deviceName);
                            createUFDMedia.GetUFDVolumeName(i, ref usbDriveDataItem[i].driveName);

                            // Get disk path of format (C:)
                            drivePath = ufdList[i] as string;
                            // A trailing backslash is removed, so "E:\" becomes "E:". An empty
                            // path throws here and, through the catch, drops the whole update.
                            if (drivePath[drivePath.Length - 1] == '\\') drivePath = drivePath.Remove(drivePath.Length - 1);

                            // True representation of drive name
                            usbDriveDataItem[i].driveName = string.Format("({0}) {1}", drivePath, usbDriveDataItem[i].driveName);

                            createUFDMedia.GetUFDCapacity(i, ref fUFDSize);
                            // The recovery size is read again for every drive. IsUFDUsable
                            // compares it with that drive's capacity.
                            createUFDMedia.GetRecoverySize(ref fRecoverySize);
                            createUFDMedia.IsUFDUsable(fUFDSize, fRecoverySize, ref usbDriveDataItem[i].usable);

                            // Divides by GBYTES and formats with one decimal. A capacity of
                            // 16000000000 gives "16.0 ", with a trailing space.
                            usbDriveDataItem[i].diskSpace = string.Format("{0:0.0} ", fUFDSize/(double)GBYTES);
                        }
                    }

                    _callBack.createUFDMedia_UFDListChangedEventCallBack(usbDriveDataItem);
                    
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Passes the index and status of a USB drive on to the callback.
        /// </summary>
        private void createUFDMedia_UFDStateChangedEvent(object sender, PELVOVANRecoveryMedia.UFDStateChangedEventArgs args)
        {
            lock (_SyncRoot)
            {
                _callBack.createUFDMedia_UFDStateChangedEventCallBack(args.Index, args.Status);
            }
        }

        /// <summary>
        /// Reports the end of USB initialization together with both power states and the disc count
        /// for each media type. If filling the counts throws, the status becomes UFD_INIT_FAILURE.
        /// GetSupportedMediaTypes runs outside the try.
        /// </summary>
        private void createUFDMedia_InitializeFinishedEvent(object sender, PELVOVANRecoveryMedia.UFDInitFinishedEventArgs args)
        {
            lock (_SyncRoot)
            {
                bool bIsUFDACPowerOn = createUFDMedia.IsACPowerOn;
                bool bIsACPowerOn = createRecoveryDiscs.IsACPowerOn;

                ArrayList typeList = createRecoveryDiscs.GetSupportedMediaTypes();
                MediaDVDInfo[] mediaDVDInfos = new MediaDVDInfo[typeList.Count];

                try
                {
                    for (int i = 0; i < typeList.Count; i++)
                    {
                        mediaDVDInfos[i] = new MediaDVDInfo();
                    }

                    int nMediaIndex = 0;
                    foreach (PELVOVANRecoveryMedia.MediaType mediaType in typeList)
                    {
                        mediaDVDInfos[nMediaIndex].mediaType = mediaType;
                        mediaDVDInfos[nMediaIndex].nCount = createRecoveryDiscs.GetRecoveryDiscsCount(mediaType);
                        nMediaIndex++;
                    }
                }
                catch
                {
                    args = new PELVOVANRecoveryMedia.UFDInitFinishedEventArgs(PELVOVANRecoveryMedia.UFDInitStateEnum.UFD_INIT_FAILURE);
                }

                _callBack.createUFDMedia_InitializeFinishedEventCallBack(args.Status,
                                                                        bIsUFDACPowerOn,
                                                                        bIsACPowerOn,
                                                                        mediaDVDInfos);
            }
        }

        /// <summary>
        /// Passes the write action of the running USB creation on to the callback.
        /// </summary>
        private void createUFDMedia_UFDWriteStatusEvent(object sender, PELVOVANRecoveryMedia.UFDWriteStatusEventArgs args)
        {
            lock (_SyncRoot)
            {
                _callBack.createUFDMedia_UFDWriteStatusEventCallBack(args.Action);
            }
        }

        /// <summary>
        /// Passes the USB creation progress value on to the callback.
        /// </summary>
        private void createUFDMedia_UpdateProgressEvent(object sender, PELVOVANRecoveryMedia.UpdateProgressEventArgs args)
        {
            lock (_SyncRoot)
            {
                _callBack.createUFDMedia_UpdateProgressEventCallBack(args.iProgress);
            }
        }

        /// <summary>
        /// Runs the finish callback on a new thread, so this handler releases _SyncRoot at once and
        /// the callback itself runs outside the lock. The thread is a foreground thread, so it
        /// keeps the process alive until the callback returns.
        /// </summary>
        private void createUFDMedia_UFDFinishedEvent(object sender, PELVOVANRecoveryMedia.UFDFinishedEventArgs args)
        {
            lock (_SyncRoot)
            {
                // The success code is passed as an int, so the callback can compare it with
                // args.ResultValue.
                int success = (int)PELVOVANRecoveryMedia.UFDFinishedEventArgs.ResultValueEnum.RESULTVALUE_SUCCESS;

                Thread th = new Thread(delegate() 
                {
                    _callBack.createUFDMedia_UFDFinishedEventCallBack(args.ResultValue, args.Status, success);
                });

                th.Start();
            }             
        }

        #region Subscribe&Unsubscribe Events
        /// <summary>
        /// Attaches the create-phase handlers. The create and burn sets both use PropertyChanged,
        /// ShutdownBlockEvent and the media events, so with both sets attached each event calls two
        /// handlers.
        /// </summary>
        public void SubscribeToVCIEventsForCreate()
        {
            createRecoveryDiscs.PropertyChanged += new PropertyChangedEventHandler(OnPropertyChanged);
            createRecoveryDiscs.InitializeFinishedEvent += new PELVOVANRecoveryMedia.CreateRecoveryDiscs.InitializeFinishedEventHandler(OnInitializeFinished);
            createRecoveryDiscs.ShutdownBlockEvent += new PELVOVANRecoveryMedia.CreateRecoveryDiscs.ShutdownBlockEventHandler(OnShutdownBlock);
            createRecoveryDiscs.MediaStateChangeEvent += new PELVOVANRecoveryMedia.CreateRecoveryDiscs.MediaStateChangeEventHandler(OnMediaStateChange);
            createRecoveryDiscs.MediaTypeChangeEvent += new PELVOVANRecoveryMedia.CreateRecoveryDiscs.MediaTypeChangeEventHandler(OnMediaTypeChange);
            createRecoveryDiscs.DiscListChangedEvent += new PELVOVANRecoveryMedia.CreateRecoveryDiscs.DiscListChangedEventHandler(OnDiscListChangedEvent); 
        }

        /// <summary>
        /// Removing works because a new delegate for the same method on the same instance compares
        /// equal to the attached one. The null check lets this run after CleanUpForVC.
        /// </summary>
        public void UnsubscribeFromVCIEventsForCreate()
        {
            if (null == createRecoveryDiscs)
            {
                return;
            }

            createRecoveryDiscs.PropertyChanged -= new PropertyChangedEventHandler(OnPropertyChanged);
            createRecoveryDiscs.InitializeFinishedEvent -= new PELVOVANRecoveryMedia.CreateRecoveryDiscs.InitializeFinishedEventHandler(OnInitializeFinished);
            createRecoveryDiscs.ShutdownBlockEvent -= new PELVOVANRecoveryMedia.CreateRecoveryDiscs.ShutdownBlockEventHandler(OnShutdownBlock);
            createRecoveryDiscs.MediaStateChangeEvent -= new PELVOVANRecoveryMedia.CreateRecoveryDiscs.MediaStateChangeEventHandler(OnMediaStateChange);
            createRecoveryDiscs.MediaTypeChangeEvent -= new PELVOVANRecoveryMedia.CreateRecoveryDiscs.MediaTypeChangeEventHandler(OnMediaTypeChange);
            createRecoveryDiscs.DiscListChangedEvent -= new PELVOVANRecoveryMedia.CreateRecoveryDiscs.DiscListChangedEventHandler(OnDiscListChangedEvent);  
        }

        /// <summary>
        /// OnInitializeFinished detaches and then attaches these same handlers itself. Calling this
        /// method after that attaches each handler a second time.
        /// </summary>
        public void SubscribeToUFDMediaEventsForCreate()
        {
            createUFDMedia.PowerChangedEvent += new PELVOVANRecoveryMedia.CCreateUFDMedia.OnPowerChangedEventHandler(createUFDMedia_PowerChangedEvent);
            createUFDMedia.UFDListChangedEvent += new PELVOVANRecoveryMedia.CCreateUFDMedia.OnUFDListChangedHandler(createUFDMedia_UFDListChangedEvent);
            createUFDMedia.UFDStateChangedEvent += new PELVOVANRecoveryMedia.CCreateUFDMedia.OnUFDStateChangedEventHandler(createUFDMedia_UFDStateChangedEvent);
            createUFDMedia.InitializeFinishedEvent += new PELVOVANRecoveryMedia.CCreateUFDMedia.OnInitializeFinishedEventHandler(createUFDMedia_InitializeFinishedEvent);
        }

        /// <summary>
        /// Also called by OnInitializeFinished before it attaches the handlers. The null check
        /// makes it a no-op when no USB object exists.
        /// </summary>
        public void UnsubscribeFromUFDMediaEventsForCreate()
        {
            if (null == createUFDMedia)
            {
                return;
            }

            createUFDMedia.PowerChangedEvent -= new PELVOVANRecoveryMedia.CCreateUFDMedia.OnPowerChangedEventHandler(createUFDMedia_PowerChangedEvent);
            createUFDMedia.UFDListChangedEvent -= new PELVOVANRecoveryMedia.CCreateUFDMedia.OnUFDListChangedHandler(createUFDMedia_UFDListChangedEvent);
            createUFDMedia.UFDStateChangedEvent -= new PELVOVANRecoveryMedia.CCreateUFDMedia.OnUFDStateChangedEventHandler(createUFDMedia_UFDStateChangedEvent);
            createUFDMedia.InitializeFinishedEvent -= new PELVOVANRecoveryMedia.CCreateUFDMedia.OnInitializeFinishedEventHandler(createUFDMedia_InitializeFinishedEvent);
        }

        /// <summary>
        /// Attaches the burn-phase disc handlers, including write status and disc-finished, which
        /// the create set does not use.
        /// </summary>
        public void SubscribeToVCIEventsForBurn()
        {
            createRecoveryDiscs.PropertyChanged += new PropertyChangedEventHandler(OnPropertyChangedForBurn);
            createRecoveryDiscs.WriteStatusEvent += new PELVOVANRecoveryMedia.CreateRecoveryDiscs.WriteStatusEventHandler(OnWriteStatusChanged);
            createRecoveryDiscs.DiscFinishedEvent += new PELVOVANRecoveryMedia.CreateRecoveryDiscs.DiscFinishedEventHandler(OnDiscFinished);
            createRecoveryDiscs.ShutdownBlockEvent += new PELVOVANRecoveryMedia.CreateRecoveryDiscs.ShutdownBlockEventHandler(OnShutdownBlockForBurn);
            createRecoveryDiscs.MediaStateChangeEvent += new PELVOVANRecoveryMedia.CreateRecoveryDiscs.MediaStateChangeEventHandler(OnMediaStateChangeForBurn);
            createRecoveryDiscs.MediaTypeChangeEvent += new PELVOVANRecoveryMedia.CreateRecoveryDiscs.MediaTypeChangeEventHandler(OnMediaTypeChangeForBurn);
        }

        /// <summary>
        /// Detaches the burn-phase disc handlers. The null check makes it a no-op after
        /// CleanUpForVC.
        /// </summary>
        public void UnsubscribeFromVCIEventsForBurn()
        {
            if (null == createRecoveryDiscs)
            {
                return;
            }

            createRecoveryDiscs.PropertyChanged -= new PropertyChangedEventHandler(OnPropertyChangedForBurn);
            createRecoveryDiscs.WriteStatusEvent -= new PELVOVANRecoveryMedia.CreateRecoveryDiscs.WriteStatusEventHandler(OnWriteStatusChanged);
            createRecoveryDiscs.DiscFinishedEvent -= new PELVOVANRecoveryMedia.CreateRecoveryDiscs.DiscFinishedEventHandler(OnDiscFinished);
            createRecoveryDiscs.ShutdownBlockEvent -= new PELVOVANRecoveryMedia.CreateRecoveryDiscs.ShutdownBlockEventHandler(OnShutdownBlockForBurn);
            createRecoveryDiscs.MediaStateChangeEvent -= new PELVOVANRecoveryMedia.CreateRecoveryDiscs.MediaStateChangeEventHandler(OnMediaStateChangeForBurn);
            createRecoveryDiscs.MediaTypeChangeEvent -= new PELVOVANRecoveryMedia.CreateRecoveryDiscs.MediaTypeChangeEventHandler(OnMediaTypeChangeForBurn);
        }

        /// <summary>
        /// Attaches the burn-phase USB handlers: power, finish, write status and progress.
        /// </summary>
        public void SubscribeToUFDMediaEventsForBurn()
        {
            createUFDMedia.PowerChangedEvent += new PELVOVANRecoveryMedia.CCreateUFDMedia.OnPowerChangedEventHandler(createUFDMedia_PowerChangedEventForBurn);
            createUFDMedia.UFDFinishedEvent += new PELVOVANRecoveryMedia.CCreateUFDMedia.OnUFDFinishedEventHandler(createUFDMedia_UFDFinishedEvent);
            createUFDMedia.UFDWriteStatusEvent += new PELVOVANRecoveryMedia.CCreateUFDMedia.OnUFDWriteStatusEventHandler(createUFDMedia_UFDWriteStatusEvent);
            createUFDMedia.UpdateProgressEvent += new PELVOVANRecoveryMedia.CCreateUFDMedia.OnUpdateProgressHandler(createUFDMedia_UpdateProgressEvent);
        }

        /// <summary>
        /// Detaches the burn-phase USB handlers. The null check makes it a no-op when no USB object
        /// exists.
        /// </summary>
        public void UnsubscribeFromUFDMediaEventsForBurn()
        {
            if (null == createUFDMedia)
            {
                return;
            }

            createUFDMedia.PowerChangedEvent -= new PELVOVANRecoveryMedia.CCreateUFDMedia.OnPowerChangedEventHandler(createUFDMedia_PowerChangedEventForBurn);
            createUFDMedia.UFDFinishedEvent -= new PELVOVANRecoveryMedia.CCreateUFDMedia.OnUFDFinishedEventHandler(createUFDMedia_UFDFinishedEvent);
            createUFDMedia.UFDWriteStatusEvent -= new PELVOVANRecoveryMedia.CCreateUFDMedia.OnUFDWriteStatusEventHandler(createUFDMedia_UFDWriteStatusEvent);
            createUFDMedia.UpdateProgressEvent -= new PELVOVANRecoveryMedia.CCreateUFDMedia.OnUpdateProgressHandler(createUFDMedia_UpdateProgressEvent);
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with this object as sender. It does nothing when there are no
        /// subscribers.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {

                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Cleans up the USB object first, then the disc object, and then drops both references.
        /// Both must be non-null when this is called. Afterwards, the Create...Instance methods
        /// must run again before the forwarding methods are used.
        /// </summary>
        public void CleanUpForVC()
        {
            createUFDMedia.CleanupForVC();
            createRecoveryDiscs.CleanupForVC();
            createUFDMedia = null;
            createRecoveryDiscs = null;
        }

        #endregion

        /// <summary>
        /// Resets the flags for a new session. It turns HDD checks back on after a failed disc.
        /// GetDriverDiscExist and GetDriverUFDExist then report false until their instances are
        /// created again.
        /// </summary>
        public void InitialCRMAgnet()
        { 
            _bDecteHDD = true;

            _bDriverDiscExist = false;
            _bDriverUFDExist = false;
            _driveIndex = 0;
            _iSelectedIndex = 0;
        }

        /// <summary>
        /// Chooses the recorder used for the "selected target" HDD flag in the media-change
        /// handlers.
        /// </summary>
        public void SetDiscDriverIndex(int index)
        {
            _iSelectedIndex = index;
        }

        public bool GetDriverDiscExist()
        {
            return _bDriverDiscExist;
        }

        /// <summary>
        /// Sets DoDiscVerification on createRecoveryDiscs.
        /// </summary>
        public void SetVerify(bool bVer)
        {
            createRecoveryDiscs.DoDiscVerification = bVer;
        }

        /// <summary>
        /// Always replaces _callBack with a new instance first, even if the disc object cannot be
        /// created. Constructor exceptions are swallowed and only clear _bDriverDiscExist, which
        /// leaves createRecoveryDiscs as it was before the call.
        /// </summary>
        public void CreateRecoveryDiscsInstance(string strShutdownBlockReason)
        {
            _callBack = new CRMCallBack();

            try
            {
                createRecoveryDiscs = new PELVOVANRecoveryMedia.CreateRecoveryDiscs(strShutdownBlockReason);

                if (null != createRecoveryDiscs)
                {
                    _bDriverDiscExist = true;
                }
                else
                {
                    _bDriverDiscExist = false;
                }
            }
            catch
            {
                _bDriverDiscExist = false;
            }
        }

        /// <summary>
        /// While _bDecteHDD is false, the answer is HDD_ENOUGH_SPACE with 0 to clear, and no query
        /// is made.
        /// </summary>
        public PELVOVANRecoveryMedia.HDDState JundgeIsEnoughHDDSpace(int nRecorderIndex, out double iNeedToClear)
        {
            PELVOVANRecoveryMedia.HDDState hddState = PELVOVANRecoveryMedia.HDDState.HDD_ENOUGH_SPACE;

            if (_bDecteHDD)
            {
                hddState = createRecoveryDiscs.IsEnoughHDDSpace(nRecorderIndex, out iNeedToClear);
            }
            else
            {
                hddState = PELVOVANRecoveryMedia.HDDState.HDD_ENOUGH_SPACE;
                iNeedToClear = 0;
            }

            return hddState;
        }

        /// <summary>
        /// Unlike JundgeIsEnoughHDDSpace, this check ignores _bDecteHDD and always queries.
        /// </summary>
        public PELVOVANRecoveryMedia.HDDState JudgeIsEnoughHDDSpaceByMediaType(PELVOVANRecoveryMedia.MediaType mediaType, out double iNeedToClear)
        {
            return createRecoveryDiscs.IsEnoughHDDSpaceForMediaType(mediaType, out iNeedToClear);
        }

        public bool JudgeIsACPowerOn()
        {
            return createRecoveryDiscs.IsACPowerOn;
        }

        public ArrayList JudgeRecordersList()
        {
            return createRecoveryDiscs.RecordersList;
        }

        public PELVOVANRecoveryMedia.MediaState GetMediaStateForDVD(int nRecorderIndex)
        {
            return createRecoveryDiscs.GetMediaState(nRecorderIndex);
        }

        public PELVOVANRecoveryMedia.MediaType GetMediaTypeForDVD(int nRecorderIndex)
        {
            return createRecoveryDiscs.GetMediaType(nRecorderIndex);
        }

        public ArrayList GetSupportedMediaTypesForDVD()
        {
            return createRecoveryDiscs.GetSupportedMediaTypes();
        }

        public int GetRecoveryDiscsCountForDVD(PELVOVANRecoveryMedia.MediaType type)
        {
            return createRecoveryDiscs.GetRecoveryDiscsCount(type);
        }

        public void InitializeForDVD()
        {
            try
            {
                // Initialize runs on a background thread so the caller is not blocked; its result
                // arrives through InitializeFinishedEvent. An exception on that thread is reported
                // as INIT_FAIL, as a failed media query is.
                ThreadStart threadFunc = delegate()
                {
                    try
                    {
                        createRecoveryDiscs.Initialize();
                    }
                    catch (Exception ex)
                    {
                        LogException(ex);
                        OnInitializeFinished(this, new PELVOVANRecoveryMedia.InitEventArgs(PELVOVANRecoveryMedia.InitState.INIT_FAIL));
                    }
                };

                // A background thread does not keep the process alive if the application exits
                // while Initialize is running.
                Thread thread = new Thread(threadFunc);
                thread.IsBackground = true;
                thread.Start();
            }
            catch (Exception ex) { LogException(ex); }

        }

        /// <summary>
        /// Calls UnInitialize on createRecoveryDiscs.
        /// </summary>
        public void UnInitializeForDVD()
        {
            createRecoveryDiscs.UnInitialize(); 
        }

        /// <summary>
        /// Returns index itself, the value of the assignment expression, not a value read back from
        /// SelectedRecorder.
        /// </summary>
        public int SelectedRecorderForDVD(int index)
        {
           return createRecoveryDiscs.SelectedRecorder = index;
        }

        /// <summary>
        /// Starts BurnDisc for the given index. Status and the finish event arrive through the
        /// burn-phase handlers.
        /// </summary>
        public void BurnDisc(int index)
        {
            createRecoveryDiscs.BurnDisc(index);
        }

        public double GetProgress()
        {
           return createRecoveryDiscs.Progress;
        }

        public bool GetDriverUFDExist()
        {
            return _bDriverUFDExist;
        }

        /// <summary>
        /// Creates the USB object. A constructor exception clears _bDriverUFDExist and is then
        /// rethrown to the caller, unlike the disc counterpart.
        /// </summary>
        public void CreateRecoverUFDInstance()
        {
            try
            {
                createUFDMedia = new PELVOVANRecoveryMedia.CCreateUFDMedia();

                if (null != createUFDMedia)
                {
                    _bDriverUFDExist = true;
                }
                else
                {
                    _bDriverUFDExist = false;
                }
            }
            catch (Exception ex) 
            {
                _bDriverUFDExist = false;
                throw ex;
            }
        }

        public bool JudgeIsACPowerOnOfUFD()
        {
            return createUFDMedia.IsACPowerOn;
        }

        public int GetUFDVolumeNameForUFD(int nIndex, ref string strVolumeName)
        {
            return createUFDMedia.GetUFDVolumeName(nIndex, ref strVolumeName);
        }

        public int GetUFDDeviceNameForUFD(int nIndex, ref string strDeviceName)
        {
            return createUFDMedia.GetUFDDeviceName(nIndex, ref strDeviceName);
        }

        public int GetUFDCapacityForUFD(int nDriveIndex, ref ulong fSize)
        {
            return createUFDMedia.GetUFDCapacity(nDriveIndex, ref fSize);
        }

        public int IsUFDUsableForUFD(ulong fUFDSize, ulong fRecoverySize, ref bool bIsUsable)
        {
            return createUFDMedia.IsUFDUsable(fUFDSize, fRecoverySize, ref bIsUsable);
        }

        /// <summary>
        /// Returns the current UFDList from createUFDMedia.
        /// </summary>
        public ArrayList GetUFDList()
        {
            return createUFDMedia.UFDList;
        }

        public bool GetRecoverySizeForUFD(ref ulong fSize)
        {
            return createUFDMedia.GetRecoverySize(ref fSize);
        }

        public int JudgeIsUFDWriteProtected(int nDriveIndex, ref bool bIsProtected)
        {
            return createUFDMedia.IsUFDWriteProtected(nDriveIndex, ref bIsProtected);
        }

        /// <summary>
        /// Runs initialization on the caller's thread. OnInitializeFinished starts the same call
        /// itself when USB recovery is supported.
        /// </summary>
        public bool InitializeForUFD()
        {
            return createUFDMedia.Initialize();
        }

        public void UnInitializeForUFD()
        {
            createUFDMedia.UnInitialize();
        }

        public void JudgeDoUFDVerification(bool verifyDisc)
        {
            createUFDMedia.DoUFDVerification = verifyDisc;
        }

        /// <summary>
        /// Runs CreateUFD on a background thread, so the caller returns at once. Progress and the
        /// result come back through the burn-phase USB handlers, which must be attached first.
        /// </summary>
        public void CreateForUFD(int nDriveIndex)
        {
            Thread thread = new Thread(delegate()
            {
                createUFDMedia.CreateUFD(nDriveIndex);
            });

            thread.IsBackground = true;
            thread.Start();
        }

        public void SetDriveIndex(int nDriveIndex)
        {
            _driveIndex = nDriveIndex;
        }

        public int EjectofUFDMedia(int nDriveIndex)
        {
            return createUFDMedia.EjectUFDMedia(nDriveIndex);
        }

        /// <summary>
        /// Maps one of the four level strings to the library's logging level. A null, empty or
        /// unrecognised string leaves the level at off, and then EnableLog is not called at all, so
        /// the current setting stays. "Info" gives eLOGGING_INFO.
        /// </summary>
        public void VCIEnableLog(string strLogLevel)
        {
            PELVOVANRecoveryMedia.LoggingLevel loggingLevel = PELVOVANRecoveryMedia.LoggingLevel.eLOGGING_OFF;
            var strLoggingLevelValue = strLogLevel;

            if (!string.IsNullOrEmpty(strLoggingLevelValue))
            {
                switch (strLoggingLevelValue)
                {
                    case LOGGING_DEBUG:
                        loggingLevel = PELVOVANRecoveryMedia.LoggingLevel.eLOGGING_DEBUG;
                        break;
                    
                    case LOGGING_INFO:
                        loggingLevel = PELVOVANRecoveryMedia.LoggingLevel.eLOGGING_INFO;
                        break;
                    
                    case LOGGING_WARNING:
                        loggingLevel = PELVOVANRecoveryMedia.LoggingLevel.eLOGGING_WARNING;
                        break;

                    case LOGGING_ERROR:
                        loggingLevel = PELVOVANRecoveryMedia.LoggingLevel.eLOGGING_ERR;
                        break;
                }
            }

            if (loggingLevel != PELVOVANRecoveryMedia.LoggingLevel.eLOGGING_OFF)
                PELVOVANRecoveryMedia.Utility.EnableLog(loggingLevel);
        }

        #region Dispose

        /// <summary>
        /// Passes false, and that is the only path that disposes createRecoveryDiscs.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Traced: with disposing false on a live object, createRecoveryDiscs is disposed and
        /// disposed is set. With disposing true on a live object, the method returns early and
        /// disposed stays false. Once disposed is set, later calls only set it again.
        /// createUFDMedia is not touched here.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!disposed && disposing)
            {
                return;
            }

            if (!this.disposed)
            {
                if (!disposing)
                {
                    if (null != createRecoveryDiscs)
                        createRecoveryDiscs.Dispose();
                }
            }

            disposed = true;
        }

        #endregion

        /// <summary>
        /// Maps the ErrorCode of a VRCException to a short description. Codes that are not listed
        /// leave the description empty.
        /// </summary>
        private void LogException(Exception ex)
        {
            if (ex is PELVOVANRecoveryMedia.VRCException)
            {
                PELVOVANRecoveryMedia.VRCException exp = ex as PELVOVANRecoveryMedia.VRCException;

                string sErrorType = string.Empty;

                switch (exp.ErrorCode)
                {
                    case PELVOVANRecoveryMedia.VRCErrorCodes.VRC_ERR_ACCESS_DENIED:
                        sErrorType = "Access Denied";
                        break;

                    case PELVOVANRecoveryMedia.VRCErrorCodes.VRC_ERR_BOOT_FAILED:
                        sErrorType = "Boot PE Recovery Failed";
                        break;

                    case PELVOVANRecoveryMedia.VRCErrorCodes.VRC_ERR_COPY_FAILED:
                        sErrorType = "Copy Failed";
                        break;

                    case PELVOVANRecoveryMedia.VRCErrorCodes.VRC_ERR_CREATE_FOLDER_FAILED:
                        sErrorType = "Failed To Create Folder";
                        break;
                        
                    case PELVOVANRecoveryMedia.VRCErrorCodes.VRC_ERR_IDF_FILE_NOT_FOUND:
                        sErrorType = "Idf Not Found";
                        break;

                    case PELVOVANRecoveryMedia.VRCErrorCodes.VRC_ERR_INSTALL_FAILED:
                        sErrorType = "Installation Failed";
                        break;

                    case PELVOVANRecoveryMedia.VRCErrorCodes.VRC_ERR_INVALID_ARG:
                        sErrorType = "Invalid Arg";
                        break;

                    case PELVOVANRecoveryMedia.VRCErrorCodes.VRC_ERR_MISSING_OR_CORRUPTED_FILE:
                        sErrorType = "Missing Or Corrupted Files";
                        break;

                    case PELVOVANRecoveryMedia.VRCErrorCodes.VRC_ERR_NO_AC_POWER:
                        sErrorType = "No AC Power";
                        break;

                    case PELVOVANRecoveryMedia.VRCErrorCodes.VRC_ERR_NO_OPTICAL_DRIVE:
                        sErrorType = "No Optical Drive";
                        break;
                        
                    case PELVOVANRecoveryMedia.VRCErrorCodes.VRC_ERR_NO_RECOVERY_PARTITION:
                        sErrorType = "No Recovery Partition";
                        break;

                    case PELVOVANRecoveryMedia.VRCErrorCodes.VRC_ERR_NOT_ENOUGH_MEMORY:
                        sErrorType = "Out Of Memory";
                        break;

                    case PELVOVANRecoveryMedia.VRCErrorCodes.VRC_ERR_PROCESSING_IDF_FILE:
                        sErrorType = "Processing IDF";
                        break;

                    case PELVOVANRecoveryMedia.VRCErrorCodes.VRC_ERR_SUBSYSTEM_FAILURE:
                        sErrorType = "Subsystem";
                        break;
                }
            }
        }

        /// <summary>
        /// Opens the fixed base key under HKEY_LOCAL_MACHINE for writing, or base + "\" + path when
        /// path is given, and creates the key if it is missing. The value is stored as a string.
        /// Any exception, such as missing rights to write there, makes the method return false.
        /// </summary>
        public bool SetRegistryValue(string path, string item, string val)
        {
            bool bRet = false;

            // Look for the registry location indicated by the parameter path
            // If the location is specified, start from root
            string keypath = "SOFTWARE\\Sony Corporation\\PELVOVAN Care";
            if (!String.IsNullOrEmpty(path))
                keypath = keypath + "\\" + path;

            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keypath, true);

                if (key != null)
                {
                    key.SetValue(item, val);
                    bRet = true;
                }
                else
                {
                    // When the registry is not found, create a new one
                    key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(keypath);
                    key.SetValue(item, val);
                    bRet = true;
                }
                // Closes the key opened or created above.
                key.Close();
            }
            catch
            {
                // Ignore exceptions, just return false when there is an error
            }

            return bRet;
        }

        /// <summary>
        /// Forwards to a shared helper that decides the key location itself.
        /// </summary>
        public bool vcSetRegistryValue(string strItem, string strValue)
        {
            return MiteVel.Utilities.VCUtilities.VCCommonFunc.SetRegistryValue(strItem, strValue);
        }

        public void TryToCommunication() { }

        /// <summary>
        /// Forwards to the shared system-information singleton, which fills strModelName through
        /// ref.
        /// </summary>
        public bool GetModelName(ref string strModelName) 
        {
            return MiteVel.Utilities.KeyUtilities.SystemInformationWrapper.Instance.GetModelName(ref strModelName);
        }

        #region "Debugging"
        /// <summary>
        /// Conditional("DEBUG") removes calls to this method from builds without the DEBUG symbol.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void OutputDebugLine(string msg)
        {
        }

        /// <summary>
        /// Also compiled away without DEBUG. Each list entry is cast to string by the foreach.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void OutputDebugUSBDriveList(ArrayList listDrive)
        {
            foreach (string drive in listDrive)
            { }
        }

        #endregion
    }
}
