using System.ComponentModel;

namespace MiteVel.CRM.ViewModel
{
    /// <summary>
    /// Represents the ViewModel of the Page042StartCreateUSBPage.
    /// </summary>
    public class _042StartCreateUSBPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Lock object for singleton pattern.
        /// </summary>
        private static readonly object singletonLock = new object();

        /// <summary>
        /// The singleton instance.
        /// </summary>
        private static _042StartCreateUSBPageViewModel _instance;

        /// <summary>
        /// Represents the VerifyChecked.
        /// </summary>
        private bool? _verifyChecked;

        /// <summary>
        /// Represents the NextButtonEnable.
        /// </summary>
        private bool _nextButtonEnable;

        #region Property declarations

        /// <summary>
        /// Gets or sets the NextButtonEnable.
        /// </summary>
        /// <value>
        /// The NextButtonEnable.
        /// </value>
        public bool NextButtonEnable
        {
            get
            {
                return _nextButtonEnable;
            }

            set
            {
                _nextButtonEnable = value;
                // Raised on every assignment, even when the value is unchanged, so bound controls
                // always re-read it.
                this.OnPropertyChanged("NextButtonEnable");
            }
        }

        /// <summary>
        /// Gets or sets the VerifyChecked.
        /// </summary>
        /// <value>
        /// The VerifyChecked.
        /// </value>
        public bool? VerifyChecked
        {
            get
            {
                return _verifyChecked;
            }

            set
            {
                _verifyChecked = value;
                // Notifies on every set, including null, which a three-state check box uses for
                // its indeterminate state.
                this.OnPropertyChanged("VerifyChecked");
            }
        }

        #endregion

        /// <summary>
        /// Occurs when PropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Null when nothing is bound yet; raising without this check would throw.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Gets an instance of the singleton.
        /// </summary>
        /// <returns>An instance of the singleton.</returns>
        public static _042StartCreateUSBPageViewModel GetInstance()
        {
            // The lock keeps two threads that call this together from each creating an instance,
            // so every caller shares one view model.
            lock (singletonLock)
            {
                // Created lazily on first request; later calls return the same object, so page
                // state survives navigating away and back.
                if (null == _instance)
                {
                    _instance = new _042StartCreateUSBPageViewModel();
                }
            }

            return _instance;
        }
    }
}
