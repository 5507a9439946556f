/*
 * Holds the enc_mk and enc_keychain strings and raises PropertyChanged after each assignment.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SecureDrive.Model.Encryption
{
    public class SetupEncryptionSystemParams : ISetupEncryptionSystemParams
    {

        private string _enc_mk;
        private string _enc_keychain;


        public string enc_mk
        {
            get => _enc_mk;
            set
            {
                _enc_mk = value;
                // The event follows the store, so a listener that reads enc_mk inside its handler
                // sees the new value. No equality check is made.
                OnPropertyChanged();
            }
        }

        public string enc_keychain
        {
            get => _enc_keychain;
            set
            {
                _enc_keychain = value;
                OnPropertyChanged();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the property name, and the null-conditional call skips raising
        /// when no one listens.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
