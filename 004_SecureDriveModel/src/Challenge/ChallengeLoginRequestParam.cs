/*
 * Holds a username and client number as login request parameters, and raises PropertyChanged after
 * each assignment so bound listeners see the change.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SecureDrive.Model.Challenge
{
    public class ChallengeLoginRequestParam : IChallengeLoginRequestParam, INotifyPropertyChanged
    {
        private string _username;
        private int _clientid;

        public string Username
        {
            get => _username;
            set
            {
                _username = value;
                // The event fires even when the new value equals the old one, because no equality
                // check is made.
                OnPropertyChanged();
            }
        }

        public int ClientID
        {
            get => _clientid;
            set
            {
                _clientid = value;
                OnPropertyChanged();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name, so the setters pass no argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call skips raising the event when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
