/*
 * Holds a path and a depth as listing parameters and raises PropertyChanged after each assignment.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SecureDrive.Model.FileList
{
    public class FileListParams : IFileListParams, INotifyPropertyChanged
    {
        private string _path;
        /// <summary>
        /// Depth defaults to 0 until set, and no range check is made on it here.
        /// </summary>
        private int _depth;
        public string Path
        {
            get => _path;
            set
            {
                _path = value;
                OnPropertyChanged();
            }
        }

        public int Depth
        {
            get => _depth;
            set
            {
                _depth = value;
                OnPropertyChanged();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the property name. Without subscribers, the null-conditional
        /// call does nothing.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
