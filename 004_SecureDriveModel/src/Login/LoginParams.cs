/*
 * Gathers the five strings a login sends (username, password, hostname, platform and public key)
 * in private fields behind properties. Each setter stores its value and then calls
 * OnPropertyChanged with the property's name, so a bound view hears of every assignment, including
 * one that repeats the current value.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SecureDrive.Model.Login
{
    public class LoginParams : ILoginParams, INotifyPropertyChanged
    {
        private string _username;
        private string _password;
        private string _hostname;
        private string _platform;
        private string _publickey;

        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                _username = value;
                // Notification follows the store, so a handler that reads Username sees the new
                // value.
                OnPropertyChanged("Username");
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
        }

        public string Hostname
        {
            get
            {
                return _hostname;
            }
            set
            {
                _hostname = value;
                OnPropertyChanged("Hostname");
            }
        }

        public string Platform
        {
            get
            {
                return _platform;
            }
            set
            {
                _platform = value;
                OnPropertyChanged("Platform");
            }
        }

        public string PublicKey
        {
            get
            {
                return _publickey;
            }
            set
            {
                _publickey = value;
                OnPropertyChanged("PublicKey");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual so a subclass can add work around notification; it passes this object as sender
        /// and the given name unchanged.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // No subscribers leaves the event null, which this check guards before the call.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
