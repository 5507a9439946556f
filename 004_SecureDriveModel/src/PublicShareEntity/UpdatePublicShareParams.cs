/*
 * Holds the pathname, sharing password, shared_enc_dek and duration for updating a public share.
 * Each setter stores its value and then raises PropertyChanged with the property's name. The
 * shared_enc_dek property is the one this type has beyond the create parameters.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SecureDrive.Model.PublicShareEntity
{
    public class UpdatePublicShareParams : IUpdatePublicShareParams
    {
        private string _pathname;
        private string _sharing_password;
        private string _shared_enc_dek;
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
        /// As with the other setters, the event fires even when the value is unchanged, so
        /// listeners may see repeat notifications.
        /// </summary>
        public string shared_enc_dek
        {
            get
            {
                return _shared_enc_dek;
            }
            set
            {
                _shared_enc_dek = value;
                OnPropertyChanged("shared_enc_dek");
            }
        }
        /// <summary>
        /// A long with no range check; zero and negative values are stored as given.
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
        /// With no subscribers PropertyChanged is null, which the check guards before the call.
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
