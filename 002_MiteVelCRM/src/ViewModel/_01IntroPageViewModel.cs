/*
 * Single shared view model for the intro page, holding whether Next is enabled. GetInstance
 * creates it once under a lock and returns the same object afterwards; the setter raises
 * PropertyChanged on every assignment, even when the value is unchanged.
 */
using System.Windows;
using System.ComponentModel;

namespace MiteVel.CRM.ViewModel
{
    public class _01IntroPageViewModel : INotifyPropertyChanged
    {
		private bool _nextButtonEnable;

		public event PropertyChangedEventHandler PropertyChanged;

		#region Singleton method

		private static readonly object singletonLock = new object();
		private static _01IntroPageViewModel _instance;

		#region Property

		public bool NextButtonEnable
		{
			get { return _nextButtonEnable; }
			set {
				_nextButtonEnable = value;
				OnPropertyChanged("NextButtonEnable");
			}
		}

		#endregion
		
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// With no subscribers the event is null and nothing is raised.
			if (null != PropertyChanged)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}


		public static _01IntroPageViewModel GetInstance()
		{
			lock (singletonLock)
			{
				if (null == _instance)
				{
					_instance = new _01IntroPageViewModel();
				}
			}
			return _instance;
		}

		#endregion
	}
}
