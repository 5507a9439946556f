/*
 * Holds the integer client id from a linking call and raises PropertyChanged named Client_Id on
 * every set, whether or not the value changed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SecureDrive.Model.Link
{
    public class LinkingClientResult : ILinkingClientResult, INotifyPropertyChanged
    {
        private int _client_id;

        public int Client_Id
        {
            get
            {
                return _client_id;
            }
            set
            {
                _client_id = value;
                // The string keeps the property's exact spelling, underscore included, so
                // listeners can match it.
                OnPropertyChanged("Client_Id");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
