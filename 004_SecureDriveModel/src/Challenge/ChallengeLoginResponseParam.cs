/*
 * Holds a challenge response as bytes together with the client number, and raises PropertyChanged
 * after each assignment.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SecureDrive.Model.Challenge
{
    public class ChallengeLoginResponseParam : IChallengeLoginResponseParam, INotifyPropertyChanged
    {
        private byte[] _challege_response;

        private int _clientid;
        public byte[] Challege_Response
        {
            get => _challege_response;
            set
            {
                // The setter stores the caller's array itself, not a copy, so later edits to that
                // array show through without raising PropertyChanged.
                _challege_response = value;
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
        /// CallerMemberName fills in the property name. With no handler attached, the
        /// null-conditional call does nothing.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
