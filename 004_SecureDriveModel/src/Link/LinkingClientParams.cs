/*
 * Holds three strings, a public key, a platform and a hostname, behind properties whose setters
 * store the value and then raise PropertyChanged with the property's name, even when the new value
 * equals the old one.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SecureDrive.Model.Link
{
    public class LinkingClientParams : ILinkingClientParams
    {
        private string _PublicKey;
        private string _Platform;
        private string _Hostname;

        public string PublicKey
        {
            get
            {
                return _PublicKey;
            }
            set
            {
                _PublicKey = value;
                // The name string must match the property name exactly, since listeners compare it
                // to learn which value changed.
                OnPropertyChanged("PublicKey");
            }
        }

        public string Platform
        {
            get
            {
                return _Platform;
            }
            set
            {
                _Platform = value;
                OnPropertyChanged("Platform");
            }
        }

        public string Hostname
        {
            get
            {
                return _Hostname;
            }
            set
            {
                _Hostname = value;
                OnPropertyChanged("Hostname");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscriber the event field is null, so this test prevents a
            // NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
