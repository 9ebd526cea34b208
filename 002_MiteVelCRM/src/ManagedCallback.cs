/*
 * Defines three plain data carriers for optical drives, USB drives and media counts, and
 * CRMCallBack, which relays engine events to one of two screen objects. Every callback except the
 * empty shutdown one makes a single call on whichever CreateRecoveryMediaBL or BurningRecoveryDisc
 * is stored in the static fields, passing its arguments through unchanged and returning nothing.
 * Because the fields are static, all CRMCallBack instances share the same two targets. Each target
 * must be assigned before its first event arrives, or the forwarding call throws
 * NullReferenceException.
 */
using System;
using Microsoft.WindowsAPICodePack.Dialogs;
using PELVOVANRecoveryMedia;

namespace MiteVel.CRM
{
    /// <summary>
    /// Pairs a MediaType with an integer count; arrays of it arrive with the initialize-finished
    /// events and are handed on unchanged.
    /// </summary>
    public class MediaDVDInfo
    {
        public MediaType mediaType;
        public int nCount;
    }

    /// <summary>
    /// One USB drive entry as delivered in the UFD list-changed event; diskSpace is held as a
    /// string rather than a numeric size.
    /// </summary>
    public class USBDriveDataItem
    {
        public string driveName;
        public string deviceName;
        public bool usable; // USB valid flag
        public string diskSpace;
    }
    
    /// <summary>
    /// One optical drive entry as delivered in the disc list-changed event, with its current media
    /// state and media type.
    /// </summary>
    public class DriveDataItem
    {
        public string driveName;
        public MediaState mediaStateId;
        public MediaType mediaType;
    }

	/// <summary>
	/// Forwards engine events to the two screens held in the static fields. Calls ending in
	/// ForBurn, the disc and UFD finished calls, and the write status and progress calls, go to
	/// _curentBurningRecoveryDisc. OnShutdownBlockCallBack does nothing; the rest go to
	/// _curentCreateRecoveryMedia.
	/// </summary>
	public class CRMCallBack
    {
        #region Static

        /// <summary>
        /// Only the most recently assigned object receives events; an earlier screen stops getting
        /// them as soon as it is replaced here.
        /// </summary>
        public static CreateRecoveryMediaBL _curentCreateRecoveryMedia;
        public static BurningRecoveryDisc _curentBurningRecoveryDisc;

        #endregion

        private object sender = new object();

        #region Method

		public void OnDiscListChangedEventCallBack(DriveDataItem[] discDriveInfo)
		{
            _curentCreateRecoveryMedia.OnDiscListChangeEventCallBack(discDriveInfo);
		}

		public void OnPropertyChangedCallBack(String propertyname,Boolean bIsACpowerOn)
		{
            _curentCreateRecoveryMedia.OnPropertyChangedCallBack(propertyname, bIsACpowerOn);
		}

        /// <summary>
        /// The ForBurn variant adds a percent value that the create-media variant lacks, and sends
        /// it to the burning screen.
        /// </summary>
        public void OnPropertyChangedCallBackForBurn(String propertyname, double percent, Boolean bIsACPowerOn)
		{
            _curentBurningRecoveryDisc.OnPropertyChangedCallBack(propertyname, percent, bIsACPowerOn);
		}

		public void OnWriteStatusChangedCallBack(WriteAction wa)
		{
            _curentBurningRecoveryDisc.OnWriteStatusChangedCallBack(wa);
		}

		public void OnDiscFinishedCallBack(VRCErrorCodes errorCode,DiscStatus status)
		{
            _curentBurningRecoveryDisc.OnDiscFinishedCallBack(errorCode, status);
		}

		public void OnShutdownBlockCallBack(Boolean bShutdownBlock)
		{
		}

		public void OnShutdownBlockCallBackForBurn(Boolean bShutdownBlock)
		{
            _curentBurningRecoveryDisc.OnShutdownBlockCallBack(bShutdownBlock);
		}

        /// <summary>
        /// Unlike the ForBurn variant, this one also carries the showResult array and the
        /// bCompareResult flag, passed through as is.
        /// </summary>
        public void OnMediaStateChangeCallBack(MediaState newstate, int recorder, bool[] showResult, bool bCompareResult)
		{
            _curentCreateRecoveryMedia.OnMediaStateChangeCallBack(newstate, recorder, showResult, bCompareResult);
		}

		public void OnMediaStateChangeCallBackForBurn(MediaState newstate, int recorder)
		{
            _curentBurningRecoveryDisc.OnMediaStateChangeCallBack(newstate, recorder);
		}

		public void OnMediaTypeChangeCallBack( MediaType newtype,Int32 Recorder ,bool[] ShowResult, bool bComPareResult )
		{
            _curentCreateRecoveryMedia.OnMediaTypeChangeCallBack(newtype, Recorder, ShowResult, bComPareResult);
		}

		public void OnMediaTypeChangeCallBackForBurn(MediaType newtype, Int32 Recorder)
		{
            _curentBurningRecoveryDisc.OnMediaTypeChangeCallBack(newtype, Recorder);
		}

		public void OnInitializeFinishedCallBack(InitState state, Boolean usbIsSupported, Boolean bACPowerForUFD, bool bACPowerForDVD, MediaDVDInfo[] mediaType)
		{
            _curentCreateRecoveryMedia.OnInitializeFinishedCallBack(state, usbIsSupported, bACPowerForUFD, bACPowerForDVD, mediaType);
		}

		public void createUFDMedia_PowerChangedEventCallBack(Boolean bIsACPowerOn)
		{
            _curentCreateRecoveryMedia.CreateUFDMediaPowerChangedEvent(bIsACPowerOn);
		}

        public void createUFDMedia_PowerChangedEventCallBackForBurn(Boolean bIsACPowerOn)
        {
            _curentBurningRecoveryDisc.createUFDMedia_PowerChangedEvent(bIsACPowerOn);
        }
		
		public void createUFDMedia_UFDListChangedEventCallBack(USBDriveDataItem[] usbDriveInfo)
		{
            _curentCreateRecoveryMedia.CreateUFDMediaUFDListChangedEvent(usbDriveInfo);

		}
		
		public void createUFDMedia_UFDStateChangedEventCallBack(Int32 index, UFDStateEnum status)
		{
            _curentCreateRecoveryMedia.CreateUFDMediaUFDStateChangedEvent(index, status);
		}

		/// <summary>
		/// Argument order here is DVD power before UFD power, the reverse of
		/// OnInitializeFinishedCallBack; both are passed on in the order received.
		/// </summary>
		public void createUFDMedia_InitializeFinishedEventCallBack(UFDInitStateEnum status, Boolean bACPowerForDVD, Boolean BACPowerForUFD, MediaDVDInfo[] mdInfo)
		{
            _curentCreateRecoveryMedia.CreateUFDMediaInitializeFinishedEvent(status, bACPowerForDVD, BACPowerForUFD, mdInfo);
		}

        public void createUFDMedia_UFDFinishedEventCallBack(UFDFinishedResultValue resultValue, UFDFinishedStatus status, Int32 success)
		{
            _curentBurningRecoveryDisc.createUFDMedia_UFDFinishedEvent(resultValue, status, success);
		}
		
		public void createUFDMedia_UFDWriteStatusEventCallBack(UFDWriteAction action)
		{
            _curentBurningRecoveryDisc.createUFDMedia_UFDWriteStatusEvent(action);
		}
			
		public void createUFDMedia_UpdateProgressEventCallBack(Int32 iprogress)
        {
            _curentBurningRecoveryDisc.createUFDMedia_UpdateProgressEvent(iprogress);
		}
        #endregion
    }
}
