/*
 * Shared view model behind the disc selection page. It holds the list of optical drives, the
 * selected drive and its index, and the Next button state, plus required counts and visibility and
 * warning flags for the DVD, DVDDL, BD and BDDL sections. Each property setter stores its value
 * and raises PropertyChanged with the property's name, which is how bound controls refresh. The
 * single instance is reached through GetInstance.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Collections.ObjectModel;
using PELVOVANRecoveryMedia;

namespace MiteVel.CRM.ViewModel
{
	public class _031SelectDiscPageViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Starts as an empty collection, so bindings see no drives until items are added or the
		/// whole collection is replaced through CollectionDrive.
		/// </summary>
		private ObservableCollection<CreateRecoveryMediaBL.DriveDataItem> _collectionDrive = new ObservableCollection<CreateRecoveryMediaBL.DriveDataItem>();
		private bool _nextButtonEnable = false;
		/// <summary>
		/// Starts at 0, the first entry, before any drive list exists.
		/// </summary>
		private int _selectDiscIndex = 0;
        /// <summary>
        /// Every visibility flag starts Collapsed, hiding the free-space section and the
        /// per-media-type sections until code sets them.
        /// </summary>
        private Visibility _hdSpaceVisible =System.Windows.Visibility.Collapsed;
        private Visibility _DVDVisible = System.Windows.Visibility.Collapsed;
        private Visibility _DVDDLVisible = System.Windows.Visibility.Collapsed;
        private Visibility _BDVisible = System.Windows.Visibility.Collapsed;
        private Visibility _BDDLVisible = System.Windows.Visibility.Collapsed;
		/// <summary>
		/// A blank item rather than null, so SelectedDriveItem can be read before any selection is
		/// made.
		/// </summary>
		private CreateRecoveryMediaBL.DriveDataItem _selectedItem = new CreateRecoveryMediaBL.DriveDataItem();

        /// <summary>
        /// Required counts per media type are held as display strings and start empty.
        /// </summary>
        private String _dvdCountReq = String.Empty;
        private String _dvddlCountReq = String.Empty;
        private String _bdCountReq = String.Empty;
        private String _bddlCountReq = String.Empty;

        private Visibility _DVDWarningVisible = System.Windows.Visibility.Collapsed;
        private Visibility _DVDDLWarningVisible = System.Windows.Visibility.Collapsed;
        private Visibility _BDWarningVisible = System.Windows.Visibility.Collapsed;
        private Visibility _BDDLWarningVisible = System.Windows.Visibility.Collapsed;

		public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Private, so GetInstance is the only way to obtain an instance.
        /// </summary>
        private _031SelectDiscPageViewModel()
        {
        }

        #region Singleton method

        private static readonly object singletonLock = new object();
		private static _031SelectDiscPageViewModel _instance;

		#region Property

        public string DvdCountReq
        {
            get { return _dvdCountReq; }
            set
            {
                _dvdCountReq = value;
                OnPropertyChanged("DvdCountReq");
            }
        }

        public string DvddlCountReq
        {
            get { return _dvddlCountReq; }
            set
            {
                _dvddlCountReq = value;
                OnPropertyChanged("DvddlCountReq");
            }
        }

        public string BdCountReq
        {
            get { return _bdCountReq; ; }
            set
            {
                _bdCountReq = value;
                OnPropertyChanged("BdCountReq");
            }
        }

        public string BddlCountReq
        {
            get { return _bddlCountReq; }
            set
            {
                _bddlCountReq = value;
                OnPropertyChanged("BddlCountReq");
            }
        }

		public CreateRecoveryMediaBL.DriveDataItem SelectedDriveItem
		{
			get { return _selectedItem; }
			set
			{
				_selectedItem = value;
				OnPropertyChanged("SelectedDriveItem");
			}
		}

        public Visibility HdSpaceVisible
        {
            get { return _hdSpaceVisible; }
            set
            {
                _hdSpaceVisible = value;
                OnPropertyChanged("HdSpaceVisible");
            }
        }

        public Visibility DVDVisible
        {
            get { return _DVDVisible; }
            set
            {
                _DVDVisible = value;
                OnPropertyChanged("DVDVisible");
            }
        }

        public Visibility DVDDLVisible
        {
            get { return _DVDDLVisible; }
            set
            {
                _DVDDLVisible = value;
                OnPropertyChanged("DVDDLVisible");
            }
        }

        public Visibility BDVisible
        {
            get { return _BDVisible; }
            set
            {
                _BDVisible = value;
                OnPropertyChanged("BDVisible");
            }
        }

        public Visibility BDDLVisible
        {
            get { return _BDDLVisible; }
            set
            {
                _BDDLVisible = value;
                OnPropertyChanged("BDDLVisible");
            }
        }

        /// <summary>
        /// The raised name matches the property name exactly as spelled; bindings find the property
        /// by that string, so changing one without the other stops the view updating.
        /// </summary>
        public Visibility DVDWaringVisible
        {
            get { return _DVDWarningVisible; }
            set
            {
                _DVDWarningVisible = value;
                OnPropertyChanged("DVDWaringVisible");
            }
        }

        public Visibility DVDDLWaringVisible
        {
            get { return _DVDDLWarningVisible; }
            set
            {
                _DVDDLWarningVisible = value;
                OnPropertyChanged("DVDDLWaringVisible");
            }
        }

        public Visibility BDWaringVisible
        {
            get { return _BDWarningVisible; }
            set
            {
                _BDWarningVisible = value;
                OnPropertyChanged("BDWaringVisible");
            }
        }

        public Visibility BDDLWaringVisible
        {
            get { return _BDDLWarningVisible; }
            set
            {
                _BDDLWarningVisible = value;
                OnPropertyChanged("BDDLWaringVisible");
            }
        }




		public bool NextButtonEnable
		{
			get { return _nextButtonEnable; }
			set 
			{
				_nextButtonEnable = value;
				OnPropertyChanged("NextButtonEnable");
			}
		}

		/// <summary>
		/// Replacing the collection raises PropertyChanged for CollectionDrive, while adding to or
		/// removing from the existing one is reported by the ObservableCollection itself.
		/// </summary>
		public ObservableCollection<CreateRecoveryMediaBL.DriveDataItem> CollectionDrive
		{
			get
			{
				return _collectionDrive;
			}
			set
			{
				_collectionDrive = value;
				OnPropertyChanged("CollectionDrive");
			}
		}
		
		public  int SelectDiscIndex 
		{
			get { return _selectDiscIndex; }
			set
			{
				_selectDiscIndex = value;
				OnPropertyChanged("SelectDiscIndex");
			}
		}
		#endregion
		
		/// <summary>
		/// Setters call this on every assignment, even when the new value equals the old one; with
		/// no subscribers it does nothing.
		/// </summary>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (null != PropertyChanged)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}


		/// <summary>
		/// The lock makes concurrent first calls create only one instance; later calls return that
		/// instance, so page state lasts for the life of the process.
		/// </summary>
		public static _031SelectDiscPageViewModel GetInstance()
		{
			lock (singletonLock)
			{
				if (null == _instance)
				{
					_instance = new _031SelectDiscPageViewModel();
				}
			}
			return _instance;
		}

		#endregion
	}
}
