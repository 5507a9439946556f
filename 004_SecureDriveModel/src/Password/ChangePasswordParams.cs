/*
 * Holds an old and a new password string for a password change, raising PropertyChanged after each
 * store.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SecureDrive.Model.Password
{
    public class ChangePasswordParams : IChangePasswordParams
    {
        private string _old_password;
        private string _new_password;

        public string old_password
        {
            get
            {
                return _old_password;
            }
            set
            {
                _old_password = value;
                // The event name follows the property's snake_case spelling, not the field's
                // leading underscore, and must stay identical to the property name.
                OnPropertyChanged("old_password");
            }
        }

        public string new_password
        {
            get
            {
                return _new_password;
            }
            set
            {
                _new_password = value;
                OnPropertyChanged("new_password");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual hook; the null check keeps a list without subscribers from throwing.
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
