/*
 * Shared view model for the start-disc-creation page, holding the Next button state and the verify
 * option. The one instance comes from GetInstance, created under a lock on first call; each setter
 * raises PropertyChanged with its property name.
 */
using System.Windows;
using System.ComponentModel;

namespace MiteVel.CRM.ViewModel
{
	public class _041StartCreateDiscPageViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Nullable and starting as null, so until something assigns it the option reads neither
		/// checked nor unchecked.
		/// </summary>
		private bool? _verifyChecked;
		private bool _nextButtonEnable = false;

		public event PropertyChangedEventHandler PropertyChanged;

		#region Singleton method

		private static readonly object singletonLock = new object();
		private static _041StartCreateDiscPageViewModel _instance;

		#region Property

		public bool NextButtonEnable
		{
			get { return _nextButtonEnable; }
			set {
				_nextButtonEnable = value;
				OnPropertyChanged("NextButtonEnable");
			}
		}
		
		public bool? VerifyChecked
		{
			get { return _verifyChecked;  }
			set
			{
				_verifyChecked = value;
				OnPropertyChanged("VerifyChecked");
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


		public static _041StartCreateDiscPageViewModel GetInstance()
		{
			lock (singletonLock)
			{
				if (null == _instance)
				{
					_instance = new _041StartCreateDiscPageViewModel();
				}
			}
			return _instance;
		}

		#endregion
	}
}
