/*
 * Holds a list of recipient strings and a message string for mailing a share, raising
 * PropertyChanged after each assignment.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SecureDrive.Model.PublicShareEntity
{
    public class ShareMailParams : IShareMailParams
    {
        private List<string> _recipients;
        private string _message;

        /// <summary>
        /// Only replacing the whole list raises PropertyChanged; adding or removing items on the
        /// list the getter returns changes it silently.
        /// </summary>
        public List<string> recipients
        {
            get
            {
                return _recipients;
            }

            set
            {
                _recipients = value;
                OnPropertyChanged("recipients");
            }
        }

        public string message
        {
            get
            {
                return _message;
            }

            set
            {
                _message = value;
                OnPropertyChanged("message");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual hook that passes this object as sender, skipped when nothing has subscribed.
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
