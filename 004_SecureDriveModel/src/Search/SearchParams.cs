/*
 * Holds a query string, a SearchSortOrderEnum order and a reverse flag for a search. Each setter
 * stores its value and then raises PropertyChanged with the property's name.
 */
using SecureDrive.Model.Enum;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SecureDrive.Model.Search
{
    public class SearchParams : ISearchParams
    {
        private string _query;
        /// <summary>
        /// Until it is set, order_by holds the enum's default zero value, and reverse is false.
        /// </summary>
        private SearchSortOrderEnum _order_by;
        private bool _reverse;

        public string query
        {
            get
            {
                return _query;
            }
            set
            {
                _query = value;
                OnPropertyChanged("query");
            }
        }

        public SearchSortOrderEnum order_by
        {
            get
            {
                return _order_by;
            }
            set
            {
                _order_by = value;
                OnPropertyChanged("order_by");
            }
        }

        public bool reverse
        {
            get
            {
                return _reverse;
            }
            set
            {
                _reverse = value;
                OnPropertyChanged("reverse");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual hook; the null check keeps an instance with no subscribers from throwing.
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
