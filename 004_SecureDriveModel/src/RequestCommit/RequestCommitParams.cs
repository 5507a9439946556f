/*
 * Holds a from_basis string and a list of integers in achieved_operations for a commit request,
 * notifying listeners after each assignment.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SecureDrive.Model.RequestCommit
{
    public class RequestCommitParams : IRequestCommitParams
    {
        private string _from_basis;
        private List<int> _achieved_operations;

        public string from_basis
        {
            get
            {
                return _from_basis;
            }
            set
            {
                _from_basis = value;
                OnPropertyChanged("from_basis");
            }
        }

        /// <summary>
        /// Mutating the list in place raises no event; only assigning a new list does.
        /// </summary>
        public List<int> achieved_operations
        {
            get
            {
                return _achieved_operations;
            }
            set
            {
                _achieved_operations = value;
                OnPropertyChanged("achieved_operations");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual so subclasses can extend notification; the null check covers an event with no
        /// handlers.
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
