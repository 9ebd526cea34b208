/*
 * Shared view model behind the USB drive selection page, holding the drive list, the selected
 * drive and its index, the Next button state and the required disk space text. Setters store the
 * value and raise PropertyChanged under the property name. GetInstance returns the one instance,
 * creating it under a lock on first use.
 */
using System.Windows;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace MiteVel.CRM.ViewModel
{
	public class _032SelectUSBPageViewModel : INotifyPropertyChanged
	{
        /// <summary>
        /// Starts empty; the page sees drives only once items are added or USBCollectionDrive is
        /// replaced, which raises its own change notice.
        /// </summary>
        private ObservableCollection<CreateRecoveryMediaBL.USBDriveDataItem> _usbCollectionDrive = new ObservableCollection<CreateRecoveryMediaBL.USBDriveDataItem>();
		private bool _nextButtonEnable = false;
		private int _selectUSBIndex = 0;

		/// <summary>
		/// A blank item instead of null, so SelectedDriveItem is readable before any drive is
		/// chosen.
		/// </summary>
		private CreateRecoveryMediaBL.USBDriveDataItem _selectedDriveItem = new CreateRecoveryMediaBL.USBDriveDataItem();

        private string _diskSpaceReq = string.Empty;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Private, leaving GetInstance as the only way to get an instance.
		/// </summary>
		private _032SelectUSBPageViewModel()
		{
		}

		#region Singleton method

		private static readonly object singletonLock = new object();
		private static _032SelectUSBPageViewModel _instance;

		#region Property

        public string DiskSpaceReq
        {
            get { return _diskSpaceReq; }
            set
            {
                _diskSpaceReq = value;
                OnPropertyChanged("DiskSpaceReq");
            }
        }

		 public CreateRecoveryMediaBL.USBDriveDataItem SelectedDriveItem
		{
			get { return _selectedDriveItem; }
			set
			{
				_selectedDriveItem = value ;
				OnPropertyChanged("SelectedDriveItem");
			}
		}
		

		public bool NextButtonEnable
		{
			get { return _nextButtonEnable; }
			set { 
				_nextButtonEnable = value;
				OnPropertyChanged("NextButtonEnable");
			}
		}

		public int SelectUSBIndex
		{
			get { return _selectUSBIndex; }
			set
			{
				_selectUSBIndex = value;
				OnPropertyChanged("SelectUSBIndex");
			}
		}

		public ObservableCollection<CreateRecoveryMediaBL.USBDriveDataItem> USBCollectionDrive
		{
			get
			{
				return _usbCollectionDrive;
			}
			set
			{
				_usbCollectionDrive = value;
				OnPropertyChanged("USBCollectionDrive");
			}
		}

		#endregion
		
		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (null != PropertyChanged)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}


		public static _032SelectUSBPageViewModel GetInstance()
		{
			lock (singletonLock)
			{
				if (null == _instance)
				{
					_instance = new _032SelectUSBPageViewModel();
				}
			}
			return _instance;
		}

		#endregion
	}
}
