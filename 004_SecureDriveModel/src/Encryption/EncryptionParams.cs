/*
 * Holds a list of object_key strings and raises PropertyChanged when that list is replaced.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SecureDrive.Model.Encryption
{
    public class EncryptionParams : IEncryptionParams
    {
        private List<string> _object_key;
        public List<string> object_key
        {
            get => _object_key;
            set
            {
                // Only assigning a new list raises the event. Adding to or removing from the
                // current list raises nothing.
                _object_key = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
