/*
 * Holds the pathname, sharing password and duration for creating a public share. Each setter
 * stores its value and then raises PropertyChanged with the property's name, so listeners see the
 * new value.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SecureDrive.Model.PublicShareEntity
{
    public class CreatePublicShareParams : ICreatePublicShareParams
    {
        private string _pathname;
        private string _sharing_password;
        private long _duration;

        public string pathname
        {
            get
            {
                return _pathname;
            }
            set
            {
                _pathname = value;
                OnPropertyChanged("pathname");
            }
        }

        public string sharing_password
        {
            get
            {
                return _sharing_password;
            }
            set
            {
                _sharing_password = value;
                OnPropertyChanged("sharing_password");
            }
        }

        /// <summary>
        /// No range check applies; any long, including zero or a negative value, is stored and
        /// announced.
        /// </summary>
        public long duration
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
                OnPropertyChanged("duration");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Passes this object as sender; the null test avoids a call when nothing has subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
