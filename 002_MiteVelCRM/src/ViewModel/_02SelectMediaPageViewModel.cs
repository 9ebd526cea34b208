/*
 * Shared view model for the media selection page, exposing whether the USB and disc buttons are
 * enabled. GetInstance creates one instance under a lock on first call and returns it thereafter,
 * so every caller sees the same flags.
 */
using System.Windows;
using System.ComponentModel;

namespace MiteVel.CRM.ViewModel
{
	public class _02SelectMediaPageViewModel : INotifyPropertyChanged
	{
		private bool _discButtonEnable;
		private bool _usbButtonEnable;

		public event PropertyChangedEventHandler PropertyChanged;

		#region Singleton method

		private static readonly object singletonLock = new object();
		private static _02SelectMediaPageViewModel _instance;

		#region Property

		public bool UsbButtonEnable
		{
			get { return _usbButtonEnable; }
			set
			{
				_usbButtonEnable = value;
				OnPropertyChanged("UsbButtonEnable");
			}
		}
		public bool DiscButtonEnable
		{
			get { return _discButtonEnable; }
			set
			{
				_discButtonEnable = value;
				OnPropertyChanged("DiscButtonEnable");
			}
		}

		#endregion

		/// <summary>
		/// Does nothing when no handler is subscribed; each setter calls it with its own property
		/// name on every assignment.
		/// </summary>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (null != PropertyChanged)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}


		public static _02SelectMediaPageViewModel GetInstance()
		{
			lock (singletonLock)
			{
				if (null == _instance)
				{
					_instance = new _02SelectMediaPageViewModel();
				}
			}
			return _instance;
		}

		#endregion
	}
}
