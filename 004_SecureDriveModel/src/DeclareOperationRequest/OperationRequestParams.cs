/*
 * Collects the parameters of one file operation and raises PropertyChanged after each assignment.
 * These are the operation name, the path and paired path, the content hash, type and length, the
 * encryption IV and key strings, and a version number.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SecureDrive.Model.DeclareOperationRequest
{
    public class OperationRequestParams : IOperationRequestParams 
    {
        private string _operation;
        private string _pathname;
        private string _paired_pathname;
        private string _content_md5;
        private string _content_type;
        /// <summary>
        /// The length is an int, so it cannot hold sizes above int.MaxValue, about 2 GB.
        /// </summary>
        private int _content_length;
        /// <summary>
        /// The IV and key are kept as strings here, whereas IVsDEKs holds them as byte arrays.
        /// </summary>
        private string _encryption_iv;
        private string _encryption_dek;
        /// <summary>
        /// version_id stays 0 until it is assigned.
        /// </summary>
        private int _version_id;

        public string operation
        {
            get => _operation;
            set
            {
                _operation = value;
                // Every setter stores the value first and then raises the event, even when the
                // value is unchanged, so a listener that reads the property sees the new value.
                OnPropertyChanged();
            }
        }

        public string pathname
        {
            get => _pathname;
            set
            {
                _pathname = value;
                OnPropertyChanged();
            }
        }

        public string paired_pathname
        {
            get => _paired_pathname;
            set
            {
                _paired_pathname = value;
                OnPropertyChanged();
            }
        }

        public string content_md5
        {
            get => _content_md5;
            set
            {
                _content_md5 = value;
                OnPropertyChanged();
            }
        }

        public string content_type
        {
            get => _content_type;
            set
            {
                _content_type = value;
                OnPropertyChanged();
            }
        }

        public int content_length
        {
            get => _content_length;
            set
            {
                _content_length = value;
                OnPropertyChanged();
            }
        }

        public string encryption_iv
        {
            get => _encryption_iv;
            set
            {
                _encryption_iv = value;
                OnPropertyChanged();
            }
        }

        public string encryption_dek
        {
            get => _encryption_dek;
            set
            {
                _encryption_dek = value;
                OnPropertyChanged();
            }
        }

        public int version_id
        {
            get => _version_id;
            set
            {
                _version_id = value;
                OnPropertyChanged();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the property name, so each setter calls this with no argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // When nothing is subscribed, the null-conditional call raises nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
